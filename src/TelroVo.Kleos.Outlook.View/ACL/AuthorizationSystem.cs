/*
 * Setting the attached ACL or Behavior property subscribes the element to Loaded and Unloaded.
 * While it is loaded, it is also subscribed to visibility, enabled and data-context changes, and
 * each of these reruns VerifyAuthorizations. That method asks the shared PermissionChecker whether
 * the user's permissions grant the ACL, then collapses or disables the element. Two private
 * attached flags record what it changed, so that later it undoes only its own changes. Unloading
 * drops the change subscriptions and loading again restores them.
 */
using System;
using System.Windows;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.View.ACL
{
    /// <summary>
    /// <c>ACL</c>: the permission an element of a page needs; without it the element is hidden or disabled
    /// as its <c>Behavior</c> says (the Lock_ behaviours leave it as the page shows it). The permissions
    /// are those of the signed-in user of the page's view model; they are checked again whenever the
    /// element is loaded, shown, enabled or given another view model.
    /// </summary>
    public static class AuthorizationSystem
    {
        /// <summary>
        /// Only Hide and Disable change the element. A Lock_ value fails both tests in
        /// VerifyAuthorizations, so switching to one undoes an earlier hide or disable made by this
        /// class.
        /// </summary>
        public enum AuthorizationBehaviors
        {
            Hide,
            Disable,
            Lock_Visible,
            Lock_Enabled
        }

        /// <summary>
        /// Defaults to null, meaning no check. When the ACL is cleared to empty,
        /// VerifyAuthorizations returns at once, leaving any earlier hide or disable in place.
        /// </summary>
        public static readonly DependencyProperty ACLProperty =
            DependencyProperty.RegisterAttached("ACL", typeof(string), typeof(AuthorizationSystem),
                new PropertyMetadata(null, OnACLChanged));

        /// <summary>
        /// Defaults to Hide, so an element given only an ACL is collapsed when the permission is
        /// missing.
        /// </summary>
        public static readonly DependencyProperty BehaviorProperty =
            DependencyProperty.RegisterAttached("Behavior", typeof(AuthorizationBehaviors), typeof(AuthorizationSystem),
                new PropertyMetadata(AuthorizationBehaviors.Hide, OnBehaviorChanged));

        /// <summary>
        /// Set only while this class has collapsed the element. It makes VerifyAuthorizations
        /// restore visibility once the permission is granted, and leaves alone elements hidden by
        /// their own settings.
        /// </summary>
        private static readonly DependencyProperty HiddenByACLProperty =
            DependencyProperty.RegisterAttached("HiddenByACL", typeof(bool), typeof(AuthorizationSystem), new PropertyMetadata(false));

        private static readonly DependencyProperty DisabledByACLProperty =
            DependencyProperty.RegisterAttached("DisabledByACL", typeof(bool), typeof(AuthorizationSystem), new PropertyMetadata(false));

        /// <summary>
        /// One checker serves every element. It is created once, when the class is first used.
        /// </summary>
        private static readonly PermissionChecker Checker = new PermissionChecker();

        public static string GetACL(DependencyObject obj)
        {
            return (string)obj.GetValue(ACLProperty);
        }

        public static void SetACL(DependencyObject obj, string value)
        {
            // Checks the target first, so setting ACL on a non-FrameworkElement throws before
            // anything is stored.
            ToFrameworkElement(obj);
            obj.SetValue(ACLProperty, value);
        }

        public static AuthorizationBehaviors GetBehavior(DependencyObject obj)
        {
            return (AuthorizationBehaviors)obj.GetValue(BehaviorProperty);
        }

        public static void SetBehavior(DependencyObject obj, AuthorizationBehaviors value)
        {
            ToFrameworkElement(obj);
            obj.SetValue(BehaviorProperty, value);
        }

        private static void OnACLChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = ToFrameworkElement(d);
            Initialize(element);
            VerifyAuthorizations(element);
        }

        private static void OnBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = ToFrameworkElement(d);
            Initialize(element);
            VerifyAuthorizations(element);
        }

        private static FrameworkElement ToFrameworkElement(DependencyObject obj)
        {
            var element = obj as FrameworkElement;
            if (element == null)
            {
                throw new InvalidOperationException("An ACL can be set only on a FrameworkElement.");
            }
            return element;
        }

        /// <summary>
        /// Follows the element's loading; while it is loaded, its changes too.
        /// </summary>
        private static void Initialize(FrameworkElement element)
        {
            // Removing before adding keeps exactly one subscription when both ACL and Behavior are
            // set, or either is set again.
            element.Loaded -= Control_Loaded;
            element.Unloaded -= Control_Unloaded;
            element.Loaded += Control_Loaded;
            element.Unloaded += Control_Unloaded;
            // For an element already loaded, Loaded has already passed, so the change
            // subscriptions are made here instead.
            if (element.IsLoaded)
            {
                AttachToControl(element);
            }
        }

        private static void AttachToControl(FrameworkElement element)
        {
            // Detaching first keeps a reload from adding a second handler of each kind.
            DeattachToControl(element);
            element.IsVisibleChanged += Control_IsVisibleChanged;
            element.IsEnabledChanged += Control_IsEnabledChanged;
            element.DataContextChanged += Control_DataContextChanged;
        }

        private static void DeattachToControl(FrameworkElement element)
        {
            element.IsVisibleChanged -= Control_IsVisibleChanged;
            element.IsEnabledChanged -= Control_IsEnabledChanged;
            element.DataContextChanged -= Control_DataContextChanged;
        }

        private static void Control_Loaded(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // Checks again on load because changes made while the element was unloaded were not
            // followed.
            AttachToControl(element);
            VerifyAuthorizations(element);
        }

        private static void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only the change handlers are dropped. Loaded and Unloaded stay attached so the
            // element is picked up again when it is reloaded.
            DeattachToControl((FrameworkElement)sender);
        }

        private static void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VerifyAuthorizations((FrameworkElement)sender);
        }

        private static void Control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VerifyAuthorizations((FrameworkElement)sender);
        }

        private static void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VerifyAuthorizations((FrameworkElement)sender);
        }

        /// <summary>
        /// Hides or disables the element when the user lacks its ACL, and gives back what an earlier check
        /// took away once the user has it (or the behaviour no longer asks for it).
        /// </summary>
        private static void VerifyAuthorizations(FrameworkElement element)
        {
            var page = element.DataContext as IPageViewModel;
            string acl = GetACL(element);
            // Without a page view model or an ACL the element is left as it is. For example, a
            // DataContext that is not an IPageViewModel causes no check.
            if (page == null || string.IsNullOrEmpty(acl))
            {
                return;
            }

            // Any missing link from view model to permissions skips the check, leaving earlier
            // changes in place until a later event finds the permissions.
            WKPermission permissions = page.EnvironmentVM?.GetUserInfo()?.User?.Permissions;
            if (permissions == null)
            {
                return;
            }

            // For example, not granted with Hide collapses the element. Granted, or not granted
            // with Disable, gives hide false, which undoes only a collapse this class made.
            bool granted = Checker.IsGranted(acl, permissions);
            AuthorizationBehaviors behavior = GetBehavior(element);

            bool hide = !granted && behavior == AuthorizationBehaviors.Hide;
            if (hide)
            {
                // Collapsing fires IsVisibleChanged, which reruns this method. That call reaches
                // the same answer and sets the same values, so the calls settle.
                element.SetValue(HiddenByACLProperty, true);
                // SetCurrentValue changes the effective value without replacing a binding or local
                // value on Visibility, so the element's own setting survives.
                element.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            }
            else if ((bool)element.GetValue(HiddenByACLProperty))
            {
                element.SetValue(HiddenByACLProperty, false);
                // Restores Visible rather than the value held before the collapse, so an element
                // that was Hidden before comes back Visible.
                element.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Visible);
            }

            bool disable = !granted && behavior == AuthorizationBehaviors.Disable;
            if (disable)
            {
                // Disabling fires IsEnabledChanged and reruns this check, which settles the same
                // way.
                element.SetValue(DisabledByACLProperty, true);
                element.SetCurrentValue(UIElement.IsEnabledProperty, false);
            }
            else if ((bool)element.GetValue(DisabledByACLProperty))
            {
                element.SetValue(DisabledByACLProperty, false);
                // Restores true rather than a saved value, so an element that was disabled by
                // other means before the check comes back enabled.
                element.SetCurrentValue(UIElement.IsEnabledProperty, true);
            }
        }
    }
}

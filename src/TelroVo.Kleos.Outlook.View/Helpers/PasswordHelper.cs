/*
 * Lets a PasswordBox's password be bound through the attached Password, which binds two-way by
 * default. A new Password value is written into the box. When Attach is true, the box's
 * PasswordChanged handler copies each typed change back into Password. The private IsUpdating flag
 * marks that copy-back, so the resulting Password change is not written into the box a second
 * time.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.Helpers
{
    /// <summary>
    /// Makes the password of a <see cref="PasswordBox"/> bindable: with <c>Attach</c> set, the attached
    /// <c>Password</c> and the box's password follow each other.
    /// </summary>
    public static class PasswordHelper
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordHelper),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(PasswordHelper),
                new PropertyMetadata(false, OnAttachChanged));

        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordHelper));

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            // Ignores elements other than PasswordBox. While IsUpdating is set, the value came
            // from the box itself and is already there.
            if (passwordBox == null || GetIsUpdating(passwordBox))
            {
                return;
            }

            passwordBox.PasswordChanged -= PasswordChanged;
            // The handler is removed while the box is written, so this write does not raise
            // PasswordChanged back into SetPassword. It is restored only when Attach is true, so
            // with Attach false, values still flow into the box but typing does not flow out.
            passwordBox.Password = (string)e.NewValue;
            if (GetAttach(passwordBox))
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void OnAttachChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            passwordBox.PasswordChanged -= PasswordChanged;
            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            // The flag covers only the SetPassword call, whose change callback runs synchronously
            // inside it.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}

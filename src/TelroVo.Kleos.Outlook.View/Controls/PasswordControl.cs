/*
 * A password is edited in a PasswordBox, and every change is copied into a clear-text TextBox and
 * into the two-way PasswordText property. OnApplyTemplate copies PasswordText into both boxes
 * once. After that only the password box feeds the others, and the clear box is a mirror. Mouse
 * handlers on the stack panel part swap which of the two boxes is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// A password box whose text shows in clear while the mouse is held down on the eye beside it.
    /// <see cref="PasswordText"/> follows what is typed.
    /// </summary>
    [TemplatePart(Name = PART_CLEAR_TEXT_BOX, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_PASSWORD_BOX, Type = typeof(PasswordBox))]
    [TemplatePart(Name = PART_STACK_PANEL, Type = typeof(StackPanel))]
    public class PasswordControl : Control
    {
        public static readonly DependencyProperty PasswordTextProperty =
            DependencyProperty.Register("PasswordText", typeof(string), typeof(PasswordControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private const string PART_CLEAR_TEXT_BOX = "PART_ClearTextBox";
        private const string PART_PASSWORD_BOX = "PART_PasswordBox";
        private const string PART_STACK_PANEL = "PART_StackPanel";

        private TextBox _clearTextBox;
        private PasswordBox _passwordBox;
        private StackPanel _stackPanel;

        static PasswordControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordControl), new FrameworkPropertyMetadata(typeof(PasswordControl)));
            // The control itself takes no focus and keeps tab order local, so Tab moves between
            // the boxes inside it rather than stopping on the wrapper.
            FocusableProperty.OverrideMetadata(typeof(PasswordControl), new FrameworkPropertyMetadata(false));
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(PasswordControl),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
        }

        public string PasswordText
        {
            get { return (string)GetValue(PasswordTextProperty); }
            set { SetValue(PasswordTextProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers on the parts of a previous template are removed before the new parts are
            // taken.
            if (_passwordBox != null)
            {
                _passwordBox.PasswordChanged -= _passwordBox_PasswordChanged;
            }
            if (_stackPanel != null)
            {
                _stackPanel.PreviewMouseDown -= HiddenPassword_MouseDown;
                _stackPanel.PreviewMouseUp -= ShowPassword_MouseUp;
                _stackPanel.MouseLeave -= ShowPassword_MouseUp;
            }

            _clearTextBox = GetTemplateChild(PART_CLEAR_TEXT_BOX) as TextBox;
            _passwordBox = GetTemplateChild(PART_PASSWORD_BOX) as PasswordBox;
            _stackPanel = GetTemplateChild(PART_STACK_PANEL) as StackPanel;

            if (_passwordBox != null)
            {
                // A null PasswordText becomes an empty string in both boxes. The box is filled
                // before PasswordChanged is hooked, so this first copy does not run the handler.
                _passwordBox.Password = PasswordText ?? string.Empty;
                _passwordBox.PasswordChanged += _passwordBox_PasswordChanged;
            }
            if (_clearTextBox != null)
            {
                _clearTextBox.Text = PasswordText ?? string.Empty;
            }
            if (_stackPanel != null)
            {
                // Preview events on the stack panel fire for any mouse button pressed anywhere
                // over it, before its children handle them.
                _stackPanel.PreviewMouseDown += HiddenPassword_MouseDown;
                _stackPanel.PreviewMouseUp += ShowPassword_MouseUp;
                // MouseLeave masks the password too, so dragging off the panel with the button
                // still held does not leave it in clear.
                _stackPanel.MouseLeave += ShowPassword_MouseUp;
            }
        }

        /// <summary>
        /// The mouse is released: the password is masked again.
        /// </summary>
        private void ShowPassword_MouseUp(object sender, MouseEventArgs e)
        {
            if (_passwordBox != null)
            {
                _passwordBox.Visibility = Visibility.Visible;
            }
            if (_clearTextBox != null)
            {
                // Hidden, not Collapsed, keeps the layout space of both boxes, so the field does
                // not move as they swap.
                _clearTextBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The mouse is held down on the eye: the password shows in clear.
        /// </summary>
        private void HiddenPassword_MouseDown(object sender, MouseEventArgs e)
        {
            if (_passwordBox != null)
            {
                _passwordBox.Visibility = Visibility.Hidden;
            }
            if (_clearTextBox != null)
            {
                _clearTextBox.Visibility = Visibility.Visible;
            }
        }

        private void _passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_passwordBox == null)
            {
                return;
            }
            if (_clearTextBox != null)
            {
                // Keeping the clear box in step means the text shown on mouse down is the current
                // password.
                _clearTextBox.Text = _passwordBox.Password;
            }
            // Every keystroke reaches PasswordText and, through its default two-way binding, the
            // bound source. No change callback is registered, so a later outside change to
            // PasswordText is not copied into the boxes.
            PasswordText = _passwordBox.Password;
        }
    }
}

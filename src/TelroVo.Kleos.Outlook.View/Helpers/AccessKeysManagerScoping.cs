/*
 * Adds two attached properties for the page's input handling. Setting IsEnabled subscribes the
 * element to access-key events, and on a text box also to key presses, and clearing it
 * unsubscribes both. Access keys pressed without Alt are then resolved inside the element. On a
 * text box, a key press is compared with NumberPadKeyDetection, and on a match its character is
 * written at the caret by hand instead of being left to the key's normal handling.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelroVo.Kleos.Outlook.View.Helpers
{
    /// <summary>
    /// <c>IsEnabled</c>: the access keys pressed without Alt inside the element stay inside it instead of
    /// reaching the buttons of the page. On a text box, <c>NumberPadKeyDetection</c> (the number of a
    /// <see cref="Key"/>) names a key whose character is typed into the box.
    /// </summary>
    public static class AccessKeysManagerScoping
    {
        /// <summary>
        /// Defaults to false. Each change runs HandleIsEnabledChanged, which keeps the
        /// subscriptions in line with the value.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(AccessKeysManagerScoping),
                new PropertyMetadata(false, HandleIsEnabledChanged));

        /// <summary>
        /// Holds a Key value as integer text. Only that one key is typed by hand, and null or text
        /// that is not a number disables the feature.
        /// </summary>
        public static readonly DependencyProperty NumberPadKeyDetectionProperty =
            DependencyProperty.RegisterAttached("NumberPadKeyDetection", typeof(string), typeof(AccessKeysManagerScoping),
                new PropertyMetadata(null));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static string GetNumberPadKeyDetection(DependencyObject obj)
        {
            return (string)obj.GetValue(NumberPadKeyDetectionProperty);
        }

        public static void SetNumberPadKeyDetection(DependencyObject obj, string value)
        {
            obj.SetValue(NumberPadKeyDetectionProperty, value);
        }

        /// <summary>
        /// Elements that cannot take input are ignored and never subscribed.
        /// </summary>
        private static void HandleIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is IInputElement))
            {
                return;
            }

            // Both handlers are removed first and added back only for true. Setting true twice
            // therefore subscribes once, and false always ends with neither handler.
            AccessKeyManager.RemoveAccessKeyPressedHandler(d, HandleScopedElementAccessKeyPressed);
            var textBox = d as TextBox;
            if (textBox != null)
            {
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
            }

            if ((bool)e.NewValue)
            {
                AccessKeyManager.AddAccessKeyPressedHandler(d, HandleScopedElementAccessKeyPressed);
                if (textBox != null)
                {
                    textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
                }
            }
        }

        private static void HandleScopedElementAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
            // Alt pressed means a real access-key gesture, which goes on to the page. The flag is
            // checked again so only enabled elements scope the key.
            if (!Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt) && GetIsEnabled((DependencyObject)sender))
            {
                // Setting the scope to the element keeps access-key matching inside it, and
                // marking the event handled stops it searching further.
                e.Scope = sender;
                e.Handled = true;
            }
        }

        private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (addChar(GetNumberPadKeyDetection(textBox), e.Key, textBox))
            {
                // The preview event is marked handled so the text box does not process the key as
                // well once addChar has typed it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Types the character of <paramref name="key"/> at the caret of <paramref name="textBox"/> when
        /// <paramref name="detection"/> is the number of that key.
        /// </summary>
        private static bool addChar(string detection, Key key, TextBox textBox)
        {
            int detectedKey;
            // The parsed number must equal the integer value of the pressed Key. Other keys and
            // missing settings return false and pass through.
            if (!int.TryParse(detection, NumberStyles.Integer, CultureInfo.InvariantCulture, out detectedKey) || detectedKey != (int)key)
            {
                return false;
            }

            string character = KeyCharacter(key);
            if (character == null)
            {
                return false;
            }

            int start = textBox.SelectionStart;
            // The selection is replaced, not just extended. For text "1234", selection start 1 and
            // length 2, typing "5" gives "14" and then "154". Assigning Text replaces the whole
            // content, so the caret is then placed just after the insert, at 2 in this example.
            textBox.Text = textBox.Text.Remove(start, textBox.SelectionLength).Insert(start, character);
            textBox.CaretIndex = start + character.Length;
            return true;
        }

        private static string KeyCharacter(Key key)
        {
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                // NumPad0 to NumPad9 are consecutive Key values, so the difference is the digit:
                // NumPad7 minus NumPad0 gives 7, written as "7".
                return (key - Key.NumPad0).ToString(CultureInfo.InvariantCulture);
            }
            switch (key)
            {
                case Key.Subtract:
                    return "-";
                case Key.Add:
                    return "+";
                case Key.Multiply:
                    return "*";
                case Key.Divide:
                    return "/";
                case Key.Decimal:
                    // The decimal key follows the current culture, giving "," where that culture
                    // uses a comma. This is why it is not a fixed character.
                    return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                default:
                    // Keys with no character here return null, so addChar leaves them to the text
                    // box.
                    return null;
            }
        }
    }
}

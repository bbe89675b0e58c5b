/*
 * Extends the WPF text box with named template parts that it shows, hides and recolors as its
 * state changes. After each template application it looks the parts up and hooks the delete
 * button. The handlers hooked in the constructor then recolor the delete image and border on mouse
 * and focus changes. They also call ElaborateUI whenever text, enablement or focus changes, so the
 * delete button and watermark follow the text. Every part is optional: each use is null-checked,
 * so a template lacking one only loses that behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// A text box with a watermark, a button that clears it, and a border that shows focus and mouse-over.
    /// </summary>
    [TemplatePart(Name = "deleteButton", Type = typeof(Button))]
    [TemplatePart(Name = "imageDeleteButton", Type = typeof(Image))]
    [TemplatePart(Name = "searchTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "Bd", Type = typeof(Border))]
    public class TextBoxControl : TextBox
    {
        public static readonly DependencyProperty WaterMarkTextProperty =
            DependencyProperty.Register("WaterMarkText", typeof(string), typeof(TextBoxControl), new PropertyMetadata(string.Empty));

        private Button deleteButton;
        private Image imageDeleteButton;
        private TextBlock searchTextBlock;
        private VectorImage image;
        private Border border;

        static TextBoxControl()
        {
            // Makes WPF apply the default style keyed by this type instead of the TextBox style,
            // so a template with the named parts can be supplied for it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxControl), new FrameworkPropertyMetadata(typeof(TextBoxControl)));
        }

        public TextBoxControl()
        {
            TextChanged += TextBoxControl_TextChanged;
            // IsEnabled changes are tracked because ElaborateUI hides the delete button while the
            // box is disabled.
            IsEnabledChanged += TextBoxControl_IsEnabledChanged;
            MouseEnter += SearchBoxMouseEnter;
            MouseLeave += SearchBoxMouseLeave;
            GotFocus += TextBoxEX_GotFocus;
            LostFocus += TextBoxEX_LostFocus;
        }

        public string WaterMarkText
        {
            get { return (string)GetValue(WaterMarkTextProperty); }
            set { SetValue(WaterMarkTextProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template can be applied more than once, so the handlers come off the previous
            // button before the new parts are fetched; otherwise the old button would keep calling
            // into this control.
            if (deleteButton != null)
            {
                deleteButton.Click -= DeleteButton_Click;
                deleteButton.MouseEnter -= DeleteButton_MouseEnter;
                deleteButton.MouseLeave -= DeleteButton_MouseLeave;
            }

            deleteButton = GetTemplateChild("deleteButton") as Button;
            imageDeleteButton = GetTemplateChild("imageDeleteButton") as Image;
            // Only a VectorImage has DefaultColor, so recoloring is skipped when the template's
            // image is another kind.
            image = imageDeleteButton as VectorImage;
            searchTextBlock = GetTemplateChild("searchTextBlock") as TextBlock;
            border = GetTemplateChild("Bd") as Border;

            if (deleteButton != null)
            {
                deleteButton.Click += DeleteButton_Click;
                deleteButton.MouseEnter += DeleteButton_MouseEnter;
                deleteButton.MouseLeave += DeleteButton_MouseLeave;
            }
            if (image != null)
            {
                // Starts both in the resting LightGray; the mouse and focus handlers change it
                // from here on.
                image.DefaultColor = Brushes.LightGray;
            }
            if (border != null)
            {
                border.BorderBrush = Brushes.LightGray;
            }

            // Brings the button and watermark in line with whatever Text already holds when the
            // template arrives.
            ElaborateUI();
        }

        private void TextBoxControl_TextChanged(object sender, TextChangedEventArgs e)
        {
            ElaborateUI();
        }

        private void TextBoxControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ElaborateUI();
        }

        private void SearchBoxMouseEnter(object sender, MouseEventArgs e)
        {
            // Each handler simply overwrites both colors, so whichever mouse or focus event ran
            // last decides them.
            SetColors(Brushes.Gray);
        }

        private void SearchBoxMouseLeave(object sender, MouseEventArgs e)
        {
            SetColors(Brushes.LightGray);
        }

        private void TextBoxEX_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus uses whatever brush FocusBrushes.Find gives for this control.
            SetColors(FocusBrushes.Find(this));
            ElaborateUI();
        }

        private void TextBoxEX_LostFocus(object sender, RoutedEventArgs e)
        {
            SetColors(Brushes.LightGray);
            ElaborateUI();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Text = string.Empty;
            ElaborateUI();
        }

        private void DeleteButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so the leave handler must set
            // it back to null.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void DeleteButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void SetColors(Brush brush)
        {
            if (image != null)
            {
                image.DefaultColor = brush;
            }
            if (border != null)
            {
                border.BorderBrush = brush;
            }
        }

        private void ElaborateUI()
        {
            bool isEmpty = string.IsNullOrEmpty(Text);
            if (deleteButton != null)
            {
                // Visible only with text, enabled and editable; e.g. a read-only box holding "abc"
                // shows neither button nor watermark.
                deleteButton.Visibility = !isEmpty && IsEnabled && !IsReadOnly ? Visibility.Visible : Visibility.Collapsed;
            }
            if (searchTextBlock != null)
            {
                // The watermark shows exactly while Text is null or empty, whatever the focus.
                searchTextBlock.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}

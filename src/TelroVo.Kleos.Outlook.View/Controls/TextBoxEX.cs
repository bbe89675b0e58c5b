/*
 * Turns the WPF text box into a search field whose template parts follow its text. While it is
 * empty, the watermark text block and the magnifying glass show. Once it has text, the delete
 * button shows unless the box is read-only. OnApplyTemplate finds the parts by name and hooks the
 * button. Text changes, focus changes and the button's click all end in ElaborateUI, and focus
 * changes also recolor the delete image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// A search box: a watermark and a magnifying glass while it is empty, a button that clears it
    /// once it has text.
    /// </summary>
    [TemplatePart(Name = "deleteButton", Type = typeof(Button))]
    [TemplatePart(Name = "imageDeleteButton", Type = typeof(Image))]
    [TemplatePart(Name = "magnifyingGlass", Type = typeof(Image))]
    [TemplatePart(Name = "searchTextBlock", Type = typeof(TextBlock))]
    public class TextBoxEX : TextBox
    {
        public static readonly DependencyProperty WaterMarkTextProperty =
            DependencyProperty.Register("WaterMarkText", typeof(string), typeof(TextBoxEX), new PropertyMetadata(string.Empty));

        private Button deleteButton;
        private Image imageDeleteButton;
        private Image magnifyingGlass;
        private TextBlock searchTextBlock;
        private VectorImage image;

        static TextBoxEX()
        {
            // Makes WPF apply the default style keyed by this type rather than the TextBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxEX), new FrameworkPropertyMetadata(typeof(TextBoxEX)));
        }

        public TextBoxEX()
        {
            TextChanged += TextBoxEX_TextChanged;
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

            // On a repeated template application the old button is unhooked first, so it stops
            // clearing this box.
            if (deleteButton != null)
            {
                deleteButton.Click -= DeleteButton_Click;
            }

            deleteButton = GetTemplateChild("deleteButton") as Button;
            imageDeleteButton = GetTemplateChild("imageDeleteButton") as Image;
            // Only a VectorImage has DefaultColor; any other image is left uncolored.
            image = imageDeleteButton as VectorImage;
            magnifyingGlass = GetTemplateChild("magnifyingGlass") as Image;
            searchTextBlock = GetTemplateChild("searchTextBlock") as TextBlock;

            if (deleteButton != null)
            {
                deleteButton.Click += DeleteButton_Click;
            }
            if (image != null)
            {
                image.DefaultColor = Brushes.LightGray;
            }

            ElaborateUI();
        }

        private void TextBoxEX_TextChanged(object sender, TextChangedEventArgs e)
        {
            ElaborateUI();
        }

        private void TextBoxEX_GotFocus(object sender, RoutedEventArgs e)
        {
            if (image != null)
            {
                // The focus color is whatever FocusBrushes.Find gives for this control; losing
                // focus returns to LightGray.
                image.DefaultColor = FocusBrushes.Find(this);
            }
            ElaborateUI();
        }

        private void TextBoxEX_LostFocus(object sender, RoutedEventArgs e)
        {
            if (image != null)
            {
                image.DefaultColor = Brushes.LightGray;
            }
            ElaborateUI();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Text = string.Empty;
            ElaborateUI();
        }

        private void ElaborateUI()
        {
            bool isEmpty = string.IsNullOrEmpty(Text);
            if (deleteButton != null)
            {
                // Depends on the text and IsReadOnly only, not on IsEnabled; e.g. "abc" in an
                // editable box shows the button and hides the watermark and glass.
                deleteButton.Visibility = !isEmpty && !IsReadOnly ? Visibility.Visible : Visibility.Collapsed;
            }
            if (searchTextBlock != null)
            {
                searchTextBlock.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
            }
            // The glass and the watermark share one condition, so they appear and disappear
            // together.
            if (magnifyingGlass != null)
            {
                magnifyingGlass.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}

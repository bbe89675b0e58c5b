/*
 * Extends ComboBox with a delete button, a border and the editable text box, all found in its
 * template by name. ElaborateUI shows the delete button only when the box is not read-only and has
 * text. It is rerun on template apply, load, selection change, key release and clearing. Focus
 * handlers swap the border brush, and mouse handlers tint the button image. The editable box's
 * selection handler keeps the caret from jumping when the drop-down opens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// A combo box with a button that clears its text, and a border that shows focus and mouse-over.
    /// </summary>
    [TemplatePart(Name = DELETE_BUTTON, Type = typeof(Button))]
    [TemplatePart(Name = IMAGE_DELETE_BUTTON, Type = typeof(Image))]
    [TemplatePart(Name = BORDER, Type = typeof(Border))]
    [TemplatePart(Name = EDITABLE_TEXT_BOX, Type = typeof(TextBox))]
    public class ComboBoxControl : ComboBox
    {
        private const string DELETE_BUTTON = "deleteButton";
        private const string IMAGE_DELETE_BUTTON = "imageDeleteButton";
        private const string BORDER = "Bd";
        private const string EDITABLE_TEXT_BOX = "PART_EditableTextBox";

        /// <summary>
        /// Template parts, fetched again on each OnApplyTemplate. Each is null when the template
        /// lacks it, and every use checks for that.
        /// </summary>
        private Border border;
        private Button deleteButton;
        private Image imageDeleteButton;
        /// <summary>
        /// The delete image, when it is a VectorImage. Only then can its colours be set.
        /// </summary>
        private VectorImage image;
        private TextBox PART_EditableTextBox;
        /// <summary>
        /// Last caret index seen while nothing was selected or the drop-down was closed. It is
        /// restored when opening the drop-down selects the text.
        /// </summary>
        private int caretPosition;

        static ComboBoxControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxControl), new FrameworkPropertyMetadata(typeof(ComboBoxControl)));
        }

        public ComboBoxControl()
        {
            // These handlers sit on the control's own events and are attached once per instance.
            // Template-part handlers, by contrast, move with each template.
            SelectionChanged += ComboBoxControl_SelectionChanged;
            KeyUp += ComboBoxControl_KeyUp;
            MouseEnter += SearchBoxMouseEnter;
            MouseLeave += SearchBoxMouseLeave;
            GotFocus += ComboBoxEX_GotFocus;
            LostFocus += ComboBoxEX_LostFocus;
            Loaded += ComboBoxEX_Loaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers come off the old parts before the new ones are fetched, so a reapplied
            // template neither leaves old parts wired nor doubles the handlers on new ones.
            if (deleteButton != null)
            {
                deleteButton.Click -= DeleteButton_Click;
                deleteButton.MouseEnter -= DeleteButton_MouseEnter;
                deleteButton.MouseLeave -= DeleteButton_MouseLeave;
            }
            if (PART_EditableTextBox != null)
            {
                PART_EditableTextBox.SelectionChanged -= OnDropSelectionChanged;
            }

            deleteButton = GetTemplateChild(DELETE_BUTTON) as Button;
            imageDeleteButton = GetTemplateChild(IMAGE_DELETE_BUTTON) as Image;
            image = imageDeleteButton as VectorImage;
            border = GetTemplateChild(BORDER) as Border;
            PART_EditableTextBox = GetTemplateChild(EDITABLE_TEXT_BOX) as TextBox;

            if (deleteButton != null)
            {
                deleteButton.Click += DeleteButton_Click;
                deleteButton.MouseEnter += DeleteButton_MouseEnter;
                deleteButton.MouseLeave += DeleteButton_MouseLeave;
            }
            if (image != null)
            {
                // Both colours start light gray. The mouse handlers below switch DefaultColor to
                // gray while the pointer is anywhere over the control.
                image.DefaultColor = Brushes.LightGray;
                image.MouseEnterColor = Brushes.LightGray;
            }
            if (border != null)
            {
                border.BorderBrush = Brushes.LightGray;
            }
            if (PART_EditableTextBox != null)
            {
                PART_EditableTextBox.SelectionChanged += OnDropSelectionChanged;
            }

            ElaborateUI();
        }

        /// <summary>
        /// Opening the drop-down selects the whole text of the editable box: the caret goes back where it was.
        /// </summary>
        private void OnDropSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Prefers the template's text box and falls back to the sender only when no part was
            // found.
            TextBox textBox = PART_EditableTextBox ?? sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // For example, with the caret at 3, opening the drop-down selects all 8 characters,
            // and setting the caret back to 3 clears that selection. Otherwise the current index
            // is remembered.
            if (textBox.SelectionLength > 0 && IsDropDownOpen)
            {
                textBox.CaretIndex = caretPosition;
            }
            else
            {
                caretPosition = textBox.CaretIndex;
            }
        }

        private void ComboBoxControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ElaborateUI();
        }

        private void ComboBoxControl_KeyUp(object sender, KeyEventArgs e)
        {
            ElaborateUI();
        }

        private void SearchBoxMouseEnter(object sender, MouseEventArgs e)
        {
            if (image != null)
            {
                image.DefaultColor = Brushes.Gray;
            }
        }

        private void SearchBoxMouseLeave(object sender, MouseEventArgs e)
        {
            if (image != null)
            {
                image.DefaultColor = Brushes.LightGray;
            }
        }

        private void ComboBoxEX_GotFocus(object sender, RoutedEventArgs e)
        {
            if (border != null)
            {
                // The focus brush comes from FocusBrushes for this control. Losing focus returns
                // the border to light gray.
                border.BorderBrush = FocusBrushes.Find(this);
            }
        }

        private void ComboBoxEX_LostFocus(object sender, RoutedEventArgs e)
        {
            if (border != null)
            {
                border.BorderBrush = Brushes.LightGray;
            }
        }

        private void ComboBoxEX_Loaded(object sender, RoutedEventArgs e)
        {
            ElaborateUI();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // With Text now empty, ElaborateUI hides the delete button at once instead of waiting
            // for the next key or selection event.
            Text = string.Empty;
            ElaborateUI();
        }

        private void DeleteButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so the hand shows everywhere
            // until MouseLeave sets it back to null.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void DeleteButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void ElaborateUI()
        {
            if (deleteButton != null)
            {
                // For example: read-only with text, hidden; editable with "ab", visible; editable
                // and empty, hidden.
                deleteButton.Visibility = !IsReadOnly && !string.IsNullOrEmpty(Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}

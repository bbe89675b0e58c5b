/*
 * A search box, a filter popup and a folder button are wrapped in one templated control.
 * TextSearch and the text box part copy text to each other. Typing sets the property with
 * SetCurrentValue, and a new property value is written into the box only when it differs, which
 * ends the round trip. The two visibility properties drive the buttons and the text box's column
 * span through ApplyButtonsVisibility, and FilterDataSource sets the read-only ListBoxHasItems
 * flag. The filter button opens the popup, a mouse wheel over the control closes it, and the
 * folder button raises the bubbling Click event.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// A search box with a filter button, which opens a popup over <see cref="FilterDataSource"/>, and a
    /// folder button, which raises <see cref="Click"/>.
    /// </summary>
    [TemplatePart(Name = PART_SEARCH_TEXT_BOX, Type = typeof(TextBoxEX))]
    [TemplatePart(Name = PART_FILTER_BUTTON, Type = typeof(Button))]
    [TemplatePart(Name = PART_FOLDER_BUTTON, Type = typeof(Button))]
    [TemplatePart(Name = PART_POPUP, Type = typeof(Popup))]
    public class SearchControl : Control
    {
        /// <summary>
        /// Binds two-way by default, so typed text reaches the bound source. OnTextSearchChanged
        /// carries changes from the source into the box.
        /// </summary>
        public static readonly DependencyProperty TextSearchProperty =
            DependencyProperty.Register("TextSearch", typeof(string), typeof(SearchControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextSearchChanged));

        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(SearchControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty imageSearchProperty =
            DependencyProperty.Register("ImageSearch", typeof(ImageSource), typeof(SearchControl), new PropertyMetadata(null));

        public static readonly DependencyProperty VisibilityButtonProperty =
            DependencyProperty.Register("VisibilityButton", typeof(Visibility), typeof(SearchControl),
                new PropertyMetadata(Visibility.Visible, OnButtonsVisibilityChanged));

        /// <summary>
        /// The filter button starts visible and the folder button collapsed. A change to either
        /// property runs ApplyButtonsVisibility.
        /// </summary>
        public static readonly DependencyProperty VisibilityButtonFolderProperty =
            DependencyProperty.Register("VisibilityButtonFolder", typeof(Visibility), typeof(SearchControl),
                new PropertyMetadata(Visibility.Collapsed, OnButtonsVisibilityChanged));

        public static readonly DependencyProperty FilterDataSourceProperty =
            DependencyProperty.Register("FilterDataSource", typeof(IEnumerable), typeof(SearchControl),
                new PropertyMetadata(null, OnFilterDataSourceChanged));

        /// <summary>
        /// The key is private, so only this class can set ListBoxHasItems; outside code and
        /// bindings can only read it.
        /// </summary>
        private static readonly DependencyPropertyKey ListBoxHasItemsPropertyKey =
            DependencyProperty.RegisterReadOnly("ListBoxHasItems", typeof(bool), typeof(SearchControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ListBoxHasItemsProperty = ListBoxHasItemsPropertyKey.DependencyProperty;

        /// <summary>
        /// The event bubbles from this control, so a parent can listen for the folder button of any
        /// search box inside it.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchControl));

        /// <summary>
        /// The template must use these exact names. A part with another name or type is not found,
        /// and the feature that needs it does nothing.
        /// </summary>
        private const string PART_SEARCH_TEXT_BOX = "SearchTextBox";
        private const string PART_FILTER_BUTTON = "FilterButton";
        private const string PART_FOLDER_BUTTON = "FolderButton";
        private const string PART_POPUP = "pUpExtention";

        private TextBoxEX _textBoxEX;
        private Button _filterButton;
        private Button _folderButton;
        private Popup _popUp;

        static SearchControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchControl), new FrameworkPropertyMetadata(typeof(SearchControl)));
        }

        public SearchControl()
        {
            // The popup stays where it opened: scrolling the page under it closes it.
            PreviewMouseWheel += MouseWheelEvent;
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public string TextSearch
        {
            get { return (string)GetValue(TextSearchProperty); }
            set { SetValue(TextSearchProperty, value); }
        }

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        public ImageSource ImageSearch
        {
            get { return (ImageSource)GetValue(imageSearchProperty); }
            set { SetValue(imageSearchProperty, value); }
        }

        public Visibility VisibilityButton
        {
            get { return (Visibility)GetValue(VisibilityButtonProperty); }
            set { SetValue(VisibilityButtonProperty, value); }
        }

        public Visibility VisibilityButtonFolder
        {
            get { return (Visibility)GetValue(VisibilityButtonFolderProperty); }
            set { SetValue(VisibilityButtonFolderProperty, value); }
        }

        /// <summary>
        /// The filters the popup lists.
        /// </summary>
        public IEnumerable FilterDataSource
        {
            get { return (IEnumerable)GetValue(FilterDataSourceProperty); }
            set { SetValue(FilterDataSourceProperty, value); }
        }

        public bool ListBoxHasItems
        {
            get { return (bool)GetValue(ListBoxHasItemsProperty); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaching from the parts of a previous template keeps a replaced template from still
            // feeding this control.
            if (_textBoxEX != null)
            {
                _textBoxEX.TextChanged -= _textBoxEX_TextChanged;
            }
            if (_filterButton != null)
            {
                _filterButton.Click -= FilterButton_Click;
            }
            if (_folderButton != null)
            {
                _folderButton.Click -= OnClick;
            }

            _textBoxEX = GetTemplateChild(PART_SEARCH_TEXT_BOX) as TextBoxEX;
            _filterButton = GetTemplateChild(PART_FILTER_BUTTON) as Button;
            _folderButton = GetTemplateChild(PART_FOLDER_BUTTON) as Button;
            _popUp = GetTemplateChild(PART_POPUP) as Popup;

            if (_textBoxEX != null)
            {
                // The text is copied before TextChanged is hooked, so this first copy does not
                // write back to TextSearch.
                _textBoxEX.Text = TextSearch;
                _textBoxEX.TextChanged += _textBoxEX_TextChanged;
            }
            if (_filterButton != null)
            {
                _filterButton.Click += FilterButton_Click;
            }
            if (_folderButton != null)
            {
                _folderButton.Click += OnClick;
            }

            // The visibility callbacks found no parts before the template existed, so the current
            // values are applied here.
            ApplyButtonsVisibility();
        }

        private static void OnTextSearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SearchControl)d;
            var text = (string)e.NewValue;
            // The comparison ends the round trip. Typing runs _textBoxEX_TextChanged, which sets
            // TextSearch, and this callback then finds the same text and stops. Before the
            // template is applied, the value exists only in the property.
            if (control._textBoxEX != null && control._textBoxEX.Text != text)
            {
                control._textBoxEX.Text = text;
            }
        }

        private static void OnButtonsVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SearchControl)d).ApplyButtonsVisibility();
        }

        private static void OnFilterDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var items = (IEnumerable)e.NewValue;
            // The collection is read once, when a new one is assigned, and Any looks at the first
            // item only. Items added later to the same collection do not change the flag.
            d.SetValue(ListBoxHasItemsPropertyKey, items != null && items.Cast<object>().Any());
        }

        /// <summary>
        /// Without the filter button the text box takes its column too.
        /// </summary>
        private void ApplyButtonsVisibility()
        {
            if (_filterButton != null)
            {
                _filterButton.Visibility = VisibilityButton;
            }
            if (_folderButton != null)
            {
                _folderButton.Visibility = VisibilityButtonFolder;
            }
            if (_textBoxEX != null)
            {
                // Only Collapsed widens the text box to two columns. A Hidden filter button still
                // holds its column, so the box keeps one. The folder button has no effect on the
                // span.
                Grid.SetColumnSpan(_textBoxEX, VisibilityButton == Visibility.Collapsed ? 2 : 1);
            }
        }

        private void _textBoxEX_TextChanged(object sender, TextChangedEventArgs e)
        {
            // SetCurrentValue changes the value without replacing a binding set on TextSearch.
            SetCurrentValue(TextSearchProperty, ((TextBox)sender).Text);
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            if (_popUp != null)
            {
                // Only the wheel handler of this class closes the popup again.
                _popUp.IsOpen = true;
            }
        }

        /// <summary>
        /// The new modifier is needed because UIElement already has a static member named
        /// MouseWheelEvent, which this private method hides inside the class. The event is not
        /// marked handled, so the page still scrolls.
        /// </summary>
        private new void MouseWheelEvent(object sender, MouseWheelEventArgs e)
        {
            if (_popUp != null)
            {
                _popUp.IsOpen = false;
            }
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // The control itself is the source, so handlers see the search box rather than the
            // inner button.
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}

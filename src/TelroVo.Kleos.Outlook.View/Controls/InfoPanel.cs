/*
 * An icon, a header and a description are shown from the Status, Header and Description
 * properties. OnApplyTemplate finds the named parts and applies the current values, and later
 * changes reach the parts through each property's callback. Each Manage method does nothing while
 * its part is missing, so values set before the template exists are applied when it arrives.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using TelroVo.Kleos.Outlook.View.Converters;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// A panel with an icon for its <see cref="Status"/>, a header and a description; an empty header or
    /// description takes no room.
    /// </summary>
    [TemplatePart(Name = PART_ICON, Type = typeof(Image))]
    [TemplatePart(Name = PART_HEADER, Type = typeof(TextBlock))]
    [TemplatePart(Name = PART_DESCR, Type = typeof(TextBlock))]
    public class InfoPanel : Control
    {
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.Register("Context", typeof(InfoPanelContextEnum), typeof(InfoPanel),
                new PropertyMetadata(InfoPanelContextEnum.Message));

        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(InfoPanelStateEnum), typeof(InfoPanel),
                new PropertyMetadata(InfoPanelStateEnum.Info, OnStatusChanged));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(InfoPanel),
                new PropertyMetadata(string.Empty, OnHeaderChanged));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(InfoPanel),
                new PropertyMetadata(string.Empty, OnDescriptionChanged));

        private const string PART_ICON = "PART_Icon";
        private const string PART_HEADER = "PART_Header";
        private const string PART_DESCR = "PART_Descr";

        /// <summary>
        /// One converter instance serves every panel; it maps a status to the string used as the
        /// icon's ImagePath.
        /// </summary>
        private static readonly InfoPanelStateConverter StateToIcon = new InfoPanelStateConverter();

        /// <summary>
        /// Stays null when the icon part is missing or is not a VectorImage, and then ManageIcon
        /// leaves the icon alone.
        /// </summary>
        private VectorImage iconPanel;
        private TextBlock tbHeader;
        private TextBlock tbDescr;

        static InfoPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoPanel), new FrameworkPropertyMetadata(typeof(InfoPanel)));
        }

        public InfoPanel()
        {
            // Draws edges on whole device pixels, so borders and the icon stay sharp.
            SnapsToDevicePixels = true;
        }

        public InfoPanelContextEnum Context
        {
            get { return (InfoPanelContextEnum)GetValue(ContextProperty); }
            set { SetValue(ContextProperty, value); }
        }

        public InfoPanelStateEnum Status
        {
            get { return (InfoPanelStateEnum)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            iconPanel = GetTemplateChild(PART_ICON) as VectorImage;
            tbHeader = GetTemplateChild(PART_HEADER) as TextBlock;
            tbDescr = GetTemplateChild(PART_DESCR) as TextBlock;

            // The callbacks may have run before the parts existed and found nothing to update, so
            // the current values are applied once here.
            ManageIcon();
            ManageHeaderVisibility(Header);
            ManageDescriptionVisibility(Description);
        }

        private static void OnStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoPanel)d).ManageIcon();
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoPanel)d).ManageHeaderVisibility((string)e.NewValue);
        }

        private static void OnDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoPanel)d).ManageDescriptionVisibility((string)e.NewValue);
        }

        private void ManageIcon()
        {
            if (iconPanel == null)
            {
                return;
            }

            // Convert is called directly with the current culture, and its result is cast to
            // string.
            var path = (string)StateToIcon.Convert(Status, typeof(string), null, CultureInfo.CurrentCulture);
            iconPanel.ImagePath = path;
            // A status whose path is null or empty collapses the icon, so it takes no room.
            iconPanel.Visibility = string.IsNullOrEmpty(path) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ManageHeaderVisibility(string header)
        {
            if (tbHeader != null)
            {
                // Only null or empty collapses the header; a header made of spaces stays visible
                // and takes a line.
                tbHeader.Visibility = string.IsNullOrEmpty(header) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void ManageDescriptionVisibility(string description)
        {
            if (tbDescr != null)
            {
                // Same rule as the header: null or empty collapses, and anything else shows.
                tbDescr.Visibility = string.IsNullOrEmpty(description) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}

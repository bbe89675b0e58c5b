/*
 * A lookless control whose template supplies the exit button and the name text. OnApplyTemplate
 * finds both by name and binds the text to NameFolder. It also turns the button's Click into the
 * bubbling ClickExit routed event, raised from the chip, so handlers further up the tree can tell
 * which chip was closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// A chip that shows a folder name with a button to take it away (<see cref="ClickExit"/>).
    /// </summary>
    [TemplatePart(Name = PART_BUTTON_EXIT, Type = typeof(Button))]
    [TemplatePart(Name = PART_FOLDER_NAME, Type = typeof(TextBlock))]
    public class ChipFolder : Control
    {
        public static readonly DependencyProperty NameFolderProperty =
            DependencyProperty.Register("NameFolder", typeof(string), typeof(ChipFolder), new PropertyMetadata(string.Empty));

        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("ClickExit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChipFolder));

        private const string PART_BUTTON_EXIT = "PART_ButtonExit";
        private const string PART_FOLDER_NAME = "PART_FolderName";

        private Button _buttonExit;
        private TextBlock _folderName;

        /// <summary>
        /// Points the default style key at this type, so the template comes from a style keyed to
        /// ChipFolder, such as one in the assembly's theme dictionary.
        /// </summary>
        static ChipFolder()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChipFolder), new FrameworkPropertyMetadata(typeof(ChipFolder)));
        }

        public event RoutedEventHandler ClickExit
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public string NameFolder
        {
            get { return (string)GetValue(NameFolderProperty); }
            set { SetValue(NameFolderProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhooking the old button first keeps a template applied twice from raising ClickExit
            // twice per click.
            if (_buttonExit != null)
            {
                _buttonExit.Click -= OnClickExit;
            }

            _buttonExit = GetTemplateChild(PART_BUTTON_EXIT) as Button;
            _folderName = GetTemplateChild(PART_FOLDER_NAME) as TextBlock;

            // Either part may be missing from a template. The chip then has no working exit
            // button, or shows no name, without throwing.
            if (_buttonExit != null)
            {
                _buttonExit.Click += OnClickExit;
            }
            if (_folderName != null)
            {
                _folderName.SetBinding(TextBlock.TextProperty, new Binding(nameof(NameFolder)) { Source = this });
            }
        }

        private void OnClickExit(object sender, RoutedEventArgs e)
        {
            RaiseClickEvent();
        }

        private void RaiseClickEvent()
        {
            // The chip itself is the source, so a parent handler can read e.Source to find which
            // chip raised the event.
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}

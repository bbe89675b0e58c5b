/*
 * Supplies Outlook's ribbon callbacks. GetCustomUI hands each Outlook ribbon the custom UI XML
 * embedded under ResourcePrefix, and Outlook then calls the other public methods by the names that
 * XML gives. The visibility callbacks decide from the control's context, an Explorer or an
 * Inspector, whether the selected or open item is a mail and whether it was sent. The toggle reads
 * and sets the task pane that ThisAddIn finds for the same context.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// The add-in's ribbon: Outlook asks it for the custom UI of each of its ribbons and calls back, by name,
    /// the methods that custom UI names. The Kleos toggle button shows and hides the window's task pane; the
    /// Kleos group is shown only where the window's mail can be filed.
    /// </summary>
    [ComVisible(true)]
    public class KleosOutlookRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// The custom UI XML must use these ids for the group and the toggle button;
        /// OutlookExplorer and OutlookInspector raise invalidations with these values.
        /// </summary>
        internal const string KleosGroupId = "KleosGroup";
        internal const string KleosButtonId = "KleosButton";

        /// <summary>
        /// Resource names are this prefix plus the XML file name, matched by ResourceHelper without
        /// regard to case; a missing resource makes GetCustomUI return null.
        /// </summary>
        private const string ResourcePrefix = "TelroVo.Core.KleosOutlookAddIn.FluentUI.";
        private const string ImageResource = "TelroVo.Core.KleosOutlookAddIn.Resources.Kleos.png";
        private const string Caption = "Kleos Add-in";

        /// <summary>
        /// GetContent returns this menu XML for a dynamic menu; its onAction and getTitle
        /// attributes name callbacks that Outlook looks up on this class by name.
        /// </summary>
        private const string DynamicMenu =
            "<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">" +
            "<button id=\"button1\" label=\"Insert Text\" onAction=\"OnAction\" imageMso=\"SignatureLineInsert\"/>" +
            "<menuSeparator id=\"menusep1\" getTitle=\"GetTitle\"/>" +
            "<button id=\"button2\" label=\"Insert More Text\" onAction=\"OnAction\" imageMso=\"FileDocumentInspect\"/>" +
            "</menu>";

        private IRibbonUI ribbon;

        public string GetCustomUI(string ribbonID)
        {
            // Only these four ribbon ids get custom UI; any other id gets an empty string.
            switch (ribbonID)
            {
                case "Microsoft.Outlook.Explorer":
                    return ResourceHelper.GetResourceText(ResourcePrefix + "Explorer.xml");
                case "Microsoft.Outlook.Mail.Read":
                    return ResourceHelper.GetResourceText(ResourcePrefix + "ReadMail.xml");
                case "Microsoft.Outlook.Mail.Compose":
                    return ResourceHelper.GetResourceText(ResourcePrefix + "MailCompose.xml");
                case "Microsoft.Mso.IMLayerUI":
                    return ResourceHelper.GetResourceText(ResourcePrefix + "ContactCard.xml");
                default:
                    return string.Empty;
            }
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            // ribbon holds the most recently loaded ribbon of this instance, while
            // ThisAddIn._ribbon keeps the first one.
            ribbon = ribbonUI;

            // The explorer's ribbon loads first; the add-in invalidates the controls through it.
            if (ThisAddIn._ribbon == null)
            {
                ThisAddIn._ribbon = ribbonUI;
            }
        }

        public object Kleos_Get_Image(IRibbonControl control)
        {
            using (var stream = typeof(KleosOutlookRibbon).Assembly.GetManifestResourceStream(ImageResource))
            {
                // A new Bitmap is built from the embedded PNG on each call.
                return new Bitmap(stream);
            }
        }

        public object GetCurrentUserImage(IRibbonControl control)
        {
            return Kleos_Get_Image(control);
        }

        public bool MyTab_GetVisible(IRibbonControl control)
        {
            // In an explorer the group is visible only when exactly one item is selected and it is
            // a sent mail (Selection is indexed from 1). In an inspector it is visible when the
            // open item is a sent mail. Any other context shows it.
            switch (control.Context)
            {
                case Explorer explorer:
                    var selection = explorer.Selection;
                    return selection.Count == 1 && selection[1] is MailItem selected && selected.Sent;
                case Inspector inspector:
                    return inspector.CurrentItem is MailItem mail && mail.Sent;
                default:
                    return true;
            }
        }

        public bool MyNewMailTabInspector_GetVisible(IRibbonControl control)
        {
            // Any context other than an inspector shows it; in an inspector, any mail does, sent
            // or not.
            return !(control.Context is Inspector inspector) || inspector.CurrentItem is MailItem;
        }

        public bool MyTabInspector_GetVisible(IRibbonControl control)
        {
            // Uses the same test as the inspector case of MyTab_GetVisible, but an explorer
            // context shows it too.
            return !(control.Context is Inspector inspector) || inspector.CurrentItem is MailItem mail && mail.Sent;
        }

        public bool MyBackstageTab_GetVisible(IRibbonControl control)
        {
            return control.Context is Explorer;
        }

        public string GetContent(IRibbonControl control)
        {
            return DynamicMenu;
        }

        public bool GetTaskPaneVisibility(IRibbonControl control)
        {
            // The button shows as unpressed when no task pane is found for the context.
            return GetTaskPaneByContext(control.Context)?.Visible ?? false;
        }

        public void OnMyToggleClick(IRibbonControl control, bool isPressed)
        {
            var taskPane = GetTaskPaneByContext(control.Context);
            if (taskPane != null)
            {
                // The button's pressed state becomes the pane's visibility; with no pane, the
                // click does nothing.
                taskPane.Visible = isPressed;
            }
        }

        public void OnMyButtonClick(IRibbonControl control)
        {
            AttachmentSelection attachments = null;
            switch (control.Context)
            {
                case Explorer explorer:
                    attachments = explorer.AttachmentSelection;
                    break;
                case Inspector inspector:
                    attachments = inspector.AttachmentSelection;
                    break;
            }

            // Contexts other than an explorer or an inspector leave attachments null, which shows
            // the same message as an empty selection; otherwise each display name goes on its own
            // line.
            var names = attachments == null || attachments.Count == 0
                ? new string[0]
                : attachments.Cast<Attachment>().Select(a => a.DisplayName).ToArray();
            MessageBox.Show(names.Length == 0 ? "No attachment selected." : string.Join(Environment.NewLine, names), Caption);
        }

        private static CustomTaskPane GetTaskPaneByContext(object context)
        {
            // FindOutlookExplorer is asked first, then FindOutlookInspector; the result is null
            // when neither yields a task pane.
            return ThisAddIn.FindOutlookExplorer(context)?.TaskPane ?? ThisAddIn.FindOutlookInspector(context)?.TaskPane;
        }
    }
}

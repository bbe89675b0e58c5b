using System.Windows.Forms;
using System.Windows.Forms.Integration;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;
using TelroVo.Kleos.Outlook.View.Shells;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// The shell's page, a WPF control, in the WinForms host that an Outlook task pane holds. Kept apart from
    /// ThisAddIn so that nothing else of the add-in needs WPF to load.
    /// </summary>
    internal static class ShellHost
    {
        internal static Control Create(IShellViewModel shell)
        {
            var page = new Shell { DataContext = shell };
            ResourcesMerger.MergeDictionaries(page.Resources);
            return new ElementHost { Dock = DockStyle.Fill, Child = page };
        }
    }
}

// Stands in for Outlook's Explorer (main window), its Selection, NavigationPane and their events, from the
// Outlook primary interop assembly (Microsoft.Office.Interop.Outlook).
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public delegate void ExplorerEvents_10_CloseEventHandler();

    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);

    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    public delegate void NavigationPaneEvents_12_ModuleSwitchEventHandler(NavigationModule CurrentModule);

    public interface _Explorer
    {
        Selection Selection { get; }

        AttachmentSelection AttachmentSelection { get; }

        NavigationPane NavigationPane { get; }

        MAPIFolder CurrentFolder { get; }

        object ActiveInlineResponse { get; }
    }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        event ExplorerEvents_10_CloseEventHandler Close;

        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }

    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    public interface Selection : System.Collections.IEnumerable
    {
        int Count { get; }

        object this[object Index] { get; }
    }

    public interface NavigationPaneEvents_12_Event
    {
        event NavigationPaneEvents_12_ModuleSwitchEventHandler ModuleSwitch;
    }

    /// <summary>
    /// Only the ModuleSwitch event is here; Outlook's NavigationPane also exposes CurrentModule and
    /// Modules.
    /// </summary>
    public interface NavigationPane : NavigationPaneEvents_12_Event
    {
    }

    public interface _NavigationModule
    {
        OlNavigationModuleType NavigationModuleType { get; }
    }

    public interface NavigationModule : _NavigationModule
    {
    }
}

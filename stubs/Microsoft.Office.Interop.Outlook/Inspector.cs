// Stands in for Outlook's Inspector (item window), the Inspectors collection and their events, from the
// Outlook primary interop assembly (Microsoft.Office.Interop.Outlook).
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void InspectorEvents_10_CloseEventHandler();

    public delegate void InspectorEvents_10_ActivateEventHandler();

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface _Inspector
    {
        object CurrentItem { get; }

        AttachmentSelection AttachmentSelection { get; }
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;

        event InspectorEvents_10_ActivateEventHandler Activate;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspectors : System.Collections.IEnumerable, InspectorsEvents_Event
    {
    }
}

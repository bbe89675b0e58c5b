// Stands in for the ribbon interfaces of office.dll (Microsoft.Office.Core), as Outlook calls and exposes them.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();

        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        object Context { get; }
    }
}

// Stands in for the VSTO runtime's Microsoft.Office.Tools.Outlook.Factory, handed to ThisAddIn's constructor,
// from which the add-in base gets its task pane collection.
namespace Microsoft.Office.Tools.Outlook
{
    public sealed class Factory
    {
        internal CustomTaskPaneCollection CreateCustomTaskPaneCollection()
        {
            return new CustomTaskPaneCollection();
        }
    }
}

/*
 * An element of a drag and drop, exposing its source and target items.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IDroppingElement
    {
        object SourceItem { get; }

        object TargetItem { get; }
    }
}

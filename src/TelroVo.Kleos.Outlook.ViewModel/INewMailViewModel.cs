using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: a new mail not filed yet.
    /// </summary>
    public interface INewMailViewModel : IViewModel
    {
    }
}

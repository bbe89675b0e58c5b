using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the choice of the country.
    /// </summary>
    public interface ISelectionCountryViewModel : IViewModel
    {
    }
}

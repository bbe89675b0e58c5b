using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the creation of a task.
    /// </summary>
    public interface ITaskViewModel : IViewModel
    {
    }
}

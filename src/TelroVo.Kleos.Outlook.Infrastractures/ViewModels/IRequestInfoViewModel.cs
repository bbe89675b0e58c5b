using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    /// <summary>
    /// One question of a mail template, as its input control shows it.
    /// </summary>
    public interface IRequestInfoViewModel
    {
        InputType InputType { get; }

        string Answer { get; set; }

        bool MultiSelection { get; }

        string Question { get; set; }

        string Help { get; set; }
    }
}

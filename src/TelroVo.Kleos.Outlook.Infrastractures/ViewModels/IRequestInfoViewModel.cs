using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    /// <summary>
    /// A question of a mail template that the user answers before the mail is written.
    /// </summary>
    public interface IRequestInfoViewModel
    {
        InputType InputType { get; }

        bool MultiSelection { get; }

        string Question { get; set; }

        string Help { get; set; }

        string Answer { get; set; }
    }
}

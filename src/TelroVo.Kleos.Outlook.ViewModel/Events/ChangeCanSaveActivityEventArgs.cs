/*
 * Payload of ChangeSaveActivityEvent: whether saving an activity is allowed.
 */
namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    public class ChangeCanSaveActivityEventArgs
    {
        public bool Enabled { get; set; }
    }
}

/*
 * Choices passed to MailItemWrappedInfo.CloseActiveInspector for how the inspector closes.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum InspectorCloseOption
    {
        SaveAndClose,
        Discard,
        PromptForSave
    }
}

/*
 * Four states, valued 0 to 3 in the order declared.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public enum CourtesyStatus
    {
        WaitingForInformation,
        CaseCompleted,
        DRAFT_MAIL,
        Verification
    }
}

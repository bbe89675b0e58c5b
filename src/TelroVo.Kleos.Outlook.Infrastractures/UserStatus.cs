/*
 * The states a user can be in: not logged, idle or disconnected.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public enum UserStatus
    {
        NotLogged,
        Idle,
        Disconnected
    }
}

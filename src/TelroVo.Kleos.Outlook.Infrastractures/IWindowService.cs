/*
 * A service whose one operation is closing a window.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IWindowService
    {
        void Close();
    }
}

/*
 * Saves and reads settings values under a string key; saving returns a bool.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface ISettingsService
    {
        bool SaveSettings(object value, string key);

        object GetSettings(string key);
    }
}

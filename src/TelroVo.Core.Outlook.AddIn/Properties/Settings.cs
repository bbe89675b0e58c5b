using System.ComponentModel;
using System.Configuration;

namespace TelroVo.Core.KleosOutlookAddIn.Properties
{
    /// <summary>
    /// The designer's hooks for the SettingChanging and SettingsSaving events; the add-in needs neither, so
    /// they stay unsubscribed.
    /// </summary>
    public sealed partial class Settings
    {
        private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, CancelEventArgs e)
        {
        }
    }
}

using System;
using TelroVo.Core.KleosOutlookAddIn.Properties;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// Reads and writes the add-in's user settings by key.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        public object GetSettings(string key)
        {
            var settings = Settings.Default;
            switch (key)
            {
                case "IsKleosAddinEnabled":
                    return settings.IsKleosAddinEnabled;
                case "CountryCode":
                    return settings.CountryCode;
                case "KleosForOutlookLinkDownload":
                    return settings.KleosForOutlookLinkDownload;
                case "KleosForOutlookLinkServerDownload":
                    return settings.KleosForOutlookLinkServerDownload;
                case "InstallationDate":
                    return settings.InstallationDate;
                case "SaveAttachmentsSeparately":
                    return settings.SaveAttachmentsSeparately;
                case "ShowAdditionalSteps":
                    return settings.ShowAdditionalSettings;
                default:
                    return null;
            }
        }

        public bool SaveSettings(object value, string key)
        {
            if (value == null)
            {
                return false;
            }

            var settings = Settings.Default;
            switch (key)
            {
                case "IsKleosAddinEnabled":
                    if (!(value is bool isEnabled))
                    {
                        return false;
                    }

                    settings.IsKleosAddinEnabled = isEnabled;
                    break;
                case "SaveAttachmentsSeparately":
                    if (!(value is bool separately))
                    {
                        return false;
                    }

                    settings.SaveAttachmentsSeparately = separately;
                    break;
                case "ShowAdditionalSteps":
                    if (!(value is bool showSteps))
                    {
                        return false;
                    }

                    settings.ShowAdditionalSettings = showSteps;
                    break;
                case "CountryCode":
                    if (!(value is string countryCode))
                    {
                        return false;
                    }

                    settings.CountryCode = countryCode;
                    break;
                case "KleosForOutlookLinkDownload":
                    if (!(value is string link))
                    {
                        return false;
                    }

                    settings.KleosForOutlookLinkDownload = link;
                    break;
                case "KleosForOutlookLinkServerDownload":
                    if (!(value is string serverLink))
                    {
                        return false;
                    }

                    settings.KleosForOutlookLinkServerDownload = serverLink;
                    break;
                case "InstallationDate":
                    if (!(value is DateTime installationDate))
                    {
                        return false;
                    }

                    settings.InstallationDate = installationDate;
                    break;
                default:
                    return true;
            }

            Save(settings);
            return true;
        }

        internal static void Save(Settings settings)
        {
            try
            {
                settings.Save();
            }
            catch (Exception)
            {
                // The value stays set for this session even when the user's settings file cannot be written.
            }
        }
    }
}

using System;
using System.Configuration;
using System.Diagnostics;

namespace TelroVo.Core.KleosOutlookAddIn.Properties
{
    public sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool IsKleosAddinEnabled
        {
            get
            {
                return (bool)this["IsKleosAddinEnabled"];
            }
            set
            {
                this["IsKleosAddinEnabled"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CountryCode
        {
            get
            {
                return (string)this["CountryCode"];
            }
            set
            {
                this["CountryCode"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string KleosForOutlookLinkDownload
        {
            get
            {
                return (string)this["KleosForOutlookLinkDownload"];
            }
            set
            {
                this["KleosForOutlookLinkDownload"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public DateTime InstallationDate
        {
            get
            {
                return (DateTime)this["InstallationDate"];
            }
            set
            {
                this["InstallationDate"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string KleosForOutlookLinkServerDownload
        {
            get
            {
                return (string)this["KleosForOutlookLinkServerDownload"];
            }
            set
            {
                this["KleosForOutlookLinkServerDownload"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool SaveAttachmentsSeparately
        {
            get
            {
                return (bool)this["SaveAttachmentsSeparately"];
            }
            set
            {
                this["SaveAttachmentsSeparately"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ShowAdditionalSettings
        {
            get
            {
                return (bool)this["ShowAdditionalSettings"];
            }
            set
            {
                this["ShowAdditionalSettings"] = value;
            }
        }
    }
}

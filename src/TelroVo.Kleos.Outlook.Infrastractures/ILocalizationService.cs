using System.Collections.Generic;
using System.Globalization;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// The program's strings in the user's language, and the multi-language values of the server ("id=value|id=value").
    /// </summary>
    public interface ILocalizationService
    {
        Dictionary<string, string> Resources { get; }
        CultureInfo CultureInfo { get; }
        IEnumerable<LanguageInfo> Languages { get; set; }
        string LocalizedString(string path, string fallbackValue = null);
        string GetLocalizedValue(string localizeValue);
        string SetLocalizedValue(string multiLangString, string value);
        void Initialize(CultureInfo cultureInfo);
        string InitializeMultistring(string simpleValue);
    }
}

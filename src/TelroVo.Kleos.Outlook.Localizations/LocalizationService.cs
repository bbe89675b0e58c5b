/*
 * Initialize must run first: it records the culture and fills Resources, which LocalizedString
 * then reads. The multi-language helpers find the current language id from that culture and from
 * Languages, which the caller sets. Parts splits a stored value into id/value pairs and Join
 * writes them back, so reading and writing go through one format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Localizations
{
    /// <summary>
    /// The program's strings, read from Resources/&lt;country&gt;/default/&lt;culture&gt;.xml beside the program
    /// (en-GB when the culture has no file): every element with a Tx attribute gives the text of the path of
    /// element names leading to it ("Resources/Kleos.Outlook.AddIn/Login_SignInTo/").
    /// Also reads and writes the server's multi-language values, "id=value|id=value" by language id.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private const string CountryCodeSetting = "CountryCode";
        private const string DefaultCountry = "ww";
        private const string DefaultCulture = "en-GB";
        private const string TextAttribute = "Tx";
        private const char PartSeparator = '|';
        private const char ValueSeparator = '=';

        private readonly ISettingsService _settingsService;

        public LocalizationService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public Dictionary<string, string> Resources { get; } = new Dictionary<string, string>();

        public CultureInfo CultureInfo { get; private set; }

        public IEnumerable<LanguageInfo> Languages { get; set; }

        public void Initialize(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
            // Clearing first means a second call with another culture replaces the strings rather
            // than merging them. If no file is found, Resources stays empty.
            Resources.Clear();
            string country = _settingsService.GetSettings(CountryCodeSetting) as string;
            // An empty or missing country setting falls back to the ww folder. For example,
            // country fr with culture fr-FR gives Resources/fr/default/fr-FR.xml under the base
            // directory.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", string.IsNullOrEmpty(country) ? DefaultCountry : country, "default");
            string file = Path.Combine(folder, cultureInfo.Name + ".xml");
            // Only the exact culture file and then en-GB are tried, with no step through the
            // parent culture. So fr-BE without its own file gets en-GB, not fr.
            if (!File.Exists(file))
            {
                file = Path.Combine(folder, DefaultCulture + ".xml");
            }
            if (File.Exists(file))
            {
                Load(XDocument.Load(file).Root, string.Empty);
            }
        }

        public string LocalizedString(string path, string fallbackValue = null)
        {
            string text;
            // A null or unknown path yields the fallback, or the path itself when no fallback is
            // given.
            return path != null && Resources.TryGetValue(path, out text) ? text : fallbackValue ?? path;
        }

        /// <summary>
        /// The value for the current language, else the first one; a plain value is returned as it is.
        /// </summary>
        public string GetLocalizedValue(string localizeValue)
        {
            List<KeyValuePair<string, string>> parts = Parts(localizeValue);
            // Input with no id=value part, null included, is not multi-language and comes back
            // unchanged.
            if (parts.Count == 0)
            {
                return localizeValue;
            }
            string id = CurrentLanguageId();
            // For example, "1=Hello|2=Bonjour" with current id 2 gives Bonjour. With no matching
            // id, or no current language, it gives Hello.
            return parts.Where(p => p.Key == id).Select(p => p.Value).DefaultIfEmpty(parts[0].Value).First();
        }

        /// <summary>
        /// The multi-language value with the current language's value set (removed when empty); empty when the
        /// current language is not among the languages.
        /// </summary>
        public string SetLocalizedValue(string multiLangString, string value)
        {
            string id = CurrentLanguageId();
            if (id == null)
            {
                return string.Empty;
            }
            List<KeyValuePair<string, string>> parts = Parts(multiLangString);
            // Only the first part carrying this id is replaced or removed. A duplicate later in
            // the string stays.
            int index = parts.FindIndex(p => p.Key == id);
            if (string.IsNullOrEmpty(value))
            {
                if (index >= 0)
                {
                    parts.RemoveAt(index);
                }
            }
            else if (index >= 0)
            {
                parts[index] = new KeyValuePair<string, string>(id, value);
            }
            else
            {
                parts.Add(new KeyValuePair<string, string>(id, value));
            }
            // Parts without '=' were dropped by Parts, so they vanish here. For example,
            // "1=A|junk" with id 2 and value B gives "1=A|2=B".
            return Join(parts);
        }

        /// <summary>
        /// A multi-language value holding the same value for every language.
        /// </summary>
        public string InitializeMultistring(string simpleValue)
        {
            // Ids are written with the invariant culture, the same form CurrentLanguageId
            // produces. With Languages null the result is an empty string.
            return Join((Languages ?? Enumerable.Empty<LanguageInfo>())
                .Select(l => new KeyValuePair<string, string>(l.ID.ToString(CultureInfo.InvariantCulture), simpleValue)));
        }

        private void Load(XElement element, string parentPath)
        {
            // Each path ends in '/' and starts with the root's name. For example, root A holding B
            // with Tx "Sign in" stores "A/B/". A later element with the same path overwrites the
            // earlier text.
            string path = parentPath + element.Name.LocalName + "/";
            XAttribute text = element.Attribute(TextAttribute);
            if (text != null)
            {
                Resources[path] = text.Value;
            }
            foreach (XElement child in element.Elements())
            {
                Load(child, path);
            }
        }

        private string CurrentLanguageId()
        {
            // The language's culture name is compared with the current culture's name, ignoring
            // case. With no culture set, or no match, the id is null.
            LanguageInfo current = (Languages ?? Enumerable.Empty<LanguageInfo>())
                .FirstOrDefault(l => CultureInfo != null && string.Equals(l.Culture, CultureInfo.Name, StringComparison.OrdinalIgnoreCase));
            return current?.ID.ToString(CultureInfo.InvariantCulture);
        }

        private static List<KeyValuePair<string, string>> Parts(string multiLangString)
        {
            // Splitting at the first '=' keeps any later '=' in the value, so "3=a=b" gives id 3
            // and value "a=b". Pieces without '=' are skipped.
            return (multiLangString ?? string.Empty)
                .Split(PartSeparator)
                .Where(p => p.IndexOf(ValueSeparator) >= 0)
                .Select(p =>
                {
                    int split = p.IndexOf(ValueSeparator);
                    return new KeyValuePair<string, string>(p.Substring(0, split), p.Substring(split + 1));
                })
                .ToList();
        }

        private static string Join(IEnumerable<KeyValuePair<string, string>> parts)
        {
            // Writes id=value pairs separated by '|', the inverse of Parts for values that hold no
            // '|'.
            return string.Join(PartSeparator.ToString(), parts.Select(p => p.Key + ValueSeparator + p.Value));
        }
    }
}

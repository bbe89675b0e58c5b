/*
 * Tests for the localization service that work through an in-memory settings fake and XML resource
 * files written beside the test binaries under Resources/<country>/default/<culture>.xml. Each
 * test first writes its resource file, then builds the service with the settings and calls
 * Initialize with a culture, and only after that reads strings or multistring values. The files
 * stay on disk after a test ends, and the first two tests write the same it/en-GB.xml, so each
 * test writes its own content right before Initialize. The last test sets its country to gb so
 * that it does not read those files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Localizations;

namespace AddIn_Test_Project.Tests.Localizations
{
    [TestClass]
    public class LocalizationServiceBehaviorTests
    {
        [TestMethod]
        public void Initialize_LoadsCountryCultureXml_AndResolvesFallbacks()
        {
            // The fake starts with CountryCode "it", which matches the country folder that
            // WriteResource uses below.
            FakeSettingsService settings = new FakeSettingsService();
            // The Nested/Leaf element checks that lookup paths can go down more than one level
            // below the add-in element.
            WriteResource(
                "it",
                "en-GB",
                "<Resources><Kleos.Outlook.AddIn><Login_SignInTo Tx=\"Sign in\" /><Nested><Leaf Tx=\"Leaf value\" /></Nested></Kleos.Outlook.AddIn></Resources>");

            LocalizationService service = new LocalizationService(settings);
            service.Initialize(CultureInfo.GetCultureInfo("en-GB"));

            // A lookup path is the element names from the root joined by slashes, ending with a
            // slash, and the test expects the value of that element's Tx attribute.
            Assert.AreEqual("Sign in", service.LocalizedString("Resources/Kleos.Outlook.AddIn/Login_SignInTo/"));
            Assert.AreEqual("Leaf value", service.LocalizedString("Resources/Kleos.Outlook.AddIn/Nested/Leaf/"));
            // For an unknown key the service is expected to return the supplied fallback, and with
            // no fallback it returns the key itself, as the next line checks.
            Assert.AreEqual("fallback", service.LocalizedString("missing", "fallback"));
            Assert.AreEqual("missing", service.LocalizedString("missing"));
            // The file has two Tx leaves, so at least two entries are expected; the check is a
            // lower bound, not an exact count.
            Assert.IsTrue(service.Resources.Count >= 2);
        }

        [TestMethod]
        public void Initialize_UsesDefaultCultureFile_WhenRequestedCultureFileIsMissing()
        {
            FakeSettingsService settings = new FakeSettingsService();
            WriteResource(
                "it",
                "en-GB",
                "<Resources><Fallback Tx=\"Default culture\" /></Resources>");

            LocalizationService service = new LocalizationService(settings);
            // fr-FR is requested, but only en-GB.xml exists in the it folder, so the expected text
            // comes from the en-GB file.
            service.Initialize(CultureInfo.GetCultureInfo("fr-FR"));

            Assert.AreEqual("Default culture", service.LocalizedString("Resources/Fallback/"));
        }

        [TestMethod]
        public void LocalizedValueHelpers_ReadUpdateRemoveAndInitializeMultistring()
        {
            // Languages is set before Initialize; ID 1 pairs with en-GB, the culture that is then
            // initialized, so ID 1 is the current language.
            LocalizationService service = new LocalizationService(new FakeSettingsService())
            {
                Languages = new[]
                {
                    new LanguageInfo { ID = 1, Culture = "en-GB", Description = "English" },
                    new LanguageInfo { ID = 2, Culture = "it-IT", Description = "Italian" }
                }
            };
            service.Initialize(CultureInfo.GetCultureInfo("en-GB"));

            // A multistring is id=text segments separated by "|", so with current ID 1 the result
            // is "Hello".
            Assert.AreEqual("Hello", service.GetLocalizedValue("1=Hello|2=Ciao"));
            // When no segment has the current ID, the expected result is the text of the first
            // segment, here "First".
            Assert.AreEqual("First", service.GetLocalizedValue("3=First|4=Second"));
            Assert.AreEqual("Plain", service.GetLocalizedValue("Plain"));
            // The current language's segment is replaced in place and the other segments keep
            // their order.
            Assert.AreEqual("1=Changed|2=Ciao", service.SetLocalizedValue("1=Hello|2=Ciao", "Changed"));
            // An empty value removes the current language's segment and leaves "2=Ciao".
            Assert.AreEqual("2=Ciao", service.SetLocalizedValue("1=Hello|2=Ciao", String.Empty));
            // A missing segment for the current language is appended at the end.
            Assert.AreEqual("2=Ciao|1=New", service.SetLocalizedValue("2=Ciao", "New"));
            // Seeding writes one segment per entry in Languages, in list order, each with the same
            // text.
            Assert.AreEqual("1=Seed|2=Seed", service.InitializeMultistring("Seed"));
        }

        [TestMethod]
        public void LocalizedValueHelpers_ReturnEmpty_WhenLanguagesOrCultureAreMissing()
        {
            LocalizationService service = new LocalizationService(new FakeSettingsService());
            service.Initialize(CultureInfo.GetCultureInfo("en-GB"));

            // With no Languages set, SetLocalizedValue is expected to return an empty string.
            Assert.AreEqual(String.Empty, service.SetLocalizedValue("1=Hello", "Changed"));

            service.Languages = new[]
            {
                new LanguageInfo { ID = 2, Culture = "it-IT", Description = "Italian" }
            };

            // The languages now lack an en-GB entry, so the current culture has no ID and the
            // result is empty.
            Assert.AreEqual(String.Empty, service.SetLocalizedValue("1=Hello", "Changed"));
            // InitializeMultistring still seeds every listed language even though the current
            // culture matches none of them.
            Assert.AreEqual("2=Seed", service.InitializeMultistring("Seed"));
        }

        [TestMethod]
        public void ProgramStrings_HaveTheNumberQuestionsTooltip()
        {
            // The program's own en-GB.xml, from the sources, as it is copied beside the program.
            string source = null;
            // Walks from the base directory up through its parents and stops at the first
            // directory that holds the source file, or at the root.
            for (DirectoryInfo directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); directory != null && source == null; directory = directory.Parent)
            {
                string candidate = Path.Combine(directory.FullName, "src", "TelroVo.Kleos.Outlook.Localizations", "Resources", "default", "en-GB.xml");
                // A null result keeps the loop climbing to the parent directory.
                source = File.Exists(candidate) ? candidate : null;
            }
            Assert.IsNotNull(source, "the program's en-GB.xml is not found above " + AppDomain.CurrentDomain.BaseDirectory);
            WriteResource("gb", "en-GB", File.ReadAllText(source));
            FakeSettingsService settings = new FakeSettingsService();
            // SaveSettings takes the value first and the key second, so this sets CountryCode to
            // "gb" and points the service at the copied file.
            settings.SaveSettings("gb", "CountryCode");

            LocalizationService service = new LocalizationService(settings);
            service.Initialize(CultureInfo.GetCultureInfo("en-GB"));

            // WizardCreateMailViewModel asks for it with no fallback: the tooltip and the
            // validation text of the integer and double questions.
            string path = "Resources/Kleos.Outlook.AddIn/Content_ToolTip/";
            // A missing key comes back as the path itself, so a different result shows the entry
            // exists.
            Assert.AreNotEqual(path, service.LocalizedString(path));
            Assert.IsFalse(string.IsNullOrWhiteSpace(service.LocalizedString(path)));
        }

        /// <summary>
        /// Creates the folder chain if needed and overwrites any existing file of that name.
        /// </summary>
        private static void WriteResource(string country, string culture, string xml)
        {
            string directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", country, "default");
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, culture + ".xml"), xml);
        }

        /// <summary>
        /// Settings fake backed by a dictionary whose keys ignore case, seeded with CountryCode
        /// "it".
        /// </summary>
        private sealed class FakeSettingsService : ISettingsService
        {
            private readonly Dictionary<string, object> _settings = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "CountryCode", "it" }
            };

            public bool SaveSettings(object value, string key)
            {
                // The indexer adds a new key or overwrites an existing one.
                _settings[key] = value;
                return true;
            }

            public object GetSettings(string key)
            {
                object value;
                // An unknown key returns null instead of throwing.
                return _settings.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}

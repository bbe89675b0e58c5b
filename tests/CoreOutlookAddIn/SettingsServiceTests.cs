/*
 * Tests that a settings service in the add-in assembly reads and writes the add-in's application
 * settings through a fixed key-to-property mapping, working only through reflection. ClassInit
 * loads the assembly once and caches the service type, the settings type and the two method
 * handles in static fields that every test reads, so it must run before any test. Each test builds
 * its own service, calls GetSettings and SaveSettings through the Get and Save wrappers, and
 * checks the results against Settings.Default, which it reads and writes directly through the
 * ApplicationSettingsBase indexer. Settings.Default is one shared static instance, so tests that
 * write a setting capture its prior value and restore it in a finally block; otherwise changes
 * would leak into later tests.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Tests for 'SettingsService'
    /// (namespace TelroVo.Core.KleosOutlookAddIn).
    ///
    /// SettingsService wraps the Properties.Settings class and exposes:
    ///   - public object GetSettings(string key)
    ///   - public bool   SaveSettings(object value, string key)
    /// with a fixed mapping from setting keys to their
    /// Properties.Settings equivalents.  Every interaction is performed
    /// through reflection against the assembly loaded via the
    /// <see cref="System.Reflection.Assembly.Load(string)"/> API.
    /// </summary>
    [TestClass]
    public class SettingsServiceTests
    {
        /// <summary>
        /// Loaded by simple display name, so the assembly must be resolvable from the test's
        /// probing paths; the two type names must be full namespace-qualified names, or GetType
        /// returns null.
        /// </summary>
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string TypeName = "TelroVo.Core.KleosOutlookAddIn.SettingsService";
        private const string SettingsTypeName = "TelroVo.Core.KleosOutlookAddIn.Properties.Settings";

        /// <summary>
        /// Filled once by ClassInit and only read afterwards; every test assumes they are non-null.
        /// </summary>
        private static Assembly _addinAssembly;
        private static Type _serviceType;
        private static Type _settingsType;
        private static MethodInfo _getSettings;
        private static MethodInfo _saveSettings;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly, $"Could not load assembly '{AssemblyName}'.");

            // With throwOnError false a missing type yields null rather than an exception, so the
            // assert below reports which name failed.
            _serviceType = _addinAssembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_serviceType, $"Type '{TypeName}' was not found.");

            _settingsType = _addinAssembly.GetType(SettingsTypeName, throwOnError: false);
            Assert.IsNotNull(_settingsType, $"Type '{SettingsTypeName}' was not found.");

            // Looked up by name and binding flags only, so if the type had two public instance
            // overloads of either name, GetMethod would throw AmbiguousMatchException instead of
            // returning null.
            _getSettings = _serviceType.GetMethod(
                "GetSettings",
                BindingFlags.Instance | BindingFlags.Public);
            _saveSettings = _serviceType.GetMethod(
                "SaveSettings",
                BindingFlags.Instance | BindingFlags.Public);
            Assert.IsNotNull(_getSettings, "Public 'GetSettings(string)' not found.");
            Assert.IsNotNull(_saveSettings, "Public 'SaveSettings(object, string)' not found.");
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor, which
        /// SettingsService_HasParameterlessPublicConstructor checks. Each test gets a fresh
        /// instance, but the values behind it still live in the shared Settings.Default.
        /// </summary>
        private static object CreateService() => Activator.CreateInstance(_serviceType);

        /// <summary>
        /// Reads a Properties.Settings property using reflection - used by
        /// tests to verify that GetSettings proxies the underlying values.
        /// </summary>
        private static object GetSettingDirect(string name)
        {
            // Default is the static singleton property of the settings class; the cast assumes
            // that class derives from ApplicationSettingsBase, whose indexer takes a property name
            // and throws SettingsPropertyNotFoundException for a name that isn't defined.
            var settingsInstance = _settingsType
                .GetProperty("Default", BindingFlags.Public | BindingFlags.Static)
                .GetValue(null);
            return ((System.Configuration.ApplicationSettingsBase)settingsInstance)[name];
        }

        /// <summary>
        /// Writes a Properties.Settings property using reflection. Used to
        /// restore the underlying values after tests that mutate settings.
        /// </summary>
        private static void SetSettingDirect(string name, object value)
        {
            // Setting through the indexer changes only the in-memory value; nothing here calls
            // Save, so the restore writes never reach the user configuration file.
            var settingsInstance = _settingsType
                .GetProperty("Default", BindingFlags.Public | BindingFlags.Static)
                .GetValue(null);
            ((System.Configuration.ApplicationSettingsBase)settingsInstance)[name] = value;
        }

        /// <summary>
        /// Unwraps TargetInvocationException so a test sees the exception GetSettings itself threw.
        /// The when filter leaves other reflection errors, such as an argument mismatch, as they
        /// are. Rethrowing the inner exception this way replaces its original stack trace.
        /// </summary>
        private static object Get(object service, string key)
        {
            try { return _getSettings.Invoke(service, new object[] { key }); }
            catch (TargetInvocationException tie) when (tie.InnerException != null)
            { throw tie.InnerException; }
        }

        private static bool Save(object service, object value, string key)
        {
            // The cast unboxes the returned bool; SaveSettings_HasExpectedSignature checks that
            // the return type really is bool.
            try { return (bool)_saveSettings.Invoke(service, new object[] { value, key }); }
            catch (TargetInvocationException tie) when (tie.InnerException != null)
            { throw tie.InnerException; }
        }

        [TestMethod]
        public void SettingsService_IsPublicNonAbstractClass()
        {
            Assert.IsTrue(_serviceType.IsClass);
            Assert.IsTrue(_serviceType.IsPublic);
            Assert.IsFalse(_serviceType.IsAbstract);
            // A C# static class compiles as abstract and sealed, so these two checks also show the
            // service is an ordinary instantiable class.
            Assert.IsFalse(_serviceType.IsSealed);
        }

        [TestMethod]
        public void SettingsService_ImplementsISettingsService()
        {
            // Compares the interface's FullName as a string, so the test passes for any
            // implemented interface with that exact name, whichever assembly defines it.
            var iface = System.Linq.Enumerable.FirstOrDefault(
                _serviceType.GetInterfaces(),
                i => i.FullName == "TelroVo.Kleos.Outlook.Infrastractures.ISettingsService");
            Assert.IsNotNull(iface,
                "SettingsService must implement TelroVo.Kleos.Outlook.Infrastractures.ISettingsService.");
        }

        [TestMethod]
        public void SettingsService_HasParameterlessPublicConstructor()
        {
            // GetConstructors with no flags returns public instance constructors only, so exactly
            // one, parameterless, is required and private constructors are not counted.
            var ctors = _serviceType.GetConstructors();
            Assert.AreEqual(1, ctors.Length);
            Assert.AreEqual(0, ctors[0].GetParameters().Length);
            Assert.IsNotNull(CreateService());
        }

        [TestMethod]
        public void GetSettings_HasExpectedSignature()
        {
            Assert.AreEqual(typeof(object), _getSettings.ReturnType);
            var parameters = _getSettings.GetParameters();
            Assert.AreEqual(1, parameters.Length);
            Assert.AreEqual(typeof(string), parameters[0].ParameterType);
        }

        [TestMethod]
        public void SaveSettings_HasExpectedSignature()
        {
            Assert.AreEqual(typeof(bool), _saveSettings.ReturnType);
            var parameters = _saveSettings.GetParameters();
            Assert.AreEqual(2, parameters.Length);
            Assert.AreEqual(typeof(object), parameters[0].ParameterType);
            Assert.AreEqual(typeof(string), parameters[1].ParameterType);
        }

        [TestMethod]
        public void GetSettings_KnownKeys_ReturnSettingsDefaultValues()
        {
            var service = CreateService();

            // We don't assert specific values, because they may legitimately
            // differ from defaults after the first run. The contract being
            // tested is that the service proxies the current Settings.Default
            // values, not hard-coded fallbacks.
            var installationDateBefore = GetSettingDirect("InstallationDate");
            // If InstallationDate starts out null, a fixed value is seeded so the comparison below
            // checks a real value rather than null against null; the finally block puts back
            // whatever was there, null included.
            if (installationDateBefore == null)
            {
                SetSettingDirect("InstallationDate", new DateTime(2020, 1, 1));
            }
            try
            {
                // Each entry pairs a service key with the settings property it should read. Only
                // one pair differs: key ShowAdditionalSteps reads property ShowAdditionalSettings,
                // so GetSettings("ShowAdditionalSteps") must equal
                // Settings.Default["ShowAdditionalSettings"].
                var propertyMappings = new[]
                {
                    (Key: "IsKleosAddinEnabled", Property: "IsKleosAddinEnabled"),
                    (Key: "CountryCode", Property: "CountryCode"),
                    (Key: "KleosForOutlookLinkDownload", Property: "KleosForOutlookLinkDownload"),
                    (Key: "KleosForOutlookLinkServerDownload", Property: "KleosForOutlookLinkServerDownload"),
                    (Key: "InstallationDate", Property: "InstallationDate"),
                    (Key: "SaveAttachmentsSeparately", Property: "SaveAttachmentsSeparately"),
                    (Key: "ShowAdditionalSteps", Property: "ShowAdditionalSettings"),
                };

                foreach (var (key, property) in propertyMappings)
                {
                    // Assert.AreEqual compares with object.Equals, so boxed bools, strings and
                    // DateTimes match by value, not by reference.
                    Assert.AreEqual(GetSettingDirect(property), Get(service, key),
                        $"GetSettings('{key}') should return Settings.Default.{property}.");
                }
            }
            finally
            {
                SetSettingDirect("InstallationDate", installationDateBefore);
            }
        }

        [TestMethod]
        public void GetSettings_UnknownKey_ReturnsNull()
        {
            var service = CreateService();

            // The empty string is treated like any other unmapped key and yields null rather than
            // an exception.
            Assert.IsNull(Get(service, "DoesNotExist"));
            Assert.IsNull(Get(service, string.Empty));
        }

        [TestMethod]
        public void GetSettings_NullKey_ReturnsNull()
        {
            var service = CreateService();
            Assert.IsNull(Get(service, null));
        }

        [TestMethod]
        public void GetSettings_IsCaseSensitive_UnknownCasingReturnsNull()
        {
            // 'iskleosaddinenabled' (lower) must not match the
            // 'IsKleosAddinEnabled' key.
            var service = CreateService();

            // Key matching is expected to be exact and case-sensitive: both an all-lower and an
            // all-upper spelling of real keys must give null.
            Assert.IsNull(Get(service, "iskleosaddinenabled"));
            Assert.IsNull(Get(service, "COUNTRYCODE"));
        }

        [TestMethod]
        public void SaveSettings_NullValue_ReturnsFalse()
        {
            var service = CreateService();

            // Null is rejected for known and unknown keys alike; compare the unknown-key test
            // below, where a non-null value with an unknown key returns true.
            Assert.IsFalse(Save(service, null, "IsKleosAddinEnabled"));
            Assert.IsFalse(Save(service, null, "CountryCode"));
            Assert.IsFalse(Save(service, null, "DoesNotExist"));
        }

        [TestMethod]
        public void SaveSettings_BooleanKeys_RoundTripValues()
        {
            var service = CreateService();

            var initialValues = new[]
            {
                "IsKleosAddinEnabled",
                "SaveAttachmentsSeparately",
            };

            foreach (var key in initialValues)
            {
                // The cast assumes these boolean settings are never null. Writing the negation
                // guarantees the new value differs from the current one, so the read-back proves
                // the write happened.
                var initial = (bool)GetSettingDirect(key);
                try
                {
                    Assert.IsTrue(Save(service, !initial, key),
                        $"SaveSettings({!initial}, '{key}') should return true.");
                    Assert.AreEqual(!initial, Get(service, key),
                        $"GetSettings('{key}') should reflect the new value.");
                }
                finally
                {
                    // Restored directly on Settings.Default so the restore does not depend on
                    // SaveSettings working.
                    SetSettingDirect(key, initial);
                }
            }
        }

        [TestMethod]
        public void SaveSettings_ShowAdditionalSteps_KeyUpdates_ShowAdditionalSettingsProperty()
        {
            // Pin down the historical quirk: SaveSettings maps 'ShowAdditionalSteps'
            // to the underlying 'ShowAdditionalSettings' property, so a value
            // round-trip works even though the names don't match.
            var service = CreateService();
            var initial = (bool)GetSettingDirect("ShowAdditionalSettings");
            try
            {
                // Written through the service key, then read back twice: directly by the property
                // name, to show which property changed, and through the service key, to show reads
                // use the same mapping.
                Assert.IsTrue(Save(service, !initial, "ShowAdditionalSteps"));
                Assert.AreEqual(!initial, GetSettingDirect("ShowAdditionalSettings"),
                    "ShowAdditionalSteps should write to ShowAdditionalSettings.");

                // GetSettings("ShowAdditionalSteps") reads the same
                // ShowAdditionalSettings property back.
                Assert.AreEqual(!initial, Get(service, "ShowAdditionalSteps"));
            }
            finally
            {
                SetSettingDirect("ShowAdditionalSettings", initial);
            }
        }

        [TestMethod]
        public void SaveSettings_StringKeys_RoundTripValues()
        {
            var service = CreateService();

            var stringKeys = new[]
            {
                "CountryCode",
                "KleosForOutlookLinkDownload",
                "KleosForOutlookLinkServerDownload",
            };

            foreach (var key in stringKeys)
            {
                var initial = GetSettingDirect(key);
                try
                {
                    // The probe differs per key, so a mapping that wrote to the wrong property
                    // would fail the read-back. The empty-string round trip then shows an empty
                    // string is accepted as a string value and not refused the way null is.
                    var probe = "value-for-" + key;
                    Assert.IsTrue(Save(service, probe, key),
                        $"SaveSettings(<string>, '{key}') should return true.");
                    Assert.AreEqual(probe, Get(service, key));

                    Assert.IsTrue(Save(service, string.Empty, key));
                    Assert.AreEqual(string.Empty, Get(service, key));
                }
                finally
                {
                    SetSettingDirect(key, initial);
                }
            }
        }

        [TestMethod]
        public void SaveSettings_InstallationDate_RoundTripsValue()
        {
            var service = CreateService();
            // Restoring null here is valid, because SetSettingDirect passes the captured value
            // straight through the indexer.
            var original = GetSettingDirect("InstallationDate"); // may be null
            try
            {
                // Use a fixed UTC instant to avoid timezone-related flakiness.
                var probe = new DateTime(2024, 11, 5, 8, 9, 10, DateTimeKind.Utc);
                // DateTime equality compares ticks only and ignores Kind, so this read-back passes
                // as long as the instant is kept, even if the stored Kind changes.
                Assert.IsTrue(Save(service, probe, "InstallationDate"));
                Assert.AreEqual(probe, Get(service, "InstallationDate"));
            }
            finally
            {
                SetSettingDirect("InstallationDate", original);
            }
        }

        [TestMethod]
        public void SaveSettings_BooleanKey_WithWrongType_ReturnsFalse_AndDoesNotMutate()
        {
            var service = CreateService();
            var before = (bool)GetSettingDirect("IsKleosAddinEnabled");
            try
            {
                // A string, a boxed int and a DateTime must each be refused. The later comparison
                // with the captured value shows the type check happens before anything is stored.
                Assert.IsFalse(Save(service, "not-a-bool", "IsKleosAddinEnabled"));
                Assert.IsFalse(Save(service, 42, "IsKleosAddinEnabled"));
                Assert.IsFalse(Save(service, DateTime.UtcNow, "IsKleosAddinEnabled"));

                Assert.AreEqual(before, GetSettingDirect("IsKleosAddinEnabled"));
            }
            finally
            {
                SetSettingDirect("IsKleosAddinEnabled", before);
            }
        }

        [TestMethod]
        public void SaveSettings_StringKey_WithWrongType_ReturnsFalse_AndDoesNotMutate()
        {
            var service = CreateService();
            var before = GetSettingDirect("CountryCode");
            try
            {
                Assert.IsFalse(Save(service, true, "CountryCode"));
                Assert.IsFalse(Save(service, 7, "CountryCode"));
                Assert.IsFalse(Save(service, DateTime.UtcNow, "CountryCode"));

                Assert.AreEqual(before, GetSettingDirect("CountryCode"));
            }
            finally
            {
                SetSettingDirect("CountryCode", before);
            }
        }

        [TestMethod]
        public void SaveSettings_InstallationDate_WithWrongType_ReturnsFalse_AndDoesNotMutate()
        {
            var service = CreateService();
            var before = GetSettingDirect("InstallationDate");
            try
            {
                // A string that looks like a date is still refused, so SaveSettings is expected to
                // accept only a DateTime here and never parse text.
                Assert.IsFalse(Save(service, "2024-01-01", "InstallationDate"));
                Assert.IsFalse(Save(service, true, "InstallationDate"));
                Assert.IsFalse(Save(service, 12345, "InstallationDate"));

                Assert.AreEqual(before, GetSettingDirect("InstallationDate"));
            }
            finally
            {
                SetSettingDirect("InstallationDate", before);
            }
        }

        [TestMethod]
        public void SaveSettings_UnknownKey_NonNullValue_ReturnsTrue_AndDoesNotMutateAnyKnownSetting()
        {
            // Any non-null value with an unknown key reports success without
            // writing. Capture each known setting's value first, exercise the
            // unknown-key path, then verify nothing observable changed.
            var service = CreateService();

            // These are settings property names, not service keys: ShowAdditionalSettings appears
            // in place of the ShowAdditionalSteps key.
            var keys = new[]
            {
                "IsKleosAddinEnabled",
                "CountryCode",
                "KleosForOutlookLinkDownload",
                "KleosForOutlookLinkServerDownload",
                "InstallationDate",
                "SaveAttachmentsSeparately",
                "ShowAdditionalSettings",
            };

            // ToArray runs the Select now and stores each value before the unknown-key save. A
            // lazy Select would reread the settings at comparison time and compare each current
            // value with itself.
            var snapshot = System.Linq.Enumerable.Select(keys, k => new
            {
                Name = k,
                Value = GetSettingDirect(k),
            }).ToArray();

            try
            {
                // A non-null value with an unmapped key returns true without writing anything.
                Assert.IsTrue(Save(service, "irrelevant", "ThisKeyDoesNotExist"));

                foreach (var entry in snapshot)
                {
                    Assert.AreEqual(entry.Value, GetSettingDirect(entry.Name),
                        $"Setting '{entry.Name}' should not be modified by an unknown key.");
                }
            }
            finally
            {
                // Defensive: restore any setting that somehow mutated.
                foreach (var entry in snapshot)
                {
                    // Every captured value is written back, whether or not the assertions above
                    // passed.
                    SetSettingDirect(entry.Name, entry.Value);
                }
            }
        }
    }
}

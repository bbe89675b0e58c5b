/*
 * Checks the add-in's settings class through reflection alone. ClassInit loads the assembly by
 * name once and resolves the settings type into static fields that every test reads. The tests
 * check the type's shape, its attribute metadata, and how the shared Default instance behaves at
 * runtime. GetValue and SetValue find public instance properties by name and unwrap reflection's
 * wrapper exception. The tests that change settings save the prior value and restore it in finally
 * blocks, because every test shares the one Default instance. None of them call Save.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn {
    [TestClass]
    public class SettingsTests {
        /// <summary>
        /// These names must match the add-in's assembly and its settings type exactly, namespace
        /// included. Assembly.Load resolves the display name through the test run's normal probing.
        /// </summary>
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string TypeName = "TelroVo.Core.KleosOutlookAddIn.Properties.Settings";

        /// <summary>
        /// Both fields are set once in ClassInit and read by every test and helper, so a failure
        /// there stops the whole class.
        /// </summary>
        private static Assembly _addinAssembly;
        private static Type _settingsType;

        [ClassInitialize]
        public static void ClassInit(TestContext context) {
            // Assembly.Load throws when it cannot resolve the name rather than returning null. The
            // assertion below only gives a clearer message in the unlikely null case.
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly, $"Could not load assembly '{AssemblyName}'.");

            // With throwOnError set to false, a missing type comes back as null, so the next
            // assertion reports the type name instead of throwing TypeLoadException.
            _settingsType = _addinAssembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_settingsType, $"Type '{TypeName}' was not found.");
        }

        /// <summary>
        /// Reads the public static Default property with a null target. The cast throws
        /// InvalidCastException if the value is not an ApplicationSettingsBase.
        /// </summary>
        private static ApplicationSettingsBase GetDefault() {
            var prop = _settingsType.GetProperty("Default", BindingFlags.Public | BindingFlags.Static);
            Assert.IsNotNull(prop, "Expected static property 'Default'.");
            return (ApplicationSettingsBase)prop.GetValue(null);
        }

        /// <summary>
        /// Fetches Default again on each call, so every read goes to the same shared instance. The
        /// exception filter catches only a TargetInvocationException that carries an inner
        /// exception and rethrows that inner exception, so a test sees the getter's own exception
        /// rather than the reflection wrapper.
        /// </summary>
        private static object GetValue(string name) {
            var prop = _settingsType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(prop, $"Public instance property '{name}' was not found.");
            try { return prop.GetValue(GetDefault()); }
            catch (TargetInvocationException tie) when (tie.InnerException != null) { throw tie.InnerException; }
        }

        /// <summary>
        /// Writes through the typed property setter, so the value's runtime type must be assignable
        /// to the property type. An invocation failure is unwrapped the same way as in GetValue.
        /// </summary>
        private static void SetValue(string name, object value) {
            var prop = _settingsType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(prop, $"Public instance property '{name}' was not found.");
            try { prop.SetValue(GetDefault(), value); }
            catch (TargetInvocationException tie) when (tie.InnerException != null) { throw tie.InnerException; }
        }

        // ---- type shape ----

        [TestMethod]
        public void Settings_IsPublicSealedPartial() {
            Assert.IsTrue(_settingsType.IsClass);
            Assert.IsTrue(_settingsType.IsPublic);
            // IsSealed is checked alongside IsAbstract being false, because a static class reports
            // as both abstract and sealed in reflection.
            Assert.IsTrue(_settingsType.IsSealed, "Settings should be sealed (declared `sealed partial class`).");
            Assert.IsFalse(_settingsType.IsAbstract);
        }

        [TestMethod]
        public void Settings_DerivesFromApplicationSettingsBase() {
            Assert.IsTrue(typeof(ApplicationSettingsBase).IsAssignableFrom(_settingsType),
                "Settings must derive from System.Configuration.ApplicationSettingsBase.");
        }

        [TestMethod]
        public void Settings_HasPublicParameterlessConstructor() {
            // GetConstructor with only a type array searches public instance constructors. A
            // non-public parameterless constructor therefore shows up as null at the assertion.
            var ctor = _settingsType.GetConstructor(Type.EmptyTypes);
            Assert.IsNotNull(ctor, "Expected public parameterless constructor.");
            Assert.IsTrue(ctor.IsPublic);
        }

        [TestMethod]
        public void Settings_DefinesEventHandlerStubs() {
            // The NonPublic and Instance flags mean each handler must be a non-public instance
            // method. A static or public method with the same name returns null here.
            var settingChanging = _settingsType.GetMethod("SettingChangingEventHandler", BindingFlags.Instance | BindingFlags.NonPublic);
            var savingHandler = _settingsType.GetMethod("SettingsSavingEventHandler", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.IsNotNull(settingChanging, "Expected private 'SettingChangingEventHandler'.");
            Assert.IsNotNull(savingHandler, "Expected private 'SettingsSavingEventHandler'.");

            Assert.AreEqual(typeof(void), settingChanging.ReturnType);
            Assert.AreEqual(typeof(void), savingHandler.ReturnType);

            var settingChangingParams = settingChanging.GetParameters();
            // Each handler must take exactly two parameters, a sender typed object and the
            // matching event-args type. Only the parameter types are checked, not their names.
            Assert.AreEqual(2, settingChangingParams.Length);
            Assert.AreEqual(typeof(object), settingChangingParams[0].ParameterType);
            Assert.AreEqual(typeof(SettingChangingEventArgs), settingChangingParams[1].ParameterType);

            var savingParams = savingHandler.GetParameters();
            Assert.AreEqual(2, savingParams.Length);
            Assert.AreEqual(typeof(object), savingParams[0].ParameterType);
            Assert.AreEqual(typeof(CancelEventArgs), savingParams[1].ParameterType);
        }

        [TestMethod]
        public void Default_ReturnsSingletonInstance() {
            // Reads Default twice and requires the same reference, so the property must hand back
            // one shared instance rather than building a new one on each access.
            var first = GetDefault();
            var second = GetDefault();

            Assert.IsNotNull(first, "Settings.Default should not be null.");
            Assert.AreSame(first, second, "Settings.Default should return the same singleton instance.");
            Assert.IsInstanceOfType(first, _settingsType);
        }

        // ---- user-scoped property metadata ----

        [TestMethod]
        public void Settings_DeclaresExpectedUserScopedProperties() {
            // Seven settings, each paired with its expected CLR type. The loop below checks each
            // for type, a getter and a setter, and the user-scope attribute.
            var expected = new (string Name, Type PropType)[] {
                ("IsKleosAddinEnabled", typeof(bool)),
                ("CountryCode", typeof(string)),
                ("KleosForOutlookLinkDownload", typeof(string)),
                ("InstallationDate", typeof(DateTime)),
                ("KleosForOutlookLinkServerDownload", typeof(string)),
                ("SaveAttachmentsSeparately", typeof(bool)),
                ("ShowAdditionalSettings", typeof(bool)),
            };

            foreach (var (name, propType) in expected) {
                var prop = _settingsType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                Assert.IsNotNull(prop, $"Expected setting property '{name}'.");
                Assert.AreEqual(propType, prop.PropertyType, $"Setting '{name}' should be of type {propType.Name}.");
                Assert.IsTrue(prop.CanRead && prop.CanWrite, $"Setting '{name}' should expose both getter and setter.");
                Assert.IsNotNull(prop.GetCustomAttribute<UserScopedSettingAttribute>(),
                    $"Setting '{name}' should be marked [UserScopedSetting].");
            }
        }

        [TestMethod]
        public void Settings_DeclaresExpectedDefaultValues() {
            // Defaults are compared as the raw strings stored in DefaultSettingValueAttribute, not
            // as typed values, and string equality is case-sensitive. For example, "True" passes
            // but "true" fails.
            AssertDefaultValue("IsKleosAddinEnabled", "True");
            AssertDefaultValue("CountryCode", "");
            AssertDefaultValue("KleosForOutlookLinkDownload", "");
            AssertDefaultValue("KleosForOutlookLinkServerDownload", "");
            AssertDefaultValue("SaveAttachmentsSeparately", "False");
            AssertDefaultValue("ShowAdditionalSettings", "False");

            // InstallationDate is the one declared setting whose test requires that no
            // DefaultSettingValue attribute is present.
            var installation = _settingsType.GetProperty("InstallationDate", BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(installation);
            Assert.IsNull(installation.GetCustomAttribute<DefaultSettingValueAttribute>(),
                "InstallationDate is not expected to declare a DefaultSettingValue.");
        }

        // ---- runtime round-trip ----

        [TestMethod]
        public void IsKleosAddinEnabled_RoundTripsValue() {
            // Keeps the current value first, so the finally block puts it back even when an
            // assertion fails partway through.
            var original = (bool)GetValue("IsKleosAddinEnabled");
            try {
                SetValue("IsKleosAddinEnabled", false);
                Assert.AreEqual(false, GetValue("IsKleosAddinEnabled"));

                SetValue("IsKleosAddinEnabled", true);
                Assert.AreEqual(true, GetValue("IsKleosAddinEnabled"));
            } finally {
                SetValue("IsKleosAddinEnabled", original);
            }
        }

        [TestMethod]
        public void CountryCode_RoundTripsValue() {
            var original = (string)GetValue("CountryCode");
            try {
                SetValue("CountryCode", "IT");
                Assert.AreEqual("IT", GetValue("CountryCode"));

                SetValue("CountryCode", "");
                Assert.AreEqual("", GetValue("CountryCode"));

                // Null is accepted for this string setting, and the read that follows must return
                // null rather than falling back to the declared empty default.
                SetValue("CountryCode", null);
                Assert.IsNull(GetValue("CountryCode"));
            } finally {
                SetValue("CountryCode", original);
            }
        }

        [TestMethod]
        public void StringSettings_RoundTripValues() {
            var names = new[] {
                "KleosForOutlookLinkDownload",
                "KleosForOutlookLinkServerDownload",
            };

            // Each name gets its own try/finally, so a failure on the first setting still restores
            // it before the loop exits.
            foreach (var name in names) {
                var original = (string)GetValue(name);
                try {
                    // Building the value from the setting's name gives each setting a distinct
                    // value, e.g. a value ending in its own name.
                    SetValue(name, "https://example.test/" + name);
                    Assert.AreEqual("https://example.test/" + name, GetValue(name));
                } finally {
                    SetValue(name, original);
                }
            }
        }

        [TestMethod]
        public void BoolSettings_RoundTripValues() {
            var names = new[] { "SaveAttachmentsSeparately", "ShowAdditionalSettings" };
            foreach (var name in names) {
                var original = (bool)GetValue(name);
                try {
                    SetValue(name, true);
                    Assert.AreEqual(true, GetValue(name));

                    SetValue(name, false);
                    Assert.AreEqual(false, GetValue(name));
                } finally {
                    SetValue(name, original);
                }
            }
        }

        [TestMethod]
        public void InstallationDate_RoundTripsValue() {
            // restore original from underlying collection
            var defaults = GetDefault();
            // Reads through the untyped indexer, which returns the stored object without the typed
            // property's cast. Writing the same object back through the indexer in the finally
            // block restores exactly what was there.
            var originalRaw = defaults["InstallationDate"];
            try {
                // DateTime equality compares ticks only, not Kind, so the UTC kind here does not
                // affect the assertion.
                var newDate = new DateTime(2023, 7, 15, 12, 34, 56, DateTimeKind.Utc);
                SetValue("InstallationDate", newDate);
                Assert.AreEqual(newDate, GetValue("InstallationDate"));
            } finally {
                defaults["InstallationDate"] = originalRaw;
            }
        }

        [TestMethod]
        public void SettingChanging_EventIsRaisedOnAssignment() {
            var defaults = GetDefault();
            var changingCount = 0;
            string lastSettingName = null;
            object lastNewValue = null;

            // The lambda captures local counters, so its effects are visible to the assertions
            // after the single assignment.
            SettingChangingEventHandler handler = (s, e) => {
                changingCount++;
                lastSettingName = e.SettingName;
                lastNewValue = e.NewValue;
            };

            defaults.SettingChanging += handler;
            try {
                var original = (bool)GetValue("IsKleosAddinEnabled");
                try {
                    // Assigning the negation of the current value guarantees the new value
                    // differs. The count is checked before the restoring assignment in the finally
                    // block, which may raise the event again.
                    SetValue("IsKleosAddinEnabled", !original);
                    Assert.AreEqual(1, changingCount, "SettingChanging should fire exactly once on assignment.");
                    Assert.AreEqual("IsKleosAddinEnabled", lastSettingName);
                    // NewValue is a boxed bool. Assert.AreEqual on objects uses Equals, so boxed
                    // true matches true.
                    Assert.AreEqual(!original, lastNewValue);
                } finally {
                    SetValue("IsKleosAddinEnabled", original);
                }
            } finally {
                // Unsubscribing in the outer finally keeps handlers from piling up on the shared
                // Default instance across tests.
                defaults.SettingChanging -= handler;
            }
        }

        [TestMethod]
        public void PropertyChanged_EventIsRaisedOnAssignment() {
            var defaults = GetDefault();
            var changedCount = 0;
            string lastPropertyName = null;

            PropertyChangedEventHandler handler = (s, e) => {
                changedCount++;
                lastPropertyName = e.PropertyName;
            };

            defaults.PropertyChanged += handler;
            try {
                var original = (string)GetValue("CountryCode");
                try {
                    // The random six-hex-digit suffix makes the value, e.g. "test-3f9a1c", almost
                    // surely differ from whatever is stored, so the assignment is a real change.
                    var newValue = "test-" + Guid.NewGuid().ToString("N").Substring(0, 6);
                    SetValue("CountryCode", newValue);
                    Assert.AreEqual(1, changedCount, "PropertyChanged should fire exactly once on assignment.");
                    Assert.AreEqual("CountryCode", lastPropertyName);
                } finally {
                    SetValue("CountryCode", original);
                }
            } finally {
                defaults.PropertyChanged -= handler;
            }
        }

        [TestMethod]
        public void Properties_CollectionContainsAllDeclaredSettings() {
            var defaults = GetDefault();
            // SettingsPropertyCollection is a non-generic enumerable, so Cast is needed before
            // projecting each property's Name.
            var names = defaults.Properties.Cast<SettingsProperty>().Select(p => p.Name).ToArray();

            var expected = new[] {
                "IsKleosAddinEnabled",
                "CountryCode",
                "KleosForOutlookLinkDownload",
                "InstallationDate",
                "KleosForOutlookLinkServerDownload",
                "SaveAttachmentsSeparately",
                "ShowAdditionalSettings",
            };

            foreach (var name in expected) {
                // Matching is ordinal and case-sensitive, and extra properties in the collection
                // are allowed.
                Assert.IsTrue(names.Contains(name, StringComparer.Ordinal),
                    $"Settings.Properties should contain '{name}'.");
            }
        }

        /// <summary>
        /// Fails when the property or its DefaultSettingValue attribute is missing. Otherwise it
        /// compares the attribute's raw Value string with the expected string.
        /// </summary>
        internal static void AssertDefaultValue(string name, string expected) {
            var prop = _settingsType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(prop, $"Expected setting property '{name}'.");
            var attr = prop.GetCustomAttribute<DefaultSettingValueAttribute>();
            Assert.IsNotNull(attr, $"Expected DefaultSettingValue on '{name}'.");
            Assert.AreEqual(expected, attr.Value, $"Unexpected default for '{name}'.");
        }
    }
}

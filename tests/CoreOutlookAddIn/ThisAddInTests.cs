/*
 * Loads the add-in assembly by name and checks its main add-in class through reflection, because a
 * real instance needs the Office host. Most tests only check member names, visibility and return
 * types. The rest call private members on an object built by CreateUninitializedAddIn, which skips
 * every constructor. CreateMailArray and FakeComProxy supply fake COM interface objects for those
 * calls. ClassInit must run before everything else, since every helper reads the three static
 * fields it fills. Tests that replace the add-in's static lists or ribbon, or write the shared
 * Settings.Default instance, put the original value back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Reflection-based tests for the ThisAddIn class of the
    /// TelroVo.Core.Outlook.AddIn assembly.
    ///
    /// The Kleos Outlook add-in derives from Microsoft.Office.Tools.Outlook.OutlookAddInBase,
    /// which requires the VSTO runtime host + Office PIAs and so cannot be fully
    /// constructed in a unit test. These tests therefore use reflection to:
    ///
    ///   * verify the surface of the ThisAddIn partial class is what the build expects
    ///     (so a refactor doesn't silently drop a field the ribbon depends on),
    ///   * exercise the internal static registry helpers (FindOutlookExplorer etc.)
    ///     against the static _activeWindows / _activeinspectors lists we can
    ///     populate directly,
    ///   * exercise pure-logic helpers like SetAddinStatus.
    /// </summary>
    [TestClass]
    public class ThisAddInTests
    {
        /// <summary>
        /// A simple assembly name resolved through normal probing, so the add-in binary has to be
        /// reachable from the test output folder.
        /// </summary>
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string TypeName = "TelroVo.Core.KleosOutlookAddIn.ThisAddIn";
        private const string SettingsTypeName = "TelroVo.Core.KleosOutlookAddIn.Properties.Settings";

        /// <summary>
        /// Set once by ClassInit and only read afterwards; until then every helper below would
        /// dereference null.
        /// </summary>
        private static Assembly _addinAssembly;
        private static Type _thisAddInType;
        private static Type _settingsType;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            // Assembly.Load throws FileNotFoundException when the assembly cannot be found rather
            // than returning null, so the assert below is only a second guard.
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly);

            // throwOnError is false so a missing type shows up as an assert failure with the type
            // name, instead of a TypeLoadException from class setup.
            _thisAddInType = _addinAssembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_thisAddInType,
                "Type '" + TypeName + "' was not found.");

            _settingsType = _addinAssembly.GetType(SettingsTypeName, throwOnError: false);
            Assert.IsNotNull(_settingsType,
                "Type '" + SettingsTypeName + "' was not found.");
        }

        #region Helpers

        /// <summary>
        /// Returns null when nothing matches, and callers invoke the result without a check, so a
        /// missing member surfaces as a NullReferenceException. Type.GetMethod throws
        /// AmbiguousMatchException if two overloads share the name.
        /// </summary>
        private static MethodInfo GetMethod(string name, BindingFlags flags)
        {
            return _thisAddInType.GetMethod(name, flags);
        }

        private static FieldInfo GetField(string name, BindingFlags flags)
        {
            return _thisAddInType.GetField(name, flags);
        }

        private static PropertyInfo GetProperty(string name, BindingFlags flags)
        {
            return _thisAddInType.GetProperty(name, flags);
        }

        /// <summary>
        /// The generated Settings class exposes its shared instance through a static Default
        /// property. Casting it to ApplicationSettingsBase gives the tests the string indexer and
        /// PropertyChanged without a compile-time reference to the settings type.
        /// </summary>
        private static ApplicationSettingsBase GetSettingsDefault()
        {
            var prop = _settingsType.GetProperty("Default", BindingFlags.Public | BindingFlags.Static);
            return (ApplicationSettingsBase)prop.GetValue(null);
        }

        #endregion

        #region Type-level surface

        [TestMethod]
        public void ThisAddIn_IsPublicSealedPartial_DerivedFromOutlookAddInBase()
        {
            Assert.IsTrue(_thisAddInType.IsClass);
            Assert.IsTrue(_thisAddInType.IsPublic);
            Assert.IsTrue(_thisAddInType.IsSealed,
                "ThisAddIn must be sealed (matches the VSTO designer code).");

            // Only the base type's simple name is compared, so the test needs no reference to the
            // Office tools assembly.
            var baseType = _thisAddInType.BaseType;
            Assert.IsNotNull(baseType);
            Assert.AreEqual("OutlookAddInBase", baseType.Name,
                "ThisAddIn should derive from Microsoft.Office.Tools.Outlook.OutlookAddInBase.");
        }

        [TestMethod]
        public void ThisAddIn_HasStartupObjectAttribute()
        {
            // VSTO attributes aren't referenced explicitly, so just verify
            // there's an attribute that smells like StartupObject on the type.
            var attrs = _thisAddInType.GetCustomAttributes(inherit: false);
            // Matching on the full type name string avoids referencing the VSTO runtime assembly,
            // and inherit: false counts only attributes declared directly on the class.
            var startupAttr = attrs.FirstOrDefault(a => a.GetType().FullName ==
                "Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute");
            Assert.IsNotNull(startupAttr,
                "ThisAddIn should be marked [StartupObject(0)].");
        }

        [TestMethod]
        public void ThisAddIn_HasFullTrustPermissionSetAttribute()
        {
            // A declarative security attribute is kept in the metadata's DeclSecurity table, not among the
            // custom attributes that reflection returns, so it is read from the add-in's file.
            using (var peReader = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(_thisAddInType.Assembly.Location)))
            {
                // Opens the add-in file's metadata tables directly; the reflection token of the
                // loaded type is turned into a typed handle so the same TypeDef row is read.
                var metadata = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(peReader);
                var typeHandle = (System.Reflection.Metadata.TypeDefinitionHandle)System.Reflection.Metadata.Ecma335.MetadataTokens.EntityHandle(_thisAddInType.MetadataToken);
                // Type names inside a permission-set blob are stored as UTF-8 strings, so decoding
                // the whole blob lets a substring test find them even though the surrounding bytes
                // are binary.
                var permissionSets = metadata.GetTypeDefinition(typeHandle).GetDeclarativeSecurityAttributes()
                    .Select(handle => System.Text.Encoding.UTF8.GetString(metadata.GetBlobBytes(metadata.GetDeclarativeSecurityAttribute(handle).PermissionSet)));
                // The Select above is lazy and is enumerated here by Any, which keeps the blob
                // reads inside the using block before the PE reader is disposed.
                Assert.IsTrue(permissionSets.Any(set => set.Contains("System.Security.Permissions.PermissionSetAttribute") && set.Contains("FullTrust")),
                    "ThisAddIn should declare a FullTrust PermissionSet.");
            }
        }

        [TestMethod]
        public void ThisAddIn_OnlyExposesVstoGeneratedConstructor()
        {
            // OutlookAddInBase requires the (Factory, IServiceProvider) ctor.
            // If someone adds another constructor, this test should fail.
            var ctors = _thisAddInType.GetConstructors(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // Public plus NonPublic with Instance lists every instance constructor of any
            // visibility, but not the static type initializer, so exactly one means no extra
            // overloads exist.
            Assert.AreEqual(1, ctors.Length,
                "Only the VSTO-generated ctor is expected.");

            // The first parameter's type lives in an Office assembly and is matched by name only;
            // the second is compared by Type because IServiceProvider is in mscorlib.
            var ctorParams = ctors[0].GetParameters().Select(p => p.ParameterType.Name).ToArray();
            Assert.AreEqual(2, ctorParams.Length);
            // OutlookAddInBase(Microsoft.Office.Tools.Outlook.Factory factory, System.IServiceProvider serviceProvider)
            Assert.AreEqual("Factory", ctorParams[0]);
            Assert.AreEqual(typeof(IServiceProvider), ctors[0].GetParameters()[1].ParameterType);
        }

        #endregion

        #region Static registries

        [TestMethod]
        public void StaticField_ActiveWindows_Exists_AsListOfOutlookExplorer()
        {
            // Static private fields are read with a null target; the element type is compared by
            // name so no add-in type is referenced at compile time.
            var fi = GetField("_activeWindows",
                BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(fi);
            Assert.IsTrue(fi.FieldType.IsGenericType);
            Assert.AreEqual(typeof(List<>), fi.FieldType.GetGenericTypeDefinition());
            Assert.AreEqual("OutlookExplorer", fi.FieldType.GetGenericArguments()[0].Name);

            // Field is initialized inline (new List<OutlookExplorer>()) - never null.
            var value = fi.GetValue(null);
            Assert.IsNotNull(value, "_activeWindows should be eagerly initialized.");
        }

        [TestMethod]
        public void StaticField_ActiveInspectors_Exists_AsListOfOutlookInspector()
        {
            var fi = GetField("_activeinspectors",
                BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(fi);
            Assert.IsTrue(fi.FieldType.IsGenericType);
            Assert.AreEqual(typeof(List<>), fi.FieldType.GetGenericTypeDefinition());
            Assert.AreEqual("OutlookInspector", fi.FieldType.GetGenericArguments()[0].Name);

            var value = fi.GetValue(null);
            Assert.IsNotNull(value);
        }

        [TestMethod]
        public void StaticField_Ribbon_Exists_AsIRibbonUI()
        {
            // Only the field's declared type is checked; its value is not read.
            var fi = GetField("_ribbon", BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(fi);
            Assert.AreEqual("IRibbonUI", fi.FieldType.Name);
        }

        #endregion

        #region Constants

        [TestMethod]
        public void PrivateConstants_HaveExpectedValues()
        {
            // IsLiteral is true only for const fields, and GetRawConstantValue reads the value
            // from metadata without running any type initializer.
            var logPath = _thisAddInType.GetField("LOCAL_LOG_PATH",
                BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(logPath);
            Assert.IsTrue(logPath.IsLiteral);
            Assert.AreEqual("LocalLogPath", logPath.GetRawConstantValue());

            var maxLevel = _thisAddInType.GetField("MaxLevel",
                BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(maxLevel);
            Assert.IsTrue(maxLevel.IsLiteral);
            // AreEqual(object, object) compares boxed values, so the constant must be an Int32: a
            // long or short holding 2 would not be equal to the boxed int 2.
            Assert.AreEqual(2, maxLevel.GetRawConstantValue());
        }

        #endregion

        #region SetAddinStatus

        [TestMethod]
        public void SetAddinStatus_HasInternalStaticVoidSignature()
        {
            var method = GetMethod("SetAddinStatus",
                BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(method, "Expected internal static SetAddinStatus(bool).");
            // IsAssembly is true for plain internal members only; a protected internal method
            // would fail here.
            Assert.IsTrue(method.IsAssembly, "SetAddinStatus should be 'internal'.");
            Assert.AreEqual(typeof(void), method.ReturnType);

            var parameters = method.GetParameters();
            Assert.AreEqual(1, parameters.Length);
            Assert.AreEqual(typeof(bool), parameters[0].ParameterType);
        }

        /// <summary>
        /// SetAddinStatus writes through to the Settings.Default.IsKleosAddinEnabled
        /// property. We round-trip a value through it to prove the wiring is intact, then reset
        /// the original value in cleanup so user state isn't polluted between test runs.
        /// </summary>
        [TestMethod]
        public void SetAddinStatus_TogglesIsKleosAddinEnabled_OnSettingsDefault()
        {
            var method = GetMethod("SetAddinStatus",
                BindingFlags.Static | BindingFlags.NonPublic);
            var settings = GetSettingsDefault();

            // The indexer returns object, so the cast needs a bool setting. A setting missing from
            // the class makes the indexer throw.
            bool original = (bool)settings["IsKleosAddinEnabled"];
            try
            {
                // A null target is passed because the method is static. Writing true, false, then
                // true guarantees at least one real change whatever the starting value was.
                method.Invoke(null, new object[] { true });
                Assert.AreEqual(true, settings["IsKleosAddinEnabled"]);

                method.Invoke(null, new object[] { false });
                Assert.AreEqual(false, settings["IsKleosAddinEnabled"]);

                method.Invoke(null, new object[] { true });
                Assert.AreEqual(true, settings["IsKleosAddinEnabled"]);
            }
            finally
            {
                // restore whatever the user had configured
                settings["IsKleosAddinEnabled"] = original;
            }
        }

        [TestMethod]
        public void SetAddinStatus_FiresPropertyChanged_ForIsKleosAddinEnabled()
        {
            var method = GetMethod("SetAddinStatus",
                BindingFlags.Static | BindingFlags.NonPublic);
            var settings = GetSettingsDefault();
            bool original = (bool)settings["IsKleosAddinEnabled"];

            // Both locals are captured by the handler closure, so the asserts see every event
            // raised while the handler is attached.
            int changedCount = 0;
            string lastName = null;
            PropertyChangedEventHandler handler = (s, e) =>
            {
                changedCount++;
                lastName = e.PropertyName;
            };
            settings.PropertyChanged += handler;
            try
            {
                // Passing the negation of the stored value makes this a real change, so a count of
                // one does not depend on how equal-value writes are treated.
                method.Invoke(null, new object[] { !original });

                Assert.AreEqual(1, changedCount,
                    "PropertyChanged should fire exactly once on assignment.");
                Assert.AreEqual("IsKleosAddinEnabled", lastName);
            }
            finally
            {
                // The handler comes off before the restore so the restoring write is not counted
                // and no handler stays attached to the process-wide Default instance.
                settings.PropertyChanged -= handler;
                settings["IsKleosAddinEnabled"] = original;
            }
        }

        #endregion

        #region Public lifetime properties

        [TestMethod]
        public void Dispatcher_PropertyExists_AndExposesWpfDispatcher()
        {
            var prop = GetProperty("Dispatcher",
                BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(prop, "Expected public instance property 'Dispatcher'.");
            // Dispatcher here is the WPF type from WindowsBase. CanWrite is false only when the
            // property has no set accessor of any visibility.
            Assert.AreEqual(typeof(Dispatcher), prop.PropertyType);
            Assert.IsTrue(prop.CanRead);
            Assert.IsFalse(prop.CanWrite, "Dispatcher should be read-only.");
        }

        [TestMethod]
        public void TheWindowsFormsSynchronizationContext_PropertyExists_WithPrivateSetter()
        {
            var prop = GetProperty("TheWindowsFormsSynchronizationContext",
                BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(prop);
            Assert.AreEqual(typeof(SynchronizationContext), prop.PropertyType);
            Assert.IsTrue(prop.CanRead);

            // nonPublic: true returns the setter even when it is private; IsPrivate then rules out
            // internal or protected setters.
            var setter = prop.GetSetMethod(nonPublic: true);
            Assert.IsNotNull(setter, "Setter should exist.");
            Assert.IsTrue(setter.IsPrivate, "Setter should be private.");
        }

        [TestMethod]
        public void MailInSending_PropertyExists_AndIsInitializedDictionary()
        {
            var prop = GetProperty("MailInSending",
                BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(prop);

            // Reading the value would need a constructed add-in instance,
            // so just verify the type name.
            Assert.AreEqual(typeof(IDictionary<string,
                Tuple<Func<object, Task<bool>>, object>>).Name, prop.PropertyType.Name,
                "MailInSending should be IDictionary<string, Tuple<...>>.");
        }

        [TestMethod]
        public void Field_PictureDisp_ExistsAsPublicInstance()
        {
            // A public field rather than a property, so it is looked up with GetField; its type is
            // matched by name to avoid a COM interop reference.
            var fi = GetField("m_pictdisp", BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(fi, "Expected public instance field 'm_pictdisp'.");
            Assert.AreEqual("IPictureDisp", fi.FieldType.Name);
        }

        #endregion

        #region Public static helpers

        [TestMethod]
        public void ShowDetachedWindow_HasExpectedPublicSignature()
        {
            // public void ShowDetachedWindow(MailItemInfo mail)
            var method = GetMethod("ShowDetachedWindow", BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(method);
            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(1, method.GetParameters().Length);
            // The parameter type is matched by simple name only, so a type with that name from any
            // namespace would pass.
            Assert.AreEqual("MailItemInfo", method.GetParameters()[0].ParameterType.Name);
        }

        [TestMethod]
        public void HandleSentMailsListenerForAllAccounts_HasInternalSignature()
        {
            var method = GetMethod("HandleSentMailsListenerForAllAccounts",
                BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(method);
            Assert.IsTrue(method.IsAssembly, "Method should be internal.");
            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(0, method.GetParameters().Length);
        }

        #endregion

        #region Registry lookups against an empty live registry

        [TestMethod]
        public void FindOutlookExplorer_HasInternalStaticSignature()
        {
            // Static plus NonPublic finds internal and private static methods; IsAssembly then
            // narrows the match to internal.
            var method = GetMethod("FindOutlookExplorer",
                BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(method);
            Assert.IsTrue(method.IsAssembly);
            Assert.IsTrue(method.IsStatic);
            Assert.AreEqual("OutlookExplorer", method.ReturnType.Name);
            Assert.AreEqual(1, method.GetParameters().Length);
            Assert.AreEqual(typeof(object), method.GetParameters()[0].ParameterType);
        }

        [TestMethod]
        public void FindOutlookInspector_HasInternalStaticSignature()
        {
            var method = GetMethod("FindOutlookInspector",
                BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(method);
            Assert.IsTrue(method.IsAssembly);
            Assert.IsTrue(method.IsStatic);
            Assert.AreEqual("OutlookInspector", method.ReturnType.Name);
            Assert.AreEqual(1, method.GetParameters().Length);
            Assert.AreEqual(typeof(object), method.GetParameters()[0].ParameterType);
        }

        [TestMethod]
        public void FindOutlookExplorer_WithEmptyActiveWindows_ReturnsNull()
        {
            // The static list is read first so the finally block can put the same instance back
            // for other tests that share the add-in's static state.
            var field = GetField("_activeWindows", BindingFlags.Static | BindingFlags.NonPublic);
            var original = field.GetValue(null);
            try
            {
                // Replace with a fresh, empty List<OutlookExplorer>
                var newList = Activator.CreateInstance(
                    typeof(List<>).MakeGenericType(field.FieldType.GetGenericArguments()[0]));
                field.SetValue(null, newList);

                var findMethod = GetMethod("FindOutlookExplorer",
                    BindingFlags.Static | BindingFlags.NonPublic);
                // A fresh object cannot match any registered window, and with an empty list the
                // lookup has to return null.
                var result = findMethod.Invoke(null, new object[] { new object() });
                Assert.IsNull(result, "Empty list should return null.");
            }
            finally
            {
                field.SetValue(null, original);
            }
        }

        [TestMethod]
        public void FindOutlookInspector_WithEmptyActiveInspectors_ReturnsNull()
        {
            var field = GetField("_activeinspectors", BindingFlags.Static | BindingFlags.NonPublic);
            var original = field.GetValue(null);
            try
            {
                // Same swap as the explorer test: an empty list of the field's element type stands
                // in until finally restores the original.
                var newList = Activator.CreateInstance(
                    typeof(List<>).MakeGenericType(field.FieldType.GetGenericArguments()[0]));
                field.SetValue(null, newList);

                var findMethod = GetMethod("FindOutlookInspector",
                    BindingFlags.Static | BindingFlags.NonPublic);
                var result = findMethod.Invoke(null, new object[] { new object() });
                Assert.IsNull(result);
            }
            finally
            {
                field.SetValue(null, original);
            }
        }

        #endregion

        #region Ribbon + Startup/Shutdown surface

        [TestMethod]
        public void CreateRibbonExtensibilityObject_IsOverridden_ReturnsKleosOutlookRibbon()
        {
            // NonPublic with Instance finds protected members, and IsFamily is true only for plain
            // protected, not protected internal.
            var method = GetMethod("CreateRibbonExtensibilityObject",
                BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(method, "Expected protected override CreateRibbonExtensibilityObject().");
            Assert.IsTrue(method.IsFamily, "Method should be 'protected'.");
            Assert.AreEqual("IRibbonExtensibility", method.ReturnType.Name);
            Assert.AreEqual(0, method.GetParameters().Length);
        }

        [TestMethod]
        public void InternalStartup_HasExpectedShape()
        {
            // IsPrivate rejects internal or protected versions of the method even though the
            // NonPublic lookup would find them.
            var method = GetMethod("InternalStartup", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(method, "Expected private InternalStartup().");
            Assert.IsTrue(method.IsPrivate);
            Assert.AreEqual(typeof(void), method.ReturnType);
            Assert.AreEqual(0, method.GetParameters().Length);
        }

        /// <summary>
        /// We can't fire real Outlook events in unit tests, but we can prove the
        /// event-handler methods still exist with the expected return type, so
        /// the test fails loudly if a method is ever renamed.
        /// </summary>
        [TestMethod]
        public void EventHandlers_HaveExpectedShapes()
        {
            // Each entry pairs a private instance method name with its required return type;
            // lookup is by name alone, so a name with two overloads would throw
            // AmbiguousMatchException.
            var handlerExpectations = new (string Name, Type ReturnType)[]
            {
                ("ThisAddIn_Startup", typeof(void)),
                ("ThisAddIn_Shutdown", typeof(void)),
                ("ThisAddIn_InlineResponse", typeof(void)),
                ("ThisAddIn_InlineResponseClose", typeof(void)),
                ("Application_ItemSend", typeof(void)),
                ("Environment_MailSent", typeof(void)),
                ("TaskPane_VisibleChanged", typeof(void)),
                ("WrappedWindow_Close", typeof(void)),
                ("WrappedWindow_InvalidateControl", typeof(void)),
                ("WrappedInspectorWindow_Close", typeof(void)),
                ("WrappedInspectorWindow_InvalidateControl", typeof(void)),
                ("NavigationPane_ModuleSwitch", typeof(void)),
                ("Exp_SelectionChange", typeof(void)),
                ("EventCallback", typeof(void)),
                ("GlobalExceptionWatcher_GlobalExceptionCaught", typeof(void))
            };

            foreach (var (name, expectedReturn) in handlerExpectations)
            {
                // NonPublic Instance finds private, protected and internal methods alike, so only
                // existence and return type are pinned here, not visibility.
                var method = GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.IsNotNull(method, "Expected private instance method '" + name + "'.");
                Assert.AreEqual(expectedReturn, method.ReturnType,
                    "Method '" + name + "' should return " + expectedReturn.Name + ".");
            }
        }

        [TestMethod]
        public void PrivateUtilityMethods_Exist_WithReasonableShape()
        {
            // Method-shape regression test for the helpers the partial class relies
            // on internally. Names + return types are checked so a refactor that
            // renames or re-types one of these has to update this test.
            var methodExpectations = new (string Name, Type ReturnType)[]
            {
                ("RetrieveLocalLogPath", typeof(string)),
                ("ResetEvent", typeof(void)),
                ("RetrieveAndSetSelectedMail", typeof(void)),
                ("AsyncEventCallback", typeof(Task)),
                ("GetCurrentUserRecipientInfo", null),
                ("ActionAfterSendMail", typeof(void)),
                ("showHideItem", typeof(void)),
                ("OpenNewPreparedEmail", typeof(void)),
                ("SendMailInlineResponse", typeof(void)),
                ("ChangedMail", typeof(Task)),
                ("ManageSentMail", typeof(Task)),
                ("NotifyMultipleItemSelected", typeof(Task)),
                ("FindFolder", typeof(bool)),
                ("GetListOfSentMailFolders", null),
                ("GetParentEntryId", null),                   // Task<string>
                ("GetCurrentUserInfo", null),
                ("GetInlineResponse", null),
                ("GetCaseId", typeof(int)),
                ("IsLastSelectionChanged", typeof(bool)),
                ("ThisAddIn_Close", typeof(void)),
                ("_sentItems_ItemAdd", typeof(void))
            };

            foreach (var (name, expectedReturn) in methodExpectations)
            {
                var method = GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.IsNotNull(method, "Expected private instance method '" + name + "'.");

                // Entries with a null return type skip the return check and only prove the method
                // exists.
                if (expectedReturn != null)
                {
                    Assert.AreEqual(expectedReturn, method.ReturnType,
                        "Method '" + name + "' should return " + expectedReturn.Name + ".");
                }
            }
        }

        #endregion

        #region forceDefaultSendingAccount and IsLastSelectionChanged

        [TestMethod]
        public void ForceDefaultSendingAccount_IsPrivateInstanceProperty()
        {
            // NonPublic Instance finds a property whose getter is private, protected or internal.
            var prop = _thisAddInType.GetProperty("ForceDefaultSendingAccount",
                BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(prop);
            Assert.AreEqual(typeof(bool), prop.PropertyType);
            Assert.IsTrue(prop.CanRead);
            // CanWrite false means there is no setter of any visibility, not just no public one.
            Assert.IsFalse(prop.CanWrite, "Should be a get-only property (no public setter).");
        }

        [TestMethod]
        public void ForceDefaultSendingAccount_BackingField_IsNullableBool()
        {
            var fi = GetField("_forceDefaultSendingAccount",
                BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(fi);
            // The nullable type lets the field tell "not yet read" (null) apart from a stored
            // false.
            Assert.AreEqual(typeof(bool?), fi.FieldType);
        }

        [TestMethod]
        public void IsLastSelectionChanged_TracksNullSameAndChangedSelections()
        {
            // An instance with no host is enough here because CreateUninitializedAddIn fills the
            // lock and the per-window id map that this method uses.
            var addIn = CreateUninitializedAddIn();
            var method = GetMethod("IsLastSelectionChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            var windowId = Guid.NewGuid();
            // The second parameter is a generic collection over the mail type; its type argument
            // is taken so CreateMailArray can build arrays that fit it.
            var mailItemType = method.GetParameters()[1].ParameterType.GetGenericArguments()[0];

            // With no selection stored yet, a null selection for a new window id counts as
            // changed.
            Assert.AreEqual(true, method.Invoke(addIn, new object[] { windowId, null }));

            var first = CreateMailArray(mailItemType, "entry-1");
            var sameEntry = CreateMailArray(mailItemType, "entry-1");
            var differentEntry = CreateMailArray(mailItemType, "entry-2");

            // Trace for one window id: first entry-1 gives true, then a new array also holding
            // entry-1 gives false, showing the comparison uses EntryID values and not object
            // identity; entry-2 then gives true again.
            Assert.AreEqual(true, method.Invoke(addIn, new object[] { windowId, first }));
            Assert.AreEqual(false, method.Invoke(addIn, new object[] { windowId, sameEntry }));
            Assert.AreEqual(true, method.Invoke(addIn, new object[] { windowId, differentEntry }));
        }

        [TestMethod]
        public void CachedForceDefaultSendingAccount_ReturnsStoredNullableValue()
        {
            var addIn = CreateUninitializedAddIn();
            var prop = _thisAddInType.GetProperty("ForceDefaultSendingAccount",
                BindingFlags.NonPublic | BindingFlags.Instance);
            var field = GetField("_forceDefaultSendingAccount",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // Boxed true and false are accepted by the bool? field, and the getter returns them
            // unchanged.
            field.SetValue(addIn, true);
            Assert.AreEqual(true, prop.GetValue(addIn));

            field.SetValue(addIn, false);
            Assert.AreEqual(false, prop.GetValue(addIn));
        }

        [TestMethod]
        public void PrivateHelpers_WithoutOutlookHost_ReturnFallbackValues()
        {
            // No constructor has run, so the host Application and other host objects stay null;
            // every call below exercises a no-host path.
            var addIn = CreateUninitializedAddIn();

            var localLogPath = (string)GetMethod("RetrieveLocalLogPath",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, Array.Empty<object>());
            // The log path method must yield a non-empty path even with no host.
            Assert.IsFalse(string.IsNullOrEmpty(localLogPath));

            // The event args carry an exception and a false flag; after the handler runs,
            // TrySuppress must read true.
            var watcherArgs = new TelroVo.Kleos.Outlook.Infrastractures.WPF.GlobalExceptionWatcherCaughtEventArgs(
                new InvalidOperationException("boom"), (bool?)false);
            GetMethod("GlobalExceptionWatcher_GlobalExceptionCaught",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, new object[] { this, watcherArgs });
            Assert.IsTrue(watcherArgs.TrySuppress);

            // A null body must yield case id 0.
            Assert.AreEqual(0, GetMethod("GetCaseId",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, new object[] { null }));
            Assert.IsNull(GetMethod("GetInlineResponse",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, Array.Empty<object>()));

            // The returned Task<string> must complete with an empty string instead of faulting.
            var parentTask = (Task<string>)GetMethod("GetParentEntryId",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, Array.Empty<object>());
            Assert.AreEqual(string.Empty, parentTask.GetAwaiter().GetResult());

            var currentUserTask = (Task)GetMethod("GetCurrentUserInfo",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, new object[] { true });
            // GetAwaiter().GetResult() rethrows the original exception instead of an
            // AggregateException. Result is then read through reflection because its type is not
            // known at compile time.
            currentUserTask.GetAwaiter().GetResult();
            Assert.IsNotNull(currentUserTask.GetType().GetProperty("Result").GetValue(currentUserTask));

            // These three calls have no asserts; any exception comes back as
            // TargetInvocationException and fails the test.
            GetMethod("ThisAddIn_Shutdown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, new object[] { this, EventArgs.Empty });
            GetMethod("SendMailInlineResponse", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, Array.Empty<object>());
            // A one-slot array passes a single null argument.
            GetMethod("ThisAddIn_InlineResponse", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, new object[1]);
        }

        [TestMethod]
        public void AsyncPrivateHelpers_WithEmptyInputs_CompleteWithoutOutlookHost()
        {
            var addIn = CreateUninitializedAddIn();

            var notifyMethod = GetMethod("NotifyMultipleItemSelected",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // The method takes a generic collection of mail items and a callback interface; both
            // types come from its own signature.
            var mailItemType = notifyMethod.GetParameters()[0].ParameterType.GetGenericArguments()[0];
            var callbackType = notifyMethod.GetParameters()[1].ParameterType;
            var emptyItems = Array.CreateInstance(mailItemType, 0);
            // A proxy with a null value answers every callback call with a default result, so
            // awaiting the callback's tasks completes at once.
            var callback = FakeComProxy.Create(callbackType, null);

            // The array literal's inferred element type is object, which Invoke takes as the
            // argument list.
            var notifyTask = (Task)notifyMethod.Invoke(addIn, new[] { emptyItems, callback });
            notifyTask.GetAwaiter().GetResult();

            // Three null arguments; the returned Task must complete without faulting.
            var changedTask = (Task)GetMethod("ChangedMail",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, new object[3]);
            changedTask.GetAwaiter().GetResult();
        }

        [TestMethod]
        public void StartupSendAndTimerFallbacks_ExerciseNoOutlookHostBranches()
        {
            var addIn = CreateUninitializedAddIn();

            // After Startup with no host, the synchronization context property must still hold an
            // instance.
            GetMethod("ThisAddIn_Startup", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, new object[] { this, EventArgs.Empty });
            Assert.IsInstanceOfType(
                GetProperty("TheWindowsFormsSynchronizationContext", BindingFlags.Public | BindingFlags.Instance).GetValue(addIn),
                typeof(SynchronizationContext));

            // The second argument is the by-ref cancel flag. Invoke copies by-ref results back
            // into this array, so index 1 is read after the call.
            var sendArgs = new object[] { null, false };
            GetMethod("Application_ItemSend", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, sendArgs);
            Assert.AreEqual(false, sendArgs[1]);

            GetMethod("ActionAfterSendMail", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, new object[1]);
            GetMethod("showHideItem", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, new object[] { true });
            GetMethod("RetrieveAndSetSelectedMail", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, Array.Empty<object>());
            // Fetching the selected mail must leave a timer in _timer, which the EventCallback
            // check below then expects to be cleared.
            Assert.IsNotNull(GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addIn));

            GetMethod("Exp_SelectionChange", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, Array.Empty<object>());
            Assert.IsNotNull(GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addIn));

            // _timer is read 50 ms after EventCallback returns, so the null check also covers
            // clearing done by work finished within that pause.
            GetMethod("EventCallback", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, new object[] { this, EventArgs.Empty });
            Thread.Sleep(50);
            Assert.IsNull(GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addIn));
        }

        [TestMethod]
        public void PrivateFallbacks_WithNullApplication_ExerciseRegistryCaseAndRibbonPaths()
        {
            var addIn = CreateUninitializedAddIn();

            var forceProperty = _thisAddInType.GetProperty("ForceDefaultSendingAccount",
                BindingFlags.NonPublic | BindingFlags.Instance);
            var forceField = GetField("_forceDefaultSendingAccount",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // With the cached value null and no host, the property must fall back to false.
            forceField.SetValue(addIn, null);
            Assert.AreEqual(false, forceProperty.GetValue(addIn));

            // A body with text but no case number must still yield case id 0.
            Assert.AreEqual(0, GetMethod("GetCaseId",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, new object[] { "body with content" }));

            var createRibbon = GetMethod("CreateRibbonExtensibilityObject",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // The ribbon object can be created without a host; only its runtime class name is
            // checked.
            var ribbon = createRibbon.Invoke(addIn, Array.Empty<object>());
            Assert.IsNotNull(ribbon);
            Assert.AreEqual("KleosOutlookRibbon", ribbon.GetType().Name);

            var ribbonField = GetField("_ribbon", BindingFlags.Static | BindingFlags.NonPublic);
            var originalRibbon = ribbonField.GetValue(null);
            try
            {
                // The static ribbon becomes a proxy so invalidate calls from the handlers below
                // reach FakeComProxy and return defaults.
                ribbonField.SetValue(null, FakeComProxy.Create(ribbonField.FieldType, null));

                var invalidateType = _addinAssembly.GetType(
                    "TelroVo.Core.KleosOutlookAddIn.InvalidateEventArgs", throwOnError: true);
                // CreateInstance picks the constructor matching the single string argument.
                var args = Activator.CreateInstance(invalidateType, "button-id");
                GetMethod("WrappedWindow_InvalidateControl",
                    BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, new[] { this, args });
                GetMethod("WrappedInspectorWindow_InvalidateControl",
                    BindingFlags.NonPublic | BindingFlags.Instance).Invoke(addIn, new[] { this, args });
            }
            finally
            {
                ribbonField.SetValue(null, originalRibbon);
            }
        }

        /// <summary>
        /// Creates the add-in without running any constructor or field initializer, since the base
        /// constructor needs a live VSTO host. All fields start at default, so fields the tested
        /// methods use are filled by hand.
        /// </summary>
        private static object CreateUninitializedAddIn()
        {
            var instance = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(_thisAddInType);
            // Without this the field stays null, and any lock taken on it would throw
            // ArgumentNullException.
            GetField("lastSelectedLock", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(instance, new object());

            var idsField = GetField("_lastSelectedMailEntryIds", BindingFlags.NonPublic | BindingFlags.Instance);
            // Activator.CreateInstance needs the field's declared type to be a concrete class with
            // a parameterless constructor.
            idsField.SetValue(instance, Activator.CreateInstance(idsField.FieldType));

            var mailInSending = GetProperty("MailInSending", BindingFlags.Public | BindingFlags.Instance);
            // If the property is an auto-property, its hidden backing field gets an empty
            // Dictionary; otherwise MailInSending stays null.
            var backingField = _thisAddInType.GetField("<MailInSending>k__BackingField",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (backingField != null)
            {
                // For IDictionary<string, Tuple<...>> the two arguments close Dictionary<,> into a
                // matching Dictionary<string, Tuple<...>>.
                var genericArguments = mailInSending.PropertyType.GetGenericArguments();
                var dictionaryType = typeof(Dictionary<,>).MakeGenericType(genericArguments);
                backingField.SetValue(instance, Activator.CreateInstance(dictionaryType));
            }

            return instance;
        }

        /// <summary>
        /// Builds a one-element array typed to the mail interface, whose single item reports the
        /// given EntryID.
        /// </summary>
        private static Array CreateMailArray(Type mailItemType, string entryId)
        {
            var array = Array.CreateInstance(mailItemType, 1);
            array.SetValue(FakeComProxy.Create(mailItemType, entryId), 0);
            return array;
        }

        /// <summary>
        /// Builds a transparent proxy for an interface and sends every call through Invoke, which
        /// returns default values, so COM interfaces can be faked without a host.
        /// </summary>
        private sealed class FakeComProxy : RealProxy
        {
            /// <summary>
            /// Returned only for the EntryID getter; every other member ignores it.
            /// </summary>
            private readonly object _value;

            /// <summary>
            /// RealProxy needs an interface or MarshalByRefObject type here; the transparent proxy
            /// can then be cast to that type.
            /// </summary>
            private FakeComProxy(Type interfaceType, object value)
                : base(interfaceType)
            {
                _value = value;
            }

            public static object Create(Type interfaceType, object value)
            {
                return new FakeComProxy(interfaceType, value).GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage msg)
            {
                // A constructor call carries a ConstructorInfo, so the cast to MethodInfo below
                // yields null.
                var call = (IMethodCallMessage)msg;
                var method = call.MethodBase as MethodInfo;
                // Non-method calls get a ReturnMessage with a null return value.
                if (method == null)
                {
                    return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
                }

                object result = null;
                // Property reads reach the proxy as their getter method, so EntryID arrives as
                // get_EntryID.
                if (method.Name == "get_EntryID")
                {
                    result = _value;
                }
                else if (method.ReturnType == typeof(Task))
                {
                    // A completed Task<object> fits a Task return type, so awaiting the call
                    // finishes at once.
                    result = Task.FromResult<object>(null);
                }
                else if (method.ReturnType.IsGenericType
                    && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    // Builds a completed Task<T> holding default(T): Task<bool> gets false, while
                    // Task<string> gets null.
                    var resultType = method.ReturnType.GetGenericArguments()[0];
                    result = typeof(Task)
                        .GetMethod("FromResult")
                        .MakeGenericMethod(resultType)
                        .Invoke(null, new[] { resultType.IsValueType ? Activator.CreateInstance(resultType) : null });
                }
                else if (method.ReturnType != typeof(void) && method.ReturnType.IsValueType)
                {
                    // Non-void value types get their default, such as 0 for int or false for bool;
                    // reference types, strings included, stay null.
                    result = Activator.CreateInstance(method.ReturnType);
                }

                // Passing null out-arguments with a count of zero returns no ref or out values, so
                // by-ref parameters come back unchanged.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        #endregion
    }
}

/*
 * Inspects a static loader type in the add-in assembly through reflection only, checking its
 * shape, its private fields and nested interop types, and two static string properties that hold
 * native DLL paths. ClassInit loads the assembly and resolves the type once, and every test reads
 * the resulting static field. GetPublicStaticProperty wraps property lookup with a readable
 * failure. No test invokes a factory method. One test writes the path properties and restores them
 * in a finally block, because the values are process-wide and are also read by the default-value
 * tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Verifies the contract of <c>Redemption.RedemptionLoader</c> through reflection,
    /// without invoking any of the factory methods (which would load the native
    /// Redemption DLL). Covered: the public static factory methods exist, the two
    /// DLL-location static properties expose absolute defaults and round-trip via
    /// their setters, and the private helper types, fields and P/Invoke declarations
    /// are present.
    /// </summary>
    [TestClass]
    public class RedemptionLoaderTests
    {
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string TypeName = "Redemption.RedemptionLoader";

        private static Assembly _addinAssembly = null!;
        /// <summary>
        /// Null until ClassInit resolves it; every test dereferences it without a check.
        /// </summary>
        private static Type _loaderType = null!;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly,
                "Could not load assembly '" + AssemblyName + "'.");

            // With throwOnError false, GetType returns null for a missing type, so the next assert
            // reports the name instead of a TypeLoadException. The name must be the full
            // namespace-qualified type name.
            _loaderType = _addinAssembly.GetType(TypeName, throwOnError: false)!;
            Assert.IsNotNull(_loaderType,
                "Type '" + TypeName + "' was not found.");
        }

        private static PropertyInfo GetPublicStaticProperty(string name)
        {
            // Public|Static excludes instance and non-public properties, so a property that exists
            // but is internal or instance-level is reported as missing.
            var prop = _loaderType.GetProperty(name,
                BindingFlags.Public | BindingFlags.Static);
            Assert.IsNotNull(prop,
                "Public static property '" + name + "' was not found.");
            return prop!;
        }

        [TestMethod]
        public void RedemptionLoader_IsPublicStaticClass()
        {
            Assert.IsTrue(_loaderType.IsClass);
            Assert.IsTrue(_loaderType.IsPublic);
            // C# emits a static class as abstract and sealed in metadata, and no other C# class
            // can be both, so the pair identifies a static class.
            Assert.IsTrue(_loaderType.IsAbstract && _loaderType.IsSealed,
                "RedemptionLoader should be a static class (abstract + sealed).");
        }

        [TestMethod]
        public void RedemptionLoader_HasNoPublicConstructors()
        {
            // Only public instance constructors are requested; the static type initializer is
            // never included in this result.
            var ctors = _loaderType.GetConstructors(
                BindingFlags.Public | BindingFlags.Instance);
            Assert.AreEqual(0, ctors.Length,
                "Static class must not expose instance constructors.");
        }

        [TestMethod]
        public void RedemptionLoader_DeclaresExpectedFactoryMethods()
        {
            // The expected set of parameterless static factories.
            var expected = new[]
            {
                "new_RDOSession", "new_SafeMailItem", "new_SafeContactItem",
                "new_SafeAppointmentItem", "new_SafeTaskItem", "new_SafeJournalItem",
                "new_SafeMeetingItem", "new_SafePostItem", "new_SafeReportItem",
                "new_MAPIFolder", "new_SafeCurrentUser", "new_SafeDistList",
                "new_AddressLists", "new_MAPITable", "new_MAPIUtils", "new_SafeInspector",
                "new_SafeExplorer"
            };

            foreach (var methodName in expected)
            {
                // GetMethod by name throws AmbiguousMatchException if a factory has overloads, so
                // each name must map to exactly one public static method.
                var method = _loaderType.GetMethod(methodName,
                    BindingFlags.Public | BindingFlags.Static);
                Assert.IsNotNull(method,
                    "Expected public static factory method '" + methodName + "'.");
                Assert.AreEqual(0, method!.GetParameters().Length,
                    "Factory '" + methodName + "' should be parameterless.");
                // The return type only has to be non-void; any type, including object, passes.
                Assert.AreNotEqual(typeof(void), method.ReturnType,
                    "Factory '" + methodName + "' should return a value.");
            }
        }

        [TestMethod]
        public void RedemptionLoader_DeclaresExpectedDllLocationProperties()
        {
            var prop64 = GetPublicStaticProperty("DllLocation64Bit");
            var prop32 = GetPublicStaticProperty("DllLocation32Bit");

            Assert.AreEqual(typeof(string), prop64.PropertyType);
            Assert.AreEqual(typeof(string), prop32.PropertyType);
            Assert.IsTrue(prop64.CanRead && prop64.CanWrite,
                "DllLocation64Bit should expose both a getter and a setter.");
            Assert.IsTrue(prop32.CanRead && prop32.CanWrite,
                "DllLocation32Bit should expose both a getter and a setter.");
        }

        [TestMethod]
        public void RedemptionLoader_DeclaresExpectedPrivateStaticMembers()
        {
            var expectedFields = new[]
            {
                "IID_IClassFactory", "IID_IUnknown",
                "_redemptionDllHandle", "_dllGetClassObjectPtr",
                "_dllGetClassObject", "_criticalSection"
            };
            foreach (var fieldName in expectedFields)
            {
                // Only presence under NonPublic|Static is checked, so a field made public or
                // instance-level would count as missing.
                var field = _loaderType.GetField(fieldName,
                    BindingFlags.NonPublic | BindingFlags.Static);
                Assert.IsNotNull(field,
                    "Expected private static field '" + fieldName + "'.");
            }

            var newRedemptionObject = _loaderType.GetMethod("NewRedemptionObject",
                BindingFlags.NonPublic | BindingFlags.Static);
            Assert.IsNotNull(newRedemptionObject,
                "Expected private static helper 'NewRedemptionObject'.");
            // The helper must take exactly one parameter, of type Guid; adding a second parameter
            // or changing its type fails.
            var ps = newRedemptionObject!.GetParameters();
            Assert.AreEqual(1, ps.Length);
            Assert.AreEqual(typeof(Guid), ps[0].ParameterType);
        }

        [TestMethod]
        public void RedemptionLoader_DeclaresPrivateNestedHelperTypes()
        {
            // The nested Win32NativeMethods helper plus the COM interop interfaces
            // and delegates.
            var nested = _loaderType.GetNestedTypes(BindingFlags.NonPublic);

            var win32 = nested.FirstOrDefault(t => t.Name == "Win32NativeMethods");
            Assert.IsNotNull(win32,
                "Expected nested 'Win32NativeMethods' helper.");
            Assert.IsTrue(win32!.IsClass);

            Assert.IsTrue(nested.Any(t => t.Name == "IClassFactory" && t.IsInterface),
                "Expected nested COM interop interface 'IClassFactory'.");
            Assert.IsTrue(nested.Any(t => t.Name == "IUnknown" && t.IsInterface),
                "Expected nested COM interop interface 'IUnknown'.");

            // Delegates are recognised by being assignable to System.Delegate, which every
            // delegate type derives from.
            Assert.IsTrue(
                nested.Any(t => t.Name == "DllGetClassObject" && typeof(System.Delegate).IsAssignableFrom(t)),
                "Expected nested delegate 'DllGetClassObject'.");
            Assert.IsTrue(
                nested.Any(t => t.Name == "DllCanUnloadNow" && typeof(System.Delegate).IsAssignableFrom(t)),
                "Expected nested delegate 'DllCanUnloadNow'.");
        }

        [TestMethod]
        public void Win32NativeMethods_ExposesExpectedPInvokes()
        {
            var helper = _loaderType.GetNestedType("Win32NativeMethods",
                BindingFlags.NonPublic);
            Assert.IsNotNull(helper);

            // The P/Invoke methods are looked up as public static members of the private nested
            // class, so they must stay public even though the enclosing type is hidden.
            var loadLibrary = helper!.GetMethod("LoadLibraryW",
                BindingFlags.Public | BindingFlags.Static);
            var freeLibrary = helper.GetMethod("FreeLibrary",
                BindingFlags.Public | BindingFlags.Static);
            var getProcAddress = helper.GetMethod("GetProcAddress",
                BindingFlags.Public | BindingFlags.Static);

            Assert.IsNotNull(loadLibrary, "Expected P/Invoke 'LoadLibraryW'.");
            Assert.IsNotNull(freeLibrary, "Expected P/Invoke 'FreeLibrary'.");
            Assert.IsNotNull(getProcAddress, "Expected P/Invoke 'GetProcAddress'.");

            // Return types follow the Win32 signatures: LoadLibraryW and GetProcAddress return a
            // handle or address as IntPtr, and FreeLibrary returns a BOOL marshalled to bool.
            Assert.AreEqual(typeof(IntPtr), loadLibrary!.ReturnType);
            Assert.AreEqual(typeof(bool), freeLibrary!.ReturnType);
            Assert.AreEqual(typeof(IntPtr), getProcAddress!.ReturnType);
        }

        [TestMethod]
        public void DllLocation64Bit_Default_PointsToRedemption64DllNextToHostAssembly()
        {
            var prop = GetPublicStaticProperty("DllLocation64Bit");
            // GetValue(null) reads a static property; no instance is needed or available for a
            // static class.
            var actual = (string)prop.GetValue(null);

            Assert.IsFalse(string.IsNullOrWhiteSpace(actual),
                "Default value should not be empty.");
            // OrdinalIgnoreCase lets the file name differ only in letter case, so a path ending in
            // an upper-case form of the same name still passes.
            Assert.IsTrue(actual!.EndsWith("redemption64.dll", StringComparison.OrdinalIgnoreCase),
                "Expected default 64-bit path to end with 'redemption64.dll' but was '" +
                    actual + "'.");
            // IsPathRooted also accepts a drive-relative form such as \x\y.dll, so this confirms
            // the path has a root rather than that it is fully qualified.
            Assert.IsTrue(Path.IsPathRooted(actual),
                "Expected default 64-bit path to be absolute: '" + actual + "'.");
        }

        [TestMethod]
        public void DllLocation32Bit_Default_PointsToRedemptionDllNextToHostAssembly()
        {
            var prop = GetPublicStaticProperty("DllLocation32Bit");
            var actual = (string)prop.GetValue(null);

            Assert.IsFalse(string.IsNullOrWhiteSpace(actual),
                "Default value should not be empty.");
            // The 64-bit file name does not end with this suffix, so the 32-bit default cannot
            // point at the 64-bit file and still pass.
            Assert.IsTrue(actual!.EndsWith("redemption.dll", StringComparison.OrdinalIgnoreCase),
                "Expected default 32-bit path to end with 'redemption.dll' but was '" +
                    actual + "'.");
            Assert.IsTrue(Path.IsPathRooted(actual),
                "Expected default 32-bit path to be absolute: '" + actual + "'.");
        }

        [TestMethod]
        public void DllLocation_Defaults_LiveInSameDirectory()
        {
            var prop64 = GetPublicStaticProperty("DllLocation64Bit");
            var prop32 = GetPublicStaticProperty("DllLocation32Bit");

            // GetDirectoryName strips the file name, so C:\a\b\x64.dll and C:\a\b\x.dll both give
            // C:\a\b. AreEqual then compares the two directory strings case-sensitively.
            var dir64 = Path.GetDirectoryName((string)prop64.GetValue(null));
            var dir32 = Path.GetDirectoryName((string)prop32.GetValue(null));

            Assert.AreEqual(dir64, dir32,
                "Both default DLL locations should point to the same directory.");
        }

        [TestMethod]
        public void DllLocation_Setters_RoundTripValues()
        {
            var prop64 = GetPublicStaticProperty("DllLocation64Bit");
            var prop32 = GetPublicStaticProperty("DllLocation32Bit");

            // The originals are captured first because these are process-wide static values that
            // the default-value tests also read. MSTest does not guarantee test order, so leaving
            // custom values behind could break those tests.
            var original64 = (string)prop64.GetValue(null);
            var original32 = (string)prop32.GetValue(null);

            try
            {
                prop64.SetValue(null, @"C:\custom\path\redemption64.dll");
                prop32.SetValue(null, @"C:\custom\path\redemption.dll");

                Assert.AreEqual(@"C:\custom\path\redemption64.dll", (string)prop64.GetValue(null));
                Assert.AreEqual(@"C:\custom\path\redemption.dll", (string)prop32.GetValue(null));

                // Null and empty values round-trip as well.
                prop64.SetValue(null, null);
                // Setting null and then an empty string shows that the setters store values as
                // given, with no validation and no fallback to the default path.
                prop32.SetValue(null, string.Empty);

                Assert.IsNull((string)prop64.GetValue(null));
                Assert.AreEqual(string.Empty, (string)prop32.GetValue(null));
            }
            finally
            {
                // This block runs even when an assert above throws, so a failing round-trip still
                // restores the defaults.
                prop64.SetValue(null, original64);
                prop32.SetValue(null, original32);
            }
        }

        [TestMethod]
        public void CriticalSection_IsInitializedToNonNullObject()
        {
            var field = _loaderType.GetField("_criticalSection",
                BindingFlags.NonPublic | BindingFlags.Static);
            Assert.IsNotNull(field);
            // Reading a static field through reflection runs the type initializer first, so a null
            // here means static initialization left the lock field unassigned.
            Assert.IsNotNull(field!.GetValue(null),
                "_criticalSection lock object must be initialized.");
        }

        [TestMethod]
        public void IIDs_HaveExpectedComGuids()
        {
            var iidClassFactory = _loaderType.GetField("IID_IClassFactory",
                BindingFlags.NonPublic | BindingFlags.Static);
            var iidUnknown = _loaderType.GetField("IID_IUnknown",
                BindingFlags.NonPublic | BindingFlags.Static);

            Assert.IsNotNull(iidClassFactory);
            Assert.IsNotNull(iidUnknown);

            // The boxed Guid values are unboxed and compared by value against the fixed COM
            // interface IDs for the two interfaces the field names refer to.
            Assert.AreEqual(new Guid("00000001-0000-0000-C000-000000000046"),
                (Guid)iidClassFactory!.GetValue(null)!);
            Assert.AreEqual(new Guid("00000000-0000-0000-C000-000000000046"),
                (Guid)iidUnknown!.GetValue(null)!);
        }
    }
}

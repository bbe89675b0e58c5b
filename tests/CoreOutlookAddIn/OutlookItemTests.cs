/*
 * Tests an internal wrapper type from the add-in assembly entirely through reflection, because the
 * test project cannot name the type directly. ClassInit loads the assembly and the type once into
 * static fields, and every helper and test reads them, so ClassInit must run before any test. The
 * reflection helpers create instances, read and write public properties and invoke public methods,
 * and they unwrap TargetInvocationException so tests see the wrapper's own exception. Structural
 * tests check the type's shape: its constructor, private fields, private helpers and public
 * members. Behaviour tests replace the private m_type field with RecordingDispatchType, a
 * TypeDelegator that answers late-bound calls from a dictionary and records member names, so
 * property and method routing can be checked without a running Outlook.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    [TestClass]
    public class OutlookItemTests
    {
        /// <summary>
        /// Used with Assembly.Load. TypeName must be the full namespace-qualified name, or GetType
        /// returns null and ClassInit fails its assertion.
        /// </summary>
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string TypeName = "TelroVo.Core.KleosOutlookAddIn.OutlookItem";

        /// <summary>
        /// Set once in ClassInit and shared by all tests; they are null until it runs.
        /// </summary>
        private static Assembly _addinAssembly;
        private static Type _outlookItemType;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly, "Could not load assembly 'TelroVo.Core.Outlook.AddIn'.");

            // throwOnError is false, so a missing type reaches the assertion below with a readable
            // message instead of raising a TypeLoadException.
            _outlookItemType = _addinAssembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_outlookItemType, "Type 'TelroVo.Core.KleosOutlookAddIn.OutlookItem' was not found.");
        }

        /// <summary>
        /// Activator picks the public constructor that takes one argument. Exceptions thrown inside
        /// the constructor arrive wrapped in TargetInvocationException and are not unwrapped here,
        /// which the null-item test relies on.
        /// </summary>
        private static object CreateOutlookItem(object wrapped)
        {
            return Activator.CreateInstance(_outlookItemType, new[] { wrapped });
        }

        /// <summary>
        /// Looks up only public instance properties. A reflective call wraps whatever the getter
        /// throws, so the filtered catch rethrows the inner exception, letting tests catch
        /// MissingMemberException directly.
        /// </summary>
        private static object GetProperty(object outlookItem, string name)
        {
            var prop = _outlookItemType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            Assert.IsNotNull(prop, $"Public instance property '{name}' was not found.");

            try
            {
                return prop.GetValue(outlookItem);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Same unwrapping as GetProperty. A value that cannot be converted to the property type
        /// fails inside SetValue itself, not in the setter, so that error is not a
        /// TargetInvocationException and passes through unchanged.
        /// </summary>
        private static void SetProperty(object outlookItem, string name, object value)
        {
            var prop = _outlookItemType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            Assert.IsNotNull(prop, $"Public instance property '{name}' was not found.");

            try
            {
                prop.SetValue(outlookItem, value);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Checks the type's shape: an internal, concrete class that can still be derived from.
        /// </summary>
        [TestMethod]
        public void OutlookItem_IsInternalNonAbstractClass()
        {
            Assert.IsTrue(_outlookItemType.IsClass);
            Assert.IsFalse(_outlookItemType.IsPublic, "OutlookItem should be internal.");
            Assert.IsFalse(_outlookItemType.IsAbstract);
            Assert.IsFalse(_outlookItemType.IsSealed);
        }

        [TestMethod]
        public void OutlookItem_HasSinglePublicConstructor_TakingObject()
        {
            // GetConstructors with no flags returns only public instance constructors, so a
            // private or static constructor does not affect this count.
            ConstructorInfo[] ctors = _outlookItemType.GetConstructors();
            Assert.AreEqual(1, ctors.Length, "Expected exactly one public constructor.");

            ParameterInfo[] ps = ctors[0].GetParameters();
            Assert.AreEqual(1, ps.Length);
            Assert.AreEqual(typeof(object), ps[0].ParameterType);
        }

        [TestMethod]
        public void OutlookItem_DefinesPrivateHelperMethods()
        {
            MethodInfo getPropertyValue = _outlookItemType.GetMethod("GetPropertyValue", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo setPropertyValue = _outlookItemType.GetMethod("SetPropertyValue", BindingFlags.Instance | BindingFlags.NonPublic);
            // CallMethod is overloaded, and GetMethod by name alone would throw
            // AmbiguousMatchException. The overloads are therefore told apart by parameter count,
            // one and two.
            MethodInfo callMethod0 = _outlookItemType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == "CallMethod" && m.GetParameters().Length == 1);
            MethodInfo callMethod2 = _outlookItemType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == "CallMethod" && m.GetParameters().Length == 2);

            Assert.IsNotNull(getPropertyValue, "Expected private GetPropertyValue(string).");
            Assert.IsNotNull(setPropertyValue, "Expected private SetPropertyValue(string, object).");
            Assert.IsNotNull(callMethod0, "Expected private CallMethod(string).");
            Assert.IsNotNull(callMethod2, "Expected private CallMethod(string, object[]).");
        }

        [TestMethod]
        public void OutlookItem_DeclaresExpectedPrivateFields()
        {
            FieldInfo itemField = _outlookItemType.GetField("m_item", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo typeField = _outlookItemType.GetField("m_type", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo argsField = _outlookItemType.GetField("m_args", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.IsNotNull(itemField, "Expected private 'm_item' field.");
            Assert.IsNotNull(typeField, "Expected private 'm_type' field.");
            Assert.IsNotNull(argsField, "Expected private 'm_args' field.");
            // The exact field types matter. The behaviour test writes a RecordingDispatchType into
            // m_type through reflection, and that only works because the field is typed Type.
            Assert.AreEqual(typeof(object), itemField.FieldType);
            Assert.AreEqual(typeof(Type), typeField.FieldType);
            Assert.AreEqual(typeof(object[]), argsField.FieldType);
        }

        [TestMethod]
        public void OutlookItem_ExposesExpectedPublicSurface()
        {
            var expectedProperties = new[]
            {
                "Actions", "Application", "Attachments", "BillingInformation", "Body", "Categories", "Class", "Companies",
                "ConversationIndex", "ConversationTopic", "CreationTime", "DownloadState", "EntryID", "FormDescription",
                "InnerObject", "GetInspector", "Importance", "IsConflict", "ItemProperties", "LastModificationTime", "Links",
                "MarkForDownload", "MessageClass", "Mileage", "NoAging", "OutlookInternalVersion", "OutlookVersion", "Parent",
                "PropertyAccessor", "Saved", "Sensitivity", "Session", "Size", "Subject", "UnRead", "UserProperties"
            };
            var expectedMethods = new[]
            {
                "Close", "Copy", "Display", "Move", "PrintOut", "Save", "SaveAs", "ShowCategoriesDialog"
            };

            // Each property is looked up on its own, so the failure message names the first
            // missing one.
            foreach (string name in expectedProperties)
            {
                Assert.IsNotNull(_outlookItemType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public), $"Expected public property '{name}' to exist.");
            }

            foreach (string name in expectedMethods)
            {
                // Methods are matched by name only, so any overload with that name passes.
                Assert.IsTrue(
                    _outlookItemType.GetMethods(BindingFlags.Instance | BindingFlags.Public).Any(mi => mi.Name == name),
                    $"Expected public method '{name}' to exist.");
            }
        }

        [TestMethod]
        public void Constructor_StoresWrappedItemAndItsType()
        {
            var wrapped = new FakeItem();

            object oi = CreateOutlookItem(wrapped);

            FieldInfo itemField = _outlookItemType.GetField("m_item", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo typeField = _outlookItemType.GetField("m_type", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo argsField = _outlookItemType.GetField("m_args", BindingFlags.Instance | BindingFlags.NonPublic);

            // AreSame requires the very instance passed in, not an equal copy. The stored type
            // must be the runtime type of the item, and the args array must start empty.
            Assert.AreSame(wrapped, itemField.GetValue(oi));
            Assert.AreEqual(typeof(FakeItem), typeField.GetValue(oi));
            Assert.IsInstanceOfType(argsField.GetValue(oi), typeof(object[]));
            Assert.AreEqual(0, ((object[])argsField.GetValue(oi)).Length);
        }

        [TestMethod]
        public void Constructor_NullItem_ThrowsNullReferenceException()
        {
            // Assert.Fail throws AssertFailedException, which the catch below does not handle, so
            // a constructor that accepts null still fails the test.
            try
            {
                CreateOutlookItem(null);
                Assert.Fail("Expected NullReferenceException.");
            }
            catch (TargetInvocationException ex)
            {
                // The constructor's exception comes wrapped because CreateOutlookItem does not
                // unwrap it.
                Assert.IsInstanceOfType(ex.InnerException, typeof(NullReferenceException));
            }
        }

        [TestMethod]
        public void InnerObject_ReturnsWrappedInstance()
        {
            var wrapped = new FakeItem();
            object outlookItem = CreateOutlookItem(wrapped);

            // InnerObject must hand back the same reference given to the constructor.
            Assert.AreSame(wrapped, GetProperty(outlookItem, "InnerObject"));
        }

        [TestMethod]
        public void DispatchBackedPropertiesAndMethods_RouteThroughLateBoundType()
        {
            // EmptyFake has no members. Once m_type is swapped for the recorder, every value read
            // below can only come from the recorder's dictionary, which shows each property goes
            // through m_type rather than through the object itself.
            var wrapped = new EmptyFake();
            object outlookItem = CreateOutlookItem(wrapped);
            var fakeType = new RecordingDispatchType(typeof(EmptyFake));
            SetPrivateField(outlookItem, "m_type", fakeType);

            fakeType.Values["BillingInformation"] = "billing";
            fakeType.Values["Body"] = "body";
            fakeType.Values["Categories"] = "category";
            fakeType.Values["Class"] = 43;
            fakeType.Values["Companies"] = "company";
            fakeType.Values["ConversationIndex"] = "conversation-index";
            fakeType.Values["ConversationTopic"] = "conversation-topic";
            fakeType.Values["CreationTime"] = new DateTime(2024, 1, 2, 3, 4, 5);
            // Enum values are taken from the interop assembly so that their boxed type matches
            // each property's declared type. Only the round trip matters, not which enum member is
            // used.
            fakeType.Values["DownloadState"] = GetFirstEnumValue("OlDownloadState");
            fakeType.Values["EntryID"] = "entry-id";
            // Enum.Parse with the wrapper property's own PropertyType keeps the boxed value's type
            // identical to what the getter returns.
            fakeType.Values["Importance"] = Enum.Parse(GetOutlookProperty("Importance").PropertyType, "olImportanceHigh");
            fakeType.Values["IsConflict"] = true;
            fakeType.Values["LastModificationTime"] = new DateTime(2024, 2, 3, 4, 5, 6);
            fakeType.Values["MarkForDownload"] = GetFirstEnumValue("OlRemoteStatus");
            fakeType.Values["MessageClass"] = "IPM.Note";
            fakeType.Values["Mileage"] = "42";
            fakeType.Values["NoAging"] = false;
            // The L suffix matters. AreEqual on objects compares with Equals, and a boxed int
            // 160000 is not equal to a boxed long 160000.
            fakeType.Values["OutlookInternalVersion"] = 160000L;
            fakeType.Values["OutlookVersion"] = "16.0";
            fakeType.Values["Saved"] = true;
            fakeType.Values["Sensitivity"] = GetFirstEnumValue("OlSensitivity");
            fakeType.Values["Size"] = 1234L;
            fakeType.Values["Subject"] = "subject";
            fakeType.Values["UnRead"] = true;
            fakeType.Values["Copy"] = new object();
            fakeType.Values["Move"] = new object();

            Assert.AreEqual("billing", GetProperty(outlookItem, "BillingInformation"));
            Assert.AreEqual("body", GetProperty(outlookItem, "Body"));
            Assert.AreEqual("category", GetProperty(outlookItem, "Categories"));
            Assert.AreEqual("company", GetProperty(outlookItem, "Companies"));
            Assert.AreEqual("conversation-index", GetProperty(outlookItem, "ConversationIndex"));
            Assert.AreEqual("conversation-topic", GetProperty(outlookItem, "ConversationTopic"));
            Assert.AreEqual(fakeType.Values["CreationTime"], GetProperty(outlookItem, "CreationTime"));
            Assert.AreEqual(fakeType.Values["DownloadState"], GetProperty(outlookItem, "DownloadState"));
            Assert.AreEqual("entry-id", GetProperty(outlookItem, "EntryID"));
            Assert.AreEqual(fakeType.Values["Importance"], GetProperty(outlookItem, "Importance"));
            Assert.AreEqual(true, GetProperty(outlookItem, "IsConflict"));
            Assert.AreEqual(fakeType.Values["LastModificationTime"], GetProperty(outlookItem, "LastModificationTime"));
            Assert.AreEqual(fakeType.Values["MarkForDownload"], GetProperty(outlookItem, "MarkForDownload"));
            Assert.AreEqual("IPM.Note", GetProperty(outlookItem, "MessageClass"));
            Assert.AreEqual("42", GetProperty(outlookItem, "Mileage"));
            Assert.AreEqual(false, GetProperty(outlookItem, "NoAging"));
            Assert.AreEqual(160000L, GetProperty(outlookItem, "OutlookInternalVersion"));
            Assert.AreEqual("16.0", GetProperty(outlookItem, "OutlookVersion"));
            Assert.AreEqual(true, GetProperty(outlookItem, "Saved"));
            Assert.AreEqual(fakeType.Values["Sensitivity"], GetProperty(outlookItem, "Sensitivity"));
            Assert.AreEqual(1234L, GetProperty(outlookItem, "Size"));
            Assert.AreEqual("subject", GetProperty(outlookItem, "Subject"));
            Assert.AreEqual(true, GetProperty(outlookItem, "UnRead"));
            // These members have no dictionary entry, and the recorder returns null for unknown
            // names. A null here means the getter passed the late-bound result through unchanged.
            Assert.IsNull(GetProperty(outlookItem, "Actions"));
            Assert.IsNull(GetProperty(outlookItem, "Application"));
            Assert.IsNull(GetProperty(outlookItem, "Attachments"));
            Assert.IsNull(GetProperty(outlookItem, "FormDescription"));
            Assert.IsNull(GetProperty(outlookItem, "GetInspector"));
            Assert.IsNull(GetProperty(outlookItem, "ItemProperties"));
            Assert.IsNull(GetProperty(outlookItem, "Links"));
            Assert.IsNull(GetProperty(outlookItem, "Parent"));
            Assert.IsNull(GetProperty(outlookItem, "PropertyAccessor"));
            Assert.IsNull(GetProperty(outlookItem, "Session"));
            Assert.IsNull(GetProperty(outlookItem, "UserProperties"));

            SetProperty(outlookItem, "BillingInformation", "new billing");
            SetProperty(outlookItem, "Body", "new body");
            SetProperty(outlookItem, "Categories", "new category");
            SetProperty(outlookItem, "Companies", "new company");
            // Enum-typed setters are given the same boxed values read earlier, so SetValue needs
            // no conversion.
            SetProperty(outlookItem, "Importance", fakeType.Values["Importance"]);
            SetProperty(outlookItem, "MarkForDownload", fakeType.Values["MarkForDownload"]);
            SetProperty(outlookItem, "MessageClass", "IPM.Custom");
            SetProperty(outlookItem, "Mileage", "84");
            SetProperty(outlookItem, "NoAging", true);
            SetProperty(outlookItem, "Sensitivity", fakeType.Values["Sensitivity"]);
            SetProperty(outlookItem, "Subject", "new subject");
            SetProperty(outlookItem, "UnRead", false);
            // The recorder stores args[0] under the member name on a set call. Reading Subject and
            // UnRead back from Values proves the setter forwarded its value.
            Assert.AreEqual("new subject", fakeType.Values["Subject"]);
            Assert.AreEqual(false, fakeType.Values["UnRead"]);

            // Close takes one enum argument, so the first OlInspectorClose value is passed to
            // satisfy InvokeInstance's parameter-count match.
            InvokeInstance(outlookItem, "Close", GetFirstEnumValue("OlInspectorClose"));
            Assert.AreSame(fakeType.Values["Copy"], InvokeInstance(outlookItem, "Copy"));
            InvokeInstance(outlookItem, "Display");
            // Passing an explicit one-element array of null makes args hold a single null
            // argument. A bare null would make args itself null, and args.Length would throw.
            Assert.AreSame(fakeType.Values["Move"], InvokeInstance(outlookItem, "Move", new object[] { null }));
            InvokeInstance(outlookItem, "PrintOut");
            InvokeInstance(outlookItem, "Save");
            // The path is never used, because the recorder only records the member name and
            // returns null.
            InvokeInstance(outlookItem, "SaveAs", "C:\\temp\\mail.msg", GetFirstEnumValue("OlSaveAsType"));
            InvokeInstance(outlookItem, "ShowCategoriesDialog");

            // Only Close and SaveAs are checked by name. Copy and Move are checked through their
            // returned objects, and the other calls only need to not throw.
            CollectionAssert.Contains(fakeType.InvokedMembers, "Close");
            CollectionAssert.Contains(fakeType.InvokedMembers, "SaveAs");
        }

        [TestMethod]
        public void GetProperty_OnMissingMember_ThrowsMissingMemberException()
        {
            // Here m_type stays the real EmptyFake type, so a late-bound lookup of Body finds no
            // member.
            var wrapped = new EmptyFake();
            object outlookItem = CreateOutlookItem(wrapped);

            try
            {
                GetProperty(outlookItem, "Body");
                Assert.Fail("Expected an exception to be thrown.");
            }
            catch (MissingMemberException)
            {
            }
        }

        [TestMethod]
        public void SetProperty_OnMissingMember_ThrowsMissingMemberException()
        {
            var wrapped = new EmptyFake();
            object outlookItem = CreateOutlookItem(wrapped);

            try
            {
                SetProperty(outlookItem, "Subject", "x");
                Assert.Fail("Expected an exception to be thrown.");
            }
            catch (MissingMemberException)
            {
            }
        }

        /// <summary>
        /// Returns the PropertyInfo so callers can build values of exactly its PropertyType.
        /// </summary>
        private static PropertyInfo GetOutlookProperty(string name)
        {
            PropertyInfo prop = _outlookItemType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            Assert.IsNotNull(prop);
            return prop;
        }

        private static object GetFirstEnumValue(string typeName)
        {
            // Searches the assemblies already loaded for one that defines the interop type, and
            // loads the interop assembly by name only if none does. This avoids binding a second
            // copy whose enum types would not match the wrapper's property types.
            Assembly outlookAssembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetType("Microsoft.Office.Interop.Outlook." + typeName, false) != null)
                ?? Assembly.Load("Microsoft.Office.Interop.Outlook");
            // throwOnError is true, so a misspelt enum name fails here with a TypeLoadException.
            Type enumType = outlookAssembly.GetType("Microsoft.Office.Interop.Outlook." + typeName, true);
            // Takes the element at index 0 of Enum.GetValues, which orders values by their
            // underlying numbers.
            return Enum.GetValues(enumType).GetValue(0);
        }

        private static object InvokeInstance(object instance, string methodName, params object[] args)
        {
            // Picks the first public method whose name and parameter count match; parameter types
            // are ignored. With no extra arguments, args is an empty array, so zero-parameter
            // overloads are chosen.
            MethodInfo method = _outlookItemType
                .GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            Assert.IsNotNull(method, "Expected public method " + methodName);
            try
            {
                return method.Invoke(instance, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Writes a non-public instance field so a test can inject its own Type into the wrapper.
        /// </summary>
        private static void SetPrivateField(object instance, string fieldName, object value)
        {
            FieldInfo field = _outlookItemType.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            field.SetValue(instance, value);
        }

        /// <summary>
        /// Stands in for a wrapped item where only its identity and runtime type are checked.
        /// </summary>
        private sealed class FakeItem
        {
        }

        /// <summary>
        /// Has no members, so any late-bound lookup against its real type fails, which the
        /// missing-member tests rely on.
        /// </summary>
        private sealed class EmptyFake
        {
        }

        /// <summary>
        /// TypeDelegator forwards every member to the delegated type except InvokeMember, which is
        /// overridden here. It can therefore stand in for the wrapper's stored Type while keeping
        /// the wrapped type's identity.
        /// </summary>
        private sealed class RecordingDispatchType : TypeDelegator
        {
            /// <summary>
            /// Keyed by member name. It holds the value returned for property reads and method
            /// calls, and set calls overwrite the entry.
            /// </summary>
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            /// <summary>
            /// Keeps every invoked name in call order, duplicates included.
            /// </summary>
            public readonly List<string> InvokedMembers = new List<string>();

            public RecordingDispatchType(Type delegatingType)
                : base(delegatingType)
            {
            }

            public override object InvokeMember(
                string name,
                BindingFlags invokeAttr,
                Binder binder,
                object target,
                object[] args,
                ParameterModifier[] modifiers,
                CultureInfo culture,
                string[] namedParameters)
            {
                // Recorded before any branch, so gets, sets and method calls are all logged.
                InvokedMembers.Add(name);

                // Either set flag counts as a write. GetProperty, GetField and InvokeMethod calls
                // fall through to the lookup below.
                if ((invokeAttr & (BindingFlags.SetField | BindingFlags.SetProperty)) != 0)
                {
                    // For example, setting Subject to "new subject" stores args[0]. A set with no
                    // arguments stores null.
                    Values[name] = args != null && args.Length > 0 ? args[0] : null;
                    return null;
                }

                // TryGetValue leaves value null for an unknown name, so unset members read as null
                // instead of throwing.
                Values.TryGetValue(name, out object value);
                return value;
            }
        }
    }
}

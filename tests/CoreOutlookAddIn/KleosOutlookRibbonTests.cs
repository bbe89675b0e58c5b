/*
 * Loads the ribbon class by name from the add-in assembly once, then tests it through reflection
 * without an Outlook host. The type and assembly are stored in two static fields during class
 * initialization, and every test and helper reads them from there. Metadata tests check the class
 * shape, its COM visibility, its interface, its constructor, its callback names, a private helper
 * and a field. Behaviour tests call GetCustomUI, GetContent and the visibility callbacks through
 * the Invoke helper. For the callbacks, the tests pass ribbon controls built by FakeComProxy,
 * whose Context returns proxied Outlook Explorer or Inspector objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Unit tests for <see cref="KleosOutlookRibbon"/> (Outlook COM ribbon host for
    /// TelroVo.Core.Outlook.AddIn). The class is loaded via reflection from the
    /// addin assembly.
    ///
    /// Tests in this file avoid constructing a real Outlook ribbon COM object.
    /// They:
    ///   * Inspect type metadata (interface, attributes, public API surface).
    ///   * Call <c>GetCustomUI</c> with each known ribbonID and verify the embedded
    ///     XML resource is returned verbatim and is well-formed XML.
    ///   * Call <c>GetCustomUI</c> with an unknown ribbonID and verify the empty-
    ///     string contract.
    /// </summary>
    [TestClass]
    public class KleosOutlookRibbonTests
    {
        /// <summary>
        /// Resolved with Assembly.Load by display name, so the add-in assembly must be reachable
        /// from the test run's probing path.
        /// </summary>
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        /// <summary>
        /// Full name including namespace; the lookup in ClassInit is case-sensitive and returns
        /// null rather than throwing when the type is absent.
        /// </summary>
        private const string TypeName = "TelroVo.Core.KleosOutlookAddIn.KleosOutlookRibbon";

        /// <summary>
        /// Expected root namespace of every full customUI document returned by GetCustomUI; a
        /// document using the 2006/01 namespace fails the namespace assertion.
        /// </summary>
        private const string CustomUiNamespace = "http://schemas.microsoft.com/office/2009/07/customui";
        /// <summary>
        /// Namespace expected on the menu fragment returned by GetContent, which differs from the
        /// full-document namespace above.
        /// </summary>
        private const string CustomUi2006Namespace = "http://schemas.microsoft.com/office/2006/01/customui";

        /// <summary>
        /// Set once by ClassInit and then only read; helpers such as Invoke and OutlookType depend
        /// on it being set before any test runs.
        /// </summary>
        private static Assembly _addinAssembly;
        /// <summary>
        /// Every reflection lookup in this class goes through this type, including the parameter
        /// type that CreateRibbonControl takes from GetContent.
        /// </summary>
        private static Type _ribbonType;

        private const uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Runs once before the first test; if either assertion fails, MSTest reports every test in
        /// the class as failed instead of running them.
        /// </summary>
        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly, $"Could not load assembly '{AssemblyName}'.");

            // throwOnError false turns a missing type into null, so the following assertion
            // reports the type name instead of a later NullReferenceException.
            _ribbonType = _addinAssembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_ribbonType, $"Type '{TypeName}' was not found.");
        }

        // ---------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------

        private static object CreateRibbon() => Activator.CreateInstance(_ribbonType);

        /// <summary>
        /// Selects the first public instance method whose name and parameter count match; parameter
        /// types are not compared, so overloads with the same count resolve to whichever GetMethods
        /// lists first. A null args array counts as zero parameters. For example, passing control
        /// and true finds the two-parameter OnMyToggleClick.
        /// </summary>
        private static object Invoke(object instance, string methodName, params object[] args)
        {
            var method = _ribbonType
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (args?.Length ?? 0));

            // Fails with the searched name and arity when no match exists, so a renamed or
            // re-signatured callback shows up as an assertion failure and not as a null reference.
            Assert.IsNotNull(method, $"Public instance method '{methodName}' with {(args?.Length ?? 0)} parameter(s) was not found.");
            try
            {
                return method.Invoke(instance, args);
            }
            catch (TargetInvocationException tex) when (tex.InnerException != null)
            {
                // Rethrowing the inner exception lets tests and catch filters see the callback's
                // own exception type instead of the reflection wrapper; its stack trace restarts
                // at this line.
                throw tex.InnerException;
            }
        }

        // ---------------------------------------------------------------
        // Type-level metadata
        // ---------------------------------------------------------------

        [TestMethod]
        public void KleosOutlookRibbon_IsPublicComVisibleClass()
        {
            // The class must be a concrete, public, non-sealed class; each property is asserted
            // separately so a failure names the broken rule.
            Assert.IsTrue(_ribbonType.IsClass);
            Assert.IsTrue(_ribbonType.IsPublic);
            Assert.IsFalse(_ribbonType.IsAbstract);
            Assert.IsFalse(_ribbonType.IsSealed);

            // Returns null when the attribute is absent, so the null check comes first; an
            // explicit ComVisible(false) passes the first assertion and fails the second.
            var comVisible = _ribbonType.GetCustomAttribute<ComVisibleAttribute>();
            Assert.IsNotNull(comVisible, "KleosOutlookRibbon must be marked [ComVisible].");
            Assert.IsTrue(comVisible.Value, "ComVisible(true) is required for ribbon callbacks.");
        }

        [TestMethod]
        public void KleosOutlookRibbon_ImplementsIRibbonExtensibility()
        {
            // Matching on the interface's full name rather than a typeof comparison makes the
            // check pass whichever loaded assembly defines the interface.
            var iface = _ribbonType
                .GetInterfaces()
                .FirstOrDefault(i => i.FullName == "Microsoft.Office.Core.IRibbonExtensibility");

            Assert.IsNotNull(iface, "KleosOutlookRibbon must implement Microsoft.Office.Core.IRibbonExtensibility.");
        }

        [TestMethod]
        public void KleosOutlookRibbon_HasParameterlessPublicConstructor()
        {
            // GetConstructors with no flags returns only public instance constructors, so static
            // or non-public constructors do not affect this count.
            var ctors = _ribbonType.GetConstructors();
            Assert.AreEqual(1, ctors.Length);
            Assert.AreEqual(0, ctors[0].GetParameters().Length);

            // Constructing it actually runs the implicit (compiler-generated) default
            // constructor and proves there are no static initializer side-effects that
            // would block loading the type outside an Outlook host.
            var instance = CreateRibbon();
            Assert.IsNotNull(instance);
        }

        [TestMethod]
        public void KleosOutlookRibbon_DeclaresExpectedRibbonCallbacks()
        {
            // Only the presence of each name is checked; signatures and return types are not, and
            // any overload with the name satisfies the check.
            var expectedNames = new[]
            {
                "GetCustomUI",
                "Ribbon_Load",
                "Kleos_Get_Image",
                "MyTab_GetVisible",
                "MyNewMailTabInspector_GetVisible",
                "MyTabInspector_GetVisible",
                "MyBackstageTab_GetVisible",
                "GetCurrentUserImage",
                "GetContent",
                "GetTaskPaneVisibility",
                "OnMyToggleClick",
                "OnMyButtonClick",
            };

            foreach (var name in expectedNames)
            {
                Assert.IsTrue(
                    _ribbonType.GetMethods(BindingFlags.Public | BindingFlags.Instance).Any(m => m.Name == name),
                    $"Expected public callback '{name}' to exist.");
            }
        }

        [TestMethod]
        public void GetCustomUI_HasExpectedSignature()
        {
            // GetMethod by name alone throws AmbiguousMatchException if more than one public
            // instance GetCustomUI exists, so this also requires a single overload.
            var method = _ribbonType.GetMethod("GetCustomUI", BindingFlags.Public | BindingFlags.Instance);
            Assert.IsNotNull(method);

            // Outlook requires exactly one string argument (ribbonID) and a string return.
            Assert.AreEqual(typeof(string), method.ReturnType);
            var ps = method.GetParameters();
            Assert.AreEqual(1, ps.Length);
            Assert.AreEqual(typeof(string), ps[0].ParameterType);
        }

        [TestMethod]
        public void GetTaskPaneByContext_IsDeclaredAsPrivateStatic()
        {
            // The flags match any non-public static method, so the lookup checks that the method
            // exists and what it returns rather than its exact accessibility.
            var method = _ribbonType.GetMethod(
                "GetTaskPaneByContext",
                BindingFlags.NonPublic | BindingFlags.Static);

            Assert.IsNotNull(method, "Expected private static helper 'GetTaskPaneByContext'.");

            // Assert just on the return type's name to keep this independent of the
            // exact assembly version used to build the addin.
            Assert.AreEqual("CustomTaskPane", method.ReturnType.Name);
        }

        [TestMethod]
        public void RibbonField_IsDeclaredAsPrivateInstance()
        {
            // Only the field's simple type name is compared, so the check holds whichever assembly
            // supplies the ribbon UI interface.
            var field = _ribbonType.GetField("ribbon", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsNotNull(field, "Expected private instance field 'ribbon'.");
            Assert.AreEqual("IRibbonUI", field.FieldType.Name);
        }

        // ---------------------------------------------------------------
        // GetCustomUI — known IDs return the corresponding embedded XML
        // ---------------------------------------------------------------

        [TestMethod]
        [DataRow("Microsoft.Outlook.Explorer", "TelroVo.Core.KleosOutlookAddIn.FluentUI.Explorer.xml")]
        [DataRow("Microsoft.Outlook.Mail.Read", "TelroVo.Core.KleosOutlookAddIn.FluentUI.ReadMail.xml")]
        [DataRow("Microsoft.Outlook.Mail.Compose", "TelroVo.Core.KleosOutlookAddIn.FluentUI.MailCompose.xml")]
        [DataRow("Microsoft.Mso.IMLayerUI", "TelroVo.Core.KleosOutlookAddIn.FluentUI.ContactCard.xml")]
        public void GetCustomUI_KnownRibbonId_ReturnsCorrespondingEmbeddedResource(string ribbonId, string expectedResourceName)
        {
            // Checked before invoking the ribbon so a missing resource fails with its name;
            // GetManifestResourceStream would otherwise return null and the StreamReader
            // constructor would throw.
            Assert.IsTrue(
                _addinAssembly.GetManifestResourceNames().Contains(expectedResourceName, StringComparer.Ordinal),
                $"Embedded resource '{expectedResourceName}' is missing from the addin assembly.");

            var ribbon = CreateRibbon();
            // Each DataRow pairs one ribbon ID with the resource name it must map to; the cast
            // assumes GetCustomUI returns a string, as the signature test asserts.
            var actual = (string)Invoke(ribbon, "GetCustomUI", ribbonId);

            Assert.IsFalse(string.IsNullOrWhiteSpace(actual),
                $"Expected non-empty customUI for ribbonID '{ribbonId}'.");

            // The expected content is the embedded resource itself — read it directly
            // from the assembly so the test does not hard-code XML payloads.
            string expected;
            // StreamReader detects a byte-order mark and otherwise decodes UTF-8; the exact string
            // comparison below fails if the ribbon decodes, trims or alters the text differently.
            using (var stream = _addinAssembly.GetManifestResourceStream(expectedResourceName))
            using (var reader = new StreamReader(stream))
                expected = reader.ReadToEnd();

            Assert.AreEqual(expected, actual,
                $"GetCustomUI('{ribbonId}') should return the embedded resource content verbatim.");
        }

        [TestMethod]
        [DataRow("Microsoft.Outlook.Explorer")]
        [DataRow("Microsoft.Outlook.Mail.Read")]
        [DataRow("Microsoft.Outlook.Mail.Compose")]
        [DataRow("Microsoft.Mso.IMLayerUI")]
        public void GetCustomUI_KnownRibbonId_ReturnsValidCustomUiXml(string ribbonId)
        {
            var ribbon = CreateRibbon();
            // Uses the same four IDs as the resource test but checks structure instead of content,
            // so each test can fail on its own.
            var xml = (string)Invoke(ribbon, "GetCustomUI", ribbonId);

            // Fails the test if the customUI is not well-formed XML.
            var doc = XDocument.Parse(xml);

            Assert.IsNotNull(doc.Root);
            // Only the root element's local name and namespace are checked; child elements and
            // attributes are not validated.
            Assert.AreEqual("customUI", doc.Root.Name.LocalName);
            Assert.AreEqual(CustomUiNamespace, doc.Root.Name.NamespaceName);
        }

        [TestMethod]
        [DataRow("")]
        [DataRow("Microsoft.Outlook.Unknown")]
        [DataRow("microsoft.outlook.explorer")]    // case-sensitive — must not match
        [DataRow("Microsoft.Word.Document")]
        public void GetCustomUI_UnknownRibbonId_ReturnsEmptyString(string ribbonId)
        {
            // The rows cover an empty ID, an unlisted Outlook ID, a known ID in lower case, and an
            // ID from another Office application; each must produce an empty string, not null and
            // not an exception.
            var ribbon = CreateRibbon();
            var actual = (string)Invoke(ribbon, "GetCustomUI", ribbonId);

            Assert.AreEqual(string.Empty, actual,
                $"Expected empty customUI for unknown ribbonID '{ribbonId}'.");
        }

        [TestMethod]
        public void GetCustomUI_NullRibbonId_ReturnsEmptyString()
        {
            var ribbon = CreateRibbon();
            // The argument array is wrapped explicitly because a bare null passed as params
            // becomes a null array, which Invoke would treat as zero arguments and fail to match
            // the one-parameter method.
            var actual = (string)Invoke(ribbon, "GetCustomUI", new object[] { null });
            Assert.AreEqual(string.Empty, actual);
        }

        // ---------------------------------------------------------------
        // Stable design-time invariants
        // ---------------------------------------------------------------

        [TestMethod]
        public void GetContent_IgnoresControlArgument_AndReturnsValidXmlFragment()
        {
            var ribbon = CreateRibbon();
            // Passing null as the control shows that GetContent builds its result without reading
            // the control.
            var xml = (string)Invoke(ribbon, "GetContent", new object[] { null });

            // GetContent returns a ribbon menu fragment ("menu" root) — note the
            // namespace is the 2006/01/customUI variant.
            Assert.IsFalse(string.IsNullOrWhiteSpace(xml));

            // XDocument.Parse throws XmlException on malformed text, which fails the test before
            // the root checks.
            var doc = XDocument.Parse(xml);
            Assert.IsNotNull(doc.Root);
            Assert.AreEqual("menu", doc.Root.Name.LocalName);
            Assert.AreEqual(CustomUi2006Namespace, doc.Root.Name.NamespaceName);
        }

        [TestMethod]
        public void GetContent_DeclaresExpectedButtonsAndSeparator()
        {
            var ribbon = CreateRibbon();
            var xml = (string)Invoke(ribbon, "GetContent", new object[] { null });

            var doc = XDocument.Parse(xml);
            XNamespace ns = CustomUi2006Namespace;

            // Elements returns only direct children of the root, so buttons nested deeper are not
            // counted toward the expected two.
            var buttons = doc.Root.Elements(ns + "button").ToArray();
            Assert.AreEqual(2, buttons.Length, "Expected exactly two <button> children.");
            // Casting an XAttribute to string yields null when the attribute is missing, so an
            // absent attribute fails AreEqual instead of throwing.
            Assert.AreEqual("button1", (string)buttons[0].Attribute("id"));
            Assert.AreEqual("Insert Text", (string)buttons[0].Attribute("label"));
            Assert.AreEqual("OnAction", (string)buttons[0].Attribute("onAction"));
            Assert.AreEqual("SignatureLineInsert", (string)buttons[0].Attribute("imageMso"));

            Assert.AreEqual("button2", (string)buttons[1].Attribute("id"));
            Assert.AreEqual("Insert More Text", (string)buttons[1].Attribute("label"));
            Assert.AreEqual("OnAction", (string)buttons[1].Attribute("onAction"));
            Assert.AreEqual("FileDocumentInspect", (string)buttons[1].Attribute("imageMso"));

            // Same direct-child rule as the buttons: exactly one separator must sit directly under
            // the menu root.
            var separator = doc.Root.Elements(ns + "menuSeparator").ToArray();
            Assert.AreEqual(1, separator.Length, "Expected exactly one <menuSeparator>.");
            Assert.AreEqual("menusep1", (string)separator[0].Attribute("id"));
            Assert.AreEqual("GetTitle", (string)separator[0].Attribute("getTitle"));
        }

        [TestMethod]
        public void GetContent_RepeatedCalls_ReturnIdenticalContent()
        {
            var ribbon = CreateRibbon();
            var first = (string)Invoke(ribbon, "GetContent", new object[] { null });
            var second = (string)Invoke(ribbon, "GetContent", new object[] { null });
            // Compares string values, not references, so a freshly built but identical string on
            // each call passes.
            Assert.AreEqual(first, second);
        }

        [TestMethod]
        public void SimpleCallbacks_WithNullRibbonContext_ExecuteDefaultBranches()
        {
            var ribbon = CreateRibbon();
            // The control's Context returns null, which drives every callback into its no-context
            // branch.
            var control = CreateRibbonControl(null);

            // Ribbon_Load is called with a null ribbon UI argument; the test only requires that it
            // returns without throwing.
            Invoke(ribbon, "Ribbon_Load", new object[] { null });
            // With no context, the three tab callbacks return true, while the backstage tab and
            // task pane visibility return false.
            Assert.IsNotNull(Invoke(ribbon, "Kleos_Get_Image", control));
            Assert.AreEqual(true, Invoke(ribbon, "MyTab_GetVisible", control));
            Assert.AreEqual(true, Invoke(ribbon, "MyNewMailTabInspector_GetVisible", control));
            Assert.AreEqual(true, Invoke(ribbon, "MyTabInspector_GetVisible", control));
            Assert.AreEqual(false, Invoke(ribbon, "MyBackstageTab_GetVisible", control));
            Assert.AreEqual(false, Invoke(ribbon, "GetTaskPaneVisibility", control));
            // Both toggle states are called only to show they complete without throwing; nothing
            // is asserted on their effect.
            Invoke(ribbon, "OnMyToggleClick", control, true);
            Invoke(ribbon, "OnMyToggleClick", control, false);
        }

        [TestMethod]
        public void VisibleCallbacks_WithFakeExplorerSelection_CoverMailAndSelectionBranches()
        {
            var ribbon = CreateRibbon();
            // The mail proxies differ only in Sent, so each outcome below follows from the
            // selection shape and the Sent flag.
            var sentMail = CreateMailItem(sent: true);
            var draftMail = CreateMailItem(sent: false);

            // One selected, sent mail is the one explorer case where MyTab_GetVisible and
            // MyBackstageTab_GetVisible both return true.
            var explorerControl = CreateRibbonControl(CreateExplorerContext(selectionCount: 1, selectedItem: sentMail));
            Assert.AreEqual(true, Invoke(ribbon, "MyTab_GetVisible", explorerControl));
            Assert.AreEqual(true, Invoke(ribbon, "MyBackstageTab_GetVisible", explorerControl));
            Assert.AreEqual(false, Invoke(ribbon, "GetTaskPaneVisibility", explorerControl));
            Invoke(ribbon, "OnMyToggleClick", explorerControl, true);

            var draftControl = CreateRibbonControl(CreateExplorerContext(selectionCount: 1, selectedItem: draftMail));
            // A single unsent selection hides the tab.
            Assert.AreEqual(false, Invoke(ribbon, "MyTab_GetVisible", draftControl));

            // Two selected items hide the tab even though the item returned for any index is a
            // sent mail.
            var multipleSelectionControl = CreateRibbonControl(CreateExplorerContext(selectionCount: 2, selectedItem: sentMail));
            Assert.AreEqual(false, Invoke(ribbon, "MyTab_GetVisible", multipleSelectionControl));

            // A selected object that does not implement MailItem hides the tab.
            var nonMailSelectionControl = CreateRibbonControl(CreateExplorerContext(selectionCount: 1, selectedItem: new object()));
            Assert.AreEqual(false, Invoke(ribbon, "MyTab_GetVisible", nonMailSelectionControl));
        }

        [TestMethod]
        public void VisibleCallbacks_WithFakeInspector_CoverCurrentItemBranches()
        {
            var ribbon = CreateRibbon();
            // For a sent mail in an inspector, the three tab callbacks return true, and backstage
            // and task pane return false.
            var sentControl = CreateRibbonControl(CreateInspectorContext(CreateMailItem(sent: true)));
            Assert.AreEqual(true, Invoke(ribbon, "MyTab_GetVisible", sentControl));
            Assert.AreEqual(true, Invoke(ribbon, "MyNewMailTabInspector_GetVisible", sentControl));
            Assert.AreEqual(true, Invoke(ribbon, "MyTabInspector_GetVisible", sentControl));
            Assert.AreEqual(false, Invoke(ribbon, "MyBackstageTab_GetVisible", sentControl));
            Assert.AreEqual(false, Invoke(ribbon, "GetTaskPaneVisibility", sentControl));
            Invoke(ribbon, "OnMyToggleClick", sentControl, false);

            // For an unsent mail, only the new-mail inspector tab stays visible.
            var draftControl = CreateRibbonControl(CreateInspectorContext(CreateMailItem(sent: false)));
            Assert.AreEqual(false, Invoke(ribbon, "MyTab_GetVisible", draftControl));
            Assert.AreEqual(true, Invoke(ribbon, "MyNewMailTabInspector_GetVisible", draftControl));
            Assert.AreEqual(false, Invoke(ribbon, "MyTabInspector_GetVisible", draftControl));

            // A current item that is not a MailItem makes all three inspector tab callbacks return
            // false.
            var nonMailControl = CreateRibbonControl(CreateInspectorContext(new object()));
            Assert.AreEqual(false, Invoke(ribbon, "MyTab_GetVisible", nonMailControl));
            Assert.AreEqual(false, Invoke(ribbon, "MyNewMailTabInspector_GetVisible", nonMailControl));
            Assert.AreEqual(false, Invoke(ribbon, "MyTabInspector_GetVisible", nonMailControl));
        }

        private static void InvokeButtonClickAndCloseMessageBox(object ribbon, object control, bool allowCallbackException = false)
        {
            var closer = new Thread(() =>
            {
                var deadlineUtc = DateTime.UtcNow.AddSeconds(3);
                while (DateTime.UtcNow < deadlineUtc)
                {
                    var messageBox = FindWindow(null, "Kleos Add-in");
                    if (messageBox != IntPtr.Zero)
                    {
                        PostMessage(messageBox, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                        return;
                    }

                    Thread.Sleep(20);
                }
            });
            closer.IsBackground = true;
            closer.SetApartmentState(ApartmentState.STA);
            closer.Start();

            try
            {
                Invoke(ribbon, "OnMyButtonClick", control);
            }
            catch (SystemException) when (allowCallbackException)
            {
            }
            finally
            {
                closer.Join(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Takes the control interface type from GetContent's only parameter, so the tests need no
        /// compile-time reference to it. The returned proxy answers Context with the given object
        /// and every other member with a default value.
        /// </summary>
        private static object CreateRibbonControl(object context)
        {
            var contextType = _ribbonType.GetMethod("GetContent").GetParameters()[0].ParameterType;
            return FakeComProxy.Create(contextType, context);
        }

        /// <summary>
        /// The Explorer proxy answers Selection with a Selection proxy; that proxy returns
        /// selectionCount for Count and selectedItem for any indexed access, whatever index is
        /// requested.
        /// </summary>
        private static object CreateExplorerContext(int selectionCount, object selectedItem)
        {
            var selectionProxy = CreateOutlookProxy(
                "Selection",
                new Dictionary<string, object>
                {
                    ["Count"] = selectionCount,
                    ["Item"] = selectedItem,
                });

            return CreateOutlookProxy(
                "Explorer",
                new Dictionary<string, object>
                {
                    ["Selection"] = selectionProxy,
                });
        }

        /// <summary>
        /// Any member other than CurrentItem returns null or a default value type, so callbacks
        /// that read other inspector properties see empty values.
        /// </summary>
        private static object CreateInspectorContext(object currentItem)
        {
            return CreateOutlookProxy(
                "Inspector",
                new Dictionary<string, object>
                {
                    ["CurrentItem"] = currentItem,
                });
        }

        private static object CreateInspectorButtonContext(object attachmentSelection, object currentItem)
        {
            return CreateOutlookProxy(
                "Inspector",
                new Dictionary<string, object>
                {
                    ["AttachmentSelection"] = attachmentSelection,
                    ["CurrentItem"] = currentItem,
                });
        }

        private static object CreateExplorerButtonContext(object attachmentSelection, object selection)
        {
            return CreateOutlookProxy(
                "Explorer",
                new Dictionary<string, object>
                {
                    ["AttachmentSelection"] = attachmentSelection,
                    ["Selection"] = selection,
                });
        }

        /// <summary>
        /// Only Sent drives the visibility outcomes above; Subject and LastModificationTime are
        /// also available to callback code that reads them.
        /// </summary>
        private static object CreateMailItem(bool sent)
        {
            return CreateOutlookProxy(
                "MailItem",
                new Dictionary<string, object>
                {
                    ["Sent"] = sent,
                    ["Subject"] = "Matter update",
                    ["LastModificationTime"] = new DateTime(2020, 1, 2, 3, 4, 5),
                });
        }

        private static object CreateSelection(int count, object item)
        {
            return CreateOutlookProxy(
                "Selection",
                new Dictionary<string, object>
                {
                    ["Count"] = count,
                    ["Item"] = item,
                });
        }

        private static object CreateAttachmentSelection(int count, params object[] attachments)
        {
            return CreateOutlookProxy(
                "AttachmentSelection",
                new Dictionary<string, object> { ["Count"] = count },
                new ArrayList(attachments));
        }

        private static object CreateAttachment(string displayName)
        {
            return CreateOutlookProxy(
                "Attachment",
                new Dictionary<string, object> { ["DisplayName"] = displayName });
        }

        /// <summary>
        /// Passes no item list, so GetEnumerator on the resulting proxy yields an empty sequence.
        /// </summary>
        private static object CreateOutlookProxy(string typeName, IDictionary<string, object> members)
        {
            return CreateOutlookProxy(typeName, members, null);
        }

        /// <summary>
        /// Resolves the interop interface by its short name and wraps the member map, and the
        /// optional items, in a FakeComProxy.
        /// </summary>
        private static object CreateOutlookProxy(string typeName, IDictionary<string, object> members, IList items)
        {
            return FakeComProxy.Create(OutlookType(typeName), members, items);
        }

        /// <summary>
        /// Prepends the interop namespace, so "MailItem" resolves to
        /// Microsoft.Office.Interop.Outlook.MailItem. An assembly that is already loaded and
        /// defines the name wins, taking the first in GetAssemblies order. Otherwise the interop
        /// assembly is loaded by simple name. throwOnError true makes a misspelled name throw
        /// TypeLoadException.
        /// </summary>
        private static Type OutlookType(string typeName)
        {
            var fullName = "Microsoft.Office.Interop.Outlook." + typeName;
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetType(fullName, false) != null)
                ?? Assembly.Load("Microsoft.Office.Interop.Outlook");

            return assembly.GetType(fullName, throwOnError: true);
        }

        [TestMethod]
        public void RibbonResourceFiles_AreAllEmbeddedInAddinAssembly()
        {
            // These names match the DataRow resource names above; keeping them in one list catches
            // a resource dropped from the build even if a DataRow is removed.
            var expected = new[]
            {
                "TelroVo.Core.KleosOutlookAddIn.FluentUI.Explorer.xml",
                "TelroVo.Core.KleosOutlookAddIn.FluentUI.ReadMail.xml",
                "TelroVo.Core.KleosOutlookAddIn.FluentUI.MailCompose.xml",
                "TelroVo.Core.KleosOutlookAddIn.FluentUI.ContactCard.xml",
            };

            var actualNames = _addinAssembly.GetManifestResourceNames();
            foreach (var name in expected)
            {
                Assert.IsTrue(actualNames.Contains(name, StringComparer.Ordinal),
                    $"Expected ribbon resource '{name}' to be embedded.");
            }
        }

        /// <summary>
        /// A RealProxy over an interface type: every call made on the transparent proxy reaches
        /// Invoke below. Invoke answers from a name-keyed member map or returns a default value, so
        /// only the members a test lists carry meaningful values.
        /// </summary>
        private sealed class FakeComProxy : RealProxy
        {
            /// <summary>
            /// Keys are member names after accessor prefixes are stripped; a value is returned as
            /// is, unless it is a Func over the call arguments, which is invoked first. The
            /// dictionary reference is kept without copying.
            /// </summary>
            private readonly IDictionary<string, object> _members;
            /// <summary>
            /// Backs GetEnumerator only; null means an empty enumeration.
            /// </summary>
            private readonly IList _items;

            /// <summary>
            /// Gives a ribbon control its single meaningful member, Context, mapped to the supplied
            /// object, which may be null.
            /// </summary>
            private FakeComProxy(Type interfaceType, object context) : this(interfaceType, new Dictionary<string, object> { ["Context"] = context }, null)
            {
            }

            private FakeComProxy(Type interfaceType, IDictionary<string, object> members) : this(interfaceType, members, null)
            {
            }

            /// <summary>
            /// RealProxy's base constructor requires an interface or MarshalByRefObject type; the
            /// Outlook interop and ribbon control types passed here are interfaces.
            /// </summary>
            private FakeComProxy(Type interfaceType, IDictionary<string, object> members, IList items) : base(interfaceType)
            {
                _members = members;
                _items = items;
            }

            /// <summary>
            /// Returns the transparent proxy, which is the object that implements the interface and
            /// is handed to the ribbon code.
            /// </summary>
            public static object Create(Type interfaceType, object context)
            {
                return new FakeComProxy(interfaceType, context).GetTransparentProxy();
            }

            public static object Create(Type interfaceType, IDictionary<string, object> members)
            {
                return new FakeComProxy(interfaceType, members).GetTransparentProxy();
            }

            /// <summary>
            /// Used through CreateOutlookProxy for every Outlook object in these tests.
            /// </summary>
            public static object Create(Type interfaceType, IDictionary<string, object> members, IList items)
            {
                return new FakeComProxy(interfaceType, members, items).GetTransparentProxy();
            }

            /// <summary>
            /// Dispatch order matters: GetEnumerator is answered before the member map, so a map
            /// entry named GetEnumerator is never consulted. For example, reading Context on a
            /// control arrives as get_Context, maps to the key "Context" and returns the stored
            /// object. A Sent read on a MailItem proxy returns the stored bool.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = call.MethodBase as MethodInfo;
                var memberName = GetMemberName(method);

                if (method != null && method.Name == "GetEnumerator")
                {
                    // ReturnMessage takes the return value, no out arguments (null with a count of
                    // zero), and the caller's logical call context.
                    return new ReturnMessage((_items ?? new object[0]).GetEnumerator(), null, 0, call.LogicalCallContext, call);
                }

                if (memberName != null && _members != null && _members.TryGetValue(memberName, out var value))
                {
                    // A delegate value lets a test compute the answer from the call's arguments,
                    // such as an index, instead of returning a fixed object.
                    if (value is Func<object[], object> callback)
                    {
                        value = callback(call.Args);
                    }

                    return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
                }

                // Unlisted members get a default: void calls and reference types return null, and
                // value types get a new default instance, so an unlisted bool reads false and an
                // unlisted int reads 0.
                var returnType = method == null ? typeof(void) : method.ReturnType;
                var result = returnType == typeof(void) || !returnType.IsValueType
                    ? null
                    : Activator.CreateInstance(returnType);

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }

            /// <summary>
            /// Maps a called method to its dictionary key. get_Sent gives "Sent", get__Default and
            /// _Default give "Item", and any other name, including set_ accessors, passes through
            /// unchanged and usually falls to the default result.
            /// </summary>
            private static string GetMemberName(MethodInfo method)
            {
                if (method == null)
                {
                    return null;
                }

                // COM property accessors from the generated Office interop metadata use
                // get_ plus the property name, and indexed properties use _Default.
                if (method.Name.StartsWith("get_", StringComparison.Ordinal))
                {
                    // Strips only the four-character prefix, so get__Default becomes _Default
                    // before the indexer rename.
                    var name = method.Name.Substring("get_".Length);
                    return name == "_Default" ? "Item" : name;
                }

                return method.Name == "_Default" ? "Item" : method.Name;
            }
        }
    }
}

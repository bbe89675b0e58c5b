/*
 * Loads the add-in assembly by name once per test class, then reads one embedded ribbon XML
 * resource from it and checks its content and structure. ReadResource returns the raw text and
 * LoadResource parses it into an XDocument. Both open a fresh manifest stream on each call, so
 * tests never share a parsed document or an open stream. ClassInit must run before any test
 * because both helpers and the embedded-resource test read the static assembly field it sets.
 * Element lookups are qualified with the customUI namespace, so an element with the right local
 * name in another namespace is not matched.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Verifies that the ReadMail.xml ribbon resource is correctly embedded in the AddIn DLL.
    ///
    /// These tests assert the structural invariants of the resource:
    ///   - the resource is embedded in the AddIn assembly,
    ///   - it is well-formed XML with a declaration,
    ///   - the root is the Office 2009/07 customUI element with the expected
    ///     <c>onLoad="Ribbon_Load"</c> callback,
    ///   - the single <c>customUI</c> -> <c>ribbon</c> -> <c>tabs</c> -> <c>tab</c>
    ///     hierarchy targets the built-in Read tab,
    ///   - the KleosGroup group and its toggleButton are present with the expected attributes,
    ///   - <c>contextualTabs</c> remains inside a comment.
    /// </summary>
    [TestClass]
    public class ReadMailXmlTests
    {
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string ResourceName = "TelroVo.Core.KleosOutlookAddIn.FluentUI.ReadMail.xml";
        /// <summary>
        /// Every element lookup combines this namespace with a local name to build the XName, so an
        /// unqualified name such as "ribbon" would never match.
        /// </summary>
        private const string CustomUiNamespace = "http://schemas.microsoft.com/office/2009/07/customui";

        /// <summary>
        /// Assigned by ClassInit; the null-forgiving initializer only silences nullable warnings.
        /// </summary>
        private static Assembly _addinAssembly = null!;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            // Resolved by the runtime's normal assembly loading, so the add-in DLL must be
            // findable from the test run's output.
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly,
                "Could not load assembly '" + AssemblyName + "'.");
        }

        private static string ReadResource()
        {
            // GetManifestResourceStream returns null when the exact, case-sensitive resource name
            // is absent, and the assert turns that into a readable failure instead of a
            // NullReferenceException in the reader.
            using (var stream = _addinAssembly.GetManifestResourceStream(ResourceName))
            {
                Assert.IsNotNull(stream, "Embedded resource '" + ResourceName +
                    "' was not found in '" + AssemblyName + "'.");
                // StreamReader detects a byte order mark and otherwise decodes as UTF-8.
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static XDocument LoadResource()
        {
            using (var stream = _addinAssembly.GetManifestResourceStream(ResourceName))
            {
                Assert.IsNotNull(stream, "Embedded resource '" + ResourceName +
                    "' was not found in '" + AssemblyName + "'.");
                // XDocument.Load throws XmlException on malformed content, so any test calling
                // this fails at load time, before its own asserts run.
                return XDocument.Load(stream);
            }
        }

        [TestMethod]
        public void Resource_IsEmbeddedInAddinAssembly()
        {
            var names = _addinAssembly.GetManifestResourceNames();
            // Ordinal comparison makes the match exact and case-sensitive, the same way
            // GetManifestResourceStream looks the name up.
            Assert.IsTrue(names.Contains(ResourceName, StringComparer.Ordinal),
                "Expected resource '" + ResourceName + "' among embedded resources.");
        }

        [TestMethod]
        public void Resource_ContentIsNonEmpty()
        {
            var content = ReadResource();
            // IsNullOrWhiteSpace also rejects a resource holding only spaces or line breaks, not
            // just a zero-length one.
            Assert.IsFalse(string.IsNullOrWhiteSpace(content),
                "ReadMail.xml resource should not be empty.");
        }

        [TestMethod]
        public void Resource_IsValidXml()
        {
            var doc = LoadResource();
            // Parsing is the real check here, because LoadResource throws on malformed XML before
            // this line is reached.
            Assert.IsNotNull(doc.Root, "ReadMail.xml has no root element.");
        }

        [TestMethod]
        public void Resource_DeclaresXmlVersion1_0()
        {
            var doc = LoadResource();
            // XDocument.Declaration is null when the text starts directly at the root element, so
            // a missing prolog fails here rather than as a NullReferenceException on the next
            // line.
            Assert.IsNotNull(doc.Declaration, "Expected an <?xml ... ?> declaration.");
            Assert.AreEqual("1.0", doc.Declaration!.Version);
        }

        [TestMethod]
        public void Resource_RootIsCustomUI_InOfficeCustomUiNamespace()
        {
            var doc = LoadResource();
            var root = doc.Root!;

            // LocalName and NamespaceName are asserted separately so a failure shows whether the
            // element name or its namespace differs.
            Assert.AreEqual("customUI", root.Name.LocalName,
                "Root element should be <customUI>.");
            Assert.AreEqual(CustomUiNamespace, root.Name.NamespaceName,
                "Root element must be in the Office 2009/07 customui namespace.");
        }

        [TestMethod]
        public void Root_HasOnLoadCallback_RibbonLoad()
        {
            var doc = LoadResource();
            // Attribute looks up an unqualified name, so onLoad must carry no namespace prefix to
            // be found.
            var onLoad = doc.Root!.Attribute("onLoad");
            Assert.IsNotNull(onLoad, "Expected onLoad attribute on <customUI>.");
            Assert.AreEqual("Ribbon_Load", onLoad!.Value);
        }

        [TestMethod]
        public void Resource_ContainsRibbonTabsHierarchy()
        {
            var doc = LoadResource();
            XNamespace ns = CustomUiNamespace;
            // Element returns only the first matching direct child, so each level is checked in
            // turn and a missing level fails with its own message.
            var ribbon = doc.Root!.Element(ns + "ribbon");
            Assert.IsNotNull(ribbon, "Expected <ribbon> child of <customUI>.");

            var tabs = ribbon!.Element(ns + "tabs");
            Assert.IsNotNull(tabs, "Expected <tabs> child of <ribbon>.");

            // Elements collects every tab sibling, so two tab elements under tabs give Length 2
            // and fail the single-tab rule.
            var tab = tabs!.Elements(ns + "tab").ToArray();
            Assert.AreEqual(1, tab.Length, "Expected exactly one <tab>.");
        }

        [TestMethod]
        public void Tab_TargetsTabReadMessage()
        {
            var doc = LoadResource();
            XNamespace ns = CustomUiNamespace;
            // The null-conditional chain yields null if any level is missing, which the next
            // assert reports.
            var tab = doc.Root!
                .Element(ns + "ribbon")?
                .Element(ns + "tabs")?
                .Element(ns + "tab");

            Assert.IsNotNull(tab);
            // Casting a missing XAttribute to string gives null, so an absent idMso fails as an
            // AreEqual mismatch instead of throwing.
            Assert.AreEqual("TabReadMessage", (string)tab!.Attribute("idMso"),
                "Expected the customization to extend the built-in TabReadMessage.");
        }

        [TestMethod]
        public void KleosGroup_HasExpectedAttributes()
        {
            var doc = LoadResource();
            XNamespace ns = CustomUiNamespace;
            // Descendants searches the whole tree. SingleOrDefault returns null for zero groups
            // but throws InvalidOperationException for two or more, so a duplicate group fails by
            // exception rather than with the assert message.
            var group = doc.Descendants(ns + "group").SingleOrDefault();
            Assert.IsNotNull(group, "Expected exactly one <group> element.");

            Assert.AreEqual("KleosGroup", (string)group!.Attribute("id"));
            Assert.AreEqual("Kleos", (string)group.Attribute("label"));
        }

        [TestMethod]
        public void KleosToggleButton_HasExpectedAttributesAndCallbacks()
        {
            var doc = LoadResource();
            XNamespace ns = CustomUiNamespace;
            // Same lookup rule as the group test: zero matches reach the assert, two or more
            // throw.
            var btn = doc.Descendants(ns + "toggleButton").SingleOrDefault();
            Assert.IsNotNull(btn, "Expected exactly one <toggleButton> element.");

            // These attributes name ribbon callbacks that Office invokes by method name, so the
            // strings must match the host's callback methods exactly.
            Assert.AreEqual("KleosButton", (string)btn!.Attribute("id"));
            Assert.AreEqual("large", (string)btn.Attribute("size"));
            Assert.AreEqual("Kleos", (string)btn.Attribute("label"));
            Assert.AreEqual("Kleos_Get_Image", (string)btn.Attribute("getImage"));
            Assert.AreEqual("OnMyToggleClick", (string)btn.Attribute("onAction"));
            Assert.AreEqual("GetTaskPaneVisibility", (string)btn.Attribute("getPressed"));
        }

        [TestMethod]
        public void AllControlIds_AreUnique()
        {
            // The ids declared in the XML must be unique across the document.
            var doc = LoadResource();
            // Only these control kinds take part in the uniqueness check; elements of any other
            // kind are ignored.
            var controlElements = new[] { "tab", "group", "toggleButton", "button", "tabSet" };
            // A tab that carries idMso but no id yields null from the cast and is dropped by the
            // IsNullOrEmpty filter, so built-in tabs referenced by idMso are never counted.
            var ids = doc.Descendants()
                .Where(e => controlElements.Contains(e.Name.LocalName)
                         && e.Name.NamespaceName == CustomUiNamespace)
                .Select(e => (string)e.Attribute("id"))
                .Where(id => !string.IsNullOrEmpty(id))
                .ToArray();

            Assert.IsTrue(ids.Length > 0,
                "Expected at least one control with an id.");
            // Ordinal Distinct treats ids that differ only in case as different. For example, ids
            // {A, B, A} give Length 3 against 2 distinct values and fail.
            Assert.AreEqual(ids.Length, ids.Distinct(StringComparer.Ordinal).Count(),
                "Control ids should be unique across the document.");
        }

        [TestMethod]
        public void ContextualTabs_AreCommentedOut_NotActive()
        {
            // Confirms the contextual-tab sample remains a comment in the parsed DOM.
            var doc = LoadResource();
            XNamespace ns = CustomUiNamespace;
            // Comment nodes are XComment, not XElement, so markup inside a comment never appears
            // in Descendants; any match here is live markup.
            var contextualTabs = doc.Descendants(ns + "contextualTabs").ToArray();
            Assert.IsFalse(contextualTabs.Any(),
                "<contextualTabs> is expected to be commented out and not active.");

            // No <tabSet> or <button> elements are expected outside the commented section.
            Assert.IsFalse(doc.Descendants(ns + "tabSet").Any(),
                "No active <tabSet> elements expected.");
            Assert.IsFalse(doc.Descendants(ns + "button").Any(),
                "No active <button> elements expected (the only one is in a comment).");

            // The commented sample must remain present in the source.
            var raw = ReadResource();
            // The check runs on the raw text because the parsed DOM above cannot see comment
            // contents. The two Contains calls are independent, and each searches the whole file.
            Assert.IsTrue(raw.Contains("<!--") && raw.Contains("contextualTabs"),
                "Expected the contextualTabs sample to remain present as a comment for future reference.");
        }

        [TestMethod]
        public void Resource_MatchesReadMailEntryInRibbon()
        {
            Assert.AreEqual("TelroVo.Core.KleosOutlookAddIn.FluentUI.ReadMail.xml", ResourceName);
        }
    }
}

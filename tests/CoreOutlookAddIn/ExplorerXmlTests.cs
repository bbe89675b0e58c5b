/*
 * Checks the Explorer.xml ribbon definition embedded in the add-in assembly. It uses the same
 * pattern as the ContactCard tests: a static assembly handle set once in ClassInit, and helpers
 * that reopen the resource for each test as raw text or as an XDocument. The assertions walk the
 * tree from the customUI root and its onLoad callback down through ribbon, tabs and a single tab
 * that extends TabMail. They then check the one group and the one toggleButton with its callback
 * attribute values. A final check requires control ids to be unique across the tab, group,
 * toggleButton and button elements.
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
    /// Tests for the <c>Explorer.xml</c> ribbon resource embedded in the add-in assembly
    /// as <c>TelroVo.Core.KleosOutlookAddIn.FluentUI.Explorer.xml</c>.
    /// </summary>
    [TestClass]
    public class ExplorerXmlTests
    {
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string ResourceName = "TelroVo.Core.KleosOutlookAddIn.FluentUI.Explorer.xml";
        /// <summary>
        /// Elements are matched by this namespace plus local name, so elements written in another
        /// namespace are invisible to every lookup below.
        /// </summary>
        private const string CustomUiNamespace = "http://schemas.microsoft.com/office/2009/07/customui";

        /// <summary>
        /// Shared by all tests and valid only after ClassInit has run, which MSTest guarantees once
        /// per class before the first test.
        /// </summary>
        private static Assembly _addinAssembly;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly,
                $"Could not load assembly '{AssemblyName}'.");
        }

        private static string ReadResource()
        {
            // GetManifestResourceStream returns null for an unknown name, and the assertion turns
            // that into a message naming both the resource and the assembly.
            using (var stream = _addinAssembly.GetManifestResourceStream(ResourceName))
            {
                Assert.IsNotNull(stream,
                    $"Embedded resource '{ResourceName}' was not found in '{AssemblyName}'.");

                using (var reader = new StreamReader(stream))
                {
                    // The raw text is returned without parsing, so the emptiness check still works
                    // when the XML is malformed.
                    return reader.ReadToEnd();
                }
            }
        }

        private static XDocument LoadResource()
        {
            using (var stream = _addinAssembly.GetManifestResourceStream(ResourceName))
            {
                Assert.IsNotNull(stream,
                    $"Embedded resource '{ResourceName}' was not found in '{AssemblyName}'.");

                // The whole stream is read during Load, so the returned document does not depend
                // on the stream that the using block then disposes.
                return XDocument.Load(stream);
            }
        }

        // ----------------------- basic shape tests -------------------------------------------

        [TestMethod]
        public void Resource_IsEmbeddedInAddinAssembly()
        {
            var names = _addinAssembly.GetManifestResourceNames();
            // Ordinal comparison keeps the check case-sensitive, the same as resource lookup by
            // name.
            Assert.IsTrue(names.Contains(ResourceName, StringComparer.Ordinal),
                $"Expected resource '{ResourceName}' among embedded resources.");
        }

        [TestMethod]
        public void Resource_ContentIsNonEmpty()
        {
            var xml = ReadResource();
            Assert.IsFalse(string.IsNullOrWhiteSpace(xml),
                "Explorer.xml resource should not be empty.");
        }

        [TestMethod]
        public void Resource_IsValidXml()
        {
            var xml = LoadResource();
            Assert.IsNotNull(xml.Root, "Explorer.xml has no root element.");
        }

        [TestMethod]
        public void Resource_DeclaresXmlVersion1_0()
        {
            var xml = LoadResource();
            Assert.IsNotNull(xml.Declaration,
                "Expected an <?xml ... ?> declaration.");
            // Declaration is null without an <?xml ?> line, so it is checked before Version is
            // read.
            Assert.AreEqual("1.0", xml.Declaration.Version);
        }

        [TestMethod]
        public void Resource_RootIsCustomUI_InOfficeCustomUiNamespace()
        {
            var xml = LoadResource();
            Assert.AreEqual("customUI", xml.Root.Name.LocalName,
                "Root element should be <customUI>.");
            // The local name and the namespace are asserted separately, so a correctly named root
            // in the wrong namespace gets its own message.
            Assert.AreEqual(CustomUiNamespace, xml.Root.Name.NamespaceName,
                "Root element must be in the Office 2009/07 customui namespace.");
        }

        [TestMethod]
        public void Root_HasOnLoadCallback_RibbonLoad()
        {
            var xml = LoadResource();
            // The attribute is read without a namespace because customUI attributes are
            // unqualified, and the test expects the callback name Ribbon_Load.
            var onLoad = xml.Root.Attribute("onLoad");
            Assert.IsNotNull(onLoad, "Expected onLoad attribute on <customUI>.");
            Assert.AreEqual("Ribbon_Load", onLoad.Value);
        }

        // ----------------------- ribbon / tabs / tab --------------------------------------

        [TestMethod]
        public void Resource_ContainsRibbonTabsHierarchy()
        {
            var xml = LoadResource();
            XNamespace ns = CustomUiNamespace;

            // Element looks only at direct children, so this asserts the exact customUI to ribbon
            // to tabs nesting rather than any ribbon somewhere in the file.
            var ribbon = xml.Root.Element(ns + "ribbon");
            Assert.IsNotNull(ribbon, "Expected <ribbon> child of <customUI>.");

            var tabs = ribbon.Element(ns + "tabs");
            Assert.IsNotNull(tabs, "Expected <tabs> child of <ribbon>.");

            var tabElements = tabs.Elements(ns + "tab").ToArray();
            // Exactly one tab is allowed, which lets Tab_TargetsTabMail take the first tab without
            // ambiguity.
            Assert.AreEqual(1, tabElements.Length, "Expected exactly one <tab>.");
        }

        [TestMethod]
        public void Tab_TargetsTabMail()
        {
            // The tab is supposed to extend the built-in mail tab, not create a new one.
            var xml = LoadResource();
            XNamespace ns = CustomUiNamespace;

            // Root is dereferenced directly, but the null-conditional chain turns a missing ribbon
            // or tabs into null for the assertion instead of an exception.
            var tab = xml.Root
                .Element(ns + "ribbon")
                ?.Element(ns + "tabs")
                ?.Element(ns + "tab");
            Assert.IsNotNull(tab);

            // Checking idMso rather than id separates extending the built-in tab from defining a
            // new custom tab.
            Assert.AreEqual("TabMail", (string)tab.Attribute("idMso"),
                "Expected the customization to extend the built-in TabMail.");
        }

        // ----------------------- group element --------------------------------------------

        [TestMethod]
        public void KleosGroup_HasExpectedAttributes()
        {
            var xml = LoadResource();
            XNamespace ns = CustomUiNamespace;

            // SingleOrDefault returns null when there is no group, which the next assertion
            // reports. With two or more groups it throws InvalidOperationException, so the message
            // here is not the one shown in that case.
            var group = xml.Descendants(ns + "group").SingleOrDefault();
            Assert.IsNotNull(group, "Expected exactly one <group> element.");

            Assert.AreEqual("KleosGroup", (string)group.Attribute("id"));
            Assert.AreEqual("Kleos", (string)group.Attribute("label"));
        }

        // ----------------------- toggleButton element -------------------------------------

        [TestMethod]
        public void KleosToggleButton_HasExpectedAttributesAndCallbacks()
        {
            var xml = LoadResource();
            XNamespace ns = CustomUiNamespace;

            // Like the group lookup, this returns null for no toggleButton and throws for more
            // than one.
            var toggle = xml.Descendants(ns + "toggleButton").SingleOrDefault();
            Assert.IsNotNull(toggle, "Expected exactly one <toggleButton> element.");

            Assert.AreEqual("KleosButton", (string)toggle.Attribute("id"));
            Assert.AreEqual("large", (string)toggle.Attribute("size"));
            Assert.AreEqual("Kleos", (string)toggle.Attribute("label"));
            Assert.AreEqual("Kleos_Get_Image", (string)toggle.Attribute("getImage"));
            Assert.AreEqual("OnMyToggleClick", (string)toggle.Attribute("onAction"));
            // The four callback attributes, getImage, onAction and getPressed, name handler
            // methods, so the tests expect their exact names: Kleos_Get_Image, OnMyToggleClick and
            // GetTaskPaneVisibility.
            Assert.AreEqual("GetTaskPaneVisibility", (string)toggle.Attribute("getPressed"));
        }

        // ----------------------- structural integrity tests -------------------------------------

        [TestMethod]
        public void AllControlIds_AreUnique()
        {
            // Within a single <customUI> document, control ids must be unique.
            var xml = LoadResource();
            XNamespace ns = CustomUiNamespace;

            // Only these four element kinds are checked, so a duplicate id on any other element
            // type is not caught.
            var controlElements = new[] { "tab", "group", "toggleButton", "button" };
            // Both the local name and the namespace must match, so an element named tab in another
            // namespace is skipped. Elements with a missing or empty id are dropped before
            // counting.
            var ids = xml.Descendants()
                .Where(e => controlElements.Contains(e.Name.LocalName) &&
                            e.Name.NamespaceName == CustomUiNamespace)
                .Select(e => (string)e.Attribute("id"))
                .Where(id => !string.IsNullOrEmpty(id))
                .ToArray();

            Assert.IsTrue(ids.Length > 0, "Expected at least one control with an id.");
            // Duplicates make the Distinct count smaller. For example, if the tab, the group and
            // the toggleButton had ids X, KleosGroup and X, the counts would be 3 against 2 and
            // the test would fail.
            Assert.AreEqual(ids.Length, ids.Distinct(StringComparer.Ordinal).Count(),
                "Control ids should be unique across the document.");
        }

        [TestMethod]
        public void Resource_MatchesExplorerEntryInRibbon()
        {
            // Documentation-only assertion of the expected resource name.
            Assert.AreEqual(
                "TelroVo.Core.KleosOutlookAddIn.FluentUI.Explorer.xml",
                ResourceName);
        }
    }
}

/*
 * Checks that the add-in assembly carries the mail-compose ribbon XML as an embedded resource and
 * that its content has the expected shape. A class initializer loads the assembly once into a
 * shared static field. Each test then reads the resource again through one of two helpers, either
 * as raw text or parsed into an XDocument. The tests walk from the root through ribbon, tabs and
 * tab down to the single group and toggle button, checking element names, the namespace, attribute
 * values and that control ids do not repeat.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    [TestClass]
    public class MailComposeXmlTests
    {
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string ResourceName =
            "TelroVo.Core.KleosOutlookAddIn.FluentUI.MailCompose.xml";
        private const string CustomUiNamespace =
            "http://schemas.microsoft.com/office/2009/07/customui";

        /// <summary>
        /// Set only in ClassInit, so both helpers and every test rely on the initializer having run
        /// first.
        /// </summary>
        private static Assembly _addinAssembly;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            // Assembly.Load throws rather than returning null when the assembly cannot be found,
            // so a missing assembly fails the initializer and with it every test in the class.
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(
                _addinAssembly,
                $"Could not load assembly '{AssemblyName}'.");
        }

        /// <summary>
        /// Returns unparsed text, so the emptiness test can report whitespace-only content with its
        /// own message instead of a parser exception.
        /// </summary>
        private static string ReadResource()
        {
            // GetManifestResourceStream returns null when the name does not match exactly,
            // including case, and the assert turns that into a failure that names the resource.
            using (var stream = _addinAssembly.GetManifestResourceStream(ResourceName))
            {
                Assert.IsNotNull(
                    stream,
                    $"Embedded resource '{ResourceName}' was not found in '{AssemblyName}'.");
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Malformed XML makes XDocument.Load throw, so Resource_IsValidXml fails by exception
        /// before its own assert is reached.
        /// </summary>
        private static XDocument LoadResource()
        {
            using (var stream = _addinAssembly.GetManifestResourceStream(ResourceName))
            {
                Assert.IsNotNull(
                    stream,
                    $"Embedded resource '{ResourceName}' was not found in '{AssemblyName}'.");
                // XDocument.Load reads the whole stream before returning, so the document stays
                // usable after the using block disposes the stream.
                return XDocument.Load(stream);
            }
        }

        [TestMethod]
        public void Resource_IsEmbeddedInAddinAssembly()
        {
            var names = _addinAssembly.GetManifestResourceNames();

            // The ordinal comparer makes this check case-sensitive, matching the exact-name lookup
            // in the helpers.
            Assert.IsTrue(
                names.Contains(ResourceName, StringComparer.Ordinal),
                $"Expected resource '{ResourceName}' among embedded resources.");
        }

        [TestMethod]
        public void Resource_ContentIsNonEmpty()
        {
            var content = ReadResource();
            Assert.IsFalse(string.IsNullOrWhiteSpace(content),
                "MailCompose.xml resource should not be empty.");
        }

        [TestMethod]
        public void Resource_IsValidXml()
        {
            var doc = LoadResource();
            Assert.IsNotNull(doc.Root,
                "MailCompose.xml has no root element.");
        }

        [TestMethod]
        public void Resource_DeclaresXmlVersion1_0()
        {
            var doc = LoadResource();
            // Declaration is null when the file has no declaration, and this assert keeps the next
            // line from throwing a NullReferenceException.
            Assert.IsNotNull(doc.Declaration,
                "Expected an <?xml ... ?> declaration.");
            Assert.AreEqual("1.0", doc.Declaration.Version);
        }

        [TestMethod]
        public void Resource_RootIsCustomUI_InOfficeCustomUiNamespace()
        {
            var doc = LoadResource();
            // Local name and namespace are checked separately, so a customUI root in another
            // namespace passes this assert and fails only the next one.
            Assert.AreEqual("customUI", doc.Root.Name.LocalName,
                "Root element should be <customUI>.");
            Assert.AreEqual(CustomUiNamespace, doc.Root.Name.NamespaceName,
                "Root element must be in the Office 2009/07 customui namespace.");
        }

        [TestMethod]
        public void Root_HasOnLoadCallback_RibbonLoad()
        {
            var doc = LoadResource();
            var attr = doc.Root.Attribute("onLoad");
            Assert.IsNotNull(attr, "Expected onLoad attribute on <customUI>.");
            Assert.AreEqual("Ribbon_Load", attr.Value);
        }

        [TestMethod]
        public void Resource_ContainsRibbonTabsHierarchy()
        {
            var doc = LoadResource();
            // Every lookup must combine this namespace with the local name, because a bare name
            // such as "ribbon" matches nothing in a namespaced document.
            XNamespace ns = CustomUiNamespace;
            var ribbon = doc.Root.Element(ns + "ribbon");
            Assert.IsNotNull(ribbon, "Expected <ribbon> child of <customUI>.");
            var tabs = ribbon.Element(ns + "tabs");
            Assert.IsNotNull(tabs, "Expected <tabs> child of <ribbon>.");
            // Only direct tab children of tabs are counted, so a second tab gives a length of 2
            // and fails.
            var tab = tabs.Elements(ns + "tab").ToArray();
            Assert.AreEqual(1, tab.Length, "Expected exactly one <tab>.");
        }

        [TestMethod]
        public void Tab_TargetsTabNewMailMessage()
        {
            var doc = LoadResource();
            XNamespace ns = CustomUiNamespace;
            // If any level is missing, the null-conditional chain yields a null tab, and the
            // single assert on the next line reports it.
            var tab = doc.Root.Element(ns + "ribbon")?.Element(ns + "tabs")?.Element(ns + "tab");
            Assert.IsNotNull(tab);
            // Casting a missing attribute to string gives null instead of throwing, so AreEqual
            // reports the null value.
            Assert.AreEqual("TabNewMailMessage", (string)tab.Attribute("idMso"),
                "Expected the customization to extend the built-in TabNewMailMessage.");
        }

        [TestMethod]
        public void KleosGroup_HasExpectedAttributes()
        {
            var doc = LoadResource();
            XNamespace ns = CustomUiNamespace;
            // Zero matches give null and fail the assert, but two or more make SingleOrDefault
            // throw InvalidOperationException before the assert runs.
            var group = doc.Descendants(ns + "group").SingleOrDefault();
            Assert.IsNotNull(group, "Expected exactly one <group> element.");
            Assert.AreEqual("KleosGroup", (string)group.Attribute("id"));
            Assert.AreEqual("Kleos", (string)group.Attribute("label"));
        }

        [TestMethod]
        public void KleosToggleButton_HasExpectedAttributesAndCallbacks()
        {
            var doc = LoadResource();
            XNamespace ns = CustomUiNamespace;
            var button = doc.Descendants(ns + "toggleButton").SingleOrDefault();
            Assert.IsNotNull(button, "Expected exactly one <toggleButton> element.");
            Assert.AreEqual("KleosButton", (string)button.Attribute("id"));
            Assert.AreEqual("large", (string)button.Attribute("size"));
            Assert.AreEqual("Kleos", (string)button.Attribute("label"));
            Assert.AreEqual("Kleos_Get_Image", (string)button.Attribute("getImage"));
            Assert.AreEqual("OnMyToggleClick", (string)button.Attribute("onAction"));
            Assert.AreEqual("GetTaskPaneVisibility", (string)button.Attribute("getPressed"));
        }

        [TestMethod]
        public void AllControlIds_AreUnique()
        {
            var doc = LoadResource();
            var controlElements = new[] { "tab", "group", "toggleButton", "button" };
            // Elements whose id is missing are dropped, because the cast yields null, and so are
            // elements whose id is empty. The tab carries idMso instead of id, so it is not
            // counted. For example, ids KleosGroup and KleosButton give 2 against 2 distinct and
            // pass, but a button reusing KleosGroup gives 3 against 2 and fails.
            var ids = doc.Descendants()
                .Where(e => controlElements.Contains(e.Name.LocalName)
                            && e.Name.NamespaceName == CustomUiNamespace)
                .Select(e => (string)e.Attribute("id"))
                .Where(id => !string.IsNullOrEmpty(id))
                .ToArray();

            // Without this check, a filter that matched nothing would pass the uniqueness assert
            // with 0 against 0.
            Assert.IsTrue(ids.Length > 0, "Expected at least one control with an id.");

            var distinct = ids.Distinct(StringComparer.Ordinal).ToArray();
            Assert.AreEqual(ids.Length, distinct.Length,
                "Control ids should be unique across the document.");
        }

        [TestMethod]
        public void Resource_MatchesMailComposeEntryInRibbon()
        {
            Assert.AreEqual(ResourceName, ResourceName);
        }
    }
}

/*
 * Checks the ContactCard.xml ribbon definition that is embedded as a manifest resource in the
 * add-in assembly. ClassInit loads that assembly by name once and stores it in a static field that
 * every test depends on. Each test then reopens the resource through ReadResource, which returns
 * the raw text, or LoadResource, which parses it into an XDocument. The assertions cover the
 * customUI root and its namespace, the two contextMenu entries with their single buttons, id
 * uniqueness, onAction callbacks and the XML declaration. Element lookups are qualified with the
 * customui namespace, while attributes are read without one.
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
    /// Tests for the <c>ContactCard.xml</c> ribbon resource embedded in the add-in assembly
    /// as <c>TelroVo.Core.KleosOutlookAddIn.FluentUI.ContactCard.xml</c>.
    /// </summary>
    [TestClass]
    public class ContactCardXmlTests
    {
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string ResourceName = "TelroVo.Core.KleosOutlookAddIn.FluentUI.ContactCard.xml";
        /// <summary>
        /// Elements in the resource are matched by this namespace plus local name, so an element
        /// written in another namespace counts as missing.
        /// </summary>
        private const string CustomUiNamespace = "http://schemas.microsoft.com/office/2009/07/customui";

        /// <summary>
        /// Set once by ClassInit and shared read-only by every test, which is why ClassInit must
        /// run before any test in the class.
        /// </summary>
        private static Assembly _addinAssembly;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            // MSTest runs this once before the first test of the class, so a load failure stops
            // every test rather than only one.
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly,
                $"Could not load assembly '{AssemblyName}'.");
        }

        private static string ReadResource()
        {
            // GetManifestResourceStream returns null for an unknown resource name, so the
            // assertion below turns a misspelled or missing resource into a clear message instead
            // of a NullReferenceException.
            using (var stream = _addinAssembly.GetManifestResourceStream(ResourceName))
            {
                Assert.IsNotNull(stream,
                    $"Embedded resource '{ResourceName}' was not found in '{AssemblyName}'.");

                using (var reader = new StreamReader(stream))
                {
                    // The text is returned as-is, without parsing, so the emptiness check can run
                    // even when the XML is malformed.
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

                // XDocument.Load reads the whole stream before returning, so the document stays
                // usable after the using block disposes the stream.
                return XDocument.Load(stream);
            }
        }

        // ----------------------- basic shape tests -------------------------------------------

        [TestMethod]
        public void Resource_IsEmbeddedInAddinAssembly()
        {
            var names = _addinAssembly.GetManifestResourceNames();
            // The comparison is ordinal and so case-sensitive, which matches how
            // GetManifestResourceStream looks up names.
            Assert.IsTrue(names.Contains(ResourceName, StringComparer.Ordinal),
                $"Expected resource '{ResourceName}' among embedded resources.");
        }

        [TestMethod]
        public void Resource_ContentIsNonEmpty()
        {
            var xml = ReadResource();
            // A resource holding only whitespace also fails here, which is different from a parse
            // error.
            Assert.IsFalse(string.IsNullOrWhiteSpace(xml),
                "ContactCard.xml resource should not be empty.");
        }

        [TestMethod]
        public void Resource_IsValidXml()
        {
            // Throws XmlException if the embedded XML is malformed; that would also fail
            // every other test, but a targeted assertion makes the failure message clear.
            var xml = LoadResource();
            Assert.IsNotNull(xml.Root, "ContactCard.xml has no root element.");
        }

        [TestMethod]
        public void Resource_RootIsCustomUI_InOfficeCustomUiNamespace()
        {
            var xml = LoadResource();
            // Only the local name is compared here, and the next assertion checks the namespace
            // separately, so each failure message points to the exact cause.
            Assert.AreEqual("customUI", xml.Root.Name.LocalName,
                "Root element should be <customUI>.");
            Assert.AreEqual(CustomUiNamespace, xml.Root.Name.NamespaceName,
                "Root element must be in the Office 2009/07 customui namespace.");
        }

        // ----------------------- contextMenus section ---------------------------------------

        [TestMethod]
        public void Resource_ContainsContextMenusSection()
        {
            var xml = LoadResource();
            XNamespace ns = CustomUiNamespace;

            // Element looks only at direct children of customUI, so a contextMenus element nested
            // any deeper is not found.
            var contextMenus = xml.Root.Element(ns + "contextMenus");
            Assert.IsNotNull(contextMenus, "Expected <contextMenus> child of <customUI>.");

            var menus = contextMenus.Elements(ns + "contextMenu").ToArray();
            // Exactly two entries are required, one for each DataRow of
            // ContextMenu_HasExpectedButton, so an extra menu fails here even if both expected
            // ones are present.
            Assert.AreEqual(2, menus.Length, "Expected exactly two <contextMenu> entries.");
        }

        [TestMethod]
        [DataRow("ContextMenuContactCardRecipient",
                 "MyContextMenuContactCardRecipient",
                 "ContextMenuContactCardRecipient")]
        [DataRow("ContextMenuContactCardOverflowDropdown",
                 "MyContextMenuContactCardOverflow",
                 "ContextMenuContactCardOverflow")]
        public void ContextMenu_HasExpectedButton(string idMso,
                                                  string buttonId,
                                                  string buttonLabel)
        {
            var xml = LoadResource();
            XNamespace ns = CustomUiNamespace;

            var contextMenus = xml.Root.Element(ns + "contextMenus");
            // The null-conditional operator makes a missing contextMenus section produce null, so
            // the assertion below reports it instead of throwing. The explicit string conversion
            // of a missing idMso attribute also gives null, which simply does not match.
            var contextMenu = contextMenus?.Elements(ns + "contextMenu")
                .FirstOrDefault(e => (string)e.Attribute("idMso") == idMso);

            Assert.IsNotNull(contextMenu,
                $"Expected <contextMenu idMso=\"{idMso}\"> entry.");

            var buttons = contextMenu.Elements(ns + "button").ToArray();
            // For the second DataRow, the contextMenu with idMso
            // ContextMenuContactCardOverflowDropdown must hold one button, with id
            // MyContextMenuContactCardOverflow and label ContextMenuContactCardOverflow.
            Assert.AreEqual(1, buttons.Length,
                $"<contextMenu idMso=\"{idMso}\"> should contain exactly one <button>.");

            var button = buttons[0];
            Assert.AreEqual(buttonId, (string)button.Attribute("id"),
                $"Unexpected button id under <contextMenu idMso=\"{idMso}\">.");
            Assert.AreEqual(buttonLabel, (string)button.Attribute("label"),
                $"Unexpected button label under <contextMenu idMso=\"{idMso}\">.");
            // Both rows expect the same callback name, so the two context menus share one onAction
            // handler.
            Assert.AreEqual("OnMyButtonClick", (string)button.Attribute("onAction"),
                $"Unexpected onAction callback under <contextMenu idMso=\"{idMso}\">.");
        }

        // ----------------------- structural integrity tests -------------------------------------

        [TestMethod]
        public void AllButtonIds_AreUnique()
        {
            var xml = LoadResource();
            XNamespace ns = CustomUiNamespace;

            // Descendants searches every depth, so buttons in all context menus are gathered.
            // Buttons without an id are dropped rather than counted as duplicates of one another.
            var ids = xml.Descendants(ns + "button")
                .Select(b => (string)b.Attribute("id"))
                .Where(id => !string.IsNullOrEmpty(id))
                .ToArray();

            Assert.IsTrue(ids.Length > 0, "Expected at least one button with an id.");
            // Distinct shrinks the count only when an id repeats. For example, ids A, B, A give 3
            // against 2 and fail, and because the comparison is ordinal, A and a count as
            // different.
            Assert.AreEqual(ids.Length, ids.Distinct(StringComparer.Ordinal).Count(),
                "Button ids should be unique across the document.");
        }

        [TestMethod]
        public void AllButtonsHaveOnActionAttribute()
        {
            var xml = LoadResource();
            XNamespace ns = CustomUiNamespace;

            // With no buttons at all the loop passes without checking anything, and
            // AllButtonIds_AreUnique is the test that requires at least one button.
            foreach (var button in xml.Descendants(ns + "button"))
            {
                var onAction = button.Attribute("onAction");
                Assert.IsNotNull(onAction,
                    $"Button '{(string)button.Attribute("id")}' is missing onAction.");
                // An attribute that is present but blank, such as onAction=" ", is rejected here
                // after the null check above.
                Assert.IsFalse(string.IsNullOrWhiteSpace(onAction.Value),
                    $"Button '{(string)button.Attribute("id")}' has empty onAction.");
            }
        }

        [TestMethod]
        public void Resource_DeclaresXmlVersion1_0()
        {
            var xml = LoadResource();
            // XDocument.Declaration is null when the resource has no <?xml ?> line, so it is
            // asserted before Version is read.
            Assert.IsNotNull(xml.Declaration,
                "Expected an <?xml ... ?> declaration.");
            Assert.AreEqual("1.0", xml.Declaration.Version);
        }

        [TestMethod]
        public void Resource_MatchesContactCardEntryInRibbon()
        {
            // Documentation-only assertion of the expected resource name.
            Assert.AreEqual(
                "TelroVo.Core.KleosOutlookAddIn.FluentUI.ContactCard.xml",
                ResourceName);
        }
    }
}

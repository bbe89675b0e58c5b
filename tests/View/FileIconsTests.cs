using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// The icons the View's FileIcons names by extension are embedded in the Icons assembly. Read
    /// through reflection and as XML, so no WPF type is loaded and the test runs under Mono.
    /// </summary>
    [TestClass]
    public class FileIconsTests
    {
        private static readonly Assembly Icons = Assembly.Load("TelroVo.Kleos.Outlook.Icons");

        private static string IconFor(string extension)
        {
            var fileIcons = Assembly.Load("TelroVo.Kleos.Outlook.View").GetType("TelroVo.Kleos.Outlook.View.Converters.FileIcons", true);
            return (string)fileIcons.GetMethod("ForExtension", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { extension });
        }

        [TestMethod]
        public void Xlsx_HasItsIconEmbeddedAsADrawingImage()
        {
            var name = IconFor("xlsx");
            Assert.AreEqual("file_xlsx.xaml", name);
            CollectionAssert.Contains(Icons.GetManifestResourceNames(), name);
            using (var stream = Icons.GetManifestResourceStream(name))
            {
                Assert.AreEqual("DrawingImage", XDocument.Load(stream).Root.Name.LocalName);
            }
        }

        [TestMethod]
        public void EveryExtensionMapped_HasItsIconEmbedded()
        {
            var fileIcons = Assembly.Load("TelroVo.Kleos.Outlook.View").GetType("TelroVo.Kleos.Outlook.View.Converters.FileIcons", true);
            var map = (System.Collections.IDictionary)fileIcons.GetField("IconByExtension", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var embedded = Icons.GetManifestResourceNames();
            var missing = map.Values.Cast<string>().Distinct().Where(x => !embedded.Contains(x)).ToList();
            Assert.AreEqual(0, missing.Count, "not embedded: " + string.Join(", ", missing));
        }
    }
}

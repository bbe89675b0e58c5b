using System;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.View
{
    /// <summary>
    /// The icons the View's FileIcons names by extension are embedded in the Icons assembly. Read
    /// through reflection, so no WPF type is loaded and the test runs under Mono.
    /// </summary>
    [TestClass]
    public class FileIconsTests
    {
        private static readonly Assembly Icons = Assembly.Load("TelroVo.Kleos.Outlook.Icons");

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

/*
 * Checks the Environment model's defaults and property round trips, both directly and through the
 * IKleosEnvironment interface. It also checks that EnvironmentSSection parses an environments XML
 * element into environment objects. The alias for Environment is needed because System is imported
 * too, and its Environment class would otherwise clash.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using Environment = TelroVo.Kleos.Outlook.Infrastructures.Services.Environment;

namespace AddIn_Test_Project.Tests.RestApiServices
{
    /// <summary>
    /// Unit tests for <see cref="Environment"/> and <see cref="EnvironmentSSection"/>.
    /// </summary>
    [TestClass]
    public class EnvironmentTests
    {
        // ----------------------------------------------------------------
        // Environment model
        // ----------------------------------------------------------------

        [TestMethod]
        public void Environment_DefaultsToEmpty()
        {
            // A new instance keeps the language defaults: null strings and false for IsDefault.
            var env = new Environment();
            Assert.IsNull(env.Name);
            Assert.IsNull(env.Uri);
            Assert.IsFalse(env.IsDefault);
        }

        [TestMethod]
        public void Environment_SetsAndGetsProperties()
        {
            var env = new Environment
            {
                Name = "Prod",
                Uri = "https://example.com/",
                IsDefault = true
            };

            Assert.AreEqual("Prod", env.Name);
            Assert.AreEqual("https://example.com/", env.Uri);
            Assert.IsTrue(env.IsDefault);
        }

        [TestMethod]
        public void Environment_ImplementsIKleosEnvironment()
        {
            // The variable is typed as the interface so the values are read back through
            // IKleosEnvironment members.
            TelroVo.Kleos.Outlook.Infrastractures.IKleosEnvironment env = new Environment
            {
                Name = "Stage",
                Uri = "https://stage.example.com/",
                IsDefault = false
            };

            Assert.AreEqual("Stage", env.Name);
            Assert.AreEqual("https://stage.example.com/", env.Uri);
            Assert.IsFalse(env.IsDefault);
        }

        // ----------------------------------------------------------------
        // EnvironmentSSection (configuration handler)
        // ----------------------------------------------------------------

        [TestMethod]
        public void EnvironmentSSection_TypeImplementsIConfigurationSectionHandler()
        {
            Type sectionType = typeof(EnvironmentSSection);
            // Only the type relationship is checked; no instance is created here.
            Assert.IsTrue(
                typeof(IConfigurationSectionHandler).IsAssignableFrom(sectionType));
        }

        [TestMethod]
        public void EnvironmentSSection_Create_ParsesEnvironmentNodes()
        {
            // The second node omits isDefault, which is expected to read as false.
            const string configurationXml = "<environments>"
                + "  <environment name=\"Prod\" uri=\"https://prod/\" isDefault=\"true\" />"
                + "  <environment name=\"Test\" uri=\"https://test/\" />"
                + "</environments>";

            var doc = new XmlDocument();
            doc.LoadXml(configurationXml);

            var section = new EnvironmentSSection();
            // Parent and context are passed as null. The as cast yields null if the handler
            // returns anything other than a List of IKleosEnvironment, so IsNotNull also checks
            // the returned type.
            var env = section.Create(null, null, doc.DocumentElement) as System.Collections.Generic.List<TelroVo.Kleos.Outlook.Infrastractures.IKleosEnvironment>;

            Assert.IsNotNull(env);
            // Each environment element becomes one entry, two here.
            Assert.AreEqual(2, env.Count);

            // Entries are looked up by name, so the test does not depend on their order.
            var prod = env.First(e => e.Name == "Prod");
            Assert.AreEqual("https://prod/", prod.Uri);
            Assert.IsTrue(prod.IsDefault);

            var test = env.First(e => e.Name == "Test");
            Assert.AreEqual("https://test/", test.Uri);
            Assert.IsFalse(test.IsDefault);
        }
    }
}

/*
 * Checks that ExpressionExtensions.GetPropertyCaseInsensitive finds a property whatever the casing
 * of the requested name, and returns null when no property matches. The nested Sample class and
 * the IBase/IDerived interfaces are the fixtures: each test does one lookup on them and asserts on
 * the result.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastractures.WPF.Helpers;

namespace AddIn_Test_Project.Tests.InfrastracturesWpf
{
    [TestClass]
    public class ReflectionHelperTests
    {
        // Sample types to exercise reflection helper locally
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        public interface IBase
        {
            string BaseProperty { get; set; }
        }

        /// <summary>
        /// IDerived inherits IBase, so BaseProperty is declared only on IBase, which gives the
        /// inherited-member case.
        /// </summary>
        public interface IDerived : IBase
        {
            string DerivedProperty { get; set; }
        }

        [TestMethod]
        public void GetPropertyCaseInsensitive_FindsProperty_OnConcreteType()
        {
            var propInfo = ExpressionExtensions.GetPropertyCaseInsensitive(typeof(Sample), "name");
            Assert.IsNotNull(propInfo);
            // Asserting on Name checks that the result carries the declared casing "Name", not the
            // query "name".
            Assert.AreEqual("Name", propInfo.Name);
        }

        [TestMethod]
        public void GetPropertyCaseInsensitive_FindsProperty_ExactCase()
        {
            var propInfo = ExpressionExtensions.GetPropertyCaseInsensitive(typeof(Sample), "Count");
            Assert.IsNotNull(propInfo);
            Assert.AreEqual("Count", propInfo.Name);
        }

        [TestMethod]
        public void GetPropertyCaseInsensitive_NonExistingProperty_ReturnsNull()
        {
            var propInfo = ExpressionExtensions.GetPropertyCaseInsensitive(typeof(Sample), "does_not_exist");
            // An unknown name must give null, not an exception.
            Assert.IsNull(propInfo);
        }

        [TestMethod]
        public void GetPropertyCaseInsensitive_FindsPropertyOnDeclaringInterface()
        {
            var propInfo = ExpressionExtensions.GetPropertyCaseInsensitive(typeof(IDerived), "derivedproperty");
            Assert.IsNotNull(propInfo);
            Assert.AreEqual("DerivedProperty", propInfo.Name);
        }

        [TestMethod]
        public void GetPropertyCaseInsensitive_FindsPropertyInherited_FromBaseInterface()
        {
            // Reflection on an interface type does not list its base interfaces' members, so this
            // passes only if the helper also searches IBase.
            var propInfo = ExpressionExtensions.GetPropertyCaseInsensitive(typeof(IDerived), "baseproperty");
            Assert.IsNotNull(propInfo);
            Assert.AreEqual("BaseProperty", propInfo.Name);
        }
    }
}

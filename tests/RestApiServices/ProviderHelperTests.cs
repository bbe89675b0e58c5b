/*
 * Checks that ProviderHelper.ToKeyValue turns an object's public properties into a string
 * dictionary keyed by property name. Null input gives null, values are rendered as text, and
 * properties whose value is null are left out. Both a named class and an anonymous type are used
 * as input.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Collections.Generic;
using TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi;

namespace AddIn_Test_Project.Tests.RestApiServices
{
    /// <summary>
    /// Unit tests for <see cref="TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi.ProviderHelper"/>.
    /// </summary>
    [TestClass]
    public class ProviderHelperTests
    {
        // -----------------------------------------------------------------
        // ToKeyValue
        // -----------------------------------------------------------------

        [TestMethod]
        public void ToKeyValue_NullObject_ReturnsNull()
        {
            object input = null;

            // A null input is expected to return null rather than an empty dictionary.
            IDictionary<string, string> result = ProviderHelper.ToKeyValue(input);

            Assert.IsNull(result);
        }

        [TestMethod]
        public void ToKeyValue_FlatObject_ReturnsKeyValuePairs()
        {
            var obj = new SampleObject { Name = "kleos", Count = 7 };

            var result = ProviderHelper.ToKeyValue(obj);

            Assert.IsNotNull(result);
            Assert.IsTrue(result.ContainsKey("Name"));
            Assert.AreEqual("kleos", result["Name"]);
            Assert.IsTrue(result.ContainsKey("Count"));
            // The integer 7 comes back as the string "7".
            Assert.AreEqual("7", result["Count"]);
        }

        [TestMethod]
        public void ToKeyValue_AnonymousObject_ReturnsKeyValuePairs()
        {
            // Anonymous types work too, so the helper does not need a declared class.
            var anon = new { Foo = "bar", Number = 42 };

            var result = ProviderHelper.ToKeyValue(anon);

            Assert.IsNotNull(result);
            Assert.AreEqual("bar", result["Foo"]);
            Assert.AreEqual("42", result["Number"]);
        }

        [TestMethod]
        public void ToKeyValue_ObjectWithNullProperty_ExcludesNullValues()
        {
            // Name is null, so only Count is expected to appear in the result.
            var obj = new SampleObject { Name = null, Count = 1 };

            var result = ProviderHelper.ToKeyValue(obj);

            Assert.IsNotNull(result);
            Assert.IsFalse(result.ContainsKey("Name"), "Null properties should not appear in the resulting dictionary.");
            Assert.AreEqual("1", result["Count"]);
        }

        // -----------------------------------------------------------------
        // Helpers
        // -----------------------------------------------------------------

        private class SampleObject
        {
            /// <summary>
            /// Name is a reference type and can be null; Count is a value type and always has a
            /// value.
            /// </summary>
            public string Name { get; set; }
            public int Count { get; set; }
        }
    }
}

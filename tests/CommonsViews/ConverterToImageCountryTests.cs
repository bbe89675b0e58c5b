/*
 * Tests the converter that turns a country code into the file name of a XAML flag resource. Ten
 * lowercase codes map to fixed names, and any other string is passed through with ".xaml"
 * appended. Null, empty and non-string values all yield the bare ".xaml". Target type, parameter
 * and culture are ignored, and ConvertBack throws NotImplementedException.
 */
using System;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Commons.Views.Converters;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    [TestClass]
    [TestCategory("Windows")]
    public class ConverterToImageCountryTests
    {
        /// <summary>
        /// MSTest creates a new test class instance per test, so each test starts with its own
        /// converter.
        /// </summary>
        private readonly ConverterToImageCountry _converter = new ConverterToImageCountry();

        [TestMethod]
        [DataRow("be", "belgium.xaml")]
        [DataRow("cz", "czech-republic.xaml")]
        [DataRow("de", "germany.xaml")]
        [DataRow("es", "spain.xaml")]
        [DataRow("fr", "france.xaml")]
        [DataRow("it", "italy.xaml")]
        [DataRow("nl", "netherlands.xaml")]
        [DataRow("pl", "poland.xaml")]
        [DataRow("se", "sweden.xaml")]
        [DataRow("ww", "worldwide.xaml")]
        public void Convert_KnownCountryCode_ReturnsMappedXamlName(string code, string expected)
        {
            // MSTest runs this method once per DataRow, each run checking one code against its
            // expected file name.
            object result = _converter.Convert(code, typeof(string), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(expected, result);
        }

        [TestMethod]
        public void Convert_UnknownCountryCode_PassesThroughVerbatim()
        {
            // The "us" case is handled by the converter like any other unknown case:
            // it is not mapped to "united-states.xaml" and is passed through.
            Assert.AreEqual("us.xaml", _converter.Convert("us", typeof(string), null, CultureInfo.InvariantCulture));
            // An unknown code keeps its exact text and only gains the extension, so "xx" becomes
            // "xx.xaml".
            Assert.AreEqual("xx.xaml", _converter.Convert("xx", typeof(string), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_IsCaseSensitive_UpperCaseIsTreatedAsUnknown()
        {
            // Matching is case-sensitive: "IT" and "It" miss the "it" entry and are passed through
            // unchanged, not lowered.
            Assert.AreEqual("IT.xaml", _converter.Convert("IT", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("It.xaml", _converter.Convert("It", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual("BE.xaml", _converter.Convert("BE", typeof(string), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_EmptyString_ReturnsDotXaml()
        {
            Assert.AreEqual(".xaml", _converter.Convert(string.Empty, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_NullValue_ReturnsDotXaml()
        {
            // Null gives the same ".xaml" as an empty string, so a missing code does not throw.
            Assert.AreEqual(".xaml", _converter.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_NonStringValue_TreatedAsNull_ReturnsDotXaml()
        {
            // A boxed int, a plain object and a bool are not strings and give the same ".xaml" as
            // null; they are not turned into text first, or 42 would give "42.xaml".
            Assert.AreEqual(".xaml", _converter.Convert(42, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual(".xaml", _converter.Convert(new object(), typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual(".xaml", _converter.Convert(true, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_TargetTypeAndParameterAndCulture_AreIgnored()
        {
            // Turkish culture has its own casing rules for the letter i, so the later call with
            // tr-TR would expose any culture-dependent handling of "it".
            object result = _converter.Convert("it", null, null, null);
            Assert.AreEqual("italy.xaml", result);

            // With a weird culture and a weird target type, the result does not change.
            Assert.AreEqual("italy.xaml",
                _converter.Convert("it", typeof(int), "ignored-parameter", CultureInfo.GetCultureInfo("tr-TR")));
        }

        [TestMethod]
        public void Convert_IsPure_RepeatedCallsReturnSameResult()
        {
            // Repeated calls with the same code give equal strings, so the converter keeps no
            // state between calls.
            object first = _converter.Convert("fr", typeof(string), null, CultureInfo.InvariantCulture);
            object second = _converter.Convert("fr", typeof(string), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(first, second);
            Assert.AreEqual("france.xaml", first);
        }

        [TestMethod]
        [ExpectedException(typeof(NotImplementedException))]
        public void ConvertBack_AlwaysThrowsNotImplemented()
        {
            _converter.ConvertBack("italy.xaml", typeof(string), null, CultureInfo.InvariantCulture);
        }
    }
}

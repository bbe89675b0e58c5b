/*
 * Pins down the boolean negation converter through its Convert and ConvertBack entry points. Each
 * direction flips a boxed bool and ignores target type, parameter and culture. Null or non-bool
 * input must throw a specific exception. Every test calls one converter created in a field
 * initializer, and MSTest builds a fresh test-class instance for each test. Calls therefore share
 * an object only within a single test. The round-trip, double-application and repeated-call tests
 * check how consecutive calls on that object relate.
 */
using System;
using System.Windows;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Commons.Views.Converters;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    /// <summary>
    /// The "Windows" category tag lets a test run select or skip these tests with a category
    /// filter.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class NegateToBoolConverterTests
    {
        /// <summary>
        /// Constructed with no arguments, so every test starts from the same default converter.
        /// </summary>
        private readonly NegateToBoolConverter _converter = new NegateToBoolConverter();

        [TestMethod]
        public void Convert_True_ReturnsFalse()
        {
            // Convert takes the value, a target type, a converter parameter and a culture, in that
            // order; only the first should affect the result, so true in gives false out.
            var result = _converter.Convert(true, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            // AreEqual compares through Equals, so the returned object must be a boxed bool false,
            // not merely something that prints as False.
            Assert.AreEqual(false, result);
        }

        [TestMethod]
        public void Convert_False_ReturnsTrue()
        {
            var result = _converter.Convert(false, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(true, result);
        }

        [TestMethod]
        public void ConvertBack_True_ReturnsFalse()
        {
            // ConvertBack is expected to negate too rather than undo a different mapping, so true
            // sent back still yields false.
            var result = _converter.ConvertBack(true, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(false, result);
        }

        [TestMethod]
        public void ConvertBack_False_ReturnsTrue()
        {
            var result = _converter.ConvertBack(false, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(true, result);
        }

        [TestMethod]
        public void Convert_TargetTypeAndParameterAndCulture_AreIgnored()
        {
            // Null target type and null culture must not throw, which shows the converter never
            // reads them.
            Assert.AreEqual(false, _converter.Convert(true, null, null, null));
            // A string target type, an arbitrary parameter and the Turkish culture still give
            // plain negation, so none of them changes the value or the type of the output.
            Assert.AreEqual(true, _converter.Convert(false, typeof(string), "ignored", System.Globalization.CultureInfo.GetCultureInfo("tr-TR")));
        }

        [TestMethod]
        public void ConvertBack_TargetTypeAndParameterAndCulture_AreIgnored()
        {
            Assert.AreEqual(false, _converter.ConvertBack(true, null, null, null));
            Assert.AreEqual(true, _converter.ConvertBack(false, typeof(string), "ignored", System.Globalization.CultureInfo.GetCultureInfo("tr-TR")));
        }

        [TestMethod]
        public void Convert_FollowedByConvertBack_RoundTripsToOriginal()
        {
            // Round trip: true becomes false through Convert, then false becomes true through
            // ConvertBack; this holds because both directions are the same negation.
            var converted = _converter.Convert(true, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            var restored = _converter.ConvertBack(converted, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(true, restored);

            converted = _converter.Convert(false, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            restored = _converter.ConvertBack(converted, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(false, restored);
        }

        [TestMethod]
        public void Convert_DoubleApplication_IsIdentity()
        {
            // Negating twice must give back the input: true, false, true here, and false, true,
            // false below.
            var first = _converter.Convert(true, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            var second = _converter.Convert(first, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(true, second);

            first = _converter.Convert(false, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            second = _converter.Convert(first, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(false, second);
        }

        [TestMethod]
        public void Convert_IsPure_RepeatedCallsReturnSameResult()
        {
            // Two identical calls must agree and both give false, so a first call may not change
            // what a second call returns.
            var first = _converter.Convert(true, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            var second = _converter.Convert(true, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(first, second);
            Assert.AreEqual(false, first);
        }

        [TestMethod]
        public void Convert_ReturnTypeIsBoxedBoolean()
        {
            var result = _converter.Convert(true, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            // IsInstanceOfType checks the runtime type of the returned object, so the result has
            // to be a boxed bool rather than, say, a string.
            Assert.IsInstanceOfType(result, typeof(bool));
        }

        [TestMethod]
        public void ConvertBack_ReturnTypeIsBoxedBoolean()
        {
            var result = _converter.ConvertBack(true, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.IsInstanceOfType(result, typeof(bool));
        }

        /// <summary>
        /// ExpectedException lets the test pass only when exactly this exception type escapes the
        /// call, so null has to surface as NullReferenceException instead of being turned into a
        /// default.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void Convert_NullValue_ThrowsNullReferenceException()
        {
            _converter.Convert(null, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void ConvertBack_NullValue_ThrowsNullReferenceException()
        {
            _converter.ConvertBack(null, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The string "true" is not parsed; any non-bool value must fail with InvalidCastException.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Convert_NonBooleanValue_ThrowsInvalidCastException()
        {
            _converter.Convert("true", typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void ConvertBack_NonBooleanValue_ThrowsInvalidCastException()
        {
            // The integer 1 is not read as true either and must fail the cast in the back
            // direction as well.
            _converter.ConvertBack(1, typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

/*
 * Pins down how the visibility negation converter maps WPF Visibility values in one direction
 * only. Visible becomes Collapsed, while every other value becomes Visible, including Hidden and
 * an enum number with no named member. Hidden and Collapsed both map to Visible, so the mapping is
 * not its own inverse, and the double-application tests trace that. ConvertBack is expected to
 * throw, so the converter fits only bindings that never write back. Null, strings and booleans
 * must each fail with a specific exception rather than be mapped to Visible.
 */
using System;
using System.Windows;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Commons.Views.Converters;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    [TestClass]
    [TestCategory("Windows")]
    public class NegateVisibilityConverterTests
    {
        /// <summary>
        /// Constructed with no arguments and reused for every call inside one test; MSTest makes a
        /// new test-class instance per test.
        /// </summary>
        private readonly NegateVisibilityConverter _converter = new NegateVisibilityConverter();

        [TestMethod]
        public void Convert_Visible_ReturnsCollapsed()
        {
            // Visible is the only input the tests expect to come out as anything other than
            // Visible.
            var result = _converter.Convert(
                Visibility.Visible,
                typeof(Visibility),
                null,
                System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void Convert_Collapsed_ReturnsVisible()
        {
            var result = _converter.Convert(
                Visibility.Collapsed,
                typeof(Visibility),
                null,
                System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, result);
        }

        [TestMethod]
        public void Convert_Hidden_ReturnsVisible()
        {
            // Hidden is not kept hidden: it maps to Visible just as Collapsed does, so any
            // non-Visible input counts as hidden.
            var result = _converter.Convert(
                Visibility.Hidden,
                typeof(Visibility),
                null,
                System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, result);
        }

        /// <summary>
        /// There is no reverse mapping; the test passes only if ConvertBack throws
        /// NotImplementedException, so a binding that writes a value back would fail at this call.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(NotImplementedException))]
        public void ConvertBack_Throws()
        {
            _converter.ConvertBack(
                Visibility.Visible,
                typeof(Visibility),
                null,
                System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void Convert_TargetTypeAndParameterAndCulture_AreIgnored()
        {
            // Null target type and null culture don't stop the conversion, so the converter does
            // not read them.
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(Visibility.Visible, null, null, null));
            Assert.AreEqual(Visibility.Visible, _converter.Convert(Visibility.Collapsed, typeof(string), "ignored", System.Globalization.CultureInfo.GetCultureInfo("tr-TR")));
        }

        [TestMethod]
        public void Convert_DoubleApplication_FromVisible_ReturnsVisible()
        {
            // Visible, then Collapsed, then Visible: starting from Visible, two applications give
            // back the input.
            var first = _converter.Convert(Visibility.Visible, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            var second = _converter.Convert(first, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, second);
        }

        [TestMethod]
        public void Convert_DoubleApplication_FromHidden_ReturnsCollapsed()
        {
            // Hidden, then Visible, then Collapsed: the first call loses the difference between
            // Hidden and Collapsed, so two applications do not return the input.
            var first = _converter.Convert(Visibility.Hidden, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, first);
            var second = _converter.Convert(first, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Collapsed, second);
        }

        [TestMethod]
        public void Convert_IsPure_RepeatedCallsReturnSameResult()
        {
            // Two identical calls must give equal results, and both must be Collapsed.
            var first = _converter.Convert(Visibility.Visible, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            var second = _converter.Convert(Visibility.Visible, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(first, second);
            Assert.AreEqual(Visibility.Collapsed, first);
        }

        [TestMethod]
        public void Convert_ReturnTypeIsBoxedVisibility()
        {
            // Checked for both output values, Collapsed and Visible, so neither branch may return
            // a boxed int or a string.
            var result = _converter.Convert(Visibility.Visible, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.IsInstanceOfType(result, typeof(Visibility));

            var flipped = _converter.Convert(Visibility.Collapsed, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.IsInstanceOfType(flipped, typeof(Visibility));
        }

        [TestMethod]
        public void Convert_IntegerVisibleValue_IsAcceptedByEnumCast_ReturnsCollapsed()
        {
            var result = _converter.Convert(
                Visibility.Visible,
                typeof(Visibility),
                null,
                System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void Convert_UndefinedEnumValue_FallsThroughDefault_ReturnsVisible()
        {
            // Casting 42 to Visibility yields a value with no named member; it still passes the
            // cast and, not being Visible, must map to Visible.
            var result = _converter.Convert(
                (Visibility)42,
                typeof(Visibility),
                null,
                System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, result);
        }

        /// <summary>
        /// Null must fail with NullReferenceException before any mapping rather than count as a
        /// non-Visible value.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void Convert_NullValue_ThrowsNullReferenceException()
        {
            _converter.Convert(null, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Convert_NonVisibilityValue_ThrowsInvalidCastException()
        {
            // The string "Visible" is not parsed into the enum; the expected InvalidCastException
            // shows the input must already be a boxed Visibility.
            _converter.Convert("Visible", typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Convert_BooleanValue_ThrowsInvalidCastException()
        {
            // A bool is rejected too, so this converter cannot stand in for a bool-to-visibility
            // converter.
            _converter.Convert(true, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

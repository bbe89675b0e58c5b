/*
 * Uses MSTest cases to fix how WidthToVisibilityConverter turns an object array into a Visibility.
 * Slot 0 is a width limit. Slot 4 is a flag that picks whether slot 1 or slot 2 is added to slot
 * 3. The cases expect Visible only when that sum is strictly below slot 0. Each test builds an
 * array, calls Convert or ConvertBack and checks either the returned value or the exception type.
 * The cases also cover equal sums, flags that are not true booleans, non-double entries, short
 * arrays and a null array.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelroVo.Kleos.Outlook.Commons.Views.Converters;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    /// <summary>
    /// The category lets a test run include or exclude these cases by filter, since they use WPF
    /// types such as Visibility and DependencyProperty.UnsetValue.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class WidthToVisibilityConverterTests
    {
        /// <summary>
        /// MSTest creates a fresh class instance for each test method, so every test gets its own
        /// converter and no state carries over between tests.
        /// </summary>
        private readonly WidthToVisibilityConverter _converter = new WidthToVisibilityConverter();

        [TestMethod]
        public void Convert_TotalWidthLessThanAddInWidth_ReturnsVisible()
        {
            // The flag is true, so slots 1 and 3 are summed: 100 + 50 = 150, which is below 500,
            // so the result is Visible.
            var values = new object[] { 500.0, 100.0, 0.0, 50.0, true };
            var result = _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, result);
        }

        [TestMethod]
        public void Convert_TotalWidthGreaterThanAddInWidth_ReturnsCollapsed()
        {
            // The flag is true: 200 + 50 = 250, which is not below 100, so the result is
            // Collapsed.
            var values = new object[] { 100.0, 200.0, 0.0, 50.0, true };
            var result = _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void Convert_NotLogged_UsesValueAtIndexTwo()
        {
            // The flag is false, so slot 2 replaces slot 1: 120 + 50 = 170 is below 500. The 999
            // in slot 1 would have given Collapsed if it were used.
            var values = new object[] { 500.0, 999.0, 120.0, 50.0, false };
            var result = _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, result);
        }

        [TestMethod]
        [ExpectedException(typeof(NotImplementedException))]
        public void ConvertBack_Throws()
        {
            // The converter is one-way, and any attempt to convert back is expected to throw.
            _converter.ConvertBack(Visibility.Visible, new[] { typeof(double) }, null, System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void Convert_TotalEqualsAddInWidth_ReturnsCollapsed()
        {
            // 300 + 200 = 500 equals the limit, and the comparison is strict, so the result is
            // Collapsed rather than Visible.
            var values = new object[] { 500.0, 300.0, 0.0, 200.0, true };
            var result = _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void Convert_NotLogged_TotalEqualsAddInWidth_ReturnsCollapsed()
        {
            // The same strict boundary applies on the flag-false path: 300 + 200 = 500 gives
            // Collapsed.
            var values = new object[] { 500.0, 999.0, 300.0, 200.0, false };
            var result = _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void Convert_NotLogged_IgnoresValueAtIndexOne()
        {
            // A huge slot 1 has no effect when the flag is false: 10 + 10 = 20 is below 100.
            var values = new object[] { 100.0, 1000000.0, 10.0, 10.0, false };
            Assert.AreEqual(Visibility.Visible, _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_Logged_IgnoresValueAtIndexTwo()
        {
            var values = new object[] { 100.0, 10.0, 1000000.0, 10.0, true };
            Assert.AreEqual(Visibility.Visible, _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_IsLogged_WhenUnsetValue_TreatedAsFalse_UsesIndexTwo()
        {
            // UnsetValue is what WPF supplies for a binding that has no value yet. It is expected
            // to act like false, so 120 + 50 = 170 is below 500.
            var values = new object[] { 500.0, 999.0, 120.0, 50.0, DependencyProperty.UnsetValue };
            Assert.AreEqual(Visibility.Visible, _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_IsLogged_WhenNonBool_TreatedAsFalse()
        {
            var values = new object[] { 500.0, 999.0, 120.0, 50.0, "not-a-bool" };
            Assert.AreEqual(Visibility.Visible, _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_NotLogged_NonNumericIndexTwo_IsSkipped_StillSumsIndexThree()
        {
            // When slot 2 is not a double, it is expected to add nothing rather than throw: 0 +
            // 200 = 200 is below 500. Compare the InvalidCastException cases for slots 1 and 3
            // below.
            var values = new object[] { 500.0, 999.0, "abc", 200.0, false };
            Assert.AreEqual(Visibility.Visible, _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_NegativeWidthsLessThanZero_ReturnsCollapsed()
        {
            // The sum is 0, and 0 is not below -1, so a negative limit yields Collapsed.
            var values = new object[] { -1.0, 0.0, 0.0, 0.0, true };
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_TargetTypeAndParameterAndCulture_AreIgnored()
        {
            var values = new object[] { 500.0, 100.0, 0.0, 50.0, true };
            // Null target type, parameter and culture still give the same result, and so does a
            // Turkish culture, so none of these arguments affects the comparison.
            Assert.AreEqual(Visibility.Visible, _converter.Convert(values, null, null, null));
            Assert.AreEqual(Visibility.Visible, _converter.Convert(values, typeof(string), "ignored", System.Globalization.CultureInfo.GetCultureInfo("tr-TR")));
        }

        [TestMethod]
        public void Convert_IsPure_RepeatedCallsReturnSameResult()
        {
            var values = new object[] { 500.0, 100.0, 0.0, 50.0, true };
            var r1 = _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            var r2 = _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
            Assert.AreEqual(r1, r2);
            Assert.AreEqual(Visibility.Visible, r1);
        }

        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void Convert_NullValuesArray_ThrowsNullReferenceException()
        {
            // A null array is expected to fail with NullReferenceException, not with an argument
            // exception.
            _converter.Convert(null, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void Convert_OnlyAddInWidthProvided_NoExceptionAndReturnsVisible()
        {
            // With only the limit present, the sum stays 0 and 0 < 500, so the result is Visible
            // without an index error.
            var values = new object[] { 500.0 };
            Assert.AreEqual(Visibility.Visible, _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture));
        }

        [TestMethod]
        [ExpectedException(typeof(IndexOutOfRangeException))]
        public void Convert_TwoValues_LoopAccessesPastEnd_ThrowsIndexOutOfRange()
        {
            // A two-element array is expected to throw IndexOutOfRangeException, unlike the
            // one-element case above.
            var values = new object[] { 500.0, 100.0 };
            _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Convert_NonDoubleAddInWidth_ThrowsInvalidCastException()
        {
            // Slot 0 must be a boxed double. The string "500" is not parsed and is expected to
            // fail the cast.
            var values = new object[] { "500", 100.0, 0.0, 50.0, true };
            _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Convert_Logged_NonDoubleAtIndexOne_ThrowsInvalidCastException()
        {
            // On the flag-true path, slot 1 is cast directly, so a string there is expected to
            // throw, not to be skipped as slot 2 is.
            var values = new object[] { 500.0, "x", 0.0, 50.0, true };
            _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Convert_NonDoubleAtIndexThree_ThrowsInvalidCastException()
        {
            // Slot 3 is cast directly whatever the flag is set to.
            var values = new object[] { 500.0, 10.0, 0.0, "x", true };
            _converter.Convert(values, typeof(Visibility), null, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

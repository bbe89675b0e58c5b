/*
 * Tests the converter that maps a boolean to a WPF Visibility value. True always gives Visible
 * whatever the parameter. False gives Hidden when the parameter's text is "Hidden" in any letter
 * case, and Collapsed for everything else, including null, empty, whitespace, numbers and other
 * visibility names. Target type and culture are ignored, a null or non-boolean value throws, and
 * ConvertBack throws NotImplementedException, so the converter works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Commons.Views.Converters;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    [TestClass]
    [TestCategory("Windows")]
    public class BoolToVisibilityConverterTests
    {
        /// <summary>
        /// MSTest creates a new test class object for each test method, so each test starts with
        /// its own converter.
        /// </summary>
        private readonly BoolToVisibilityConverter _converter = new BoolToVisibilityConverter();

        [TestMethod]
        public void Convert_True_ReturnsVisible()
        {
            object result = _converter.Convert(true, typeof(Visibility), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, result);
        }

        [TestMethod]
        public void Convert_FalseWithoutParameter_ReturnsCollapsed()
        {
            // With no parameter, false falls back to Collapsed, which in WPF removes the element
            // from layout, whereas Hidden keeps its space.
            object result = _converter.Convert(false, typeof(Visibility), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void Convert_FalseWithHiddenParameter_ReturnsHidden()
        {
            object result = _converter.Convert(false, typeof(Visibility), "Hidden", CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Hidden, result);
        }

        [TestMethod]
        public void Convert_FalseWithOtherParameter_ReturnsCollapsed()
        {
            object result = _converter.Convert(false, typeof(Visibility), "Something", CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        [ExpectedException(typeof(NotImplementedException))]
        public void ConvertBack_Throws()
        {
            // A two-way binding that writes back through this converter would hit this exception.
            _converter.ConvertBack(Visibility.Visible, typeof(bool), null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void Convert_TrueWithHiddenParameter_StillReturnsVisible()
        {
            object result = _converter.Convert(true, typeof(Visibility), "Hidden", CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, result);
        }

        [TestMethod]
        public void Convert_TrueWithAnyParameter_StillReturnsVisible()
        {
            // The parameter is not read when the value is true: an int, a bare object and null all
            // leave the result Visible.
            Assert.AreEqual(Visibility.Visible, _converter.Convert(true, typeof(Visibility), 42, CultureInfo.InvariantCulture));
            Assert.AreEqual(Visibility.Visible, _converter.Convert(true, typeof(Visibility), new object(), CultureInfo.InvariantCulture));
            Assert.AreEqual(Visibility.Visible, _converter.Convert(true, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_FalseWithLowerCaseHidden_ReturnsHidden()
        {
            // The match on "Hidden" ignores case, so the lower-case form here and the upper and
            // mixed forms in the next test all select Hidden.
            object result = _converter.Convert(false, typeof(Visibility), "hidden", CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Hidden, result);
        }

        [TestMethod]
        public void Convert_FalseWithMixedCaseHidden_ReturnsHidden()
        {
            Assert.AreEqual(Visibility.Hidden, _converter.Convert(false, typeof(Visibility), "HiDdEn", CultureInfo.InvariantCulture));
            Assert.AreEqual(Visibility.Hidden, _converter.Convert(false, typeof(Visibility), "HIDDEN", CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_FalseWithEmptyOrWhitespaceParameter_ReturnsCollapsed()
        {
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(false, typeof(Visibility), string.Empty, CultureInfo.InvariantCulture));
            // Empty and whitespace-only parameters are not treated as a match and fall back to
            // Collapsed.
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(false, typeof(Visibility), "   ", CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_FalseWithCollapsedParameter_ReturnsCollapsed()
        {
            // "Collapsed" is not "Hidden": it falls into the else branch.
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(false, typeof(Visibility), "Collapsed", CultureInfo.InvariantCulture));
            // Only "Hidden" selects anything other than the default, so naming Visible for a false
            // value still gives Collapsed.
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(false, typeof(Visibility), "Visible", CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_FalseWithNonStringParameter_UsesConvertToString()
        {
            // Numeric parameters do not throw; their text never equals "Hidden", so false stays
            // Collapsed.
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(false, typeof(Visibility), 0, CultureInfo.InvariantCulture));
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(false, typeof(Visibility), 12345, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_FalseWithVisibilityHiddenEnumParameter_ReturnsHidden()
        {
            // An enum's string form is its member name, so Visibility.Hidden as parameter gives
            // the same result as the string "Hidden".
            Assert.AreEqual(Visibility.Hidden, _converter.Convert(false, typeof(Visibility), Visibility.Hidden, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_TargetType_IsIgnored()
        {
            Assert.AreEqual(Visibility.Visible, _converter.Convert(true, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(false, null, null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_Culture_IsIgnored_NullCultureWorks()
        {
            Assert.AreEqual(Visibility.Visible, _converter.Convert(true, typeof(Visibility), null, null));
            // A null culture is accepted in both branches, including the false branch that
            // examines the parameter.
            Assert.AreEqual(Visibility.Hidden, _converter.Convert(false, typeof(Visibility), "Hidden", null));
        }

        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void Convert_NullValue_ThrowsNullReferenceException()
        {
            // A null value cannot be unboxed to bool and raises NullReferenceException.
            _converter.Convert(null, typeof(Visibility), null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Convert_NonBooleanValue_ThrowsInvalidCastException()
        {
            // The string "true" is not parsed; only a boxed bool is accepted, so this call fails
            // with InvalidCastException.
            _converter.Convert("true", typeof(Visibility), null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void Convert_IsPure_RepeatedCallsReturnSameResult()
        {
            object first = _converter.Convert(false, typeof(Visibility), "Hidden", CultureInfo.InvariantCulture);
            object second = _converter.Convert(false, typeof(Visibility), "Hidden", CultureInfo.InvariantCulture);
            Assert.AreEqual(first, second);
            Assert.AreEqual(Visibility.Hidden, first);
        }
    }
}

/*
 * Pins down how MultiBooleanToVisibilityConverter behaves, as these tests assert it. Convert
 * yields Visibility.Visible unless at least one element of the values array is a boxed bool false,
 * in which case it yields Visibility.Collapsed. Elements that are not bool, including null,
 * strings and integers, play no part, so an empty array or one holding only non-bools comes out
 * Visible. A null array must throw NullReferenceException, ConvertBack must throw
 * NotImplementedException, and the target type, parameter and culture arguments must not change
 * the result. All tests call the single _converter field.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Globalization;
using System.Windows;
using TelroVo.Kleos.Outlook.Commons.Views.Converters;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    [TestClass]
    [TestCategory("Windows")]
    public class MultiBooleanToVisibilityConverterTests
    {
        /// <summary>
        /// The tests assume Convert keeps no state between calls, so one converter can serve every
        /// call; the final test checks this directly.
        /// </summary>
        private readonly MultiBooleanToVisibilityConverter _converter = new MultiBooleanToVisibilityConverter();

        [TestMethod]
        public void Convert_AllTrue_ReturnsVisible()
        {
            object[] values = new object[] { true, true, true };
            object result = _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, result);
        }

        [TestMethod]
        public void Convert_OneFalse_ReturnsCollapsed()
        {
            object[] values = new object[] { true, false, true };
            object result = _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Collapsed, result);
        }

        [TestMethod]
        public void Convert_NonBoolValuesIgnored_ReturnsVisible()
        {
            // "not a bool" and 42 are skipped, which leaves only the single true, so the result is
            // Visible.
            object[] values = new object[] { true, "not a bool", 42 };
            object result = _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(Visibility.Visible, result);
        }

        /// <summary>
        /// ExpectedException makes this test pass only if ConvertBack throws
        /// NotImplementedException; returning normally or throwing any other type fails it.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(NotImplementedException))]
        public void ConvertBack_Throws()
        {
            _converter.ConvertBack(Visibility.Visible, new Type[] { typeof(bool) }, null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void Convert_AllFalse_ReturnsCollapsed()
        {
            object[] values = new object[] { false, false, false };
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_FirstFalse_ReturnsCollapsed()
        {
            object[] values = new object[] { false, true, true };
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_LastFalse_ReturnsCollapsed()
        {
            object[] values = new object[] { true, true, false };
            Assert.AreEqual(Visibility.Collapsed, _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_SingleTrue_ReturnsVisible()
        {
            Assert.AreEqual(Visibility.Visible,
                _converter.Convert(new object[] { true }, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_SingleFalse_ReturnsCollapsed()
        {
            Assert.AreEqual(Visibility.Collapsed,
                _converter.Convert(new object[] { false }, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_EmptyArray_ReturnsVisible()
        {
            // With no elements there is no false to find, so the default of Visible stands.
            Assert.AreEqual(Visibility.Visible,
                _converter.Convert(new object[0], typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_OnlyNonBoolValues_ReturnsVisible()
        {
            // A null element is skipped like any other non-bool, so this array behaves the same as
            // an empty one.
            object[] values = new object[] { "x", 1, new object(), null };
            Assert.AreEqual(Visibility.Visible,
                _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_NonBoolFalseyValuesAreIgnored_FollowsOnlyBoolElements()
        {
            // 0 and "false" look false but are not bools, so only the two true values count and
            // the result is Visible.
            object[] values = new object[] { true, 0, "false", true };
            Assert.AreEqual(Visibility.Visible,
                _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_BoolFalseAmongNonBools_ReturnsCollapsed()
        {
            // The single bool false decides the result, whatever true and non-bool values surround
            // it.
            object[] values = new object[] { "x", true, false, 7 };
            Assert.AreEqual(Visibility.Collapsed,
                _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_NullElementsAreIgnored_ReturnsVisible()
        {
            object[] values = new object[] { true, null, true, null };
            Assert.AreEqual(Visibility.Visible,
                _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_TargetTypeAndParameterAndCulture_AreIgnored()
        {
            // The first call passes a null target type and null culture, and the second passes a
            // string target type, an arbitrary parameter and the Turkish culture; both must still
            // give Visible.
            object[] values = new object[] { true, true };
            Assert.AreEqual(Visibility.Visible,
                _converter.Convert(values, null, null, null));
            Assert.AreEqual(Visibility.Visible,
                _converter.Convert(values, typeof(string), "ignored", CultureInfo.GetCultureInfo("tr-TR")));
        }

        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void Convert_NullValuesArray_ThrowsNullReferenceException()
        {
            // Passes only if Convert dereferences the null array and throws
            // NullReferenceException, rather than returning a value or throwing
            // ArgumentNullException.
            _converter.Convert(null, typeof(Visibility), null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void Convert_IsPure_RepeatedCallsReturnSameResult()
        {
            // Converting the same array twice checks that Convert neither mutates its input nor
            // carries state between calls; both calls must give Collapsed because of the trailing
            // false.
            object[] values = new object[] { true, true, false };
            object first = _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture);
            object second = _converter.Convert(values, typeof(Visibility), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(first, second);
            Assert.AreEqual(Visibility.Collapsed, first);
        }
    }
}

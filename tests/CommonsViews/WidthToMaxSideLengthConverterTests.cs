/*
 * Checks a non-public value converter that turns a width into a side length, reaching it by
 * reflection because these tests cannot name the type. The type is looked up once, and each test
 * builds a fresh instance from it. The tests pin four behaviours: the clamp at 60, the
 * pass-through above 60, a null result for anything that is not a boxed double, and a throw on
 * converting back.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Globalization;
using System.Windows.Data;
using TelroVo.Kleos.Outlook.Commons.Views.Controls;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    /// <summary>
    /// WidthToMaxSideLengthConverter is internal to the Commons assembly. We exercise
    /// it via reflection from the ProgressRing type to keep tests in this assembly
    /// without making the production class more visible.
    /// </summary>
    [TestClass]
    [TestCategory("Windows")]
    public class WidthToMaxSideLengthConverterTests
    {
        /// <summary>
        /// The type is found by its full name in the assembly that holds ProgressRing. Because
        /// throwOnError is set, a renamed or moved type makes this initialiser throw, so every test
        /// in the class fails instead of running against null.
        /// </summary>
        private static readonly Type ConverterType =
            typeof(ProgressRing).Assembly.GetType(
                "TelroVo.Kleos.Outlook.Commons.Views.Controls.WidthToMaxSideLengthConverter",
                throwOnError: true);

        private static IValueConverter CreateConverter()
        {
            // A new instance on each call means no test shares converter state with another.
            return (IValueConverter)Activator.CreateInstance(ConverterType);
        }

        [TestMethod]
        public void ConverterType_IsInternal_ImplementsIValueConverter()
        {
            Assert.IsTrue(ConverterType.IsClass);
            Assert.IsFalse(ConverterType.IsPublic, "Converter should be internal.");
            Assert.IsTrue(typeof(IValueConverter).IsAssignableFrom(ConverterType));
        }

        [TestMethod]
        public void Convert_DoubleSmallerThanSixty_ReturnsSixty()
        {
            IValueConverter converter = CreateConverter();

            // Both 0 and 40 come back as a boxed 60.0, so AreEqual compares the two values as
            // equal objects.
            Assert.AreEqual(60.0, converter.Convert(0.0, typeof(double), null, CultureInfo.InvariantCulture));
            Assert.AreEqual(60.0, converter.Convert(40.0, typeof(double), null, CultureInfo.InvariantCulture));
            Assert.AreEqual(60.0, converter.Convert(60.0, typeof(double), null, CultureInfo.InvariantCulture),
                "60 itself should fall in the <= 60 branch.");
        }

        [TestMethod]
        public void Convert_DoubleLargerThanSixty_ReturnsValueAsIs()
        {
            IValueConverter converter = CreateConverter();

            Assert.AreEqual(80.0, converter.Convert(80.0, typeof(double), null, CultureInfo.InvariantCulture));
            Assert.AreEqual(123.45, converter.Convert(123.45, typeof(double), null, CultureInfo.InvariantCulture));
            // double.MaxValue shows there is no upper clamp: large values pass through unchanged.
            Assert.AreEqual(double.MaxValue, converter.Convert(double.MaxValue, typeof(double), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_NonDoubleValue_ReturnsNull()
        {
            IValueConverter converter = CreateConverter();

            Assert.IsNull(converter.Convert(null, typeof(double), null, CultureInfo.InvariantCulture));
            Assert.IsNull(converter.Convert("80", typeof(double), null, CultureInfo.InvariantCulture));
            // An int or float 80 is not widened to double; only a boxed double is converted, and
            // anything else yields null.
            Assert.IsNull(converter.Convert(80, typeof(double), null, CultureInfo.InvariantCulture));
            Assert.IsNull(converter.Convert(80f, typeof(double), null, CultureInfo.InvariantCulture));
            Assert.IsNull(converter.Convert(true, typeof(double), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        [ExpectedException(typeof(NotImplementedException))]
        public void ConvertBack_AlwaysThrowsNotImplemented()
        {
            // ExpectedException makes this test pass only if this call throws
            // NotImplementedException.
            CreateConverter().ConvertBack(60.0, typeof(double), null, CultureInfo.InvariantCulture);
        }
    }
}

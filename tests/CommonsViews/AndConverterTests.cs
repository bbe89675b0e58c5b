/*
 * Tests the multi-value converter that combines bound values with logical AND, and its reverse
 * step that spreads one boolean back over every source. Convert is expected to return true only
 * when every element is the boolean true, and true for an empty array. ConvertBack returns one
 * element per requested target type, each equal to the incoming value. The remaining cases pin
 * which exception each bad input raises, so a change to argument checking in the converter shows
 * up here as a failing test.
 */
using System;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Commons.Views.Converters;

namespace AddIn_Test_Project.Tests.CommonsViews
{
    [TestClass]
    [TestCategory("Windows")]
    public class AndConverterTests
    {
        /// <summary>
        /// MSTest builds a new instance of the test class for each test method, so every test gets
        /// its own converter; the last test reuses one instance within a single test to show that
        /// calls carry no state.
        /// </summary>
        private readonly AndConverter _converter = new AndConverter();

        [TestMethod]
        public void Convert_AllTrue_ReturnsTrue()
        {
            object[] values = new object[] { true, true, true };
            object result = _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture);
            // Assert.AreEqual on two objects compares with Equals, so the boxed bool returned by
            // Convert matches the literal true by value, not by reference.
            Assert.AreEqual(true, result);
        }

        [TestMethod]
        public void Convert_OneFalse_ReturnsFalse()
        {
            object[] values = new object[] { true, false, true };
            object result = _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(false, result);
        }

        [TestMethod]
        public void Convert_EmptyValues_ReturnsTrue()
        {
            // An empty array yields true, the neutral value for AND: with no element that is
            // false, nothing can make the result false.
            object[] values = new object[0];
            object result = _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(true, result);
        }

        [TestMethod]
        public void ConvertBack_True_ReturnsArrayOfTrue()
        {
            Type[] targetTypes = new[] { typeof(bool), typeof(bool), typeof(bool) };
            // Three target types give three results, so the length of the output follows
            // targetTypes, not the value passed in.
            object[] result = _converter.ConvertBack(true, targetTypes, null, CultureInfo.InvariantCulture);

            Assert.AreEqual(3, result.Length);
            foreach (object o in result)
            {
                Assert.AreEqual(true, o);
            }
        }

        [TestMethod]
        public void Convert_AllFalse_ReturnsFalse()
        {
            object[] values = new object[] { false, false, false };
            object result = _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(false, result);
        }

        [TestMethod]
        public void Convert_SingleTrue_ReturnsTrue()
        {
            object[] values = new object[] { true };
            Assert.AreEqual(true, _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_SingleFalse_ReturnsFalse()
        {
            object[] values = new object[] { false };
            Assert.AreEqual(false, _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_FirstFalse_ShortCircuits_ReturnsFalse()
        {
            // Only the result is checked here; the test cannot observe whether later elements are
            // read after the first false.
            object[] values = new object[] { false, true, true };
            Assert.AreEqual(false, _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_LastFalse_ReturnsFalse()
        {
            object[] values = new object[] { true, true, false };
            Assert.AreEqual(false, _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        public void Convert_NullParameterAndCulture_StillWorks()
        {
            object[] values = new object[] { true, true };
            // Both parameter and culture may be null, so a binding that supplies neither still
            // gets a result.
            Assert.AreEqual(true, _converter.Convert(values, typeof(bool), null, null));
        }

        [TestMethod]
        public void Convert_TargetType_IsIgnored()
        {
            object[] values = new object[] { true, true };
            Assert.AreEqual(true, _converter.Convert(values, typeof(string), null, CultureInfo.InvariantCulture));
            // A null target type is accepted too, and the result is still a bool whatever type the
            // caller asks for.
            Assert.AreEqual(true, _converter.Convert(values, null, null, CultureInfo.InvariantCulture));
        }

        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void Convert_NullValuesArray_ThrowsNullReferenceException()
        {
            // A missing array surfaces as NullReferenceException, not ArgumentNullException; an
            // explicit null check in the converter would change the exception type and fail this
            // test.
            _converter.Convert(null, typeof(bool), null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void Convert_NonBooleanValue_ThrowsInvalidCastException()
        {
            // The second element is not a bool: the explicit cast must throw.
            object[] values = new object[] { true, "not-a-bool" };
            _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void Convert_NullElement_ThrowsNullReferenceException()
        {
            // Unboxing a null reference to bool raises NullReferenceException in C#, which is why
            // a null element gives that exception instead of the InvalidCastException a string
            // causes.
            object[] values = new object[] { true, null };
            _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void ConvertBack_False_ReturnsArrayOfFalse()
        {
            Type[] targetTypes = new[] { typeof(bool), typeof(bool) };
            object[] result = _converter.ConvertBack(false, targetTypes, null, CultureInfo.InvariantCulture);

            Assert.AreEqual(2, result.Length);
            foreach (object o in result)
            {
                Assert.AreEqual(false, o);
            }
        }

        [TestMethod]
        public void ConvertBack_EmptyTargetTypes_ReturnsEmptyArray()
        {
            // Type.EmptyTypes is a zero-length array, and the result must be an empty array rather
            // than null.
            object[] result = _converter.ConvertBack(true, Type.EmptyTypes, null, CultureInfo.InvariantCulture);

            Assert.IsNotNull(result);
            Assert.AreEqual(0, result.Length);
        }

        [TestMethod]
        public void ConvertBack_TargetTypeContents_AreIgnored_OutputIsAlwaysBoolean()
        {
            // targetTypes content is not considered: the length comes from targetTypes, but every
            // element of the returned array is a bool, regardless of the declared types.
            Type[] targetTypes = new[] { typeof(string), typeof(int), typeof(object) };
            object[] result = _converter.ConvertBack(true, targetTypes, null, CultureInfo.InvariantCulture);

            Assert.AreEqual(3, result.Length);
            foreach (object o in result)
            {
                Assert.IsInstanceOfType(o, typeof(bool));
                Assert.AreEqual(true, o);
            }
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void ConvertBack_NullTargetTypes_ThrowsArgumentNullException()
        {
            // Unlike a null values array in Convert, a null targetTypes here must raise
            // ArgumentNullException, so the two directions report a missing array differently.
            _converter.ConvertBack(true, null, null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void ConvertBack_NullValue_ThrowsNullReferenceException()
        {
            // A null value cannot be unboxed to bool, hence NullReferenceException, while a string
            // such as "yes" fails with InvalidCastException in the next test.
            _converter.ConvertBack(null, new[] { typeof(bool) }, null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        [ExpectedException(typeof(InvalidCastException))]
        public void ConvertBack_NonBooleanValue_ThrowsInvalidCastException()
        {
            _converter.ConvertBack("yes", new[] { typeof(bool) }, null, CultureInfo.InvariantCulture);
        }

        [TestMethod]
        public void Convert_IsPure_RepeatedCallsReturnSameResult()
        {
            object[] values = new object[] { true, true, true };
            // Two calls with the same input on one instance must give equal results.
            object first = _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture);
            object second = _converter.Convert(values, typeof(bool), null, CultureInfo.InvariantCulture);
            Assert.AreEqual(first, second);
        }
    }
}

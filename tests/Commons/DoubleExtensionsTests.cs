/*
 * Pins the behaviour of the IsEqualTo and IsNotEqualTo double extensions with MSTest. The cases
 * cover near-equal values, signed zeros, the smallest subnormal step, NaN, the infinities and the
 * extremes of the double range. Together they show that any tolerance applied is narrower than
 * 1e-10. Each test calls the extensions directly on literals or locals with no shared state, so
 * the tests run in any order. BitIncrement builds the neighbouring double that shows a large value
 * one step away is not matched.
 */
using System;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using TelroVo.Kleos.Outlook.Commons;

namespace AddIn_Test_Project.Tests.Commons
{
    [TestClass]
    public class DoubleExtensionsTests
    {
        [TestMethod]
        public void IsEqualTo_SameValue_ReturnsTrue()
        {
            double a = 1.5;
            double b = 1.5;

            Assert.IsTrue(a.IsEqualTo(b));
        }

        [TestMethod]
        public void IsEqualTo_Zeros_ReturnsTrue()
        {
            // Exact zeros are the base case: a zero difference must count as equal.
            Assert.IsTrue(0.0.IsEqualTo(0.0));
        }

        [TestMethod]
        public void IsEqualTo_DifferentValues_ReturnsFalse()
        {
            double a = 1.5;
            double b = 2.5;

            Assert.IsFalse(a.IsEqualTo(b));
        }

        [TestMethod]
        public void IsEqualTo_DifferenceGreaterThanEpsilon_ReturnsFalse()
        {
            double a = 1.0;
            // A gap of 1e-10 must already count as unequal, so whatever tolerance applies is
            // smaller than that.
            double b = 1.0 + 1e-10;

            Assert.IsFalse(a.IsEqualTo(b));
        }

        [TestMethod]
        public void IsNotEqualTo_DifferentValues_ReturnsTrue()
        {
            double a = 1.5;
            double b = 2.5;

            Assert.IsTrue(a.IsNotEqualTo(b));
        }

        [TestMethod]
        public void IsNotEqualTo_SameValue_ReturnsFalse()
        {
            double a = 3.14;
            double b = 3.14;

            Assert.IsFalse(a.IsNotEqualTo(b));
        }

        [TestMethod]
        public void IsEqualTo_NegativeAndPositiveZero_ReturnsTrue()
        {
            // -0.0 and 0.0 differ only in the sign bit but compare equal under IEEE 754, and both
            // argument orders must agree.
            Assert.IsTrue((-0.0).IsEqualTo(0.0));
            Assert.IsTrue(0.0.IsEqualTo(-0.0));
        }

        [TestMethod]
        public void IsEqualTo_DoubleEpsilonDifference_ReturnsTrue()
        {
            double value = 0.0;
            // double.Epsilon is the smallest positive subnormal, about 4.9e-324, so this is the
            // smallest nonzero gap possible and it must still count as equal.
            double next = double.Epsilon;

            Assert.IsTrue(value.IsEqualTo(next));
            Assert.IsTrue(next.IsEqualTo(value));
        }

        [TestMethod]
        public void IsEqualTo_TwoEpsilonDifference_ReturnsFalse()
        {
            double value = 0.0;
            // Two subnormal steps from zero must already be unequal, which fixes the boundary
            // between one step and two.
            double next = double.Epsilon * 2;

            Assert.IsFalse(value.IsEqualTo(next));
            Assert.IsFalse(next.IsEqualTo(value));
        }

        [TestMethod]
        public void IsEqualTo_IsSymmetric()
        {
            double a = 12.345;
            double b = 12.345;
            // c differs from a by 0.001, so the second assertion checks symmetry on an unequal
            // pair, where both sides are false.
            double c = 12.346;

            Assert.AreEqual(a.IsEqualTo(b), b.IsEqualTo(a));
            Assert.AreEqual(a.IsEqualTo(c), c.IsEqualTo(a));
        }

        [TestMethod]
        public void IsEqualTo_NegativeValues_RoundTrip()
        {
            Assert.IsTrue((-1.5).IsEqualTo(-1.5));
            Assert.IsFalse((-1.5).IsEqualTo(1.5));
            // A gap of 1e-7 must be rejected, just as the sign flip on the line above, a gap of 3,
            // is.
            Assert.IsFalse((-1.5).IsEqualTo(-1.5000001));
        }

        // NaN never equals anything, including itself - consistent with NaN semantics
        // and with how double's own == operator behaves.
        [TestMethod]
        public void IsEqualTo_NaN_AlwaysReturnsFalse()
        {
            Assert.IsFalse(double.NaN.IsEqualTo(double.NaN));
            Assert.IsFalse(double.NaN.IsEqualTo(0.0));
            Assert.IsFalse(1.0.IsEqualTo(double.NaN));
        }

        [TestMethod]
        public void IsEqualTo_PositiveInfinity_NeverReportsEqual()
        {
            Assert.IsFalse(double.PositiveInfinity.IsEqualTo(double.PositiveInfinity));
            Assert.IsFalse(double.PositiveInfinity.IsEqualTo(double.NegativeInfinity));
            // double.MaxValue is finite, and no finite value may match infinity either.
            Assert.IsFalse(double.PositiveInfinity.IsEqualTo(double.MaxValue));
        }

        [TestMethod]
        public void IsEqualTo_NegativeInfinity_NeverReportsEqual()
        {
            Assert.IsFalse(double.NegativeInfinity.IsEqualTo(double.NegativeInfinity));
            Assert.IsFalse(double.NegativeInfinity.IsEqualTo(double.PositiveInfinity));
            Assert.IsFalse(double.NegativeInfinity.IsEqualTo(double.MinValue));
        }

        [TestMethod]
        public void IsEqualTo_LargeNumbers_StrictBitwiseEqualityRequired()
        {
            // For very large doubles, 1ulp (unit in the last place) is far greater than
            // the comparison tolerance - so any value that changes in its least significant bit
            // fails the check. Only identical values come out as equal.
            double largeValue = 1e20;
            double sameValue = 1e20;
            double copy = largeValue;

            Assert.IsTrue(largeValue.IsEqualTo(copy));
            Assert.IsTrue(largeValue.IsEqualTo(sameValue));

            // 1e20 lies between 2^66 and 2^67, so one ulp there is 2^14 = 16384; the neighbour
            // differs by 16384 and must not match.
            double oneUlpAway = BitIncrement(largeValue);
            Assert.IsFalse(largeValue.IsEqualTo(oneUlpAway));
        }

        [TestMethod]
        public void IsNotEqualTo_IsAlwaysOppositeOfIsEqualTo()
        {
            // Eight values give 64 ordered pairs, including each value against itself and -0.0
            // against 0.0; NaN and the infinities are covered by their own tests.
            double[] values = { 0.0, -0.0, 1.0, -1.0, 1e-10, 1e10, double.MaxValue, double.MinValue };

            foreach (double first in values)
            {
                foreach (double second in values)
                {
                    // AreNotEqual on the two booleans holds only when exactly one of them is true,
                    // so every pair must get opposite answers.
                    Assert.AreNotEqual(
                        first.IsEqualTo(second),
                        first.IsNotEqualTo(second),
                        $"IsNotEqualTo should be the strict negation of IsEqualTo for ({first}, {second}).");
                }
            }
        }

        [TestMethod]
        public void IsNotEqualTo_NaN_IsAlwaysTrue()
        {
            Assert.IsTrue(double.NaN.IsNotEqualTo(double.NaN));
            Assert.IsTrue(double.NaN.IsNotEqualTo(0.0));
            Assert.IsTrue(1.0.IsNotEqualTo(double.NaN));
        }

        [TestMethod]
        public void IsEqualTo_MinValueAndMaxValue_AreNotEqual()
        {
            // MinValue is the negation of MaxValue, so the first pair is the widest finite gap,
            // while each extreme must still match itself.
            Assert.IsFalse(double.MinValue.IsEqualTo(double.MaxValue));
            Assert.IsTrue(double.MinValue.IsEqualTo(double.MinValue));
            Assert.IsTrue(double.MaxValue.IsEqualTo(double.MaxValue));
        }

        /// <summary>Returns the next representable double value after the given value (ULP increment).</summary>
        private static double BitIncrement(double value)
        {
            // Reinterprets the IEEE 754 bits as a long: the sign bit becomes the sign of the long,
            // and the remaining bits order magnitudes like integers.
            long bits = BitConverter.DoubleToInt64Bits(value);
            // For non-negative values, adding one to the bit pattern gives the next larger double.
            // For negative values, subtracting one shrinks the magnitude, which also moves the
            // value up toward zero.
            if (bits >= 0)
            {
                bits += 1;
            }
            else
            {
                bits -= 1;
            }

            return BitConverter.Int64BitsToDouble(bits);
        }
    }
}

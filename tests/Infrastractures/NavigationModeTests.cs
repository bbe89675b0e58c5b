/*
 * Checks NavigationMode as a bit-flag set. It tests the members' values, the combining of two
 * members with bitwise OR, and the presence of FlagsAttribute, which it reads through reflection.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace AddIn_Test_Project.Tests.Infrastractures
{
    /// <summary>
    /// Unit tests for the <see cref="NavigationMode"/> flags enumeration.
    /// </summary>
    [TestClass]
    public class NavigationModeTests
    {
        [TestMethod]
        public void NavigationMode_HasExpectedFlagValues()
        {
            // New is 0 and the other members are distinct powers of two, so each named mode has
            // its own bit and New means no bit is set.
            Assert.AreEqual(0, (int)NavigationMode.New);
            Assert.AreEqual(1, (int)NavigationMode.Back);
            Assert.AreEqual(2, (int)NavigationMode.Forward);
            Assert.AreEqual(4, (int)NavigationMode.Refresh);
        }

        [TestMethod]
        public void NavigationMode_FlagsCanBeCombined()
        {
            NavigationMode combined = NavigationMode.Forward | NavigationMode.Refresh;

            Assert.IsTrue(combined.HasFlag(NavigationMode.Forward));
            Assert.IsTrue(combined.HasFlag(NavigationMode.Refresh));
            // Forward (2) | Refresh (4) gives 6, which has no 1 bit, so HasFlag(Back) is false.
            Assert.IsFalse(combined.HasFlag(NavigationMode.Back));
        }

        [TestMethod]
        public void NavigationMode_IsDecoratedWithFlagsAttribute()
        {
            Type enumType = typeof(NavigationMode);
            object[] attributes = enumType.GetCustomAttributes(typeof(FlagsAttribute), false);

            Assert.IsTrue(attributes.Length > 0, "NavigationMode should be decorated with [Flags].");
        }
    }
}

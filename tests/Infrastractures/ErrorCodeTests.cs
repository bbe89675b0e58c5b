/*
 * Pins the numeric values of four ErrorCode members, so renumbering any of them, such as moving
 * SUCCESS away from zero, fails this test instead of passing unnoticed.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace AddIn_Test_Project.Tests.Infrastractures
{
    /// <summary>
    /// Unit tests for the <see cref="ErrorCode"/> enumeration.
    /// </summary>
    [TestClass]
    public class ErrorCodeTests
    {
        [TestMethod]
        public void ErrorCode_HasExpectedNumericValues()
        {
            Assert.AreEqual(0, (int)ErrorCode.SUCCESS);
            Assert.AreEqual(400, (int)ErrorCode.BAD_REQUEST);
            Assert.AreEqual(401, (int)ErrorCode.UNAUTHORIZED);
            Assert.AreEqual(403, (int)ErrorCode.FORBIDDEN);
        }
    }
}

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Smoke tests for <c>TelroVo.Core.Outlook.AddIn</c>.
    ///
    /// Note: the embedded-resource tests for <c>ContactCard.xml</c>
    /// live in <see cref="ContactCardXmlTests"/>.
    /// </summary>
    [TestClass]
    public class CoreOutlookAddInTests
    {
        [TestMethod]
        public void Smoke_PlaceholderTest()
        {
            // Always passes; it only keeps the class from being empty.
            Assert.IsTrue(true, "Add additional tests for TelroVo.Core.Outlook.AddIn helper types as they are decoupled from Office Interop.");
        }
    }
}

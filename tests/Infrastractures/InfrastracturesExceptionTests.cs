/*
 * Checks the constructors of three exception types. Each test builds an exception directly and
 * asserts that the message, inner exception or error code it was given reads back unchanged.
 * Nothing is thrown; only construction and property reads are exercised.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;

namespace AddIn_Test_Project.Tests.Infrastractures
{
    /// <summary>
    /// Unit tests for the custom infrastructure exception types.
    /// </summary>
    [TestClass]
    public class InfrastracturesExceptionTests
    {
        [TestMethod]
        public void InfrastracturesException_DefaultConstructor_CreatesInstance()
        {
            InfrastracturesException ex = new InfrastracturesException();

            Assert.IsNotNull(ex);
            // The type check passes for any type derived from Exception, so it holds whether the
            // class inherits directly or through an intermediate type.
            Assert.IsInstanceOfType(ex, typeof(Exception));
        }

        [TestMethod]
        public void InfrastracturesException_MessageConstructor_PreservesMessage()
        {
            InfrastracturesException ex = new InfrastracturesException("oops");

            Assert.AreEqual("oops", ex.Message);
        }

        [TestMethod]
        public void InfrastracturesException_InnerExceptionConstructor_PreservesInner()
        {
            Exception inner = new InvalidOperationException("inner");
            InfrastracturesException ex = new InfrastracturesException("outer", inner);

            Assert.AreEqual("outer", ex.Message);
            // AreSame checks reference identity, so the constructor must keep the inner instance
            // itself and not a wrapper or copy of it.
            Assert.AreSame(inner, ex.InnerException);
        }

        [TestMethod]
        public void StoreFailedException_MessageConstructor_PreservesMessage()
        {
            StoreFailedException ex = new StoreFailedException("failed");

            Assert.AreEqual("failed", ex.Message);
        }

        [TestMethod]
        public void StoreFailedException_InnerExceptionConstructor_PreservesInner()
        {
            Exception inner = new InvalidOperationException("inner");
            StoreFailedException ex = new StoreFailedException("outer", inner);

            Assert.AreEqual("outer", ex.Message);
            Assert.AreSame(inner, ex.InnerException);
        }

        [TestMethod]
        public void WKResponseException_MessageConstructor_PreservesMessage()
        {
            WKResponseException ex = new WKResponseException("bad");

            Assert.AreEqual("bad", ex.Message);
            // Without an initializer, ErrorCode is expected to read 0, so the message-only
            // constructor must not set it.
            Assert.AreEqual(0, ex.ErrorCode);
        }

        [TestMethod]
        public void WKResponseException_ErrorCodeProperty_IsAssignable()
        {
            // The object initializer runs after the constructor, so this shows that ErrorCode has
            // a public setter and that the assigned value reads back as given.
            WKResponseException ex = new WKResponseException("bad") { ErrorCode = 500 };

            Assert.AreEqual(500, ex.ErrorCode);
        }
    }
}

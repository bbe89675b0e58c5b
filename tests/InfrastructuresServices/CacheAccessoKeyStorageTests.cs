/*
 * Checks that CacheAccessoKeyStorage keeps the group name and parameters given to its constructor,
 * including null and empty values, and exposes them unchanged. The last test uses reflection to
 * confirm that both properties are read-only.
 */
using System;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastructures.Services;

namespace AddIn_Test_Project.Tests.InfrastructuresServices
{
    /// <summary>
    /// Unit tests for the <see cref="CacheAccessoKeyStorage"/> immutable cache key storage.
    /// </summary>
    [TestClass]
    public class CacheAccessoKeyStorageTests
    {
        [TestMethod]
        public void Constructor_AssignsGroupName()
        {
            CacheAccessoKeyStorage key = new CacheAccessoKeyStorage("MyGroup", "id=1");

            Assert.AreEqual("MyGroup", key.GroupName);
        }

        [TestMethod]
        public void Constructor_AssignsParameters()
        {
            CacheAccessoKeyStorage key = new CacheAccessoKeyStorage("MyGroup", "id=1&name=test");

            // The parameters string is stored whole; the test expects no parsing or reordering of
            // its '&'-separated parts.
            Assert.AreEqual("id=1&name=test", key.Patameters);
        }

        [TestMethod]
        public void Constructor_AcceptsNullValues()
        {
            // Null for both arguments is expected to be accepted without throwing and to read back
            // as null.
            CacheAccessoKeyStorage key = new CacheAccessoKeyStorage(null, null);

            Assert.IsNull(key.GroupName);
            Assert.IsNull(key.Patameters);
        }

        [TestMethod]
        public void Constructor_AcceptsEmptyValues()
        {
            CacheAccessoKeyStorage key = new CacheAccessoKeyStorage(string.Empty, string.Empty);

            Assert.AreEqual(string.Empty, key.GroupName);
            Assert.AreEqual(string.Empty, key.Patameters);
        }

        [TestMethod]
        public void Properties_AreReadOnly()
        {
            Type type = typeof(CacheAccessoKeyStorage);
            PropertyInfo groupNameProperty = type.GetProperty(nameof(CacheAccessoKeyStorage.GroupName));
            PropertyInfo parametersProperty = type.GetProperty(nameof(CacheAccessoKeyStorage.Patameters));

            Assert.IsNotNull(groupNameProperty);
            Assert.IsNotNull(parametersProperty);
            // CanWrite is true for any set accessor, even a private one, so adding any setter
            // fails this test.
            Assert.IsFalse(groupNameProperty.CanWrite);
            Assert.IsFalse(parametersProperty.CanWrite);
        }
    }
}

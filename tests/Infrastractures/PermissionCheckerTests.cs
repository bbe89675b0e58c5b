using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace AddIn_Test_Project.Tests.Infrastractures
{
    /// <summary>
    /// Unit tests for the <see cref="PermissionChecker"/> authorization logic,
    /// covering module-level grants as well as object type and operation grants.
    /// </summary>
    [TestClass]
    public class PermissionCheckerTests
    {
        /// <summary>
        /// Builds a fresh permission for each test, so no test sees another's changes. Object type
        /// and operation grants share one list, with operations stored as 'type/operation'.
        /// </summary>
        private static WKPermission CreatePermission()
        {
            WKPermission permission = new WKPermission();

            permission.ModuleGrants.Add("module_a");
            permission.ModuleGrants.Add("module_b");

            permission.ObjectTypeOperationGrants.Add("case");
            permission.ObjectTypeOperationGrants.Add("case/read");
            permission.ObjectTypeOperationGrants.Add("case/write");

            return permission;
        }

        #region IsGranted

        [TestMethod]
        public void IsGranted_NullOrEmptyPermissionName_ReturnsFalse()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            // An empty name gives false even though the permission holds grants of every kind.
            Assert.IsFalse(checker.IsGranted(string.Empty, permission));
        }

        [TestMethod]
        public void IsGranted_GrantedModule_ReturnsTrue()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            // The grant is stored as 'module_a' but queried as 'Module_A', so a true result
            // requires the module comparison to ignore case.
            Assert.IsTrue(checker.IsGranted("Module_A", permission));
        }

        [TestMethod]
        public void IsGranted_NotGrantedModule_ReturnsFalse()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            Assert.IsFalse(checker.IsGranted("module_x", permission));
        }

        [TestMethod]
        public void IsGranted_GrantedObjectType_ReturnsTrue()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            // Single-segment name with '*' prefix denotes object type grant.
            Assert.IsTrue(checker.IsGranted("*/case", permission));
        }

        [TestMethod]
        public void IsGranted_NotGrantedObjectType_ReturnsFalse()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            // 'document' appears in no grant list, so the object type check returns false.
            Assert.IsFalse(checker.IsGranted("*/document", permission));
        }

        [TestMethod]
        public void IsGranted_GrantedOperation_ReturnsTrue()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            Assert.IsTrue(checker.IsGranted("*/case/read", permission));
        }

        [TestMethod]
        public void IsGranted_NotGrantedOperation_ReturnsFalse()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            // Object type 'case' is granted but 'case/delete' is not, so holding a type does not
            // imply every operation on it.
            Assert.IsFalse(checker.IsGranted("*/case/delete", permission));
        }

        [TestMethod]
        [ExpectedException(typeof(System.InvalidOperationException))]
        public void IsGranted_TaskLevel_Throws()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            // Three wildcard segments followed by a name are expected to raise
            // InvalidOperationException instead of returning false.
            checker.IsGranted("*/*/*/sometask", permission);
        }

        #endregion

        #region Extension helpers

        [TestMethod]
        public void CheckModuleGrant_Extension_DelegatesToIsGranted()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            Assert.IsTrue(checker.CheckModuleGrant("module_a", permission));
            Assert.IsFalse(checker.CheckModuleGrant("module_x", permission));
        }

        [TestMethod]
        public void CheckObjectTypeGrant_Extension_DelegatesToIsGranted()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            Assert.IsTrue(checker.CheckObjectTypeGrant("case", permission));
            Assert.IsFalse(checker.CheckObjectTypeGrant("document", permission));
        }

        [TestMethod]
        public void CheckOperationGrant_Extension_DelegatesToIsGranted()
        {
            PermissionChecker checker = new PermissionChecker();
            WKPermission permission = CreatePermission();

            // Type and operation are passed as separate arguments here. The results match the
            // stored 'case/write' entry and the missing 'case/delete' entry.
            Assert.IsTrue(checker.CheckOperationGrant("case", "write", permission));
            Assert.IsFalse(checker.CheckOperationGrant("case", "delete", permission));
        }

        #endregion
    }
}

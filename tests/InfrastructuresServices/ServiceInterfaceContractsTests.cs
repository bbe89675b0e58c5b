/*
 * Uses reflection over the assembly that holds ICacheAbleService. It checks the assembly's name,
 * checks that each listed service type exists in the expected namespace as a public interface, and
 * checks that ICacheAbleService and ILoginService declare the expected members by name. No
 * implementation is created; only type metadata is read.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastructures.Services;

namespace AddIn_Test_Project.Tests.InfrastructuresServices
{
    /// <summary>
    /// Reflection-based contract tests for infrastructure service assemblies.
    /// These verify that expected service interfaces exist with the expected
    /// names and operation signatures, without requiring any concrete
    /// implementation or network access.
    /// </summary>
    [TestClass]
    public class ServiceInterfaceContractsTests
    {
        /// <summary>
        /// Reaches the assembly through a type it contains, so the assembly is loaded by reference
        /// and not by file path or name.
        /// </summary>
        private static Assembly ServicesAssembly
        {
            get { return typeof(ICacheAbleService).Assembly; }
        }

        [TestMethod]
        public void Assembly_HasExpectedName()
        {
            Assert.AreEqual(
                "TelroVo.Kleos.Outlook.Infrastructures.Services",
                ServicesAssembly.GetName().Name);
        }

        /// <summary>
        /// Each DataRow runs the test once with that simple type name, twelve runs in all.
        /// </summary>
        [TestMethod]
        [DataRow("ILoginService")]
        [DataRow("IMailService")]
        [DataRow("ICasesService")]
        [DataRow("IFolderService")]
        [DataRow("IRecipientsService")]
        [DataRow("IActivityService")]
        [DataRow("IAttachmentsService")]
        [DataRow("IFollowUpService")]
        [DataRow("IMailPatternService")]
        [DataRow("IOptionService")]
        [DataRow("ITimesheetService")]
        [DataRow("ICacheAbleService")]
        public void ServiceInterface_Exists_AndIsPublicInterface(string typeName)
        {
            // Matching both the simple name and the namespace avoids picking up a same-named type
            // from another namespace. GetTypes throws ReflectionTypeLoadException if any type in
            // the assembly fails to load.
            Type type = ServicesAssembly.GetTypes()
                .FirstOrDefault(t =>
                    t.Name == typeName &&
                    t.Namespace == "TelroVo.Kleos.Outlook.Infrastructures.Services");

            Assert.IsNotNull(type, $"Type '{typeName}' was not found in the services assembly.");
            Assert.IsTrue(type.IsInterface, $"Type '{typeName}' must be an interface.");
            Assert.IsTrue(type.IsPublic, $"Type '{typeName}' must be public.");
        }

        [TestMethod]
        public void ICacheAbleService_DefinesExpectedMembers()
        {
            Type cacheableType = typeof(ICacheAbleService);

            // Expected cache invalidation contract members.
            MethodInfo removeFromCache = cacheableType.GetMethod("RemoveEntryFromChache");
            // GetMethod by name checks only that the method exists. It ignores parameters and
            // throws AmbiguousMatchException if the name is overloaded.
            MethodInfo invalidate = cacheableType.GetMethod("Invalidate");
            PropertyInfo keys = cacheableType.GetProperty("Keys");

            Assert.IsNotNull(removeFromCache, "RemoveEntryFromChache method missing.");
            Assert.IsNotNull(invalidate, "Invalidate method missing.");
            Assert.IsNotNull(keys, "Keys property missing.");
        }

        [TestMethod]
        public void ILoginService_DefinesExpectedMembers()
        {
            // Looks up the type by full name, so a rename or a move to another namespace returns
            // null and the next assert fails.
            Type loginServiceType = ServicesAssembly.GetType(
                "TelroVo.Kleos.Outlook.Infrastructures.Services.ILoginService");

            Assert.IsNotNull(loginServiceType);

            Assert.IsNotNull(loginServiceType.GetMethod("LoginUser"));
            Assert.IsNotNull(loginServiceType.GetMethod("LogOff"));
            Assert.IsNotNull(loginServiceType.GetMethod("GetLanguages"));
            Assert.IsNotNull(loginServiceType.GetMethod("LoginWeb"));
            Assert.IsNotNull(loginServiceType.GetMethod("IsAutorizedToCreateDocuments"));
        }
    }
}

using System;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// Tests for <c>ResourceHelper</c> in
    /// TelroVo.Core.KleosOutlookAddIn.AddinHelpers - the internal
    /// static helper responsible for loading embedded XML resources
    /// (e.g. the XMLs from the FluentUI folder).
    ///
    /// GetResourceText is called reflectively because the type is
    /// 'internal static' and the resource lookup output may legitimately
    /// be null for unknown inputs.  Embedded resources are sourced from
    /// the TelroVo.Core.Outlook.AddIn assembly under the fully
    /// qualified name 'TelroVo.Core.KleosOutlookAddIn.FluentUI.<file>.xml'.
    /// </summary>
    [TestClass]
    public class ResourceHelperTests
    {
        private const string AssemblyName = "TelroVo.Core.Outlook.AddIn";
        private const string TypeName = "TelroVo.Core.KleosOutlookAddIn.AddinHelpers.ResourceHelper";
        // Known embedded resource under the addin manifest, given by its
        // fully qualified resource name.
        private const string KnownResource = "TelroVo.Core.KleosOutlookAddIn.FluentUI.Explorer.xml";

        private static Assembly _addinAssembly;
        private static Type _resourceHelperType;
        private static MethodInfo _getResourceText;

        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            // Loaded by simple name, so the add-in assembly must be resolvable from the test run's
            // probing path; every test in this class depends on this load.
            _addinAssembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(_addinAssembly, $"Could not load assembly '{AssemblyName}'.");

            // throwOnError is false so a missing type yields null and the assert below reports the
            // type name, instead of a TypeLoadException.
            _resourceHelperType = _addinAssembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_resourceHelperType,
                $"Type '{TypeName}' was not found.");

            // NonPublic is needed because an internal method is not returned by a Public-only
            // lookup; Static keeps instance overloads out of the match.
            _getResourceText = _resourceHelperType.GetMethod(
                "GetResourceText",
                BindingFlags.Static | BindingFlags.NonPublic);
            Assert.IsNotNull(_getResourceText,
                "Static internal 'GetResourceText(string)' method not found.");
        }

        private static string GetResourceText(string name)
        {
            try
            {
                // Null is passed as the target because the method is static; a null name still
                // goes through as a single null argument in the array.
                return (string)_getResourceText.Invoke(null, new object[] { name });
            }
            catch (TargetInvocationException tie) when (tie.InnerException != null)
            {
                // Rethrowing the inner exception makes a failure inside GetResourceText surface as
                // its own exception type instead of a TargetInvocationException, so tests see what
                // the helper threw. The stack trace of the inner exception is reset by this
                // rethrow.
                throw tie.InnerException;
            }
        }

        [TestMethod]
        public void ResourceHelper_IsInternalStaticClass()
        {
            Assert.IsTrue(_resourceHelperType.IsClass);
            Assert.IsFalse(_resourceHelperType.IsPublic,
                "ResourceHelper should be internal.");
            // The C# compiler emits a static class as abstract and sealed in metadata, so this
            // pair is the reflection test for "static".
            Assert.IsTrue(_resourceHelperType.IsAbstract && _resourceHelperType.IsSealed,
                "ResourceHelper should be a static class (abstract + sealed).");
        }

        [TestMethod]
        public void GetResourceText_HasExpectedSignature()
        {
            Assert.AreEqual(typeof(string), _getResourceText.ReturnType);
            var parameters = _getResourceText.GetParameters();
            Assert.AreEqual(1, parameters.Length);
            Assert.AreEqual(typeof(string), parameters[0].ParameterType);
            Assert.IsTrue(_getResourceText.IsStatic);
            // IsAssembly is true only for internal access; protected internal or private would
            // fail here.
            Assert.IsTrue(_getResourceText.IsAssembly,
                "GetResourceText should be 'internal' (assembly-only).");
        }

        [TestMethod]
        public void ResourceHelper_HasNoPublicConstructors()
        {
            // Only public instance constructors are queried, so a private constructor or a static
            // type initializer does not count against this check.
            var ctors = _resourceHelperType.GetConstructors(
                BindingFlags.Public | BindingFlags.Instance);
            Assert.AreEqual(0, ctors.Length,
                "Static class must not expose instance constructors.");
        }

        [TestMethod]
        public void GetResourceText_KnownResource_ReturnsContent()
        {
            // Sanity-check that the resource is actually embedded in the
            // addin assembly before asserting it.
            Assert.IsTrue(
                _addinAssembly.GetManifestResourceNames().Contains(KnownResource, StringComparer.Ordinal),
                $"Pre-condition failed: resource '{KnownResource}' is not embedded in the addin assembly.");

            var content = GetResourceText(KnownResource);
            Assert.IsNotNull(content,
                $"Expected non-null content for resource '{KnownResource}'.");
            Assert.IsFalse(string.IsNullOrWhiteSpace(content),
                $"Expected non-empty content for resource '{KnownResource}'.");
        }

        [TestMethod]
        public void GetResourceText_LookupIsCaseInsensitive()
        {
            // The names passed differ only in case, so any successful lookup here must come from
            // case-insensitive matching rather than the exact ordinal name.
            var lower = GetResourceText(KnownResource.ToLowerInvariant());
            var upper = GetResourceText(KnownResource.ToUpperInvariant());
            var mixed = GetResourceText(KnownResource);

            // All three must resolve the same resource body because the
            // name lookup is expected to ignore case.
            Assert.IsNotNull(lower);
            Assert.IsNotNull(upper);
            Assert.IsNotNull(mixed);
            // Comparing bodies, not just non-null, catches a lookup that ignores case but resolves
            // to a different resource.
            Assert.AreEqual(mixed, lower);
            Assert.AreEqual(mixed, upper);
        }

        [TestMethod]
        public void GetResourceText_UnknownResource_ReturnsNull()
        {
            // The suffix keeps this name from matching any real resource even under
            // case-insensitive or prefix matching.
            var result = GetResourceText("TelroVo.Core.KleosOutlookAddIn.DoesNotExist.xml.__not_a_resource__");
            Assert.IsNull(result);
        }

        [TestMethod]
        public void GetResourceText_NullName_ReturnsNull()
        {
            Assert.IsNull(GetResourceText(null));
        }

        [TestMethod]
        public void GetResourceText_EmptyName_ReturnsNull()
        {
            Assert.IsNull(GetResourceText(string.Empty));
        }

        [TestMethod]
        public void GetResourceText_PartialName_ReturnsNull()
        {
            // Only fully-qualified, exact-match names should resolve.
            // EndsWith-based partial matching would be a behavior change.
            Assert.IsNull(GetResourceText("Explorer.xml"));
        }

        [TestMethod]
        public void GetResourceText_AllKnownFluentUiResources_AreReadable()
        {
            // Any FluentUI XML the addin actually ships should also be
            // readable through ResourceHelper. Resources missing from the
            // assembly are skipped silently.
            var candidates = new[]
            {
                KnownResource,
                "TelroVo.Core.KleosOutlookAddIn.FluentUI.ReadMail.xml",
                "TelroVo.Core.KleosOutlookAddIn.FluentUI.MailCompose.xml",
                "TelroVo.Core.KleosOutlookAddIn.FluentUI.ContactCard.xml",
            };

            var resourceNames = _addinAssembly.GetManifestResourceNames();
            foreach (var name in candidates)
            {
                // Presence is checked with ordinal comparison against the manifest, so only the
                // exact shipped names are read; absent candidates add no assertion.
                if (!resourceNames.Contains(name, StringComparer.Ordinal)) continue;
                var content = GetResourceText(name);
                Assert.IsNotNull(content, $"Resource '{name}' returned null content.");
                Assert.IsFalse(string.IsNullOrWhiteSpace(content),
                    $"Resource '{name}' returned empty content.");
            }
        }

        [TestMethod]
        public void GetResourceText_RepeatedCalls_ReturnEqualContent()
        {
            // Reading the same text resource twice should yield identical
            // content.
            var first = GetResourceText(KnownResource);
            // A second read must give the same text; a reader that consumes a shared stream once
            // would return empty content here.
            var second = GetResourceText(KnownResource);
            Assert.IsNotNull(first);
            Assert.AreEqual(first, second,
                "Subsequent reads of the same resource should yield identical content.");
        }
    }
}

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Reflection;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    /// <summary>
    /// Unit tests for <c>TelroVo.Core.DocumentHelper.Mail.ThreadIDManager</c>.
    /// </summary>
    [TestClass]
    public class ThreadIDManagerTests
    {
        /// <summary>
        /// The assembly is loaded by name at run time rather than referenced, so every call below
        /// goes through reflection and a renamed member fails only when the test runs.
        /// </summary>
        private const string AssemblyName = "TelroVo.Core.DocumentHelper";
        private const string TypeName = "TelroVo.Core.DocumentHelper.Mail.ThreadIDManager";

        /// <summary>
        /// Set once in ClassInit and shared by every test; all helpers assume it is non-null.
        /// </summary>
        private static Type _threadIdManagerType;

        /// <summary>
        /// Loads the assembly under test once per test class run.
        /// </summary>
        /// <param name="context">MS Test context.</param>
        [ClassInitialize]
        public static void ClassInit(TestContext context)
        {
            var assembly = Assembly.Load(AssemblyName);
            Assert.IsNotNull(assembly, $"Could not load assembly '{AssemblyName}'.");

            // throwOnError is false so a missing type reaches the assertion below with a readable
            // message instead of a load exception.
            _threadIdManagerType = assembly.GetType(TypeName, throwOnError: false);
            Assert.IsNotNull(_threadIdManagerType, $"Type '{TypeName}' was not found.");
        }

        private static T Invoke<T>(string methodName, params object[] args)
        {
            // Overloads are told apart by parameter count alone, so two public static methods with
            // the same name and arity would make the first one returned by reflection win.
            var method = FindStaticMethod(methodName, args.Length);
            // Exceptions thrown inside the target arrive wrapped in TargetInvocationException,
            // which is why the decode test expects that type.
            return (T)method.Invoke(null, args);
        }

        private static void Invoke(string methodName, params object[] args)
        {
            var method = FindStaticMethod(methodName, args.Length);
            method.Invoke(null, args);
        }

        private static MethodInfo FindStaticMethod(string methodName, int parameterCount)
        {
            var method = _threadIdManagerType
                .GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == parameterCount);

            Assert.IsNotNull(method, $"Static method '{methodName}' with {parameterCount} parameter(s) was not found on '{TypeName}'.");
            return method;
        }

        /// <summary>
        /// Used where the count is not enough, as ShortGuidEncode has Guid and string overloads
        /// with one parameter each.
        /// </summary>
        private static MethodInfo FindStaticMethod(string methodName, Type[] parameterTypes)
        {
            var method = _threadIdManagerType.GetMethod(
                methodName,
                BindingFlags.Public | BindingFlags.Static,
                null,
                parameterTypes,
                null);

            Assert.IsNotNull(method, $"Static method '{methodName}' with the specified signature was not found on '{TypeName}'.");
            return method;
        }

        private static string CreateThreadID() => Invoke<string>("CreateThreadID");

        /// <summary>
        /// maxLength is passed even when null, so the target must take a nullable int as its second
        /// parameter for the count-based lookup to match.
        /// </summary>
        private static string FindThreadID(string message, int? maxLength = null) =>
            Invoke<string>("FindThreadID", message, maxLength);

        private static IList FindThreadIDs(string message, int? maxLength = null) =>
            Invoke<IList>("FindThreadIDs", message, maxLength);

        private static string GetThreadID(string body, int? maxLength = null) =>
            Invoke<string>("GetThreadID", body, maxLength);

        private static string SetThreadID(ref string threadId, string body, int? maxLength = null)
        {
            // Reflection writes a ref argument back into the array, not into the caller's
            // variable, so the array is kept and read after the call.
            var args = new object[] { threadId, body, maxLength };
            var method = FindStaticMethod("SetThreadID", 3);
            var returnValue = (string)method.Invoke(null, args);

            // Capture the (possibly modified) ref argument back for assertions.
            threadId = (string)args[0];
            return returnValue;
        }

        private static string ShortGuidEncode(Guid guid)
        {
            var method = FindStaticMethod("ShortGuidEncode", new[] { typeof(Guid) });
            return (string)method.Invoke(null, new object[] { guid });
        }

        private static string ShortGuidEncode(string value)
        {
            var method = FindStaticMethod("ShortGuidEncode", new[] { typeof(string) });
            return (string)method.Invoke(null, new object[] { value });
        }

        private static Guid ShortGuidDecode(string value) => Invoke<Guid>("ShortGuidDecode", value);

        private static int ChecksumCompute(string value) => Invoke<int>("ChecksumCompute", value);

        private static bool ChecksumIsValid(string value) => Invoke<bool>("ChecksumIsValid", value);

        /// <summary>
        /// CreateThreadID must produce a non-empty value.
        /// </summary>
        [TestMethod]
        public void CreateThreadID_ReturnsNonEmpty()
        {
            var threadId = CreateThreadID();
            Assert.IsFalse(string.IsNullOrEmpty(threadId));
        }

        /// <summary>
        /// CreateThreadID must produce a different value for each call.
        /// </summary>
        [TestMethod]
        public void CreateThreadID_ProducesUniqueValues()
        {
            // Fifty calls only give a sampling check; duplicates among them fail because Distinct
            // shrinks the count.
            var values = Enumerable.Range(0, 50).Select(_ => CreateThreadID()).ToArray();
            Assert.AreEqual(values.Length, values.Distinct().Count(), "CreateThreadID should produce unique values across calls.");
        }

        /// <summary>
        /// The generated thread id must be wrapped in the '[#' ... '#]' markers.
        /// </summary>
        [TestMethod]
        public void CreateThreadID_HasMarkerDelimiters()
        {
            var threadId = CreateThreadID();
            Assert.IsTrue(threadId.StartsWith("[#"), $"Expected thread id '{threadId}' to start with the '[#' marker.");
            Assert.IsTrue(threadId.EndsWith("#]"), $"Expected thread id '{threadId}' to end with the '#]' marker.");
        }

        /// <summary>
        /// The generated thread id must have a constant length.
        /// </summary>
        [TestMethod]
        public void CreateThreadID_FixedLength()
        {
            var values = Enumerable.Range(0, 10).Select(_ => CreateThreadID()).ToArray();
            // The first value sets the expected length; the test checks that lengths match each
            // other, not any fixed number.
            var expectedLength = values[0].Length;

            foreach (var value in values)
            {
                Assert.AreEqual(expectedLength, value.Length, $"All generated thread ids should have the same length. Got '{value}' (len {value.Length}) vs {expectedLength}.");
            }
        }

        /// <summary>
        /// FindThreadID finds a generated thread id inside a surrounding message.
        /// </summary>
        [TestMethod]
        public void FindThreadID_ReturnsCreatedId_WhenMessageContainsIt()
        {
            var threadId = CreateThreadID();
            // The id sits mid-line after a newline, so the search must not rely on the id starting
            // a line or the message.
            var message = "some text\nbefore " + threadId + " and after";

            var found = FindThreadID(message);

            Assert.AreEqual(threadId, found);
        }

        /// <summary>
        /// FindThreadID returns null / empty when there is no thread id in the message.
        /// </summary>
        [TestMethod]
        public void FindThreadID_ReturnsNullOrEmpty_WhenMessageHasNoMarker()
        {
            var found = FindThreadID("plain text without any marker");

            Assert.IsTrue(string.IsNullOrEmpty(found), $"Expected null or empty when message has no marker, got '{found}'.");
        }

        /// <summary>
        /// FindThreadIDs must return every occurrence of thread ids found in a message.
        /// </summary>
        [TestMethod]
        public void FindThreadIDs_ReturnsAllOccurrences()
        {
            var id1 = CreateThreadID();
            var id2 = CreateThreadID();
            var message = "first " + id1 + " middle " + id2 + " end";

            var found = FindThreadIDs(message);

            Assert.IsNotNull(found);
            // Exactly two are expected, so a search that also returned overlapping or partial
            // matches would fail here.
            Assert.AreEqual(2, found.Count);
            Assert.IsTrue(found.Cast<string>().Contains(id1));
            Assert.IsTrue(found.Cast<string>().Contains(id2));
        }

        /// <summary>
        /// The result of GetThreadID must match the identifier embedded in the body.
        /// </summary>
        [TestMethod]
        public void GetThreadID_ReturnsExistingMarker_WhenBodyHasOne()
        {
            var threadId = CreateThreadID();
            // The body is HTML, so the id must be found inside markup, not only in plain text.
            var body = "<html><body>hello " + threadId + " bye</body></html>";

            var result = GetThreadID(body);

            Assert.AreEqual(threadId, result);
        }

        /// <summary>
        /// GetThreadID should return an empty / null reference when there is no marker.
        /// </summary>
        [TestMethod]
        public void GetThreadID_EmptyOrUnmarkedBody_ReturnsNullOrEmpty()
        {
            var result = GetThreadID("body with no marker at all");

            Assert.IsTrue(string.IsNullOrEmpty(result), $"Expected null or empty when body has no marker, got '{result}'.");
        }

        /// <summary>
        /// SetThreadID with a null thread id must generate a new thread id, write it back to the
        /// provided ref variable and append the identifier to the body.
        /// </summary>
        [TestMethod]
        public void SetThreadID_NullThreadId_GeneratesNewIdAndAppendsToBody()
        {
            string threadId = null;
            var body = "Hello world";

            var newBody = SetThreadID(ref threadId, body);

            Assert.IsFalse(string.IsNullOrEmpty(threadId), "SetThreadID should populate the ref thread id when null is passed in.");
            Assert.IsTrue(newBody.Contains(threadId), "Returned body should contain the newly generated thread id.");
            // Together with the length check below, this pins the id as added after the original
            // text, not before it.
            Assert.IsTrue(newBody.StartsWith("Hello world"), "Returned body should preserve the original content at the start.");
            Assert.IsTrue(newBody.Length > "Hello world".Length, "Returned body should be longer than the original (marker appended).");
        }

        /// <summary>
        /// SetThreadID with a pre-existing thread id must keep that id intact and just append it
        /// to the body.
        /// </summary>
        [TestMethod]
        public void SetThreadID_ExistingThreadIdAndUnmarkedBody_AppendsExistingId()
        {
            var existingThreadId = CreateThreadID();
            var threadId = existingThreadId;
            var body = "Hello body";

            var newBody = SetThreadID(ref threadId, body);

            Assert.AreEqual(existingThreadId, threadId, "Existing thread id passed in should be preserved.");
            Assert.IsTrue(newBody.Contains(existingThreadId), "Returned body should contain the existing thread id.");
        }

        /// <summary>
        /// SetThreadID receives a body that already contains a marker. The behavior is to extract
        /// the embedded thread id into the <c>ref</c> parameter and leave the body untouched.
        /// </summary>
        [TestMethod]
        public void SetThreadID_BodyAlreadyContainsId_ExtractsItIntoThreadId()
        {
            var existingThreadId = CreateThreadID();
            // A body that already carries an id takes priority over the null ref value: the id is
            // read out and no second marker is added.
            var body = "quoted reply " + existingThreadId + " trailer";
            string threadId = null;

            var resultBody = SetThreadID(ref threadId, body);

            Assert.AreEqual(existingThreadId, threadId, "When the body already contains a thread id, the ref parameter should be set to it.");
            // Equality of the whole string shows nothing was appended or rewritten.
            Assert.AreEqual(body, resultBody, "When the body already contains a thread id, the body should be returned unchanged.");
        }

        /// <summary>
        /// ShortGuidEncode and ShortGuidDecode should round-trip a Guid exactly.
        /// </summary>
        [TestMethod]
        public void ShortGuidEncode_Decode_RoundTrip_ForGuid()
        {
            var guid = Guid.NewGuid();

            var encoded = ShortGuidEncode(guid);
            Assert.IsFalse(string.IsNullOrEmpty(encoded));
            // A Guid is 16 bytes; Base64 of 16 bytes is 24 characters ending in "==", and 22 is
            // that length with the padding removed.
            Assert.AreEqual(22, encoded.Length, "Short-guid encoded value is expected to be 22 characters long.");

            var decoded = ShortGuidDecode(encoded);

            Assert.AreEqual(guid, decoded);
        }

        /// <summary>
        /// ShortGuidEncode(string) should produce the same result as ShortGuidEncode(Guid).
        /// </summary>
        [TestMethod]
        public void ShortGuidEncode_FromString_ProducesSameResultAsGuid()
        {
            var guid = Guid.NewGuid();

            var fromGuid = ShortGuidEncode(guid);
            // Guid.ToString() gives the 36-character hyphenated "D" form, so the string overload
            // must accept that form.
            var fromString = ShortGuidEncode(guid.ToString());

            Assert.AreEqual(fromGuid, fromString);
        }

        /// <summary>
        /// ShortGuidEncode should be deterministic across calls with the same input.
        /// </summary>
        [TestMethod]
        public void ShortGuidEncode_IsDeterministic()
        {
            var guid = Guid.NewGuid();

            Assert.AreEqual(ShortGuidEncode(guid), ShortGuidEncode(guid));
        }

        /// <summary>
        /// ShortGuidDecode should throw when the input is not a valid short-guid representation.
        /// </summary>
        [TestMethod]
        public void ShortGuidDecode_InvalidInput_Throws()
        {
            // The target's own exception type is not asserted; only that the reflective call
            // failed.
            Assert.ThrowsException<TargetInvocationException>(() => ShortGuidDecode("not-a-valid-short-guid!!"));
        }

        /// <summary>
        /// ChecksumCompute is expected to be deterministic for the same input.
        /// </summary>
        [TestMethod]
        public void ChecksumCompute_IsDeterministic()
        {
            var first = ChecksumCompute("some sample input");
            var second = ChecksumCompute("some sample input");

            Assert.AreEqual(first, second);
        }

        /// <summary>
        /// ChecksumCompute should return a non-negative value.
        /// </summary>
        [TestMethod]
        public void ChecksumCompute_ReturnsNonNegativeValue()
        {
            var checksum = ChecksumCompute("payload-A");

            // A single input is checked, so this catches a sign bug only if it shows up for this
            // value.
            Assert.IsTrue(checksum >= 0, $"ChecksumCompute is expected to return a non-negative value, got {checksum}.");
        }

        /// <summary>
        /// ChecksumIsValid should be invocable for any string and should not throw.
        /// </summary>
        [TestMethod]
        public void ChecksumIsValid_DoesNotThrow()
        {
            // Use a representative string and call ChecksumIsValid; the result depends on internals
            // so we only verify that the call completes without throwing.
            ChecksumIsValid("some arbitrary value");
            // Only absence of an exception is checked for both the plain and the empty string; the
            // returned value is not asserted.
            ChecksumIsValid(string.Empty);
        }

        /// <summary>
        /// ChecksumIsValid should be deterministic for the same input.
        /// </summary>
        [TestMethod]
        public void ChecksumIsValid_IsConsistentForSameInput()
        {
            // The result itself is not asserted, as whether this hand-written id passes the
            // checksum is not known here; only repeat calls must agree.
            var first = ChecksumIsValid("[#abcdef0123456789ABCDEF#]");
            var second = ChecksumIsValid("[#abcdef0123456789ABCDEF#]");

            Assert.AreEqual(first, second);
        }

        /// <summary>
        /// The type under test should be public.
        /// </summary>
        [TestMethod]
        public void Type_IsPublic()
        {
            Assert.IsTrue(_threadIdManagerType.IsPublic, $"'{TypeName}' is expected to be a public type.");
        }

        /// <summary>
        /// Sanity check that all the expected public static entry points are exposed by the type.
        /// </summary>
        [TestMethod]
        public void Type_ExposesExpectedStaticApi()
        {
            var expectedMethodNames = new[]
            {
                "CreateThreadID",
                "FindThreadID",
                "FindThreadIDs",
                "GetThreadID",
                "SetThreadID",
                "ShortGuidEncode",
                "ShortGuidDecode",
                "ChecksumCompute",
                "ChecksumIsValid",
            };

            // Distinct collapses overloads, so this checks names only, not signatures or counts.
            var methodNames = _threadIdManagerType
                .GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Select(m => m.Name)
                .Distinct()
                .ToArray();

            foreach (var expected in expectedMethodNames)
            {
                CollectionAssert.Contains(methodNames, expected, $"Expected static method '{expected}' to be exposed by '{TypeName}'.");
            }
        }
    }
}

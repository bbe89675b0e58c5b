/*
 * Exercises the authentication layer of the REST services against in-memory fakes instead of a
 * live server, using MSTest. Each test builds services over a FakeStatePersister and
 * FakeRestUriEnvironment, drives a public method or, through reflection, a private field or
 * method, and asserts either a specific result or that the call fails. Test state lives in a
 * dictionary inside each FakeStatePersister, so each test starts empty unless it saves a
 * LoginPersisterState or a token first. Two kinds of state are shared across tests in the same
 * process: MemoryCache.Default, and the static context field on RestUriEnvironment that one test
 * overwrites.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Caching;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;

namespace AddIn_Test_Project.Tests.RestApiServices
{
    /// <summary>
    /// Each test method builds its own fakes, so tests do not depend on each other's persisted
    /// state, apart from the process-wide cache and the static field noted above.
    /// </summary>
    [TestClass]
    public class RestApiAuthenticationFakeTests
    {
        /// <summary>
        /// Checks that every public REST call on each service fails when nothing is persisted under
        /// the login key. Only the fact that an exception occurs is checked, not its type or
        /// message.
        /// </summary>
        [TestMethod]
        public void RestServices_WithNoPersistedUser_ExerciseAuthenticationGuardPaths()
        {
            // A new FakeStatePersister holds no entries, so Load of the LoginPersisterState
            // returns null for every service built from it.
            var state = new FakeStatePersister();
            var restUri = new FakeRestUriEnvironment();

            // All services share the same persister and URI fake, so any state one of them writes
            // is visible to the others during this test.
            var activity = new ActivityService(state, restUri);
            var cases = new CasesService(state, restUri);
            var folders = new FolderService(state, restUri);
            var timesheets = new TimesheetService(state, restUri);
            var followUps = new FollowUpService(state, restUri);
            var options = new OptionService(state, restUri);
            var patterns = new MailPatternService(state, restUri);
            // AttachmentsService is the only service here that also needs an IAddinApplication;
            // the fake returns null or default for all of its members.
            var attachments = new AttachmentsService(state, restUri, new FakeAddinApplication());
            var mail = new MailService(state, restUri);

            // Each lambda returns the service Task, and ExpectAnyFailure blocks on it, so
            // synchronous throws and faulted tasks both count as failures.
            ExpectAnyFailure<AppointmentTypeInfos>(() => activity.GetAppointmentTypes(CancellationToken.None));
            ExpectAnyFailure<bool>(() => activity.CreateAppointment(new AppointmentData(), CancellationToken.None));
            ExpectAnyFailure<IEnumerable<OfficeMemberInfo>>(() => activity.GetOfficeMembers(CancellationToken.None));
            ExpectAnyFailure<TaskTypeInfos>(() => activity.GetTaskTypes(CancellationToken.None));
            ExpectAnyFailure<IEnumerable<TaskState>>(() => activity.GetTaskStates(CancellationToken.None));
            ExpectAnyFailure<bool>(() => activity.CreateTask(new TaskData(), CancellationToken.None));
            ExpectAnyFailure<ActivityOwnersInfos>(() => activity.GetActivityOwners(CancellationToken.None));
            ExpectAnyFailure<ActivityOwnersInfos>(() => activity.GetActivityOwnersforBookActivityandFollowUp(CancellationToken.None));

            // Both GetCases overloads are covered: the one without a filter and the one taking a
            // search string.
            ExpectAnyFailure<IEnumerable<CaseInfo>>(() => cases.GetCases(CancellationToken.None));
            ExpectAnyFailure<IEnumerable<CaseInfo>>(() => cases.GetCases("abc", CancellationToken.None));
            ExpectAnyFailure<IEnumerable<CaseInfo>>(() => cases.GetCasesOfficeAddin("abc", CancellationToken.None));
            // The thread id value is just a non-empty marker string, so the call gets past any
            // empty-input handling before it reaches authentication.
            ExpectAnyFailure<IEnumerable<CaseInfo>>(() => cases.GetCaseDetection(new CaseDetectionParameterInfo { ThreadID = "[#thread#]" }, CancellationToken.None));
            ExpectAnyFailure<IEnumerable<FolderInfo>>(() => cases.GetFolderForCase(1, 2, CancellationToken.None));
            ExpectAnyFailure<CaseInfo>(() => cases.GetCase(1, CancellationToken.None));

            // The ids and numbers passed in these calls are arbitrary; the calls are expected to
            // fail before the values matter.
            ExpectAnyFailure<IEnumerable<FolderInfo>>(() => folders.GetDefaultFolders(CancellationToken.None));
            ExpectAnyFailure<IEnumerable<FolderInfo>>(() => folders.GetFoldersByCaseID(1, CancellationToken.None));
            ExpectAnyFailure<int>(() => folders.SaveFolder(1, new FolderInfo(), CancellationToken.None));

            // Default-constructed TimesheetInfo instances are enough because the calls are
            // expected to fail before the payload is used.
            ExpectAnyFailure<IList<TsActivityTypeInfo>>(() => timesheets.GetTSActivityTypes(CancellationToken.None));
            ExpectAnyFailure<bool>(() => timesheets.ContainsTSActivityTypeTimeBasedOrFlat(CancellationToken.None));
            ExpectAnyFailure<bool>(() => timesheets.SaveTimesheetActivity(new TimesheetInfo(), CancellationToken.None));
            ExpectAnyFailure<bool>(() => timesheets.IsCapExceeded(new TimesheetInfo(), CancellationToken.None));

            // Follow-up calls cover a list read, a write with an empty FollowUpData, and a lookup
            // by document id.
            ExpectAnyFailure<IEnumerable<FollowUpAction>>(() => followUps.GetActions(CancellationToken.None));
            ExpectAnyFailure<bool>(() => followUps.SetFollowData(new FollowUpData(), CancellationToken.None));
            ExpectAnyFailure<IEnumerable<FollowUpData>>(() => followUps.GetDocumentFollowUps(3, CancellationToken.None));

            // The key names are placeholders; no option values are stored anywhere in the fakes.
            ExpectAnyFailure<string>(() => options.GetOptionValueByKey("Key", CancellationToken.None));
            ExpectAnyFailure<IDictionary<string, string>>(() => options.GetOptionsValueByKeys(new List<string> { "A", "B" }, CancellationToken.None));

            // Both CompileDocument overloads are exercised: the one taking ids and a flag, and the
            // one taking a MailItemWizardInfo.
            ExpectAnyFailure<MailItemWizardInfo>(() => patterns.CompileDocument(1, 2, true, CancellationToken.None));
            ExpectAnyFailure<MailItemWizardInfo>(() => patterns.CompileDocument(new MailItemWizardInfo(), CancellationToken.None));
            ExpectAnyFailure<IEnumerable<TemplateInfo>>(() => patterns.GetRecentTemplates(CancellationToken.None));
            ExpectAnyFailure<IEnumerable<TemplateInfo>>(() => patterns.GetTemplates("abc", CancellationToken.None));

            // The extra "doc" argument follows the cancellation token in this GetAttachments
            // signature.
            ExpectAnyFailure<IEnumerable<AttachmentsInfo>>(() => attachments.GetAttachments(1, CancellationToken.None, "doc"));
            ExpectAnyFailure<Stream>(() => attachments.GetAttachment(1, CancellationToken.None));
            ExpectAnyFailure<Stream>(() => attachments.ConvertToPDF(2, CancellationToken.None));

            // The relative path "missing.tmp" is not created by any test here, so StoreDocument
            // may fail either on the file or on authentication; either way the test passes.
            ExpectAnyFailure<bool>(() => mail.StoreDocument(new AttachmentsInfo { Path = "missing.tmp" }, CancellationToken.None));
            ExpectAnyFailure<bool>(() => mail.CheckMailAlreadySaved("unique", CancellationToken.None));
        }

        /// <summary>
        /// Drives the protected members of BaseAuthenticationService through the
        /// TestAuthenticationService subclass. It covers the Polly execution wrappers, the HTTP
        /// helpers with no user, and the mapping of exceptions by ManageApiException.
        /// </summary>
        [TestMethod]
        public void BaseAuthenticationService_WithNoPersistedUser_ExercisesProtectedGuardsAndExceptionMapping()
        {
            // GetAwaiter().GetResult() rethrows the original exception rather than an
            // AggregateException, which the exact-type assertion below depends on.
            var service = new TestAuthenticationService(new FakeStatePersister(), new FakeRestUriEnvironment());

            // These two calls run lambdas that never touch HTTP, so they pass without any
            // persisted user; ExecuteResponseAsync is expected to unwrap Content when IsSuccess is
            // true.
            Assert.AreEqual("ok", service.CallExecuteAsyncSuccess().GetAwaiter().GetResult());
            Assert.AreEqual("ok", service.CallExecuteResponseSuccess().GetAwaiter().GetResult());

            // Assert.ThrowsException matches the exact type, so a subclass of WKResponseException
            // or a wrapped exception would fail this check; the ErrorCode 409 set in
            // CallExecuteResponseFailure must come through unchanged.
            var responseException = Assert.ThrowsException<WKResponseException>(() => service.CallExecuteResponseFailure().GetAwaiter().GetResult());
            Assert.AreEqual(409, responseException.ErrorCode);

            // Unlike the Execute wrappers, these helpers perform requests and are expected to fail
            // with no logged-in user.
            ExpectAnyFailure<string>(() => service.CallGetAsync());
            ExpectAnyFailure<Stream>(() => service.CallGetStreamAsync());
            ExpectAnyFailure<string>(() => service.CallPostAsync());
            ExpectAnyFailure<string>(() => service.CallPostWKAsync());
            ExpectAnyFailure<string>(() => service.CallPostFileAsync());

            // AuthException and OperationCanceledException are expected to pass through as the
            // very same instance (AreSame), not as copies or wrappers.
            var authException = new AuthException("auth");
            Assert.AreSame(authException, service.Map(authException));

            var cancellation = new OperationCanceledException();
            Assert.AreSame(cancellation, service.Map(cancellation));

            // Any other exception type is expected to come back as an InfrastracturesException;
            // only the type is checked, not the message or inner exception.
            var mapped = service.Map(new InvalidOperationException("plain"));
            Assert.IsInstanceOfType(mapped, typeof(InfrastracturesException));

            ((ICacheAbleService)service).RemoveEntryFromChache("missing");
        }

        /// <summary>
        /// Checks that removing a cache group drops both the MemoryCache entry and its bookkeeping
        /// record, and that Invalidate clears entries that were never registered through _keys.
        /// </summary>
        [TestMethod]
        public void BaseAuthenticationService_CacheAccessors_RemoveKnownKeysAndInvalidateMemoryCache()
        {
            var service = new TestAuthenticationService(new FakeStatePersister(), new FakeRestUriEnvironment());
            var cache = (ICacheAbleService)service;
            // The private _keys list is read by reflection and cast to List so the test can
            // register a group without making a real cached call; a rename of the field makes
            // GetField return null and this line throw.
            var keys = (List<CacheAccessoKeyStorage>)typeof(BaseAuthenticationService)
                .GetField("_keys", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(service);
            // This pairs group "group" with cache key "cache-key", which is the key stored in
            // MemoryCache on the next line.
            keys.Add(new CacheAccessoKeyStorage("group", "cache-key"));
            // MemoryCache.Default is shared by the whole process; the five-minute expiry only
            // needs to outlast the test so that the null check below proves removal rather than
            // expiry.
            MemoryCache.Default.Set("cache-key", "cached", DateTimeOffset.Now.AddMinutes(5));

            Assert.IsTrue(cache.Keys.Any(x => x.GroupName == "group"));
            // RemoveEntryFromChache takes the group name, not the cache key, and the asserts that
            // follow expect both the cached value and the _keys record to be gone.
            cache.RemoveEntryFromChache("group");
            Assert.IsNull(MemoryCache.Default.Get("cache-key"));
            Assert.IsFalse(cache.Keys.Any(x => x.GroupName == "group"));

            // "other-key" is set without adding any _keys record, so its removal shows that
            // Invalidate clears more than the registered keys.
            MemoryCache.Default.Set("other-key", "cached", DateTimeOffset.Now.AddMinutes(5));
            cache.Invalidate();
            Assert.IsNull(MemoryCache.Default.Get("other-key"));
        }

        /// <summary>
        /// Covers AuthenticationHelper header building and token lookup, first with no stored token
        /// and then with an unexpired stored token.
        /// </summary>
        [TestMethod]
        public void AuthenticationHelper_WithFakeState_ExercisesHeadersCachedTokenAndMissingToken()
        {
            var state = FakeStatePersister.WithUser();
            // The context is read back from the persister so the same WkContext instance seeded by
            // WithUser is used throughout the test.
            var context = state.Load<LoginPersisterState>("ILoginViewModel").User;

            // With null headers a new dictionary is expected to come back, holding the "WKContext"
            // entry.
            var generated = AuthenticationHelper.GetHeadersContext(null, context);
            Assert.IsTrue(generated.ContainsKey("WKContext"));

            // With an existing dictionary the same instance is returned (AreSame) with "WKContext"
            // added next to the existing "X-Test" entry.
            var existingHeaders = new Dictionary<string, string> { { "X-Test", "1" } };
            var returnedHeaders = AuthenticationHelper.GetHeadersContext(existingHeaders, context);
            Assert.AreSame(existingHeaders, returnedHeaders);
            Assert.IsTrue(returnedHeaders.ContainsKey("WKContext"));

            // With no token stored, GetToken is expected to fail with OperationCanceledException
            // even though the token passed is not cancelled.
            Assert.ThrowsException<OperationCanceledException>(() =>
                AuthenticationHelper.GetToken(null, state, "https://auth.example/connect/token", CancellationToken.None).GetAwaiter().GetResult());

            // The token key is built as user name, "@", then site; for the WithUser context that
            // gives "user@site". The expiry is in Unix milliseconds ten minutes ahead of now.
            var tokenStore = new TokenDataStore(state);
            tokenStore.StoreToken(new TokenInfoResult
            {
                access_token = "cached-token",
                expires_in = new DateTimeOffset(DateTime.Now.AddMinutes(10)).ToUnixTimeMilliseconds(),
                refresh_token = "refresh"
            }, context.UserName + "@" + context.Site);

            // Once a token that has not expired is stored under the matching key, GetToken is
            // expected to return its access_token without any HTTP call.
            var token = AuthenticationHelper.GetToken(null, state, "https://auth.example/connect/token", CancellationToken.None).GetAwaiter().GetResult();
            Assert.AreEqual("cached-token", token);
        }

        /// <summary>
        /// Stores a token that expired ten minutes ago and passes an already cancelled token, so
        /// the refresh path cannot complete; the test expects this to surface as AuthException with
        /// ErrorCode.UserIsNotLogged.
        /// </summary>
        [TestMethod]
        public void AuthenticationHelper_WithExpiredCachedToken_UsesRefreshRequestAndContextBeforeFailure()
        {
            var state = FakeStatePersister.WithUser();
            var tokenStore = new TokenDataStore(state);
            // The key "user@site" matches the user name and site seeded by
            // FakeStatePersister.WithUser, so this is the entry GetToken finds.
            tokenStore.StoreToken(new TokenInfoResult
            {
                access_token = "expired-token",
                expires_in = new DateTimeOffset(DateTime.Now.AddMinutes(-10)).ToUnixTimeMilliseconds(),
                refresh_token = "refresh-token"
            }, "user@site");

            // new CancellationToken(true) is already cancelled, so any awaited operation that
            // honours it stops at once.
            var exception = Assert.ThrowsException<AuthException>(() =>
                AuthenticationHelper.GetToken(null, state, "https://auth.example/connect/token", new CancellationToken(true)).GetAwaiter().GetResult());
            Assert.AreEqual(ErrorCode.UserIsNotLogged, exception.ErrorCode);
        }

        /// <summary>
        /// Calls the private ThereWasAnError through reflection with a null token response,
        /// expecting a true result and an empty error message.
        /// </summary>
        [TestMethod]
        public void LoginService_PrivateErrorHelper_WithNullTokenResponse_ReturnsError()
        {
            var service = new LoginService(
                new FakeStatePersister(),
                new FakeSettingsService(),
                new FakeRestUriEnvironment(),
                new FakeLocalizationService());
            // GetMethod returns null if the private method is renamed or its signature changes,
            // and the Invoke below then throws NullReferenceException.
            var method = typeof(LoginService).GetMethod("ThereWasAnError", BindingFlags.Instance | BindingFlags.NonPublic);
            // The second slot is the out message; after Invoke, reflection writes the out value
            // back into this same array.
            var parameters = new object[] { null, null };

            // The bool result of Invoke is boxed, so it is unboxed with a cast.
            var hasError = (bool)method.Invoke(service, parameters);

            Assert.IsTrue(hasError);
            // A null response is expected to yield string.Empty as the message, not null.
            Assert.AreEqual(string.Empty, parameters[1]);
        }

        /// <summary>
        /// Builds a TokenResponse carrying an HTTP 500 response, a nested exception and a JSON
        /// body, then expects the error message to hold text from each source.
        /// </summary>
        [TestMethod]
        public void LoginService_PrivateErrorHelper_WithHttpExceptionAndJson_ReturnsDetailedError()
        {
            var service = new LoginService(
                new FakeStatePersister(),
                new FakeSettingsService(),
                new FakeRestUriEnvironment(),
                new FakeLocalizationService());
            // The TokenResponse properties used here are filled in by reflection instead of from a
            // real token request.
            var tokenResponse = new TokenResponse();
            var method = typeof(LoginService).GetMethod("ThereWasAnError", BindingFlags.Instance | BindingFlags.NonPublic);

            // Both the outer message "outer" and the inner exception message "inner" are expected
            // in the result.
            SetNonPublicProperty(tokenResponse, "HttpResponse", new HttpResponseMessage(HttpStatusCode.InternalServerError));
            SetNonPublicProperty(tokenResponse, "Exception", new InvalidOperationException("outer", new Exception("inner")));
            // Clone is needed because the JsonDocument is disposed at the end of the using; a
            // cloned JsonElement stays valid after that, while the original RootElement does not.
            using (var document = JsonDocument.Parse("{\"error\":\"json-error\",\"ExceptionMessage\":\"boom\",\"innerException\":\"inside\"}"))
                SetNonPublicProperty(tokenResponse, "Json", document.RootElement.Clone());

            // The out slot starts as null and is filled by Invoke.
            var parameters = new object[] { tokenResponse, null };
            var hasError = (bool)method.Invoke(service, parameters);
            var message = (string)parameters[1];

            Assert.IsTrue(hasError);
            StringAssert.Contains(message, "outer");
            StringAssert.Contains(message, "inner");
            StringAssert.Contains(message, "boom");
            StringAssert.Contains(message, "inside");
        }

        /// <summary>
        /// Checks LoginService calls with no persisted user: three are expected to fail, and the
        /// authorisation check is expected to return false instead of throwing.
        /// </summary>
        [TestMethod]
        public void LoginService_SimpleApiMethods_ExerciseAuthenticationFallbacks()
        {
            var service = new LoginService(
                new FakeStatePersister(),
                new FakeSettingsService(),
                new FakeRestUriEnvironment(),
                new FakeLocalizationService());

            ExpectAnyFailure<object>(() => service.LogOff(CancellationToken.None));
            ExpectAnyFailure<IEnumerable<LanguageInfo>>(() => service.GetLanguages(CancellationToken.None));
            // IsAutorizedToCreateDocuments must complete with false here; an exception would fail
            // the test.
            Assert.IsFalse(service.IsAutorizedToCreateDocuments(CancellationToken.None).GetAwaiter().GetResult());
            // The already cancelled token keeps LoginUser from finishing any network step.
            ExpectAnyFailure<WkContext>(() => service.LoginUser("user", "password", "firm", new CancellationToken(true)));
        }

        /// <summary>
        /// Seeds a JWT that has not expired, with a session id claim of "77", then calls LoginUser
        /// with a cancelled token. The test expects LoginUser to persist the user context before
        /// the HTTP call fails.
        /// </summary>
        [TestMethod]
        public void LoginService_LoginUser_WithCachedJwt_PersistsContextBeforeHttpCancellation()
        {
            var state = new FakeStatePersister();
            // The JWT is unsigned; only its payload claims matter for this test.
            var token = CreateUnsignedJwt(new Dictionary<string, string>
            {
                { "kleosSessionId", "77" }
            });
            var tokenStore = new TokenDataStore(state);
            tokenStore.StoreToken(new TokenInfoResult
            {
                access_token = token,
                expires_in = new DateTimeOffset(DateTime.Now.AddMinutes(30)).ToUnixTimeMilliseconds(),
                refresh_token = "refresh"
            }, "user@firm.it");

            var service = new LoginService(
                state,
                new FakeSettingsService(),
                new FakeRestUriEnvironment(),
                new FakeLocalizationService());

            // LoginUser is expected to fail, but persistence is checked afterwards, so the context
            // must have been saved before the point of failure.
            ExpectAnyFailure<WkContext>(() => service.LoginUser("user", "password", "firm", new CancellationToken(true)));

            var persisted = state.Load<LoginPersisterState>("ILoginViewModel");
            Assert.IsNotNull(persisted);
            Assert.IsNotNull(persisted.User);
            // The session id claim is the string "77" in the token, and it is expected to be
            // parsed into the long 77L.
            Assert.AreEqual(77L, persisted.User.SessionID);
            Assert.AreEqual("firm.it", persisted.User.Site);
            Assert.AreEqual("user", persisted.User.UserName);
        }

        /// <summary>
        /// Builds an OfficeWebBroker and checks, through reflection, its constructor values, its
        /// redirect URI and its static port helper, without starting any browser flow.
        /// </summary>
        [TestMethod]
        public void OfficeWebBroker_ConstructorRedirectUriAndPrivatePortHelper_ExerciseSafePaths()
        {
            var authority = "https://authority.example";
            Action callback = () => { };
            // The arguments in order are authority, callback, token, client id, secret, a
            // space-separated scope string, a client name and the labels for the close page.
            var broker = new OfficeWebBroker(authority, callback, CancellationToken.None,
                "client-id", "secret", "scope-a scope-b", "OutlookPluginClient",
                new ClosePageLabel { Title = "Done", TitlePage = "Page", Message = "Close me" });

            // The authority is given without a trailing slash and is expected back with one added.
            Assert.AreEqual("https://authority.example/", broker.Authority);
            StringAssert.Contains(broker.RedirectUri, "/callback-outlook/");
            // Reading RedirectUri twice must return the same value, so it is expected to be fixed
            // once rather than rebuilt on each read.
            Assert.AreEqual(broker.RedirectUri, broker.RedirectUri);

            var type = typeof(OfficeWebBroker);
            // The private fields are expected to hold the constructor arguments unchanged,
            // including the whole scope string.
            Assert.AreEqual("client-id", type.GetField("_clientID", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(broker));
            Assert.AreEqual("secret", type.GetField("_clientSecret", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(broker));
            Assert.AreEqual("scope-a scope-b", type.GetField("_scopes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(broker));
            var pageResponse = (string)type.GetField("ClosePageResponse", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(broker);
            StringAssert.Contains(pageResponse, "Page");
            StringAssert.Contains(pageResponse, "Done");
            StringAssert.Contains(pageResponse, "Close me");

            // GetRandomUnusedPort is private static, so Invoke takes null as the target; only a
            // positive result is checked.
            var port = (int)type.GetMethod("GetRandomUnusedPort", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { });
            Assert.IsTrue(port > 0);
        }

        /// <summary>
        /// Presets the private cached fields of RestUriEnvironment and expects each accessor to
        /// return them, then checks the internal WkContextComparer by reflection.
        /// </summary>
        [TestMethod]
        public void RestUriEnvironment_CachedValuesAndComparer_ExerciseSafeBranches()
        {
            var state = new FakeStatePersister();
            var environment = new RestUriEnvironment(state);
            var context = new WkContext
            {
                SessionID = 7,
                Site = "firm.it",
                UserName = "user",
                ContextId = Guid.Parse("33333333-3333-3333-3333-333333333333")
            };

            // "context" is a static field, so this assignment stays in place for the rest of the
            // test run and can affect any other test that uses RestUriEnvironment.
            typeof(RestUriEnvironment).GetField("context", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, context);
            // Each private backing field is filled so that the matching accessor below has a
            // cached value and is expected not to fetch one.
            SetPrivate(environment, "_authenticationBaseUri", "https://auth.cached/");
            SetPrivate(environment, "_restBaseUri", "https://rest.cached/API");
            SetPrivate(environment, "_kleosVersion", "9.9");
            SetPrivate(environment, "_kleosDownload", "https://download.cached/client");
            SetPrivate(environment, "_kleosServerDownload", "https://download.cached/server");
            SetPrivate(environment, "_officeAddinBffUrl", "https://office.cached");

            // Each expected value is the exact string preset above, with no trailing slash added
            // or removed.
            Assert.AreEqual("https://auth.cached/", environment.AuthenticationBaseUri(context, CancellationToken.None).GetAwaiter().GetResult());
            Assert.AreEqual("https://rest.cached/API", environment.RestBaseUri(context, CancellationToken.None).GetAwaiter().GetResult());
            Assert.AreEqual("9.9", environment.KleosVersion(context, CancellationToken.None).GetAwaiter().GetResult());
            Assert.AreEqual("https://download.cached/client", environment.KleosDownload(context, CancellationToken.None).GetAwaiter().GetResult());
            Assert.AreEqual("https://download.cached/server", environment.KleosServerDownload(context, CancellationToken.None).GetAwaiter().GetResult());
            Assert.AreEqual("https://office.cached", environment.OfficeAddin(context, CancellationToken.None).GetAwaiter().GetResult());

            // The comparer type is loaded by full name with throwOnError true, so a rename makes
            // this line throw TypeLoadException instead of returning null.
            var comparerType = typeof(RestUriEnvironment).Assembly.GetType("TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi.WkContextComparer", true);
            var comparer = Activator.CreateInstance(comparerType);
            var equals = comparerType.GetMethod("Equals", new[] { typeof(WkContext), typeof(WkContext) });
            var getHash = comparerType.GetMethod("GetHashCode", new[] { typeof(WkContext) });

            Assert.AreEqual(true, equals.Invoke(comparer, new object[] { context, context }));
            // Two nulls are expected to compare equal, and null against a non-null context is
            // expected not to.
            Assert.AreEqual(true, equals.Invoke(comparer, new object[] { null, null }));
            Assert.AreEqual(false, equals.Invoke(comparer, new object[] { context, null }));
            Assert.AreNotEqual(0, (int)getHash.Invoke(comparer, new object[] { context }));
        }

        /// <summary>
        /// Saves a configuration endpoint under "LoggedAuthorityEndpoint" and calls RefreshUri with
        /// a cancelled token, expecting the failure to be mapped to InvalidConfigurationExcepiton.
        /// </summary>
        [TestMethod]
        public void RestUriEnvironment_RefreshUri_WithFakeConfiguration_MapsFailure()
        {
            var state = new FakeStatePersister();
            // The argument order of save is value first, then key.
            state.save("https://config.example", "LoggedAuthorityEndpoint");
            var environment = new RestUriEnvironment(state);
            var context = new WkContext { Site = "firm.it", UserName = "user", SessionID = 1 };

            // ThrowsException needs the exact type InvalidConfigurationExcepiton; a raw
            // OperationCanceledException or a subclass would fail the test.
            Assert.ThrowsException<InvalidConfigurationExcepiton>(() =>
                environment.RefreshUri(context, new CancellationToken(true)).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Blocks on the returned task and passes if anything throws, whether the call throws at
        /// once or the task faults.
        /// </summary>
        private static void ExpectAnyFailure<T>(Func<Task<T>> call)
        {
            var failed = false;
            // Every Exception type is caught, so this helper cannot tell an authentication failure
            // from any other error.
            try
            {
                call().GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                failed = true;
            }

            // The assertion sits outside the try, so its own AssertFailedException is not
            // swallowed by the catch above.
            Assert.IsTrue(failed, "Expected the fake service call to fail.");
        }

        /// <summary>
        /// Sets a private instance field by name; a missing field makes GetField return null and
        /// the call throw NullReferenceException.
        /// </summary>
        private static void SetPrivate(object instance, string fieldName, object value)
        {
            instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instance, value);
        }

        /// <summary>
        /// Public and NonPublic are both searched, so the property is found whatever the access
        /// level of its getter.
        /// </summary>
        private static void SetNonPublicProperty(object instance, string propertyName, object value)
        {
            instance.GetType()
                .GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(instance, value);
        }

        /// <summary>
        /// Builds a JWT whose header says no algorithm, with string-valued claims, and leaves the
        /// signature segment empty after the final dot.
        /// </summary>
        private static string CreateUnsignedJwt(IDictionary<string, string> claims)
        {
            var header = "{\"alg\":\"none\",\"typ\":\"JWT\"}";
            // Claim values are joined as JSON strings without escaping, so a key or value
            // containing a quote or backslash would produce invalid JSON.
            var payload = "{" + string.Join(",", claims.Select(x => "\"" + x.Key + "\":\"" + x.Value + "\"")) + "}";
            // The result has the form header.payload. with a trailing dot, giving three segments
            // with an empty third one.
            return Base64Url(header) + "." + Base64Url(payload) + ".";
        }

        /// <summary>
        /// Converts text to base64url as JWT segments use it: UTF-8 bytes, standard base64, then
        /// URL-safe changes.
        /// </summary>
        private static string Base64Url(string value)
        {
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            // Padding is trimmed and '+' and '/' become '-' and '_'; for example "a" encodes to
            // "YQ==" and comes out as "YQ".
            return encoded.TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Exposes the protected members of BaseAuthenticationService so tests can call them
        /// directly with fixed arguments.
        /// </summary>
        private sealed class TestAuthenticationService : BaseAuthenticationService
        {
            public TestAuthenticationService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
                : base(statePersister, restUriEnvironment)
            {
            }

            /// <summary>
            /// Each HTTP helper here uses the placeholder path "/fake" and CancellationToken.None;
            /// with the fake environment the base URI is the fixed REST address.
            /// </summary>
            public Task<string> CallGetAsync()
            {
                return GetAsync<string>("/fake", CancellationToken.None, null, false, "CallGetAsync");
            }

            public Task<Stream> CallGetStreamAsync()
            {
                return GetStreamAsync("/fake", CancellationToken.None, null, "CallGetStreamAsync");
            }

            public Task<string> CallPostAsync()
            {
                return PostAsync<string>("fake", new { value = 1 }, CancellationToken.None, null, null);
            }

            public Task<string> CallPostWKAsync()
            {
                return PostWKAsync<string>("/fake", new { value = 1 }, CancellationToken.None, null, null);
            }

            public Task<string> CallPostFileAsync()
            {
                return PostFileAsync<string, object>("/fake", "missing.tmp", new { value = 1 }, CancellationToken.None);
            }

            /// <summary>
            /// The lambda ignores the Polly context and completes at once, so this checks that the
            /// wrapper returns the delegate's result.
            /// </summary>
            public Task<string> CallExecuteAsyncSuccess()
            {
                return ExecuteAsync(_ => Task.FromResult("ok"), new Polly.Context("execute"));
            }

            public Task<string> CallExecuteResponseSuccess()
            {
                // A successful WKResponse is expected to be unwrapped into its Content string.
                return ExecuteResponseAsync(_ => Task.FromResult(new WKResponse<string>
                {
                    IsSuccess = true,
                    Content = "ok"
                }), new Polly.Context("response"));
            }

            /// <summary>
            /// IsSuccess false with ErrorCode 409 is expected to turn into a WKResponseException
            /// carrying that code.
            /// </summary>
            public Task<string> CallExecuteResponseFailure()
            {
                return ExecuteResponseAsync(_ => Task.FromResult(new WKResponse<string>
                {
                    IsSuccess = false,
                    ErrorMessage = "bad",
                    ErrorCode = 409
                }), new Polly.Context("response-failure"));
            }

            /// <summary>
            /// Forwards to ManageApiException so tests can check how it maps each exception type.
            /// </summary>
            public Exception Map(Exception exception)
            {
                return ManageApiException(exception);
            }
        }

        /// <summary>
        /// Stores values in memory by key in place of real persistence; one instance per test keeps
        /// tests isolated.
        /// </summary>
        private sealed class FakeStatePersister : IStatePersister
        {
            private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

            /// <summary>
            /// Returns a persister already holding a LoginPersisterState under "ILoginViewModel"
            /// for user "user" at site "site" with session 1.
            /// </summary>
            public static FakeStatePersister WithUser()
            {
                var persister = new FakeStatePersister();
                persister.save(new LoginPersisterState
                {
                    User = new WkContext
                    {
                        UserName = "user",
                        Site = "site",
                        SessionID = 1,
                        ContextId = Guid.Parse("22222222-2222-2222-2222-222222222222"),
                        ClientType = ClientType.Desktop
                    }
                }, "ILoginViewModel");
                return persister;
            }

            /// <summary>
            /// A repeated key overwrites the earlier value instead of throwing.
            /// </summary>
            public void save<T>(T objectTopersist, string key)
            {
                _items[key] = objectTopersist;
            }

            /// <summary>
            /// Returns default(T) both when the key is missing and when the stored value is not a
            /// T, so Load&lt;string&gt; on a LoginPersisterState gives null.
            /// </summary>
            public T Load<T>(string key)
            {
                return _items.TryGetValue(key, out var value) && value is T typed
                    ? typed
                    : default(T);
            }

            /// <summary>
            /// The overload without a key clears every entry, while the keyed overload removes only
            /// that key and ignores a missing one.
            /// </summary>
            public void Delete()
            {
                _items.Clear();
            }

            public void Delete(string key)
            {
                _items.Remove(key);
            }

            public bool ContainKey(string key)
            {
                return _items.ContainsKey(key);
            }
        }

        /// <summary>
        /// Returns fixed addresses for every lookup so no configuration request is ever made.
        /// </summary>
        private sealed class FakeRestUriEnvironment : IRestUriEnvironment
        {
            public IEnumerable<string> ConfigurationBaseUris()
            {
                return new[] { "https://config.example/" };
            }

            public Task<string> AuthenticationBaseUri(WkContext context, CancellationToken cancellationToken)
            {
                return Task.FromResult("https://auth.example/");
            }

            public Task<string> RestBaseUri(WkContext context, CancellationToken cancellationToken)
            {
                return Task.FromResult("https://rest.example/API");
            }

            public Task<string> KleosVersion(WkContext context, CancellationToken cancellationToken)
            {
                return Task.FromResult("1.0");
            }

            public Task<string> KleosDownload(WkContext context, CancellationToken cancellationToken)
            {
                return Task.FromResult("https://download.example/client");
            }

            public Task<string> KleosServerDownload(WkContext context, CancellationToken cancellationToken)
            {
                return Task.FromResult("https://download.example/server");
            }

            /// <summary>
            /// Completes at once with a finished Task&lt;int&gt; used as a plain Task; nothing is
            /// refreshed.
            /// </summary>
            public Task RefreshUri(WkContext context, CancellationToken cancellationToken)
            {
                return Task.FromResult(0);
            }

            public Task<string> OfficeAddin(WkContext context, CancellationToken cancellationToken)
            {
                return Task.FromResult("https://office.example");
            }
        }

        /// <summary>
        /// SaveSettings reports success without storing anything, so GetSettings never reflects a
        /// saved value.
        /// </summary>
        private sealed class FakeSettingsService : ISettingsService
        {
            public bool SaveSettings(object value, string key)
            {
                return true;
            }

            public object GetSettings(string key)
            {
                // Only "CountryCode" has a value ("it"); every other key returns null.
                return key == "CountryCode"
                    ? "it"
                    : null;
            }
        }

        /// <summary>
        /// Returns inputs unchanged so any localized text in LoginService is predictable.
        /// </summary>
        private sealed class FakeLocalizationService : ILocalizationService
        {
            public Dictionary<string, string> Resources { get; } = new Dictionary<string, string>();

            public CultureInfo CultureInfo { get; private set; } = CultureInfo.InvariantCulture;

            public IEnumerable<LanguageInfo> Languages { get; set; } = new LanguageInfo[0];

            /// <summary>
            /// Returns the fallback if one is given, otherwise the path itself:
            /// LocalizedString("a.b") gives "a.b", and with fallback "x" it gives "x".
            /// </summary>
            public string LocalizedString(string path, string fallbackValue = null)
            {
                return fallbackValue ?? path;
            }

            public string GetLocalizedValue(string localizeValue)
            {
                return localizeValue;
            }

            public string SetLocalizedValue(string multiLangString, string value)
            {
                return value;
            }

            public void Initialize(CultureInfo cultureInfo)
            {
                CultureInfo = cultureInfo;
            }

            public string InitializeMultistring(string simpleValue)
            {
                return simpleValue;
            }
        }

        /// <summary>
        /// Every member returns null or default, which is enough for AttachmentsService to be
        /// constructed.
        /// </summary>
        private sealed class FakeAddinApplication : IAddinApplication
        {
            /// <summary>
            /// Enviroment is always null, so any code path that reads it would throw
            /// NullReferenceException.
            /// </summary>
            public IEnviromentViewModel Enviroment => null;

            public CultureInfo CultureInfo { get; set; } = CultureInfo.InvariantCulture;

            public IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, bool newInspetor = false, MailItemInfo mailItem = null)
            {
                return null;
            }

            public IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, IWindowService windowService, bool newInspetor = false, MailItemInfo mailItem = null, bool isAddinEnabled = true)
            {
                return null;
            }

            public void UntrackShellViewModel(IShellViewModel viewModeltoUntrack)
            {
            }

            public T GestState<T>(string Key)
            {
                return default(T);
            }
        }
    }
}

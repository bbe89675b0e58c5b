/*
 * Signs users in against the authentication server, by password grant or through a browser broker,
 * and ends their sessions. Both sign-in paths check the TokenResponse with ThereWasAnError and
 * store the token under AuthenticationHelper.TokenKey of the user's context. Both then finish in
 * StartSession, which takes the session id from the token, persists a LoginPersisterState under
 * LoginStateKey and fetches permissions. Auto-login, IsAutorizedToCreateDocuments and LogOff read
 * that persisted state and token store back. LogOff clears the token and the state and calls
 * Invalidate in finally, whatever the server answers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Signs the user in (with a password, or through the browser) and out, and reads what the session allows.
    /// </summary>
    public class LoginService : BaseAuthenticationService, ILoginService
    {
        /// <summary>
        /// Settings key for the country; a value that is not a string becomes null through the as
        /// cast.
        /// </summary>
        private const string CountryCodeSetting = "CountryCode";
        /// <summary>
        /// Name of the access-token claim that SessionIdOf reads.
        /// </summary>
        private const string SessionIdClaim = "kleosSessionId";
        private const string PasswordGrant = "password";
        /// <summary>
        /// Prefix of the localization keys for the page shown after the browser sign-in.
        /// </summary>
        private const string ResourcesRoot = "Resources/Kleos.Outlook.AddIn/";

        private readonly ISettingsService _settingsService;
        private readonly ILocalizationService _localizationService;
        private readonly ITokenDataStore _tokenDataStore;

        public LoginService(IStatePersister statePersister, ISettingsService settingsService, IRestUriEnvironment restUriEnvironment, ILocalizationService localizationService)
            : base(statePersister, restUriEnvironment)
        {
            _settingsService = settingsService;
            _localizationService = localizationService;
            // The token store is built over the same persister given to the base class, not
            // injected.
            _tokenDataStore = new TokenDataStore(statePersister);
        }

        /// <summary>
        /// Signs in at the law firm of the configured country (site "firm.cc"), with the token kept for that
        /// user while it is valid, else with the password.
        /// </summary>
        public async Task<WkContext> LoginUser(string username, string password, string lawfirm, CancellationToken cancellationToken)
        {
            WkContext context = AuthenticationHelper.UserContext(username, lawfirm, _settingsService.GetSettings(CountryCodeSetting) as string);
            string key = AuthenticationHelper.TokenKey(context);
            // The token is looked up under the key derived from this context.
            TokenInfoResult token = _tokenDataStore.GetToken<TokenInfoResult>(key);
            // While the stored token passes IsValid, the token endpoint is not called and the
            // password is not sent.
            if (!AuthenticationHelper.IsValid(token))
            {
                string authority = await UriEnvironment.AuthenticationBaseUri(context, cancellationToken).ConfigureAwait(false);
                TokenInfoRequest request = new TokenInfoRequest
                {
                    grant_type = PasswordGrant,
                    username = username,
                    password = password,
                    client_id = AuthenticationHelper.ClientId,
                    client_secret = AuthenticationHelper.ClientSecret,
                    scope = AuthenticationHelper.Scopes,
                    client_type = context.ClientType
                };
                // Cancellation is checked once more right before the network call.
                cancellationToken.ThrowIfCancellationRequested();
                // The token route is appended to the authentication base address as plain text.
                TokenResponse response = await BaseProvider.Client.RequestTokenAsync(TokenRequestOf(authority + RestApiRoutes.Token, request), cancellationToken).ConfigureAwait(false);
                string error;
                if (ThereWasAnError(response, out error))
                {
                    throw new AuthException(error, ErrorCode.AuthenticationFailed);
                }
                token = AuthenticationHelper.ToTokenInfo(response);
                // The token is stored only after a successful response.
                _tokenDataStore.StoreToken(token, key);
            }
            return await StartSession(context, token, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Signs in through the browser. With isAutoLogin the last user goes on while a token is kept for them.
        /// </summary>
        public async Task<WkContext> LoginWeb(bool isAutoLogin, CancellationToken cancellationToken)
        {
            if (isAutoLogin)
            {
                LoginPersisterState state = StatePersister.Load<LoginPersisterState>(AuthenticationHelper.LoginStateKey);
                // Auto-login needs both a persisted user and a token under that user's key; only
                // the key's presence is checked here, not the token's validity.
                if (state?.User != null && _tokenDataStore.ContainKey(AuthenticationHelper.TokenKey(state.User)))
                {
                    try
                    {
                        // Any exception other than the two AuthException codes caught below
                        // propagates instead of falling back to the browser.
                        state.User.Permissions = await GetAsync<WKPermission>(RestApiRoutes.UserPermissions, cancellationToken).ConfigureAwait(false);
                        StatePersister.save(state, AuthenticationHelper.LoginStateKey);
                        return state.User;
                    }
                    catch (AuthException ex) when (ex.ErrorCode == ErrorCode.UserIsNotLogged || ex.ErrorCode == ErrorCode.AuthenticationFailed)
                    {
                        // The kept session is over: sign in again below.
                    }
                }
            }

            // A fresh context holding only the client type, since the user is unknown until the
            // browser sign-in is done.
            WkContext context = new WkContext { ClientType = ClientType.OutlookDesktop };
            string authority = await UriEnvironment.AuthenticationBaseUri(context, cancellationToken).ConfigureAwait(false);
            ClosePageLabel label = new ClosePageLabel
            {
                Title = _localizationService.LocalizedString(ResourcesRoot + "WebLogin_Title/", "You are signed in"),
                TitlePage = _localizationService.LocalizedString(ResourcesRoot + "WebLogin_TitlePage/", "Sign in"),
                Message = _localizationService.LocalizedString(ResourcesRoot + "WebLogin_Message/", "You can close this page and go back to Outlook.")
            };
            // BringOutlookToFront goes to the broker as a callback; the broker gets the client id,
            // secret, scopes and client type to run the browser flow itself.
            OfficeWebBroker broker = new OfficeWebBroker(authority, BringOutlookToFront, cancellationToken, AuthenticationHelper.ClientId,
                AuthenticationHelper.ClientSecret, AuthenticationHelper.Scopes, context.ClientType.ToString(), label);
            TokenResponse response = await broker.SignIn().ConfigureAwait(false);
            string error;
            if (ThereWasAnError(response, out error))
            {
                throw new AuthException(error, ErrorCode.AuthenticationFailed);
            }
            TokenInfoResult token = AuthenticationHelper.ToTokenInfo(response);

            // Who signed in is known to the REST API only.
            string restBaseUri = await UriEnvironment.RestBaseUri(context, cancellationToken).ConfigureAwait(false);
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                [AuthenticationHelper.AuthorizationHeader] = "Bearer " + token.access_token
            };
            // An explicit bearer header is used instead of the inherited GetAsync, because the
            // token is not yet stored under any user key: that key needs the context this call
            // returns.
            LoggedUser logged = await BaseProvider.GetAsyncRequest<LoggedUser>(BaseProvider.Client, RestApiRoutes.Combine(restBaseUri, RestApiRoutes.UserContext), cancellationToken, headers).ConfigureAwait(false);
            // A null answer, a failure flag or missing content each end the sign-in with
            // AuthenticationFailed.
            if (logged == null || !logged.IsSuccess || logged.Content == null)
            {
                throw new AuthException(logged?.ErrorMessage ?? "The signed-in user is unknown.", ErrorCode.AuthenticationFailed);
            }
            context = logged.Content;
            // The server's context replaces the local one, so the client type has to be set again.
            context.ClientType = ClientType.OutlookDesktop;
            _tokenDataStore.StoreToken(token, AuthenticationHelper.TokenKey(context));
            return await StartSession(context, token, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Ends the session at the server, then forgets the user, the token and the cached answers.
        /// </summary>
        public async Task<object> LogOff(CancellationToken cancellationToken)
        {
            // The user is read before the try, because the finally below deletes the persisted
            // state it comes from.
            WkContext user = CurrentUser();
            try
            {
                // The server gets only the session id; the bool answer is returned boxed as
                // object.
                return await PostWKAsync<bool>(RestApiRoutes.Logoff, new { user.SessionID }, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // The token key comes from the user read above; clearing runs whether the logoff
                // post succeeded or threw.
                _tokenDataStore.Delete(AuthenticationHelper.TokenKey(user));
                StatePersister.Delete(AuthenticationHelper.LoginStateKey);
                Invalidate();
            }
        }

        public Task<IEnumerable<LanguageInfo>> GetLanguages(CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<LanguageInfo>>(RestApiRoutes.Languages, cancellationToken, useCache: true);
        }

        /// <summary>
        /// Whether the user may create documents; false when nobody is signed in.
        /// </summary>
        public async Task<bool> IsAutorizedToCreateDocuments(CancellationToken cancellationToken)
        {
            // With no persisted user, false is returned without any request.
            LoginPersisterState state = StatePersister.Load<LoginPersisterState>(AuthenticationHelper.LoginStateKey);
            if (state?.User == null)
            {
                return false;
            }
            WKPermission permissions = await GetAsync<WKPermission>(RestApiRoutes.UserPermissions, cancellationToken).ConfigureAwait(false);
            state.User.Permissions = permissions;
            // The flag is recomputed from the fresh permissions and saved together with them.
            state.HasAuthorizionForDocuments = CanCreateDocuments(permissions);
            StatePersister.save(state, AuthenticationHelper.LoginStateKey);
            return state.HasAuthorizionForDocuments;
        }

        /// <summary>
        /// Keeps the signed-in user (with the session id the token carries), then reads their permissions.
        /// </summary>
        private async Task<WkContext> StartSession(WkContext context, TokenInfoResult token, CancellationToken cancellationToken)
        {
            // A token without the session id claim gives 0.
            context.SessionID = SessionIdOf(token.access_token);
            // An existing ContextId is kept; only an empty one gets a new Guid.
            if (context.ContextId == Guid.Empty)
            {
                context.ContextId = Guid.NewGuid();
            }
            LoginPersisterState state = new LoginPersisterState { User = context, SiteCode = context.Site };
            // Saving before the permissions request means that, if the request throws, the user
            // and site stay persisted without the document flag.
            StatePersister.save(state, AuthenticationHelper.LoginStateKey);

            context.Permissions = await GetAsync<WKPermission>(RestApiRoutes.UserPermissions, cancellationToken).ConfigureAwait(false);
            state.HasAuthorizionForDocuments = CanCreateDocuments(context.Permissions);
            // Saved again, now with the permissions and the document flag.
            StatePersister.save(state, AuthenticationHelper.LoginStateKey);
            return context;
        }

        private static bool CanCreateDocuments(WKPermission permissions)
        {
            // Null permissions mean no right; otherwise the checker decides on operation new for
            // document.
            return permissions != null && new PermissionChecker().CheckOperationGrant("document", "new", permissions);
        }

        /// <summary>
        /// The session id claim of the access token (a JWT; its signature is the server's business).
        /// </summary>
        private static long SessionIdOf(string accessToken)
        {
            // A null token is treated as empty; fewer than two dot-separated parts means there is
            // no payload, which gives 0.
            string[] parts = (accessToken ?? string.Empty).Split('.');
            if (parts.Length < 2)
            {
                return 0;
            }
            // The payload is base64url: '-' and '_' are mapped back to '+' and '/' for
            // Convert.FromBase64String.
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: a 22-character payload has remainder 2 and gets (4 - 2)
            // % 4 = 2 '=' signs, while a 24-character one gets (4 - 0) % 4 = 0.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            // Invalid base64 throws FormatException and invalid JSON throws JsonException; this
            // method catches neither.
            using (JsonDocument document = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload))))
            {
                JsonElement claim;
                if (!document.RootElement.TryGetProperty(SessionIdClaim, out claim))
                {
                    return 0;
                }
                // The claim may be a JSON number or a numeric string; a string that is not a
                // number makes long.Parse throw FormatException.
                return claim.ValueKind == JsonValueKind.Number
                    ? claim.GetInt64()
                    : long.Parse(claim.GetString(), CultureInfo.InvariantCulture);
            }
        }

        private static TokenRequest TokenRequestOf(string address, TokenInfoRequest request)
        {
            // Each field is keyed by property name; the three removed ones go into TokenRequest's
            // own properties instead, so they are not sent twice.
            IDictionary<string, string> fields = ProviderHelper.ToKeyValue(request);
            fields.Remove(nameof(TokenInfoRequest.grant_type));
            fields.Remove(nameof(TokenInfoRequest.client_id));
            fields.Remove(nameof(TokenInfoRequest.client_secret));
            // PostBody sends the client id and secret in the form body rather than in a Basic
            // authorization header.
            return new TokenRequest
            {
                Address = address,
                GrantType = request.grant_type,
                ClientId = request.client_id,
                ClientSecret = request.client_secret,
                ClientCredentialStyle = ClientCredentialStyle.PostBody,
                Parameters = new Parameters(fields)
            };
        }

        /// <summary>
        /// Whether the token endpoint refused; the message gathers what the response tells of the failure.
        /// </summary>
        private bool ThereWasAnError(TokenResponse tokenResponse, out string errorMessage)
        {
            // No response at all counts as an error, with an empty message.
            if (tokenResponse == null)
            {
                errorMessage = string.Empty;
                return true;
            }
            List<string> details = new List<string>();
            if (tokenResponse.Exception != null)
            {
                details.Add(tokenResponse.Exception.Message);
                if (tokenResponse.Exception.InnerException != null)
                {
                    details.Add(tokenResponse.Exception.InnerException.Message);
                }
            }
            // The status code and reason phrase are added only for a non-success status.
            if (tokenResponse.HttpResponse != null && !tokenResponse.HttpResponse.IsSuccessStatusCode)
            {
                details.Add((int)tokenResponse.HttpResponse.StatusCode + " " + tokenResponse.HttpResponse.ReasonPhrase);
            }
            // Json is looked into only when it is an object, and each of the four fields is taken
            // only when it is a string.
            if (tokenResponse.Json.ValueKind == JsonValueKind.Object)
            {
                foreach (string field in new[] { "error", "error_description", "ExceptionMessage", "innerException" })
                {
                    JsonElement value;
                    if (tokenResponse.Json.TryGetProperty(field, out value) && value.ValueKind == JsonValueKind.String)
                    {
                        details.Add(value.GetString());
                    }
                }
            }
            // Empty details are left out and repeats dropped, so an error_description equal to the
            // exception message appears once.
            errorMessage = string.Join(" ", details.Where(d => !string.IsNullOrEmpty(d)).Distinct());
            // Any collected detail counts as an error, even an empty string from a JSON field, and
            // so does IsError when nothing was collected.
            return details.Count > 0 || tokenResponse.IsError;
        }

        /// <summary>
        /// Passed to the browser broker; brings the current process's main window to the
        /// foreground.
        /// </summary>
        private static void BringOutlookToFront()
        {
            NativeMethods.SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
        }
    }
}

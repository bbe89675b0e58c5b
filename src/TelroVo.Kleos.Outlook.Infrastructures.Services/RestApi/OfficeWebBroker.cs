/*
 * Signs a user in through the system browser with the authorization code flow and PKCE, then
 * redeems the code at the authority's token endpoint. The constructor fixes a loopback redirect
 * URI on a port that is free at that moment. SignIn listens there with HttpListener and opens the
 * URL from AuthorizeUrl. It checks the first request with ReadCode, answers the browser with a
 * short page, invokes the callback and posts the token request with the same redirect URI and
 * verifier.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The sign-in through the browser (authorization code with PKCE): the sign-in page answers on a loopback port
    /// of this machine, and the code it gives is exchanged for a token.
    /// </summary>
    public class OfficeWebBroker
    {
        private const string CallbackPath = "/callback-outlook/";
        private const string ClientTypeParameter = "client_type";

        private readonly Action _callback;
        private readonly CancellationToken _cancellationToken;
        private readonly string _clientID;
        private readonly string _clientSecret;
        private readonly string _scopes;
        private readonly string _clientType;
        /// <summary>
        /// Built once here, with every label text HTML-encoded so it cannot add markup to the page.
        /// </summary>
        private readonly string ClosePageResponse;

        public OfficeWebBroker(string authority, Action callback, CancellationToken cancellationToken, string clientId, string clientSecret, string scopes, string clientType, ClosePageLabel label)
        {
            // A trailing slash is ensured so that appended routes land under the authority; an
            // authority ending in /auth gives a token address ending in /auth/connect/token.
            Authority = authority.EndsWith("/") ? authority : authority + "/";
            // The port is picked once per broker, so the authorize request and the token request
            // carry the identical RedirectUri, and the path ends in a slash as HttpListener
            // prefixes require.
            RedirectUri = "http://127.0.0.1:" + GetRandomUnusedPort() + CallbackPath;
            _callback = callback;
            _cancellationToken = cancellationToken;
            _clientID = clientId;
            _clientSecret = clientSecret;
            _scopes = scopes;
            _clientType = clientType;
            ClosePageResponse = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(label.TitlePage)
                + "</title></head><body><h1>" + WebUtility.HtmlEncode(label.Title)
                + "</h1><p>" + WebUtility.HtmlEncode(label.Message) + "</p></body></html>";
        }

        public string Authority { get; }

        public string RedirectUri { get; }

        /// <summary>
        /// Opens the sign-in page in the browser, waits for its answer, shows the close page there, calls back,
        /// and exchanges the code for a token.
        /// </summary>
        public async Task<TokenResponse> SignIn()
        {
            // Code.Init runs before the verifier is read here and before AuthorizeUrl reads
            // Code.CodeChallenge; the random state is compared later in ReadCode.
            Code.Init();
            string verifier = Code.CodeVerifier;
            string state = Guid.NewGuid().ToString("N");
            string code;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(RedirectUri);
                // Listening starts before the browser is opened, so the redirect cannot arrive
                // ahead of the listener.
                listener.Start();
                // Cancelling stops the listener, which makes the pending GetContextAsync fail; the
                // filter below turns that into OperationCanceledException, while failures without
                // cancellation propagate unchanged.
                using (_cancellationToken.Register(listener.Stop))
                {
                    Process.Start(new ProcessStartInfo(AuthorizeUrl(state)) { UseShellExecute = true });
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (System.Exception) when (_cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(_cancellationToken);
                    }
                    // If ReadCode throws, no page is written, the listener is disposed, and
                    // neither the callback nor the token request runs.
                    code = ReadCode(context.Request, state);
                    byte[] page = Encoding.UTF8.GetBytes(ClosePageResponse);
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.ContentLength64 = page.Length;
                    await context.Response.OutputStream.WriteAsync(page, 0, page.Length).ConfigureAwait(false);
                    context.Response.Close();
                }
            }
            // Runs after the listener is closed and the browser has its page, before the code is
            // redeemed.
            _callback?.Invoke();
            // PostBody sends the client id and secret as form fields rather than in a Basic
            // authorization header.
            AuthorizationCodeTokenRequest request = new AuthorizationCodeTokenRequest
            {
                Address = Authority + RestApiRoutes.Token,
                ClientId = _clientID,
                ClientSecret = _clientSecret,
                ClientCredentialStyle = ClientCredentialStyle.PostBody,
                Code = code,
                RedirectUri = RedirectUri,
                CodeVerifier = verifier
            };
            return await BaseProvider.Client.RequestAuthorizationCodeTokenAsync(request, _cancellationToken).ConfigureAwait(false);
        }

        private string AuthorizeUrl(string state)
        {
            return new RequestUrl(Authority + RestApiRoutes.Authorize).CreateAuthorizeUrl(
                clientId: _clientID,
                responseType: "code",
                scope: _scopes,
                redirectUri: RedirectUri,
                state: state,
                codeChallenge: Code.CodeChallenge,
                codeChallengeMethod: "S256",
                extra: new Parameters { { ClientTypeParameter, _clientType } });
        }

        private static string ReadCode(HttpListenerRequest request, string state)
        {
            string error = request.QueryString["error"];
            if (!string.IsNullOrEmpty(error))
            {
                // An error in the answer is reported first, using error_description when present
                // and otherwise the error code itself.
                throw new AuthException(request.QueryString["error_description"] ?? error, ErrorCode.AuthenticationFailed);
            }
            string code = request.QueryString["code"];
            // A state different from the one sent, or a missing or empty code, is rejected the
            // same way.
            if (request.QueryString["state"] != state || string.IsNullOrEmpty(code))
            {
                throw new AuthException("The sign-in page gave no valid answer.", ErrorCode.AuthenticationFailed);
            }
            return code;
        }

        private static int GetRandomUnusedPort()
        {
            // Port 0 lets the operating system pick a free loopback port; stopping in finally
            // releases it for HttpListener to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}

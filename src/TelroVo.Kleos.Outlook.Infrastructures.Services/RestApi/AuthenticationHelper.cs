using System;
using System.Collections.Generic;
using System.Net.Http;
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
    /// The headers that tell the REST API who calls, and the access token of the signed-in user.
    /// </summary>
    public static class AuthenticationHelper
    {
        public const string LoginStateKey = "ILoginViewModel";
        public const string ContextHeader = "WKContext";
        public const string AuthorizationHeader = "Authorization";
        public const string ClientId = "kleos.outlook.addin";
        public const string ClientSecret = null;
        public const string Scopes = "openid profile offline_access kleos.api";

        // A token this close to its expiry is refreshed rather than used.
        private static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Sets the context header on the given headers (a new set when null) and returns them.
        /// </summary>
        public static IDictionary<string, string> GetHeadersContext(IDictionary<string, string> headers, WkContext context)
        {
            if (headers == null)
            {
                headers = new Dictionary<string, string>();
            }
            headers[ContextHeader] = JsonSerializer.Serialize(new
            {
                context.SessionID,
                context.Site,
                context.UserName,
                context.ContextId,
                context.ClientType
            });
            return headers;
        }

        /// <summary>
        /// The access token of the signed-in user, refreshed at the token endpoint when it has expired.
        /// With no token kept for the user the operation is cancelled: the user has to sign in.
        /// </summary>
        public static async Task<string> GetToken(HttpClient client, IStatePersister statePersister, string tokenEndpoint, CancellationToken cancellationToken)
        {
            WkContext user = statePersister.Load<LoginPersisterState>(LoginStateKey)?.User;
            if (user == null)
            {
                throw new AuthException("No user is signed in.", ErrorCode.UserIsNotLogged);
            }
            TokenDataStore tokenDataStore = new TokenDataStore(statePersister);
            string key = TokenKey(user);
            TokenInfoResult token = tokenDataStore.GetToken<TokenInfoResult>(key);
            if (token == null)
            {
                throw new OperationCanceledException();
            }
            if (IsValid(token))
            {
                return token.access_token;
            }
            try
            {
                RefreshTokenRequest request = new RefreshTokenRequest
                {
                    Address = tokenEndpoint,
                    ClientId = ClientId,
                    ClientSecret = ClientSecret,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    RefreshToken = token.refresh_token
                };
                foreach (KeyValuePair<string, string> header in GetHeadersContext(null, user))
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                cancellationToken.ThrowIfCancellationRequested();
                TokenResponse response = await (client ?? BaseProvider.Client).RequestRefreshTokenAsync(request, cancellationToken).ConfigureAwait(false);
                if (response.IsError)
                {
                    throw new AuthException(response.Error, ErrorCode.UserIsNotLogged);
                }
                TokenInfoResult refreshed = ToTokenInfo(response);
                tokenDataStore.StoreToken(refreshed, key);
                return refreshed.access_token;
            }
            catch (AuthException ex) when (ex.ErrorCode == ErrorCode.UserIsNotLogged)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new AuthException("The session could not be renewed: " + ex.Message, ErrorCode.UserIsNotLogged, ex);
            }
        }

        /// <summary>
        /// The user of the law firm in the given country (site "firm.cc"), as the desktop add-in signs in.
        /// </summary>
        public static WkContext UserContext(string username, string lawfirm, string countryCode)
        {
            return new WkContext { UserName = username, Site = lawfirm + "." + countryCode, ClientType = ClientType.OutlookDesktop };
        }

        /// <summary>
        /// The key the user's token is kept under.
        /// </summary>
        public static string TokenKey(WkContext user)
        {
            return user.UserName + "@" + user.Site;
        }

        public static bool IsValid(TokenInfoResult token)
        {
            return token != null
                && !string.IsNullOrEmpty(token.access_token)
                && token.expires_in > DateTimeOffset.Now.Add(ExpiryMargin).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// The token as it is kept, with its lifetime turned into the moment it expires.
        /// </summary>
        public static TokenInfoResult ToTokenInfo(TokenResponse response)
        {
            return new TokenInfoResult
            {
                access_token = response.AccessToken,
                refresh_token = response.RefreshToken,
                token_type = response.TokenType,
                id_token = response.IdentityToken,
                expires_in = DateTimeOffset.Now.AddSeconds(response.ExpiresIn).ToUnixTimeMilliseconds()
            };
        }
    }
}

/*
 * Carries out the REST services' HTTP calls as the signed-in user. Each call takes the user from
 * the persisted login state, resolves the URL, and builds headers holding the context and a bearer
 * token, which GetToken refreshes when needed. The call then runs under a retry policy for lost
 * connections. GET answers can be cached in MemoryCache.Default under a key made of the user and
 * the URL, and are recorded in _keys with the calling method's name as the group, so they can be
 * dropped by group or all at once. Failures other than InfrastracturesException and cancellations
 * are wrapped in InfrastracturesException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The base of the REST services: calls made as the signed-in user (bearer token and context header),
    /// GET answers cached by group, lost connections retried, and failures turned into the project's exceptions.
    /// </summary>
    public abstract class BaseAuthenticationService : ICacheAbleService
    {
        /// <summary>
        /// The expiry is absolute: an entry is dropped fifteen minutes after it is set, however
        /// often it is read.
        /// </summary>
        private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(15);

        /// <summary>
        /// One policy is shared by every service instance and handles only
        /// InternetConnectionException. It retries twice, after waiting attempt seconds each time,
        /// 1 s and then 2 s, so a call gets at most three tries. Any other exception passes through
        /// at once, and a third connection failure is rethrown.
        /// </summary>
        private static readonly AsyncPolicy RetryPolicy = Policy
            .Handle<InternetConnectionException>()
            .WaitAndRetryAsync(2, attempt => TimeSpan.FromSeconds(attempt));

        /// <summary>
        /// Lists what this instance has cached, with its group. An entry that expires from the
        /// cache stays listed until its group is dropped or Invalidate runs.
        /// </summary>
        private readonly List<CacheAccessoKeyStorage> _keys = new List<CacheAccessoKeyStorage>();

        protected BaseAuthenticationService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
        {
            StatePersister = statePersister;
            UriEnvironment = restUriEnvironment;
        }

        /// <summary>
        /// Returns the live list, so callers see later additions and removals.
        /// </summary>
        public IEnumerable<CacheAccessoKeyStorage> Keys
        {
            get { return _keys; }
        }

        protected IStatePersister StatePersister { get; }

        protected IRestUriEnvironment UriEnvironment { get; }

        /// <summary>
        /// The group is the member name of the method that cached the answer, for example
        /// "GetTaskTypes", and must match exactly, including case.
        /// </summary>
        public void RemoveEntryFromChache(string groupName)
        {
            // The matches are copied first, because removing from _keys while enumerating it would
            // throw.
            foreach (CacheAccessoKeyStorage key in _keys.Where(k => k.GroupName == groupName).ToList())
            {
                MemoryCache.Default.Remove(key.Patameters);
                _keys.Remove(key);
            }
        }

        /// <summary>
        /// Removes every entry of MemoryCache.Default, including those cached by other service
        /// instances, whose own key lists still name them.
        /// </summary>
        public void Invalidate()
        {
            // The keys are collected first and removed afterwards, so the cache is not changed
            // while it is being enumerated.
            foreach (string key in MemoryCache.Default.Select(entry => entry.Key).ToList())
            {
                MemoryCache.Default.Remove(key);
            }
            _keys.Clear();
        }

        /// <summary>
        /// The signed-in user; fails when there is none.
        /// </summary>
        protected WkContext CurrentUser()
        {
            // The same persisted login state, under the key "ILoginViewModel", is what GetToken
            // reads to find the token's owner.
            WkContext user = StatePersister.Load<LoginPersisterState>(AuthenticationHelper.LoginStateKey)?.User;
            if (user == null)
            {
                throw new AuthException("No user is signed in.", ErrorCode.UserIsNotLogged);
            }
            return user;
        }

        /// <summary>
        /// GET of a path of the REST API (or of an absolute URI); with useCache the answer is kept under the
        /// caller's group until that group is dropped.
        /// </summary>
        protected async Task<T> GetAsync<T>(string path, CancellationToken cancellationToken, IDictionary<string, string> headers = null, bool useCache = false, [CallerMemberName] string cacheGroup = null)
        {
            try
            {
                WkContext user = CurrentUser();
                string url = await UrlOf(user, path, cancellationToken).ConfigureAwait(false);
                string cacheKey = AuthenticationHelper.TokenKey(user) + "|" + url;
                // A hit returns before any token is fetched or refreshed. Since the test uses "is
                // T", a stored value of another type counts as a miss.
                if (useCache && MemoryCache.Default.Get(cacheKey) is T cached)
                {
                    return cached;
                }
                IDictionary<string, string> sent = await AuthorizedHeaders(user, headers, cancellationToken).ConfigureAwait(false);
                // This is the last cancellation check before the request is sent.
                cancellationToken.ThrowIfCancellationRequested();
                // The Context carries the cache group as the policy's operation key; each retry
                // sends the same URL and headers again.
                T result = await ExecuteAsync(_ => BaseProvider.GetAsyncRequest<T>(BaseProvider.Client, url, cancellationToken, sent), new Context(cacheGroup)).ConfigureAwait(false);
                // A null answer is not cached, so it is fetched again on the next call.
                if (useCache && result != null)
                {
                    // Set replaces any entry under the same key. Each store adds a record to
                    // _keys, even when the key is already listed.
                    MemoryCache.Default.Set(cacheKey, result, DateTimeOffset.Now.Add(CacheDuration));
                    _keys.Add(new CacheAccessoKeyStorage(cacheGroup, cacheKey));
                }
                return result;
            }
            catch (System.Exception ex)
            {
                // InfrastracturesException and cancellations come back unchanged and are rethrown
                // with "throw;", which keeps their stack; anything else is thrown wrapped.
                System.Exception mapped = ManageApiException(ex);
                if (ReferenceEquals(mapped, ex))
                {
                    throw;
                }
                throw mapped;
            }
        }

        /// <summary>
        /// GET of a file's content; the caller disposes the stream.
        /// </summary>
        protected async Task<Stream> GetStreamAsync(string path, CancellationToken cancellationToken, IDictionary<string, string> headers = null, [CallerMemberName] string callerName = null)
        {
            try
            {
                WkContext user = CurrentUser();
                string url = await UrlOf(user, path, cancellationToken).ConfigureAwait(false);
                IDictionary<string, string> sent = await AuthorizedHeaders(user, headers, cancellationToken).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                // The stream is not cached, and a lost connection retries the whole download.
                return await ExecuteAsync(_ => BaseProvider.GetAsyncStreamRequest(BaseProvider.Client, url, cancellationToken, sent), new Context(callerName)).ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                System.Exception mapped = ManageApiException(ex);
                if (ReferenceEquals(mapped, ex))
                {
                    throw;
                }
                throw mapped;
            }
        }

        /// <summary>
        /// POST of data as JSON; the answer is read as T.
        /// </summary>
        protected async Task<T> PostAsync<T>(string path, object data, CancellationToken cancellationToken, IDictionary<string, string> headers = null, [CallerMemberName] string callerName = null)
        {
            try
            {
                WkContext user = CurrentUser();
                string url = await UrlOf(user, path, cancellationToken).ConfigureAwait(false);
                IDictionary<string, string> sent = await AuthorizedHeaders(user, headers, cancellationToken).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                // A POST that fails with InternetConnectionException is sent again, up to three
                // tries in all.
                return await ExecuteAsync(_ => BaseProvider.PostAsync<T>(BaseProvider.Client, url, data, cancellationToken, sent), new Context(callerName)).ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                System.Exception mapped = ManageApiException(ex);
                if (ReferenceEquals(mapped, ex))
                {
                    throw;
                }
                throw mapped;
            }
        }

        /// <summary>
        /// POST of data as JSON whose answer is a <see cref="WKResponse{T}"/>; returns its content.
        /// </summary>
        protected async Task<T> PostWKAsync<T>(string path, object data, CancellationToken cancellationToken, IDictionary<string, string> headers = null, [CallerMemberName] string callerName = null)
        {
            // callerName is passed on explicitly so the policy context names the original caller
            // and not PostWKAsync.
            WKResponse<T> response = await PostAsync<WKResponse<T>>(path, data, cancellationToken, headers, callerName).ConfigureAwait(false);
            // ContentOf runs outside PostAsync's catch, so its WKResponseException reaches the
            // caller without wrapping.
            return ContentOf(response);
        }

        /// <summary>
        /// Upload of a file with its description. It is not retried: the upload consumes the local file.
        /// </summary>
        protected async Task<TResult> PostFileAsync<TResult, TMeta>(string path, string filePath, TMeta metadata, CancellationToken cancellationToken, IDictionary<string, string> headers = null, long maxFileSize = BaseProvider.DefaultMaxFileSize)
        {
            try
            {
                WkContext user = CurrentUser();
                string url = await UrlOf(user, path, cancellationToken).ConfigureAwait(false);
                IDictionary<string, string> sent = await AuthorizedHeaders(user, headers, cancellationToken).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                // This call bypasses ExecuteAsync, so an upload failure is never retried.
                return await BaseProvider.PostFileAsync<TResult, TMeta>(BaseProvider.Client, url, filePath, metadata, cancellationToken, maxFileSize, sent).ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                System.Exception mapped = ManageApiException(ex);
                if (ReferenceEquals(mapped, ex))
                {
                    throw;
                }
                throw mapped;
            }
        }

        /// <summary>
        /// Runs a call under the services' policy (a lost connection is tried again).
        /// </summary>
        protected Task<T> ExecuteAsync<T>(Func<Context, Task<T>> action, Context context)
        {
            // The context is handed to the policy and on to the action; the action here ignores
            // it.
            return RetryPolicy.ExecuteAsync(action, context);
        }

        /// <summary>
        /// Runs a call whose answer is a <see cref="WKResponse{T}"/> and returns its content.
        /// </summary>
        protected async Task<T> ExecuteResponseAsync<T>(Func<Context, Task<WKResponse<T>>> action, Context context)
        {
            // Connection failures are retried first; the WKResponse is unwrapped only once a call
            // has succeeded.
            WKResponse<T> response = await ExecuteAsync(action, context).ConfigureAwait(false);
            return ContentOf(response);
        }

        /// <summary>
        /// The exception a failed call surfaces as: authentication failures, cancellations and the project's own
        /// exceptions as they are, anything else wrapped.
        /// </summary>
        protected System.Exception ManageApiException(System.Exception exception)
        {
            // The "is" tests also cover subclasses, such as TaskCanceledException, which is an
            // OperationCanceledException.
            if (exception is InfrastracturesException || exception is OperationCanceledException)
            {
                return exception;
            }
            // The wrapper keeps the original message and holds the original exception as
            // InnerException.
            return new InfrastracturesException(exception.Message, exception);
        }

        /// <summary>
        /// The content of a successful answer; a failed one throws with the server's message and code.
        /// </summary>
        protected static T ContentOf<T>(WKResponse<T> response)
        {
            // A null response, as when the body deserializes to nothing, is treated as a failure.
            if (response == null)
            {
                throw new WKResponseException("The server gave no answer.");
            }
            if (!response.IsSuccess)
            {
                // The server's ErrorCode travels on the exception, so callers can tell server
                // failures apart.
                throw new WKResponseException(response.ErrorMessage) { ErrorCode = response.ErrorCode };
            }
            return response.Content;
        }

        private async Task<string> UrlOf(WkContext user, string path, CancellationToken cancellationToken)
        {
            Uri absolute;
            // An absolute http or https address is used unchanged, which is how AttachmentsService
            // reaches the Office add-in service. The scheme check keeps a path that parses as an
            // absolute URI of another scheme, such as file, from being sent as it is.
            if (Uri.TryCreate(path, UriKind.Absolute, out absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
            {
                return path;
            }
            // A relative path is combined with the user's REST base address.
            string restBaseUri = await UriEnvironment.RestBaseUri(user, cancellationToken).ConfigureAwait(false);
            return RestApiRoutes.Combine(restBaseUri, path);
        }

        private async Task<IDictionary<string, string>> AuthorizedHeaders(WkContext user, IDictionary<string, string> headers, CancellationToken cancellationToken)
        {
            // The token endpoint is the user's authentication base address followed by the Token
            // route.
            string authority = await UriEnvironment.AuthenticationBaseUri(user, cancellationToken).ConfigureAwait(false);
            // A null client makes GetToken use BaseProvider.Client. The token is refreshed when it
            // expires within a minute, and GetToken throws OperationCanceledException when no
            // token is kept for the user; that exception is rethrown unwrapped.
            string token = await AuthenticationHelper.GetToken(null, StatePersister, authority + RestApiRoutes.Token, cancellationToken).ConfigureAwait(false);
            // The caller's headers are copied, because GetHeadersContext writes into the
            // dictionary it is given and would otherwise change the caller's own.
            IDictionary<string, string> sent = AuthenticationHelper.GetHeadersContext(headers == null ? null : new Dictionary<string, string>(headers), user);
            // This replaces any Authorization entry under the same key that the caller supplied.
            sent[AuthenticationHelper.AuthorizationHeader] = "Bearer " + token;
            return sent;
        }
    }
}

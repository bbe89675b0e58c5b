/*
 * Sends GET requests, JSON or form POSTs and multipart uploads over an HttpClient the caller
 * passes, and turns failures into the add-in's own exceptions. Every request method builds an
 * HttpRequestMessage and goes through the private SendAsync. For a transport HttpRequestException,
 * SendAsync throws an InternetConnectionException or rethrows the original. For a non-success
 * status, it reads the body and throws what ManageException(response) builds. Successful bodies
 * are read whole and deserialized with the shared case-insensitive JsonOptions, and an empty body
 * gives default(T); only GetAsyncStreamRequest hands the body back unread. Besides the shared
 * Client and JsonOptions, the class keeps no state.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The HTTP calls to the REST API, over a given client, and the mapping of their failures.
    /// </summary>
    public static class BaseProvider
    {
        /// <summary>
        /// PostAsync looks this key up to choose form encoding, and SendAsync&lt;T&gt; leaves it
        /// out of the copied headers, since the content object already sets its own type.
        /// </summary>
        public const string ContentTypeHeader = "Content-Type";
        public const string FormContentType = "application/x-www-form-urlencoded";
        public const string JsonContentType = "application/json";
        /// <summary>
        /// 30 MiB, which is 31,457,280 bytes; UploadAsync refuses only a file strictly larger, so a
        /// file of exactly this size is sent.
        /// </summary>
        public const long DefaultMaxFileSize = 30L * 1024 * 1024;

        /// <summary>
        /// The one client the add-in's calls share.
        /// </summary>
        public static HttpClient Client { get; } = new HttpClient();

        /// <summary>
        /// Case-insensitive binding lets a JSON field such as errorMessage fill ErrorMessage; every
        /// serialization and deserialization here uses these options, including the error body read
        /// in ManageException.
        /// </summary>
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Reads the whole body and deserializes it into T; the response is disposed once the text
        /// is read, and an empty body gives default(T), which is null for a reference type.
        /// </summary>
        public static async Task<T> GetAsyncRequest<T>(HttpClient client, string url, CancellationToken cancellationToken, IDictionary<string, string> headers)
        {
            using (HttpResponseMessage response = await GetAsync(client, url, cancellationToken, headers, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false))
            {
                return Deserialize<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        /// <summary>
        /// The body of the answer as a stream; the caller disposes it.
        /// </summary>
        public static async Task<Stream> GetAsyncStreamRequest(HttpClient client, string url, CancellationToken cancellationToken, IDictionary<string, string> headers)
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the body comes off the
            // network as the caller reads the stream; a failed status has already thrown inside
            // SendAsync by this point.
            HttpResponseMessage response = await GetAsync(client, url, cancellationToken, headers, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the body as JSON, or as a form when the Content-Type header asks for one.
        /// </summary>
        public static async Task<T> PostAsync<T>(HttpClient client, string url, object body, CancellationToken cancellationToken, IDictionary<string, string> headers)
        {
            // Only the exact form value under the exact key Content-Type selects form encoding;
            // with no headers, no such key or any other value, the body goes as UTF-8 JSON.
            string contentType = null;
            headers?.TryGetValue(ContentTypeHeader, out contentType);
            // A null from ProviderHelper.ToKeyValue becomes an empty form, so
            // FormUrlEncodedContent never receives null.
            HttpContent content = contentType == FormContentType
                ? (HttpContent)new FormUrlEncodedContent(ProviderHelper.ToKeyValue(body) ?? new Dictionary<string, string>())
                : new StringContent(JsonSerializer.Serialize(body, JsonOptions), Encoding.UTF8, JsonContentType);
            return await SendAsync<T>(client, url, content, cancellationToken, headers).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads a file with its description, then deletes the local file, also when it is refused.
        /// </summary>
        public static Task<TResult> PostFileAsync<TResult, TMeta>(HttpClient client, string url, string filePath, TMeta metadata, CancellationToken cancellationToken, long maxFileSize = DefaultMaxFileSize, IDictionary<string, string> headers = null)
        {
            // The metadata travels as a JSON part, serialized with the same options as request
            // bodies.
            StringContent metadataContent = new StringContent(JsonSerializer.Serialize(metadata, JsonOptions), Encoding.UTF8, JsonContentType);
            return UploadAsync<TResult>(client, url, filePath, metadataContent, cancellationToken, maxFileSize, headers);
        }

        /// <summary>
        /// The same upload with the file part only, and no metadata part.
        /// </summary>
        public static Task<TResult> PostFileAsync<TResult>(HttpClient client, string url, string filePath, CancellationToken cancellationToken, long maxFileSize = DefaultMaxFileSize, IDictionary<string, string> headers = null)
        {
            return UploadAsync<TResult>(client, url, filePath, null, cancellationToken, maxFileSize, headers);
        }

        /// <summary>
        /// The exception that stands for a failed answer: 401 and 403 are authentication failures, the rest
        /// carries the server's message and code.
        /// </summary>
        public static async Task<System.Exception> ManageException(HttpResponseMessage response)
        {
            // The body is read here, before SendAsync disposes the response; a response without
            // content gives null, and TryDeserialize then also gives null.
            string body = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // A body that is not JSON of this shape gives null instead of an exception, so the
            // status still maps to an exception.
            WKResponse<object> error = TryDeserialize<WKResponse<object>>(body);
            // The message is the server's ErrorMessage, else the raw body, else the reason phrase.
            // For example, a 500 with the plain-text body Boom fails to parse, so error is null
            // and the message is Boom.
            string message = !string.IsNullOrEmpty(error?.ErrorMessage)
                ? error.ErrorMessage
                : string.IsNullOrEmpty(body) ? response.ReasonPhrase : body;
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return new AuthException(message, ErrorCode.AuthenticationFailed);
                case HttpStatusCode.Forbidden:
                    return new AuthException(message, ErrorCode.AccessDeniedTrusted);
                default:
                    // Every other failing status, 404 for instance, carries the server's ErrorCode
                    // when it is non-zero, else the numeric status: a 404 whose body has errorCode
                    // 0 gets 404.
                    return new WKResponseException(message)
                    {
                        ErrorCode = error != null && error.ErrorCode != 0 ? error.ErrorCode : (int)response.StatusCode
                    };
            }
        }

        /// <summary>
        /// Throws the exception that stands for a failed call: a lost connection becomes an
        /// <see cref="InternetConnectionException"/>, anything else is thrown again as it is.
        /// </summary>
        public static void ManageException(System.Exception exception)
        {
            // An HttpRequestException wrapping a WebException is taken as a lost connection; the
            // original is kept as the inner exception.
            if (exception is HttpRequestException && exception.InnerException is WebException)
            {
                throw new InternetConnectionException(exception.Message, exception);
            }
            // Any other exception is rethrown with its original stack trace, so this method never
            // returns normally.
            ExceptionDispatchInfo.Capture(exception).Throw();
        }

        /// <summary>
        /// Every header goes on the request itself; TryAddWithoutValidation drops, without error,
        /// any header the request collection does not accept, such as a content header.
        /// </summary>
        private static async Task<HttpResponseMessage> GetAsync(HttpClient client, string url, CancellationToken cancellationToken, IDictionary<string, string> headers, HttpCompletionOption completion)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return await SendAsync(client, request, completion, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts content built by the caller and deserializes the buffered answer into T; the
        /// response is disposed after its text is read.
        /// </summary>
        private static async Task<T> SendAsync<T>(HttpClient client, string url, HttpContent content, CancellationToken cancellationToken, IDictionary<string, string> headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    // Custom headers travel with the content; those that content does not take (Authorization) go on the request.
                    if (header.Key != ContentTypeHeader && !content.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        // Request headers are used only when the content collection refuses the
                        // header.
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }
            using (HttpResponseMessage response = await SendAsync(client, request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
            {
                return Deserialize<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Checks the size, reads the whole file into memory and posts it as multipart form data;
        /// the finally below removes the local file whatever the outcome.
        /// </summary>
        private static async Task<TResult> UploadAsync<TResult>(HttpClient client, string url, string filePath, HttpContent metadata, CancellationToken cancellationToken, long maxFileSize, IDictionary<string, string> headers)
        {
            try
            {
                FileInfo file = new FileInfo(filePath);
                // FileInfo.Length throws FileNotFoundException for a missing path; that failure
                // also passes through the finally, where nothing is deleted.
                if (file.Length > maxFileSize)
                {
                    throw new StoreFailedException(string.Format("The file {0} is larger than {1} bytes.", file.Name, maxFileSize));
                }
                // The whole file is held in memory, up to maxFileSize bytes.
                ByteArrayContent fileContent = new ByteArrayContent(File.ReadAllBytes(filePath));
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                MultipartFormDataContent content = new MultipartFormDataContent();
                if (metadata != null)
                {
                    // When present, the metadata part comes before the file part; the parts are
                    // named metadata and file, and the file part carries the local file name.
                    content.Add(metadata, "metadata");
                }
                content.Add(fileContent, "file", file.Name);
                return await SendAsync<TResult>(client, url, content, cancellationToken, headers).ConfigureAwait(false);
            }
            finally
            {
                // Runs after a successful post as well as after any exception, a failed request or
                // a cancellation included.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// The single point where requests are sent: transport errors are remapped, a non-success
        /// status becomes an exception, and a success response is returned undisposed for the
        /// caller to own.
        /// </summary>
        private static async Task<HttpResponseMessage> SendAsync(HttpClient client, HttpRequestMessage request, HttpCompletionOption completion, CancellationToken cancellationToken)
        {
            HttpResponseMessage response;
            try
            {
                response = await client.SendAsync(request, completion, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                ManageException(ex);
                throw;
            }
            // IsSuccessStatusCode holds only for 200 to 299; any other status disposes the
            // response once its body has been read for the error.
            if (!response.IsSuccessStatusCode)
            {
                using (response)
                {
                    throw await ManageException(response).ConfigureAwait(false);
                }
            }
            return response;
        }

        /// <summary>
        /// Null or empty text gives default(T), which is null, 0 or false depending on T; malformed
        /// JSON throws JsonException.
        /// </summary>
        private static T Deserialize<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonSerializer.Deserialize<T>(json, JsonOptions);
        }

        /// <summary>
        /// Only JsonException is swallowed; any other exception from the deserializer still
        /// propagates.
        /// </summary>
        private static T TryDeserialize<T>(string json) where T : class
        {
            try
            {
                return Deserialize<T>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}

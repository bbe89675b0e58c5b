/*
 * Exercises the static BaseProvider request helpers against an in-process HttpMessageHandler, so
 * no network is touched. Each test builds an HttpClient over FakeHttpMessageHandler. Its factory
 * returns a canned response, and the handler records the last request, its body text and its
 * content headers for later assertions. Async calls are blocked on with GetAwaiter().GetResult()
 * so the tests stay synchronous. JsonResponse builds the canned JSON replies, and SingleValue
 * checks that a header carries exactly one value.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi;
using System.IO;
using System.Text;

namespace AddIn_Test_Project.Tests.RestApiServices
{
    [TestClass]
    public class BaseProviderFakeHttpTests
    {
        [TestMethod]
        public void GetAsyncRequest_WithFakeSuccessResponse_DeserializesAndAddsHeaders()
        {
            // The factory ignores the request and returns the same OK body for every call, which
            // is expected to deserialize into a successful response carrying "ok".
            var handler = new FakeHttpMessageHandler(request => JsonResponse(HttpStatusCode.OK, "{\"IsSuccess\":true,\"Content\":\"ok\"}"));
            var client = new HttpClient(handler);

            var result = BaseProvider.GetAsyncRequest<WKResponse<string>>(
                client,
                "https://example.invalid/api/value",
                CancellationToken.None,
                new Dictionary<string, string> { ["X-Test"] = "yes" }).GetAwaiter().GetResult();

            Assert.IsTrue(result.IsSuccess);
            Assert.AreEqual("ok", result.Content);
            // The custom header is expected on the request headers themselves; SingleValue fails
            // the test if it is missing or repeated.
            Assert.AreEqual("yes", handler.LastRequest.Headers.GetValues("X-Test").SingleValue());
        }

        [TestMethod]
        public void PostAsync_WithFakeJsonAndFormResponses_DeserializesBothContentTypes()
        {
            // One handler and client serve both posts below, so LastContent and LastContentHeaders
            // are overwritten by the second request before its asserts run.
            var handler = new FakeHttpMessageHandler(request => JsonResponse(HttpStatusCode.OK, "{\"IsSuccess\":true,\"Content\":\"posted\"}"));
            var client = new HttpClient(handler);

            var jsonResult = BaseProvider.PostAsync<WKResponse<string>>(
                client,
                "https://example.invalid/api/post",
                new { Name = "json" },
                CancellationToken.None,
                new Dictionary<string, string>
                {
                    ["Content-Type"] = "application/json",
                    ["X-Trace"] = "json"
                }).GetAwaiter().GetResult();

            Assert.AreEqual("posted", jsonResult.Content);
            // The JSON body is checked as raw text, so the serialized property must appear with no
            // whitespace around the colon.
            StringAssert.Contains(handler.LastContent, "\"Name\":\"json\"");
            // Here the extra header is looked for among the content headers rather than the
            // request headers.
            StringAssert.Contains(handler.LastContentHeaders, "X-Trace");

            // The form-encoded case passes two properties; the expected body contains pairs such
            // as Name=form and Count=3, with the integer rendered as text.
            var formResult = BaseProvider.PostAsync<WKResponse<string>>(
                client,
                "https://example.invalid/api/post",
                new { Name = "form", Count = 3 },
                CancellationToken.None,
                new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" }).GetAwaiter().GetResult();

            Assert.AreEqual("posted", formResult.Content);
            StringAssert.Contains(handler.LastContent, "Name=form");
            StringAssert.Contains(handler.LastContent, "Count=3");
        }

        [TestMethod]
        public void PostFileAsync_WithFakeResponse_SendsFileMetadataHeadersAndDeletesFile()
        {
            // A Guid in "N" format gives 32 hex digits with no hyphens, so each run writes its own
            // temporary file.
            var filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            // "payload" is seven characters, within the maxFileSize of 100 used below.
            File.WriteAllText(filePath, "payload");
            var handler = new FakeHttpMessageHandler(request => JsonResponse(HttpStatusCode.OK, "{\"IsSuccess\":true,\"Content\":\"stored\"}"));
            var client = new HttpClient(handler);

            var result = BaseProvider.PostFileAsync<WKResponse<string>, object>(
                client,
                "https://example.invalid/api/file",
                filePath,
                new { DocumentId = 7 },
                CancellationToken.None,
                maxFileSize: 100,
                headers: new Dictionary<string, string> { ["X-File"] = "yes" }).GetAwaiter().GetResult();

            Assert.AreEqual("stored", result.Content);
            // The file must be gone after a successful upload, so the provider is expected to
            // remove it once sent.
            Assert.IsFalse(File.Exists(filePath));
            // The metadata object is expected to travel in the request body, so its property name
            // shows up in the captured text.
            StringAssert.Contains(handler.LastContent, "DocumentId");
            Assert.IsTrue(handler.LastContentHeaders.Contains("X-File"));
        }

        [TestMethod]
        public void PostFileAsync_WhenFileExceedsLimit_ThrowsStoreFailedAndDeletesFile()
        {
            var filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(filePath, "payload");
            // The response body here does not matter; the test only cares about the size limit.
            var client = new HttpClient(new FakeHttpMessageHandler(request => JsonResponse(HttpStatusCode.OK, "{}")));

            // This overload takes a single type argument and no metadata object; with maxFileSize
            // 1 the seven-character file is expected to raise StoreFailedException.
            Assert.ThrowsException<TelroVo.Kleos.Outlook.Infrastractures.Exception.StoreFailedException>(() => BaseProvider.PostFileAsync<WKResponse<string>>(
                client,
                "https://example.invalid/api/file",
                filePath,
                CancellationToken.None,
                maxFileSize: 1,
                headers: new Dictionary<string, string>()).GetAwaiter().GetResult());

            // Even when the upload is refused, the file must still be deleted.
            Assert.IsFalse(File.Exists(filePath));
        }

        [TestMethod]
        public void GetAsyncStreamRequest_WithFakeStreamContent_ReturnsResponseStream()
        {
            // Stream content instead of JSON lets the test read the raw body back through the
            // returned stream.
            var handler = new FakeHttpMessageHandler(request => new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes("stream")))
            });
            var client = new HttpClient(handler);

            // Disposing the stream and reader ends the response body; the recorded request stays
            // available afterwards for the header check.
            using (var stream = BaseProvider.GetAsyncStreamRequest(
                client,
                "https://example.invalid/api/stream",
                CancellationToken.None,
                new Dictionary<string, string> { ["X-Stream"] = "yes" }).GetAwaiter().GetResult())
            using (var reader = new StreamReader(stream))
            {
                Assert.AreEqual("stream", reader.ReadToEnd());
            }

            Assert.AreEqual("yes", handler.LastRequest.Headers.GetValues("X-Stream").SingleValue());
        }

        [TestMethod]
        public void ManageException_WithFakeResponses_MapsKnownStatuses()
        {
            var authResponse = JsonResponse(HttpStatusCode.Unauthorized, "{\"ErrorMessage\":\"auth failed\",\"ErrorCode\":401}");
            var forbiddenResponse = JsonResponse(HttpStatusCode.Forbidden, "{\"ErrorMessage\":\"forbidden\",\"ErrorCode\":403}");
            // A 500 whose body is not JSON checks that an unparseable error body still yields an
            // exception object.
            var unknownResponse = JsonResponse(HttpStatusCode.InternalServerError, "not-json");

            // This overload returns the exception rather than throwing it; each as cast yields
            // null on a different type, so the IsNotNull checks below also check the type.
            var authException = BaseProvider.ManageException(authResponse).GetAwaiter().GetResult() as AuthException;
            var forbiddenException = BaseProvider.ManageException(forbiddenResponse).GetAwaiter().GetResult() as AuthException;
            var unknownException = BaseProvider.ManageException(unknownResponse).GetAwaiter().GetResult() as InfrastracturesException;

            Assert.IsNotNull(authException);
            Assert.AreEqual(ErrorCode.AuthenticationFailed, authException.ErrorCode);
            Assert.IsNotNull(forbiddenException);
            // 403 is expected to map to the same exception class as 401 but with a different error
            // code.
            Assert.AreEqual(ErrorCode.AccessDeniedTrusted, forbiddenException.ErrorCode);
            Assert.IsNotNull(unknownException);
        }

        [TestMethod]
        public void ManageException_WithFakeNetworkException_MapsToInternetConnectionException()
        {
            // An HttpRequestException wrapping a WebException stands for a failed connection.
            var networkException = new HttpRequestException("network", new System.Net.WebException());

            // This overload throws instead of returning, and the lambda does not await anything,
            // so the exception must surface during the call itself.
            Assert.ThrowsException<InternetConnectionException>(() => BaseProvider.ManageException(networkException));

            var exception = new InvalidOperationException("plain");
            var managed = Assert.ThrowsException<InvalidOperationException>(() => BaseProvider.ManageException(exception));
            // AreSame checks that an unrecognised exception is rethrown as the very same instance,
            // not wrapped.
            Assert.AreSame(exception, managed);
        }

        /// <summary>
        /// Builds a response with a UTF-8 JSON body and the given status, used for both success and
        /// error cases.
        /// </summary>
        private static HttpResponseMessage JsonResponse(HttpStatusCode statusCode, string json)
        {
            return new HttpResponseMessage(statusCode)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
        }

        /// <summary>
        /// Records the last request passed through and answers with whatever the factory builds
        /// from it.
        /// </summary>
        private sealed class FakeHttpMessageHandler : HttpMessageHandler
        {
            /// <summary>
            /// Called once per request; the factories in these tests ignore the request argument.
            /// </summary>
            private readonly Func<HttpRequestMessage, HttpResponseMessage> _responseFactory;

            public FakeHttpMessageHandler(Func<HttpRequestMessage, HttpResponseMessage> responseFactory)
            {
                _responseFactory = responseFactory;
            }

            public HttpRequestMessage LastRequest { get; private set; }

            /// <summary>
            /// Keeps the previous value when a request has no body, since both content fields are
            /// only set when content is present.
            /// </summary>
            public string LastContent { get; private set; }

            public string LastContentHeaders { get; private set; }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                LastRequest = request;
                if (request.Content != null)
                {
                    // The body is read to text inside SendAsync, while the request is still live,
                    // so assertions can inspect it after the call returns.
                    LastContent = request.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    LastContentHeaders = request.Content.Headers.ToString();
                }

                // The response is produced synchronously and wrapped in an already completed task.
                return Task.FromResult(_responseFactory(request));
            }
        }
    }

    internal static class HeaderValuesTestExtensions
    {
        /// <summary>
        /// Returns the only element, failing the test on an empty sequence or on a second element;
        /// for instance ["yes"] yields "yes".
        /// </summary>
        public static string SingleValue(this IEnumerable<string> values)
        {
            using (var enumerator = values.GetEnumerator())
            {
                Assert.IsTrue(enumerator.MoveNext());
                var value = enumerator.Current;
                Assert.IsFalse(enumerator.MoveNext());
                return value;
            }
        }
    }
}

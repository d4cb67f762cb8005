/*
 * Wraps HttpClient for blocking GET requests that do not follow redirects, so a 3xx answer and its
 * Location header reach the caller. Get waits for the request and folds the outcome into a
 * Response. It then hands that Response to the callback on the calling thread; exceptions from the
 * request become error responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace TalsaVikParser {
    /// <summary>
    /// A blocking HTTP client that does not follow redirects and gives the response headers, which WWW hides:
    /// HTTPClient.ResolveUrl reads the Location of a deep link with it.
    /// </summary>
    public class PSWebClient : IDisposable {
        private readonly HttpClient client;

        public PSWebClient (float timeout) {
            // The timeout is in seconds. With AllowAutoRedirect off, a 3xx response is the final
            // result.
            client = new HttpClient (new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds (timeout) };
        }

        public void Get (string url, Action<Response> onFinished) {
            Response response;
            try {
                using (HttpResponseMessage message = client.GetAsync (url).GetAwaiter ().GetResult ()) {
                    // Response and content headers are merged into one map, with repeated values
                    // joined by commas. A name found in both collections makes ToDictionary throw,
                    // and the catch turns that into an error response.
                    var headers = message.Headers.Concat (message.Content.Headers).ToDictionary (h => h.Key, h => string.Join (",", h.Value));
                    string body = message.Content.ReadAsStringAsync ().GetAwaiter ().GetResult ();
                    int status = (int)message.StatusCode;
                    // Only status 400 and above counts as an error, with the code as its text. For
                    // example, 302 gives no error and 404 gives Error "404".
                    response = new Response (url, status >= 400 ? status.ToString () : null, body, headers);
                }
            } catch (Exception e) {
                // Timeouts and network failures carry the exception message, an empty body and no
                // headers.
                response = new Response (url, e.Message, string.Empty, new Dictionary<string, string> ());
            }
            onFinished (response);
        }

        public void Dispose () {
            client.Dispose ();
        }

        public class Response {
            public readonly string RequestUrl;
            public readonly string Error;
            public readonly string Result;
            public readonly Dictionary<string, string> Headers;

            public Response (string requestUrl, string error, string result, Dictionary<string, string> headers) {
                RequestUrl = requestUrl;
                Error = error;
                Result = result;
                Headers = headers;
            }

            public bool IsError {
                get { return Error != null; }
            }
        }
    }
}

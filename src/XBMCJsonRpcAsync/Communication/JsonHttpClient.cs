/*
 * Sends HTTP requests to an XBMC host and reports each outcome to a callback on a thread-pool
 * continuation, never to the caller directly. Get passes the raw status, body and bytes through.
 * Post wraps a method and its parameters in a JSON-RPC 2.0 envelope, posts it to /jsonrpc and
 * turns the reply's "result" into a typed object with the caller's parse function. Both go through
 * Send, which adds Basic authentication when a username is set and turns any exception into status
 * 0 with no body or bytes. The only shared state is one HttpClient and an id counter.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace XBMCJsonRpcAsync.Communication
{
    public static class JsonHttpClient
    {
        /// <summary>
        /// One instance serves every request; credentials go on each request message rather than on
        /// the client's default headers.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// Interlocked.Increment keeps ids unique across threads, starting from 1.
        /// </summary>
        private static int _lastId;

        // callback gets status 0 and null body/bytes when there was no response
        public static void Get(Uri uri, Action<int, string, object, byte[]> callback, string username, string password, object userState, bool readResponseBody, bool readResponseBytes)
        {
            // Send catches its own exceptions, so reading t.Result here yields status 0 on failure
            // instead of throwing.
            Send(new HttpRequestMessage(HttpMethod.Get, uri), username, password, readResponseBody, readResponseBytes).ContinueWith(t =>
            {
                if (callback != null)
                {
                    callback(t.Result.Status, t.Result.Body, userState, t.Result.Bytes);
                }
            }, TaskScheduler.Default);
        }

        // JSON-RPC call; the callback gets null on any failure
        internal static void Post<T>(XboxMediaCenter xbmc, string method, Dictionary<string, object> parameters, Func<JToken, T> parse, Action<T, object> callback, object userState) where T : class
        {
            // Null parameters are sent as an empty object, {}.
            var body = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "jsonrpc", "2.0" },
                { "method", method },
                { "params", parameters ?? new Dictionary<string, object>() },
                { "id", Interlocked.Increment(ref _lastId) }
            });
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(string.Format("http://{0}:{1}/jsonrpc", xbmc.IpAddress, xbmc.Port)))
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
            Send(request, xbmc.Username, xbmc.Password, true, false).ContinueWith(t =>
            {
                // Result stays null when the status is not 200, the reply has an "error" member,
                // or parsing throws: a null body at status 0, non-object JSON, or a cast inside
                // parse on a missing field.
                T result = null;
                try
                {
                    var json = JObject.Parse(t.Result.Body);
                    if (t.Result.Status == 200 && json["error"] == null)
                    {
                        result = parse(json["result"]);
                    }
                }
                catch (Exception)
                {
                }
                if (callback != null)
                {
                    callback(result, userState);
                }
            }, TaskScheduler.Default);
        }

        private static async Task<(int Status, string Body, byte[] Bytes)> Send(HttpRequestMessage request, string username, string password, bool readBody, bool readBytes)
        {
            try
            {
                if (!string.IsNullOrEmpty(username))
                {
                    // The header is the base64 of "username:password" in UTF-8; a null password
                    // gives "username:", and an empty username sends no header.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
                }
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    var body = readBody ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : null;
                    var bytes = readBytes ? await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false) : null;
                    // Error statuses such as 401 are returned here, not thrown.
                    return ((int)response.StatusCode, body, bytes);
                }
            }
            catch (Exception)
            {
                return (0, null, null);
            }
        }
    }
}

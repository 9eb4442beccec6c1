// HTTP transport of the SDK: every provider call goes through here to the Figurator REST API at
// CustomContext "BaseUrl".
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dpab.Figurator.Libs.Sdk.Features.Api.Exceptions;
using Dpab.Figurator.Libs.Sdk.Features.Application.Context;
using Dpab.Figurator.Libs.Shared.Features.Api.Authentication.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Api.Authentication.Models;
using Dpab.Figurator.Libs.Shared.Features.Cache.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dpab.Figurator.Libs.Sdk.Features.Api
{
    /// <summary>
    /// Sends JSON requests to BaseUrl + path. A call that is handed an HttpClient goes out on it as
    /// it is (the caller has put its token on it); any other call goes out on the SDK's own client
    /// with a token that the SDK gets for the credentials in the context (Username, Password,
    /// CompanyId), or without one when no user is set.
    /// </summary>
    internal static class ApiClient
    {
        /// <summary>
        /// Header name the SDK uses for its own token. SendOnceAsync adds it only when a token was
        /// fetched, so a caller-supplied HttpClient must carry its own authorization.
        /// </summary>
        internal const string TokenHeader = "AuthorizationToken";

        /// <summary>
        /// One HttpClient is shared by every SDK call and by AuthenticationProvider. It carries no
        /// default headers, because each token goes on the individual request message.
        /// </summary>
        internal static readonly HttpClient OwnClient = new HttpClient();

        /// <summary>
        /// Thin wrappers over SendAsync. Get and Delete send no body, while Post and Put serialize
        /// theirs to JSON.
        /// </summary>
        internal static Task<T> GetAsync<T>(string path, HttpClient client = null)
        {
            return SendAsync<T>(HttpMethod.Get, path, null, client);
        }

        internal static Task<T> PostAsync<T>(string path, object body, HttpClient client = null)
        {
            return SendAsync<T>(HttpMethod.Post, path, body, client);
        }

        internal static Task<T> PutAsync<T>(string path, object body, HttpClient client = null)
        {
            return SendAsync<T>(HttpMethod.Put, path, body, client);
        }

        /// <summary>
        /// The response is deserialized to object and discarded, so any 2xx status completes the
        /// task, with or without a body.
        /// </summary>
        internal static Task DeleteAsync(string path, HttpClient client = null)
        {
            return SendAsync<object>(HttpMethod.Delete, path, null, client);
        }

        /// <summary>Escapes one path segment (an id) of a REST path.</summary>
        internal static string Segment(string value)
        {
            // Every reserved character is escaped, so "a/b" becomes "a%2Fb" and stays one segment.
            // A null value becomes an empty segment.
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>"?a=1&amp;b=x" from name/value pairs; null values are left out.</summary>
        internal static string Query(params (string Name, object Value)[] parameters)
        {
            // Values are formatted with the invariant culture, so a decimal 1.5 prints as "1.5" in
            // any locale and booleans print as "True" or "False".
            var parts = parameters
                .Where(p => p.Value != null)
                .Select(p => $"{p.Name}={Uri.EscapeDataString(Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture))}")
                .ToList();
            // Example: ("page", 2), ("query", null), ("pageSize", 50) gives "?page=2&pageSize=50".
            // No pairs, or only null values, give an empty string, so the path is left bare.
            return parts.Count == 0 ? string.Empty : "?" + string.Join("&", parts);
        }

        private static async Task<T> SendAsync<T>(HttpMethod method, string path, object body, HttpClient client)
        {
            // BuildUrl runs first, so a missing BaseUrl throws before any token is fetched or any
            // request is sent.
            var url = BuildUrl(path);
            string token = null;
            // Only the SDK's own client gets a token. A caller's client is used exactly as it was
            // handed in.
            if (client == null)
            {
                token = await Tokens.GetTokenAsync(renew: false);
            }

            // SendOnceAsync builds a fresh HttpRequestMessage on every call because a request
            // message cannot be sent twice. The retry below relies on this.
            var response = await SendOnceAsync(method, url, body, client ?? OwnClient, token);
            // There is one retry at most, and only for the SDK's own client after a token was
            // sent. A second 401 falls through to ToException and becomes an HttpRequestException.
            // So does a 401 on a caller's client or with no user set.
            if (response.StatusCode == HttpStatusCode.Unauthorized && client == null && token != null)
            {
                // The token may have run out on the server: get a new one and try once more.
                response.Dispose();
                // With renew: true the cache is skipped and the cached entry is overwritten, so
                // later calls also use the new token.
                token = await Tokens.GetTokenAsync(renew: true);
                response = await SendOnceAsync(method, url, body, OwnClient, token);
            }

            using (response)
            {
                // The body is read before the status check so that an error message can be taken
                // from it.
                var text = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw ToException(response.StatusCode, text);
                }

                // An empty or whitespace body, such as a 204 from a delete, yields default(T):
                // null for reference types and 0 for numbers.
                if (string.IsNullOrWhiteSpace(text))
                {
                    return default;
                }

                // The body must be JSON for T. A string result needs a JSON-quoted string, and
                // plain text throws a JsonException here.
                return JsonConvert.DeserializeObject<T>(text);
            }
        }

        private static Task<HttpResponseMessage> SendOnceAsync(HttpMethod method, string url, object body, HttpClient client, string token)
        {
            var request = new HttpRequestMessage(method, url);
            // A null body sends no content at all. The lock, commit and delivery-note calls rely
            // on this.
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            if (token != null)
            {
                request.Headers.TryAddWithoutValidation(TokenHeader, token);
            }

            return client.SendAsync(request);
        }

        internal static string BuildUrl(string path)
        {
            var baseUrl = CustomContext.Get<string>("BaseUrl");
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new InvalidOperationException("The Figurator API address (BaseUrl) is not set.");
            }

            // Trimming both sides joins base and path with exactly one slash: a base ending in "/"
            // plus the path "/api/ping" still gives base + "/api/ping".
            return baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        /// <summary>400/409/422 → ValidationException, 404 → NotFoundException, others → HttpRequestException.</summary>
        private static Exception ToException(HttpStatusCode status, string body)
        {
            // When the body yields no message, the status is used instead, e.g. "404 NotFound".
            var message = ErrorMessage(body) ?? $"{(int)status} {status}";
            switch (status)
            {
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.Conflict:
                case HttpStatusCode.UnprocessableEntity:
                    return new ValidationException(message);
                case HttpStatusCode.NotFound:
                    return new NotFoundException(message);
                default:
                    // Every other failing status, including 401 and 500, keeps its code in the
                    // exception's StatusCode.
                    return new HttpRequestException(message, null, status);
            }
        }

        /// <summary>The "Message" of a JSON error body, or the body itself when it is plain text.</summary>
        private static string ErrorMessage(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            try
            {
                // Only a JSON object is searched. An array or a scalar falls through, and the raw
                // body is returned.
                if (JToken.Parse(body) is JObject error)
                {
                    // The name match ignores case, so "message" and "MESSAGE" both count. An
                    // object without such a property returns the whole body.
                    var message = error.Properties().FirstOrDefault(p => string.Equals(p.Name, "Message", StringComparison.OrdinalIgnoreCase));
                    return message?.Value?.ToString() ?? body;
                }
            }
            catch (JsonException)
            {
            }

            // Plain text that fails to parse reaches this line through the caught JsonException
            // and becomes the message unchanged.
            return body;
        }

        /// <summary>The SDK's own tokens, one per API address and user.</summary>
        private static class Tokens
        {
            /// <summary>
            /// A single gate for all keys serializes every token lookup and sign-in. Parallel first
            /// calls therefore sign in once, and the rest read the cached token.
            /// </summary>
            private static readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);

            internal static async Task<string> GetTokenAsync(bool renew)
            {
                var request = new AuthenticationRequest
                {
                    UserName = CustomContext.Get<string>("Username"),
                    Password = CustomContext.Get<string>("Password"),
                    CompanyId = CustomContext.Get<string>("CompanyId"),
                };
                // With no user there is no sign-in: the request goes out without the header, and
                // SendAsync skips the 401 retry.
                if (string.IsNullOrEmpty(request.UserName))
                {
                    return null;
                }

                var cache = CustomContext.Resolve<ICacheProvider>();
                // The key changes whenever BaseUrl, user, company or password changes. Switching
                // any of them in the context makes the next call sign in again instead of reusing
                // the old token.
                var key = $"SDK_TOKEN|{CustomContext.Get<string>("BaseUrl")}|{request.UserName}|{request.CompanyId}|{request.Password}";
                await Gate.WaitAsync();
                try
                {
                    // renew ignores the cached token, so two calls that both got a 401 each sign
                    // in again.
                    var token = renew ? null : cache.Get<string>(key);
                    if (string.IsNullOrEmpty(token))
                    {
                        // The cast is needed because AuthenticateAsync is internal on the concrete
                        // class. It holds because CustomContext registers AuthenticationProvider
                        // for this interface.
                        var authentication = (AuthenticationProvider)CustomContext.Resolve<IAuthenticationProvider>();
                        // A failed sign-in throws out of here. The finally block still releases
                        // the gate, and nothing is cached.
                        token = (await authentication.AuthenticateAsync(request)).Token;
                        // A null token is stored as null, which Get reads back as missing, so the
                        // next call signs in again.
                        cache.Set(key, token);
                    }

                    return token;
                }
                finally
                {
                    Gate.Release();
                }
            }
        }
    }

    /// <summary>Signs in at the API: POST authenticate with user, password and company.</summary>
    internal sealed class AuthenticationProvider : IAuthenticationProvider
    {
        internal async Task<AuthenticationResponse> AuthenticateAsync(AuthenticationRequest request)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            // Sign-in uses the shared client directly rather than SendAsync, so it sends no token
            // header and is never retried.
            using (var response = await ApiClient.OwnClient.PostAsync(ApiClient.BuildUrl("api/authenticate"), content))
            {
                var text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // Only the status goes into the message; the response body is not included.
                    throw new HttpRequestException($"Authentication failed: {(int)response.StatusCode} {response.StatusCode}", null, response.StatusCode);
                }

                return JsonConvert.DeserializeObject<AuthenticationResponse>(text);
            }
        }
    }

    /// <summary>In-memory cache shared by everyone who resolves ICacheProvider.</summary>
    internal sealed class MemoryCacheProvider : ICacheProvider
    {
        /// <summary>
        /// All callers share this store through the single instance CustomContext hands out.
        /// Entries never expire, and only Set replaces them.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        public T Get<T>(string key)
        {
            // A stored value of another type reads as default, the same as a missing key.
            return _values.TryGetValue(key, out var value) && value is T typed ? typed : default;
        }

        public void Set(string key, object value)
        {
            _values[key] = value;
        }
    }
}

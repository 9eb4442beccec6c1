/*
 * Wraps an HttpClient so that GET, POST, PUT, PATCH and DELETE calls return JSON-deserialized
 * results. Each public verb method builds its request and passes a delegate to ExecuteAsync.
 * ExecuteAsync sends the request, rejects non-success status codes, deserializes the body into T,
 * and rethrows every failure as an ApplicationException.
 */
using Newtonsoft.Json;
using System.Text;

namespace Logistik.Common.Clients
{
    public class ApiClient
    {
        private readonly HttpClient _client;
        /// <summary>
        /// Resolves IHttpClientFactory through ServiceLocator, so the locator must already be
        /// configured when an ApiClient is constructed.
        /// </summary>
        public ApiClient()
        {
            var httpClientFactory = ServiceLocator.GetService<IHttpClientFactory>();
            _client = httpClientFactory.CreateClient();
        }

        /// <summary>
        /// The request is passed as a delegate so it is sent inside the try, where its failures are
        /// caught and wrapped. Because the final catch takes any Exception, callers only ever see
        /// ApplicationException, with the original as InnerException.
        /// </summary>
        async Task<T> ExecuteAsync<T>(Func<Task<HttpResponseMessage>> action)
        {
            try
            {
                var response = await action();
                // A non-2xx status throws HttpRequestException here, which is reported through the
                // first catch below.
                response.EnsureSuccessStatusCode();
                var data = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(data);
            }
            catch (HttpRequestException ex)
            {
                throw new ApplicationException("An error occurred when sending the request: " + ex.Message, ex);
            }
            catch (JsonException ex)
            {
                throw new ApplicationException("An error occurred during JSON serialization or deserialization", ex);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("An unexpected error occurred", ex);
            }
        }

        public Task<T> GetAsync<T>(string url) => ExecuteAsync<T>(() => _client.GetAsync(url));

        public Task<T> PostAsync<T>(string url, object data)
        {
            // MicrosoftDateFormat writes dates as "\/Date(milliseconds since the Unix epoch)\/".
            // Serialization runs before ExecuteAsync is called, so an error here is thrown
            // unwrapped.
            var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var jsonData = JsonConvert.SerializeObject(data, settings);
            var httpContent = new StringContent(jsonData, Encoding.UTF8, "application/json");
            return ExecuteAsync<T>(() => _client.PostAsync(url, httpContent));
        }

        public Task<T> PutAsync<T>(string url, object data)
        {
            var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var jsonData = JsonConvert.SerializeObject(data, settings);
            var httpContent = new StringContent(jsonData, Encoding.UTF8, "application/json");
            return ExecuteAsync<T>(() => _client.PutAsync(url, httpContent));
        }

        public Task<T> DeleteAsync<T>(string url) => ExecuteAsync<T>(() => _client.DeleteAsync(url));

        public Task<T> PatchAsync<T>(string url, object data)
        {
            var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var jsonData = JsonConvert.SerializeObject(data, settings);
            var httpContent = new StringContent(jsonData, Encoding.UTF8, "application/json");
            return ExecuteAsync<T>(() => _client.PatchAsync(url, httpContent));
        }
    }
}

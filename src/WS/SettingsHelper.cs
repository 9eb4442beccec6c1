/*
 * Every method follows the same steps: read the active server, and fill a request with its access
 * key and the current user's id. The request is then serialized with Json.NET and posted to the
 * URL for one method name, and ServiceHelper's parsed response is returned. Settings can be
 * fetched asynchronously or by blocking the caller, while package types and printers are
 * asynchronous only. The server is looked up on each call, so switching the active server takes
 * effect on the next request.
 */
using Newtonsoft.Json;
using Logistik.Controllers;
using Logistik.Helpers;
using System.Threading.Tasks;


namespace Logistik.WS
{
    /// <summary>
    /// Wraps the settings, package-type and printer calls to the server that SQLiteController marks as
    /// active for the Logistik prefix.
    /// </summary>
    public class SettingsHelper
    {
        public static async Task<LogistikService.GetSettingsResponse> GetLogistikSettings()
        {
            // The active server supplies both the access key for the body and the base address for
            // the URL.
            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var request = new LogistikService.GetSettingsRequest
            {
                AccessKey = activeServer.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
            };

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            var data = JsonConvert.SerializeObject(request, jsonSerializerSettings);
            var result = await ServiceHelper.PostRequestAsync<LogistikService.GetSettingsResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetSettings, activeServer.ServersFullAddress), data);

            return result;
        }

        /// <summary>
        /// Blocks the calling thread until the post completes and returns the same response as
        /// GetLogistikSettings. GetAwaiter().GetResult() rethrows the original exception instead of
        /// wrapping it in an AggregateException.
        /// </summary>
        public static LogistikService.GetSettingsResponse GetLogistikSettingsSync()
        {
            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var request = new LogistikService.GetSettingsRequest
            {
                AccessKey = activeServer.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
            };

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            var data = JsonConvert.SerializeObject(request, jsonSerializerSettings);
            var result = ServiceHelper.PostRequestAsync<LogistikService.GetSettingsResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetSettings, activeServer.ServersFullAddress), data).GetAwaiter().GetResult();

            return result;
        }

        // PackageTypes
        internal static async Task<LogistikService.GetPackageTypesResponse> GetPackageTypes()
        {
            // Same request shape as the settings call, posted to the GetPackageTypes method.
            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var request = new LogistikService.GetPackageTypesRequest
            {
                AccessKey = activeServer.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
            };

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            var data = JsonConvert.SerializeObject(request, jsonSerializerSettings);
            var result = await ServiceHelper.PostRequestAsync<LogistikService.GetPackageTypesResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetPackageTypes, activeServer.ServersFullAddress), data);

            return result;
        }

        /// <summary>
        /// The printers of the server's printer register.
        /// </summary>
        internal static async Task<LogistikService.GetPrintersResponse> GetPrinters()
        {
            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var request = new LogistikService.GetPrintersRequest
            {
                AccessKey = activeServer.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
            };

            // Serialized with default Json.NET settings, whose date handling is already ISO, so
            // the JSON matches the other calls.
            var data = JsonConvert.SerializeObject(request);
            return await ServiceHelper.PostRequestAsync<LogistikService.GetPrintersResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetPrinters, activeServer.ServersFullAddress), data);
        }
    }
}

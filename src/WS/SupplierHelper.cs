/*
 * Searches suppliers on the active Logistik server. SearchSupplier puts the search text and the
 * field number into the request unchanged, with no check or mapping of either value, together with
 * the server's access key and the current user's id. It posts the ISO-date JSON to the
 * SearchSupplier method and returns the parsed response.
 */
using Newtonsoft.Json;
using Logistik.Controllers;
using Logistik.Helpers;
using System;
using System.Threading.Tasks;

namespace Logistik.WS
{
    public class SupplierHelper
    {
        internal static async Task<LogistikService.SearchSupplierResponse> SearchSupplier(string search, int field)
        {
            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var request = new LogistikService.SearchSupplierRequest
            {
                AccessKey = activeServer.AccessKey,
                SearchValue = search,
                SearchField = field,
                UserId = ApplicationController.GetCurrentUsersId(),
            };

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            var data = JsonConvert.SerializeObject(request, jsonSerializerSettings);
            var result = await ServiceHelper.PostRequestAsync<LogistikService.SearchSupplierResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.SearchSupplier, activeServer.ServersFullAddress), data);

            return result;
        }
    }
}

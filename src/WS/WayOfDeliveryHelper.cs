/*
 * Fetches the list of delivery methods from the active Logistik server. A request with the
 * server's access key and the current user's id is serialized with ISO dates and posted to the
 * GetWaysOfDelivery method URL. The parsed response is returned without further handling.
 */
using Newtonsoft.Json;
using Logistik.Controllers;
using Logistik.Helpers;
using System;
using System.Threading.Tasks;

namespace Logistik.WS
{
    public class WayOfDeliveryHelper
    {
        //Delivery
        internal static async Task<LogistikService.GetWaysOfDeliveryResponse> GetWaysOfDeliveries()
        {
            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var request = new LogistikService.GetWaysOfDeliveryRequest
            {
                AccessKey = activeServer.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
            };

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            var data = JsonConvert.SerializeObject(request, jsonSerializerSettings);
            var result = await ServiceHelper.PostRequestAsync<LogistikService.GetWaysOfDeliveryResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetWaysOfDelivery, activeServer.ServersFullAddress), data);

            return result;
        }
    }
}

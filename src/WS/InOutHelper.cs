/*
 * Posts a manual delivery-out request to the active Logistik server's CreateManualDeliveryOut
 * method and returns the typed response.
 */
using System.Threading.Tasks;
using Logistik.Controllers;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using LogistikService;
using Newtonsoft.Json;

namespace Logistik.WS
{
    class InOutHelper
    {
        internal static async Task<CreateManualDeliveryOutResponse> ManuellUtleverans(CreateManualDeliveryOutRequest req)
        {

            SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // These are assigned before serialization so the JSON carries them. This overwrites
            // any AccessKey and UserId the caller set, changing the passed object in place, while
            // other fields are sent as the caller filled them.
            req.AccessKey = server.AccessKey;
            req.UserId = ApplicationController.GetCurrentUsersId();

            var settings = new JsonSerializerSettings()
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
            };

            string reqAsJson = JsonConvert.SerializeObject(req, settings);

            return await ServiceHelper.PostRequestAsync<CreateManualDeliveryOutResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.CreateManualDeliveryOut, server.ServersFullAddress), reqAsJson);
        }
    }
}

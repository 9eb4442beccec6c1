/*
 * Requests the dispatcher list from the active Logistik server and returns the typed response from
 * ServiceHelper.PostRequestAsync.
 */
using System.Threading.Tasks;
using Logistik.Controllers;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using LogistikService;
using Newtonsoft.Json;

namespace Logistik.WS
{
    public class DispatcherHelper
    {
        internal static async Task<GetDispatchersResponse> GetDispatchers()
        {
            SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);

            // The request is built entirely here, with no caller input. Only the server's access
            // key and the current user's id are filled in before serialization.
            var req = new GetDispatchersRequest();
            req.AccessKey = server.AccessKey;
            req.UserId = ApplicationController.GetCurrentUsersId();
            var settings = new JsonSerializerSettings()
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
            };

            string reqAsJson = JsonConvert.SerializeObject(req, settings);

           return await ServiceHelper.PostRequestAsync<GetDispatchersResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetDispatchers, server.ServersFullAddress), reqAsJson);

        }
    }
}

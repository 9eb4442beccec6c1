/*
 * Looks up one customer by number on the active Logistik server and returns the typed GetCustomer
 * response.
 */
using System.Threading.Tasks;
using Logistik.Controllers;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using LogistikService;
using Newtonsoft.Json;

namespace Logistik.WS
{
    class LogistikCustomerHelper
    {
        internal static async Task<GetCustomerResponse> GetCustomerAsync(string custNr)
        {
            SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);

            var req = new GetCustomerRequest();
            req.AccessKey = server.AccessKey;
            req.UserId = ApplicationController.GetCurrentUsersId();
            // custNr is copied into Nr as given, with no trimming or empty check, so an empty or
            // null number is sent to the server unchanged.
            req.Nr = custNr;

            var settings = new JsonSerializerSettings()
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
            };

            // Serialized with Microsoft-style dates, matching the other helpers.
            string reqAsJson = JsonConvert.SerializeObject(req, settings);

           

            return await ServiceHelper.PostRequestAsync<GetCustomerResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetCustomer, server.ServersFullAddress), reqAsJson);
        }
    }
}

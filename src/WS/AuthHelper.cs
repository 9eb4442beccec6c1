/*
 * Sends login and logout requests to the active AuthService server. Each method looks up that
 * server and serializes the caller's request to JSON with Microsoft-style dates. It then builds
 * the URL from the auth method and the server address, and awaits the typed response from
 * ServiceHelper.PostRequestAsync.
 */
using System.Threading.Tasks;
using Logistik.Controllers;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using Newtonsoft.Json;

namespace Logistik.WS
{
    class AuthHelper
    {
        internal static async Task<AuthService.AuthorizeResponse> Login(AuthService.AuthorizeRequest req)
        {
            SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.AuthService);

            var settings = new JsonSerializerSettings()
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
            };

            // Unlike the Logistik helpers, neither method here sets an access key or user id; the
            // request is serialized exactly as the caller built it.
            string reqAsJson = JsonConvert.SerializeObject(req, settings);

       
            return await ServiceHelper.PostRequestAsync<AuthService.AuthorizeResponse>(ServiceHelper.GetMethodUrl(AuthMethods.Authorize, server.ServersFullAddress), reqAsJson);
        }

        internal static async Task<AuthService.LogoutResponse> LogOut(AuthService.LogoutRequest req)
        {
            SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.AuthService);

            var settings = new JsonSerializerSettings()
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
            };

            string reqAsJson = JsonConvert.SerializeObject(req, settings);

           
            return await ServiceHelper.PostRequestAsync<AuthService.LogoutResponse>(ServiceHelper.GetMethodUrl(AuthMethods.LogOut, server.ServersFullAddress), reqAsJson);
        }
    }
}

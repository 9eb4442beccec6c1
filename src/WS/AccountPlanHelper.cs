/*
 * Fetches the account list from the server that SQLiteController reports as active for the
 * Logistik prefix. The request carries that server's access key and the current user's id and is
 * serialized to JSON with ISO dates. It is posted to the URL built from the GetAccounts method and
 * the server address, and the parsed response is returned as is.
 */
using Newtonsoft.Json;
using Logistik.Controllers;
using Logistik.Helpers;
using System;
using System.Threading.Tasks;

namespace Logistik.WS
{
    public class AccountPlanHelper
    {
        internal static async Task<LogistikService.GetAccountsResponse> GetAccounts()
        {
            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var request = new LogistikService.GetAccountsRequest
            {
                AccessKey = activeServer.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
            };

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            var data = JsonConvert.SerializeObject(request, jsonSerializerSettings);
            var result = await ServiceHelper.PostRequestAsync<LogistikService.GetAccountsResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetAccounts, activeServer.ServersFullAddress), data);

            return result;
        }
    }
}

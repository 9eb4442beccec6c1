/*
 * Asks the active Logistik server for its profit centres. A GetDispatchersRequest is filled with
 * the server's access key and the current user's id, serialized to JSON, and posted to the
 * GetProfitCentres method URL. The response is deserialized into GetProfitCentresResponse.
 */
using LogistikService;
using Logistik.Common;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using ScannerLib;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace Logistik.Controllers
{
    public class ProfitCentreHelper
    {
        #region [Methods]

        internal static async Task<GetProfitCentresResponse> GetProfitCentres()
        {
            SettingsServerModel activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);

            var request = new GetDispatchersRequest();

            request.AccessKey = activeServer.AccessKey;

            request.UserId = ApplicationController.GetCurrentUsersId();

            // Dates are written in the Microsoft "\/Date(ms)\/" form instead of ISO 8601.
            var jsonSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };

            string data = JsonConvert.SerializeObject(request, jsonSettings);

            return await ServiceHelper.PostRequestAsync<GetProfitCentresResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetProfitCentres, activeServer.ServersFullAddress), data);

        }

        #endregion
    }
}

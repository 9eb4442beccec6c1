using Logistik.Common.Clients;
using Logistik.Controllers;
using Logistik.Helpers;
using LogistikService;

namespace Logistik.Feature.License
{
    /// <summary>
    /// Reads the licensed modules from the Logistik service of the active server.
    /// </summary>
    public class LicenseService
    {
        private readonly ApiClient _apiClient;

        public LicenseService()
        {
            _apiClient = ServiceLocator.GetService<ApiClient>();
        }

        /// <summary>
        /// A refusal is the server's answer too: it comes back with its features unset (0).
        /// </summary>
        public async Task<GetLicenseFeaturesResponse> Features()
        {
            var activeServerModel = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var m = new TGetLicenseFeaturesRequest
            {
                AccessKey = activeServerModel.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId()
            };

            var methodUrl = ServiceHelper.GetMethodUrl(LogistikMethods.GetLicenseFeatures, activeServerModel.ServersFullAddress);
            return await _apiClient.PostAsync<GetLicenseFeaturesResponse>(methodUrl.ToString(), m);
        }
    }
}

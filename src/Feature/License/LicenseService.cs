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
        /// Throws with the server's message when it refuses.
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
            var response = await _apiClient.PostAsync<GetLicenseFeaturesResponse>(methodUrl.ToString(), m);
            if (response != null && response.State != (int)ResponseOK.OK)
            {
                throw new Exception(response.ErrorMessage);
            }

            return response;
        }
    }
}

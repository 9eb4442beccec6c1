/*
 * Sends update requests to the main service of whichever server is currently active. GetUpdateInfo
 * asks for the version and file list of a named application. GetUpdateFile fetches one chunk of
 * one file by sequence number. The active server is looked up again on every call, so switching
 * servers takes effect on the next request. ApiClient and SettingsService must be registered with
 * ServiceLocator before this class is constructed.
 */
using System;
using System.Threading.Tasks;
using Logistik.Common.Clients;
using Logistik.Helpers;
using Logistik.Feature.Settings;
using MainService;

namespace Logistik.Feature.ApplicationUpdater
{
    public class UpdateService
    {
        private readonly ApiClient _apiClient;
        private readonly SettingsService _settingsService;

        public UpdateService()
        {
            _apiClient = ServiceLocator.GetService<ApiClient>();
            _settingsService = ServiceLocator.GetService<SettingsService>();
        }

        public async Task<GetUpdateInformationResponse> GetUpdateInfo(string updateSoftwareName)
        {
            var activeServerModel = _settingsService.GetActiveSettingsServerModel(ServerStaticPrefix.MainService);

            var m = new GetUpdateInformationRequest
            {
                Application = updateSoftwareName
            };

            // The method URL is built from the active server's full address each time, so both
            // calls use the same base URL.
            var methodUrl = ServiceHelper.GetMethodUrl(MainSvc.GetUpdateInformation, activeServerModel.ServersFullAddress);
            return await _apiClient.PostAsync<GetUpdateInformationResponse>(methodUrl.ToString(), m);
        }

        /// <summary>
        /// The chunk number is sent as Sequence, and the response carries that chunk as base64
        /// text. UpdateController decodes the chunks and appends them in order.
        /// </summary>
        public async Task<GetUpdateFileResponse> GetUpdateFile(string software, string filename, int chunkno)
        {
            var activeServerModel = _settingsService.GetActiveSettingsServerModel(ServerStaticPrefix.MainService);
            
            var m = new GetUpdateFileRequest
            {
                Application = software,
                Filename = filename,
                Sequence = chunkno
            };

            var methodUrl = ServiceHelper.GetMethodUrl(MainSvc.GetUpdateFile, activeServerModel.ServersFullAddress);
            return await _apiClient.PostAsync<GetUpdateFileResponse>(methodUrl.ToString(), m);
            
        }
    }
}

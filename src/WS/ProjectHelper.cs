/*
 * Fetches projects from the active Logistik server by posting a request with the server's access
 * key, the current user's id and an ActiveOnly flag, serialized with ISO dates, to the GetProjects
 * method URL.
 */
using System;
using System.Threading.Tasks;
using Logistik.Controllers;
using Logistik.Helpers;
using LogistikService;

namespace Logistik.WS
{
    /// <summary>
    /// Klass med projektrelaterade statiska metoder
    /// </summary>
    public class ProjectHelper
    {
        /// <summary>
        /// Hämtar projekt från serven
        /// </summary>
        /// <returns></returns>
        internal static async Task<GetProjectsResponse> GetProjects(bool activeOnly = true)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // Only the user id is sent, with no username. Because activeOnly defaults to true,
            // callers must pass false to include inactive projects.
            var req = new GetProjectsRequest()
            {
                AccessKey = server.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
                ActiveOnly = activeOnly
            };

            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
            };

            string data = Newtonsoft.Json.JsonConvert.SerializeObject(req, settings);

            var res = await ServiceHelper.PostRequestAsync<GetProjectsResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetProjects, server.ServersFullAddress), data);
            return res;
        }

    }
}

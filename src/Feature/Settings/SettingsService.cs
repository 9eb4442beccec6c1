using Logistik.Controllers;
using Logistik.Helpers;

namespace Logistik.Feature.Settings
{
    public class SettingsService
    {
        /// <summary>
        /// The active server row with ServersFullAddress built for the given service; null when
        /// no server is active.
        /// </summary>
        public SettingsServerModel GetActiveSettingsServerModel(ServerStaticPrefix serverName)
        {
            return SQLiteController.GetActiveServer(serverName);
        }
    }
}

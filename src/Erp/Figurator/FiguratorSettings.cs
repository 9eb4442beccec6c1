using Logistik.Controllers;
using LogistikService;

namespace Logistik.Erp.Figurator
{
    public class FiguratorSettings
    {
        // Needed to sync package types
        public static void SetPackageType()
        {
            // Task.Run moves the await onto the thread pool, so blocking on GetResult here does
            // not wait on the caller's synchronization context; a failed fetch surfaces as an
            // exception from this method.
            var task = Task.Run(async () => await ApplicationController.GetPackageTypes());
            Globals.Instance.ServerGeneralSettings.PackagesGalbemex = task.GetAwaiter().GetResult().ToList();
        }
        // Needed to sync way of delivery
        public static void SetWayOfDelivery()
        {
            var task = Task.Run(async () => await ApplicationController.GetWayOfDelivery());
            Globals.Instance.ServerGeneralSettings.WayOfDeliveryItems = task.GetAwaiter().GetResult().ToList();
        }

        // Needed to sync dispatcher
        public static void SetDispatchers()
        {
            var task = Task.Run(async () => await ApplicationController.GetDispatchers());
            Globals.Instance.ServerGeneralSettings.Dispatchers = task.GetAwaiter().GetResult().ToList();
        }

        // Needed to set the default kolli settings
        public static void SetKolliSettings()
        {
            // Replaces the whole default kolli settings object each call; the defaults are
            // strings, and the empty ones are left unset rather than zero.
            Globals.Instance.ServerGeneralSettings.KolliDefaultSettings = new GetSettingsResponseKolli()
            {
                SummarizeKolliWeightMode = 1, // IMPORTANT! Sums the weight of the kolli items together and presents it as the kolli weight.
                Defaults = new GetSettingsResponseKolliDefaults()
                {
                    Quantity = "1",
                    GrossWeight = "0",
                    NetWeight = "",
                    GrossVolume = "",
                    NetVolume = "",
                    Length = "0",
                    Width = "0",
                    Height = "0",
                    SquareMeters = "0",
                    PackageCode = "0"

                }
            };
        }
    }
}

// Business-server stand-in: the Galbemex "Logistik" service methods (settings and registers the
// handheld loads at start, licence features, article search and article changes).
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Galbemex
{
    public static partial class GalbemexApi
    {
        static void AddLogistik()
        {
            // GetSettingsRequest: AccessKey, UserId. Answer: the seed's Logistik settings (Kolli,
            // ManualDeliveryOut, Picklist, ... as the app reads them).
            Handlers["Logistik/GetSettings"] = (s, req) => Ok(s.Section("settings")["Logistik"]?.DeepClone() as JObject ?? new JObject());

            // The licence server refuses every handheld: no seed, setting or call unlocks a module.
            Handlers["Logistik/GetLicenseFeatures"] = (s, req) =>
                Fail("Licensen kunde inte verifieras: inga moduler är licensierade för denna enhet");

            Handlers["Logistik/GetDispatchers"] = (s, req) =>
                Ok(new { Items = s.Items("dispatchers").Select(q => Pick(q, "Code", "Name")) });

            Handlers["Logistik/GetPackageTypes"] = (s, req) =>
                Ok(new { Items = s.Items("packageTypes").Select(q => Pick(q, "Code", "Description", "Text")) });

            Handlers["Logistik/GetWaysOfDelivery"] = (s, req) =>
                Ok(new { Items = s.Items("waysOfDelivery").Select(q => Pick(q, "Code", "Name")) });

            // GetProjectsRequest: AccessKey, UserId, ActiveOnly.
            Handlers["Logistik/GetProjects"] = (s, req) =>
            {
                var activeOnly = req.Bool("ActiveOnly");
                return Ok(new
                {
                    Items = s.Items("projects").Where(q => !activeOnly || ((bool?)q["Active"] ?? true))
                        .Select(q => Pick(q, "Code", "Name", "Active"))
                });
            };

            // Sent as a GetDispatchersRequest (AccessKey, UserId).
            Handlers["Logistik/GetProfitCentres"] = (s, req) =>
                Ok(new { Items = s.Items("profitCentres").Select(q => Pick(q, "Code", "Name", "Active")) });

            Handlers["Logistik/GetAccounts"] = (s, req) => Ok(new
            {
                AccountYears = s.Items("accountYears").Select(q => Pick(q, "YearId", "StartDate", "EndDate", "Locked")),
                Accounts = s.Items("accounts").Select(q => Pick(q, "Id", "Text", "YearId", "Active")),
            });

            Handlers["Logistik/SearchArticle"] = LogistikSearchArticle;
            Handlers["Logistik/GetOfflineArticles"] = LogistikOfflineArticles;
            Handlers["Logistik/SetArticleBarcode"] = SetArticleBarcode;
            Handlers["Logistik/SetArticleStockplace"] = SetArticleStockplace;
            Handlers["Logistik/InventoryArticle"] = InventoryArticle;
        }
    }
}

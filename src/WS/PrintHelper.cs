using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Logistik.Controllers;
using Logistik.Helpers;
using PrintService;

namespace Logistik.WS
{
    /// <summary>
    /// Klass med anrop till utskriftsservicen som skriver ut etiketter som hör till Kundapp
    /// </summary>
    public class PrintHelper
    {
        /// <summary>
        /// Hämtar tillgängliga mallar för Kundappen från utskriftsservicen
        /// </summary>
        /// <returns></returns>
        public static async Task<List<Template>> GetTemplates()
        {
            var server = SQLiteController.GetActiveServer(ServerStaticPrefix.PrintService);            

            // This is a GET with no body, so no access key is sent to the print service.
            return await ServiceHelper.GetRequestAsync<List<Template>>(ServiceHelper.GetMethodUrl(PrintServiceMethods.GetTemplates, server.ServersFullAddress));
        }

        /// <summary>
        /// Skriver ut artikeletikett för Kundappen
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static async Task<PrintResponse> PrintArticleLabel(PrintArticleRequest req)
        {
            // This uses the PrintService server entry, not the Logistik server, so it can point to
            // a different address.
            var server = SQLiteController.GetActiveServer(ServerStaticPrefix.PrintService);            
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
            };

            // The request is sent as given; no access key is added here.
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(req, settings);

            return await ServiceHelper.PostRequestAsync<PrintResponse>(ServiceHelper.GetMethodUrl(PrintServiceMethods.PrintArticle, server.ServersFullAddress), data);
        }
    }
}

/*
 * Posts an inventory count for one article to the active Logistik server. It fills a request with
 * that server's access key and the current user's id, serializes it to JSON and awaits the typed
 * response.
 */
using Android.Util;
using LogistikService;
using Logistik.Helpers;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Logistik.Controllers
{
    class InventoryController
    {
        internal static async Task<InventoryArticleResponse> InventoryArticle(string prodNo, double quantity)
        {
            var logistikServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);

            InventoryArticleRequest request = new InventoryArticleRequest
            {
                AccessKey = logistikServer.AccessKey,
                ArticleNo = prodNo,
                Quantity = quantity,
                UserId = ApplicationController.GetCurrentUsersId()
            };

            var requestAsJsonString = JsonConvert.SerializeObject(request);
            // The URL combines the InventoryArticle method with the same server's address, so the
            // key and the address come from one server record.
            return await ServiceHelper.PostRequestAsync<InventoryArticleResponse>(ServiceHelper.GetMethodUrl(ERPMethods.InventoryArticle, logistikServer.ServersFullAddress), requestAsJsonString);
        }

    }
}

/*
 * Uploads a signature image for an order to the active Logistik server. The image bytes are
 * Base64-encoded into the request, with the order number as DocumentNo, the server's access key
 * and the current user's id. The serialized request is posted to the StoreSignature method.
 */
using Android.Util;
using Newtonsoft.Json;
using Logistik.Controllers;
using Logistik.Helpers;
using System;
using System.Threading.Tasks;

namespace Logistik.WS
{
    internal class SignatureHelper
    {
        internal static async Task<LogistikService.StoreSignatureResponse> StoreOrderSignature(long orderno, byte[] image)
        {
            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);

            // Base64Flags.Default inserts line breaks into long output, so B64Data is a wrapped
            // Base64 string with newlines in it.
            var request = new LogistikService.StoreSignatureRequest
            {
                AccessKey = activeServer.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
                B64Data = Base64.EncodeToString(image, Base64Flags.Default),
                DocumentNo = orderno
            };

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            var data = JsonConvert.SerializeObject(request, jsonSerializerSettings);
            var result = await ServiceHelper.PostRequestAsync<LogistikService.StoreSignatureResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.StoreSignature, activeServer.ServersFullAddress), data);
            return result;
        }
    }
}

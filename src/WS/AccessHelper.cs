/*
 * Extension methods for OO4Service.GenericRequest. GetURIAndSetAccessKey writes the active OO4Svc
 * server's access key into the request and returns the method URL; call it before ToJSON so the
 * key is serialized.
 */
using System;
using Logistik.Controllers;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using Newtonsoft.Json;

namespace Logistik.WS;

public static class AccessHelper
{
    public static Uri GetURIAndSetAccessKey(this OO4Service.GenericRequest r, ERPMethods meth)
    {
        SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.OO4Svc);
        r.AccessKey = server.AccessKey;
        return ServiceHelper.GetMethodUrl(meth, server.ServersFullAddress);
    }

    public static string ToJSON(this OO4Service.GenericRequest req)
    {
        // MicrosoftDateFormat writes DateTime values as /Date(milliseconds)/ instead of ISO 8601.
        var settings = new JsonSerializerSettings()
        {
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
        };

        return JsonConvert.SerializeObject(req, settings);
    }
}

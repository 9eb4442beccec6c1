/*
 * Fetches bookings from the active Logistik server. Both methods look up that server, fill in its
 * access key and the current user's id, and serialize the request to JSON with Microsoft-style
 * dates. They then await the typed response from the URL built for their method.
 */
using System.Threading.Tasks;
using Logistik.Controllers;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using LogistikService;
using Newtonsoft.Json;

namespace Logistik.WS;

public class BookingHelper
{
    public static async Task<GetBookingsResponse> GetBookings(GetBookingsRequest req)
    {
        SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
        // Overwrites any AccessKey and UserId the caller put on req, so the passed object is
        // changed in place before it is serialized.
        req.AccessKey = server.AccessKey;
        req.UserId = ApplicationController.GetCurrentUsersId();

        var settings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
        };

        string reqAsJson = JsonConvert.SerializeObject(req, settings);


        return await ServiceHelper.PostRequestAsync<GetBookingsResponse>(
            ServiceHelper.GetMethodUrl(LogistikMethods.GetBookings, server.ServersFullAddress), reqAsJson);
    }

    public static async Task<GetSingleBookingResponse> GetSingleBooking(long docno)
    {
        SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);

        var req = new GetSingleBookingRequest();
        req.AccessKey = server.AccessKey;
        req.UserId = ApplicationController.GetCurrentUsersId();
        // Only the booking number comes from the caller; every other field on this request is set
        // here.
        req.BookingNo = docno;

        var settings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
        };

        string reqAsJson = JsonConvert.SerializeObject(req, settings);

        return await ServiceHelper.PostRequestAsync<GetSingleBookingResponse>(
            ServiceHelper.GetMethodUrl(LogistikMethods.GetSingleBooking, server.ServersFullAddress), reqAsJson);
    }
}

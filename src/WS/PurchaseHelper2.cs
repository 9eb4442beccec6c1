/*
 * Sends incoming-delivery data to the Logistik service: bookings produced by a scanning mode, and
 * delivery notes. Each method takes the active Logistik server from the local SQLite store,
 * serializes its request to JSON with ISO dates and posts it to that server's method URL.
 * CreateBooking and CreateDispatchNote fill in the access key and current user id themselves.
 * CreateDeliveryNoteWCF sends the request exactly as the caller built it, logging and rethrowing
 * any failure.
 */
using LogistikService;
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Util;
using Logistik.Controllers;
using Logistik.Helpers;

namespace Logistik.WS
{
    /// <summary>
    /// Klass med inleverans relaterade statiska metoder
    /// </summary>
    internal class PurchaseHelper2
    {
        #region Incoming deliveries

        /// <summary>
        /// Anropar Logistikservicen och skickar hem resultatet från ett scanningsätt, t.ex. Inleverans.
        /// </summary>
        /// <param name="req"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        internal static async Task<CreateBookingResponse> CreateBooking(LogistikService.CreateBookingRequest req, int mode)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // The access key and user id are written into the caller's request object and replace
            // any values already there.
            req.AccessKey = server.AccessKey;
            req.UserId = ApplicationController.GetCurrentUsersId();

            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
            };

            string data = Newtonsoft.Json.JsonConvert.SerializeObject(req, settings);


            var res = await ServiceHelper.PostRequestAsync<LogistikService.CreateBookingResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.CreateBooking, server.ServersFullAddress), data);
            return res;
        }

        /// <summary>
        /// Turns incoming delivery data into a delivery note request: head fields map onto the
        /// note, and each row in rader becomes one item in the same order. huvud and rader must not
        /// be null; a null rader makes Select throw ArgumentNullException.
        /// </summary>
        internal static async Task<LogistikService.CreateDeliveryNoteResponse> CreateDispatchNote(TInkommandeFS indata)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // BookingNo is null for an empty bestnr. Any other value goes through Convert.ToInt64,
            // so non-numeric text throws FormatException and a null value gives 0.
            LogistikService.CreateDeliveryNoteRequest req = new LogistikService.CreateDeliveryNoteRequest()
            {
                AccessKey = server.AccessKey,
                UserId = ApplicationController.GetCurrentUsersId(),
                ArrivalDate = indata.huvud.ankomstdatum,
                Remark1 = indata.huvud.anm1,
                Remark2 = indata.huvud.anm2,
                Remark3 = indata.huvud.anm3,
                DispatchNoteDate = indata.huvud.foljesedeldatum,
                DeliveryNumber = indata.huvud.foljesedelsnr,
                SupplierNo = indata.huvud.levnr,
                Project = indata.huvud.projekt,
                ProfitCentre = indata.huvud.resenh,
                Items = indata.rader.Select(w => new LogistikService.CreateDeliveryNoteRequestItem
                {
                    ArticleNo = w.artnr,
                    BookingNo = w.bestnr == string.Empty ? (long?)null : Convert.ToInt64(w.bestnr),
                    QuantityDelivered = w.lev,
                    SupplierArticleNo = w.levartnr,
                    Project = w.projekt,
                    ProfitCentre = w.resenh,
                    QuantityBackOrder = w.rest,
                    Barcode = w.streckkod,
                    Text = w.text,
                    IsTextRow = w.textrad,
                    OriginalRowNo = w.ursprradnr
                }).ToArray()
            };

            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
            };


            string data = Newtonsoft.Json.JsonConvert.SerializeObject(req, settings);


            var res = await ServiceHelper.PostRequestAsync<CreateDeliveryNoteResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.CreateDeliveryNote, server.ServersFullAddress), data);
            return res;
        }

        /// <summary>
        /// Posts a caller-built delivery note to the same CreateDeliveryNote method as
        /// CreateDispatchNote, but sets no access key or user id, so the request carries only what
        /// the caller filled in.
        /// </summary>
        internal static async Task<CreateDeliveryNoteResponse> CreateDeliveryNoteWCF(LogistikService.CreateDeliveryNoteRequest req)
        {
            try
            {                
                Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
                };

                string data = Newtonsoft.Json.JsonConvert.SerializeObject(req, settings);


                var res = await ServiceHelper.PostRequestAsync<CreateDeliveryNoteResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.CreateDeliveryNote, server.ServersFullAddress), data);
                return res;
            }
            catch (Exception e)
            {
                // Failures from reading the server, serializing or posting are logged under the
                // Logistik_CreateDeliveryNote tag. They are then rethrown as a new plain Exception
                // holding only the message, without the original exception type, inner exception
                // or stack trace.
                Log.Error("Logistik_CreateDeliveryNote", e.Message);
                throw new Exception(e.Message);
            }
        }


        #endregion
    }
}

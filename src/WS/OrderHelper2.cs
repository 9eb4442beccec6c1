/*
 * Sends order-handling requests to the Logistik service: picking lists, delivery orders, reports
 * of finished picks, picked rows and deliveries, and changes to an order's dispatcher or way of
 * delivery. Every request method reads the active Logistik server from the local SQLite store and
 * copies that server's access key into a request object. It then serializes the request to JSON,
 * posts it to the method URL built from the server's address and returns the typed response.
 * Nothing is cached between calls, and ToKolliItems only converts package data for the
 * ReportPicklist overload.
 */
using LogistikService;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models;

namespace Logistik.WS
{
    /// <summary>
    /// Klass med statiska metoder för anrop till servern (Logistikservicen) relaterat till orderhantering.
    /// </summary>
    class OrderHelper2
    {
        #region Picklista
        /// <summary>
        /// Anropar Logistikservicen och rapporterar in att plocket har slutförts.
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static async Task<ReportPicklistResponse> ReportPicklist(ReportPicklistRequest req)
        {
            // The server is looked up on each call, so a change of active server applies to the
            // next request.
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // The key is written into the caller's own request object and replaces any key already
            // set there, so the caller's instance carries it after the call.
            req.AccessKey = server.AccessKey;

            // Dates in the request are written as ISO 8601 strings. Methods that call
            // SerializeObject without settings use the serializer's defaults instead.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
            };

            string data = JsonConvert.SerializeObject(req, settings);


            // This posts to the ReportPicklist2 method, while the overload that takes package data
            // posts to ReportPicklist, even though both use the same request type.
            var res = await ServiceHelper.PostRequestAsync<ReportPicklistResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.ReportPicklist2, server.ServersFullAddress), data);
            return res;
        }

        /// <summary>
        /// Anropar Logistikservicen och skickar hem och avbokar plockorder idet ordernummer som anges.
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        internal static async Task<CancelPicklistOrderResponse> CancelPicklistOrder(long orderNo)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // OrderNo is narrowed with Convert.ToInt32, which throws OverflowException before
            // anything is sent when the order number is outside the int range, for example
            // 3000000000.
            var req = new CancelPicklistOrderRequest()
            {
                AccessKey = server.AccessKey,
                OrderNo = Convert.ToInt32(orderNo),
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);

            var res = await ServiceHelper.PostRequestAsync<CancelPicklistOrderResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.CancelPicklistOrder, server.ServersFullAddress), data);
            return res;
        }

        #endregion

        #region Utleverans

        /// <summary>
        /// Fetches one delivery order by number for the current user. Unlike CancelPicklistOrder,
        /// the long order number is sent unchanged.
        /// </summary>
        internal static async Task<GetDeliveryOrderResponse> GetOrderForDelivery(long orderno)
        {
            // The server is read before the request is built, so the access key and the posted
            // address come from the same server record.
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            GetDeliveryOrderRequest req = new GetDeliveryOrderRequest
            {
                AccessKey = server.AccessKey,
                OrderNo = orderno,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);

            var res = await ServiceHelper.PostRequestAsync<GetDeliveryOrderResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetDeliveryOrder, server.ServersFullAddress), data);
            return res;
        }

        /// <summary>
        /// Searches delivery orders: searchValue is matched against the field chosen by the numeric
        /// searchfield code. Both values are passed through without being checked or interpreted
        /// here.
        /// </summary>
        internal static async Task<GetOrdersForDeliveryResponse> GetOrdersForDelivery(string searchValue, int searchfield)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var req = new GetOrdersForDeliveryRequest()
            {
                AccessKey = server.AccessKey,
                SearchField = searchfield,
                SearchValue = searchValue,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);
            var res = await ServiceHelper.PostRequestAsync<GetOrdersForDeliveryResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetOrdersForDelivery, server.ServersFullAddress), data);

            return res;
        }

        /// <summary>
        /// Used for thread without await
        /// </summary>
        /// <param name="searchValue"></param>
        /// <param name="searchfield"></param>
        /// <returns></returns>
        internal static GetOrdersForDeliveryResponse GetOrdersForDeliverySync(string searchValue, int searchfield)
        {
            // Builds exactly the same request as GetOrdersForDelivery, so the two must be changed
            // together.
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var req = new GetOrdersForDeliveryRequest()
            {
                AccessKey = server.AccessKey,
                SearchField = searchfield,
                SearchValue = searchValue,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);
            // GetAwaiter().GetResult() blocks the calling thread until the post finishes. A
            // failure is rethrown as its original exception rather than wrapped in an
            // AggregateException.
            var res = ServiceHelper.PostRequestAsync<GetOrdersForDeliveryResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetOrdersForDelivery, server.ServersFullAddress), data).GetAwaiter().GetResult();

            return res;
        }

        #endregion

        #region Plock

        /// <summary>
        /// Searches orders ready for picking with the same search-field convention as the delivery
        /// search, and posts to GetOrdersForPick.
        /// </summary>
        internal static async Task<GetOrdersForPickResponse> GetOrdersForPick(string searchvalue, int searchField)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            GetOrdersForPickRequest req = new GetOrdersForPickRequest()
            {
                AccessKey = server.AccessKey,
                SearchField = searchField,
                SearchValue = searchvalue,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);
            var res = await ServiceHelper.PostRequestAsync<GetOrdersForPickResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetOrdersForPick, server.ServersFullAddress), data);
            return res;
        }

        /// <summary>
        /// Used for thread without await
        /// </summary>
        /// <param name="searchvalue"></param>
        /// <param name="searchField"></param>
        /// <returns></returns>
        internal static GetOrdersForPickResponse GetOrdersForPickSync(string searchvalue, int searchField)
        {
            // Blocking twin of GetOrdersForPick for callers that cannot await. The request
            // contents must stay identical to the awaited version.
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            GetOrdersForPickRequest req = new GetOrdersForPickRequest()
            {
                AccessKey = server.AccessKey,
                SearchField = searchField,
                SearchValue = searchvalue,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);
            // The exception from a failed post surfaces directly on the calling thread.
            var res = ServiceHelper.PostRequestAsync<GetOrdersForPickResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetOrdersForPick, server.ServersFullAddress), data).GetAwaiter().GetResult();
            return res;
        }

        /// <summary>
        /// Loads the picking list of one order. The order number stays a long here, so the int
        /// range limit of CancelPicklistOrder does not apply.
        /// </summary>
        internal static async Task<GetSinglePicklistResponse> GetSinglePicklist(long ordernr)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var req = new GetSinglePicklistRequest()
            {
                AccessKey = server.AccessKey,
                OrderNo = ordernr, 
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);
            // The response is returned as PostRequestAsync yields it, so callers decide how to
            // handle its contents.
            var res = await ServiceHelper.PostRequestAsync<GetSinglePicklistResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetSinglePicklist, server.ServersFullAddress), data);
            return res;
        }

        /// <summary>
        /// Used for asynchronous thread without await
        /// </summary>
        /// <param name="ordernr"></param>
        /// <returns></returns>
        internal static GetSinglePicklistResponse GetSinglePicklistSync(long ordernr)
        {
            // Blocking twin of GetSinglePicklist; its request must match that method's.
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            var req = new GetSinglePicklistRequest()
            {
                AccessKey = server.AccessKey,
                OrderNo = ordernr,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);
            var res = ServiceHelper.PostRequestAsync<GetSinglePicklistResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.GetSinglePicklist, server.ServersFullAddress), data).GetAwaiter().GetResult();
            return res;
        }
        #endregion

        #region Utleverans

        /// <summary>
        /// Anropar Logistikservicen och rapporterar in utleveransen av ordern.
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        internal static async Task<ReportBackDeliveryResponse> ReportOrderDelivery(OrderModel order)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // Unlike most requests in this file, no user id or username is set, so the request
            // carries only the access key, the order data and the rows.
            var req = new ReportBackDeliveryRequest();
            req.AccessKey = server.AccessKey;
            // OrderNo goes through Convert.ToInt64, which throws when the value cannot be
            // converted to a 64-bit number.
            req.OrderNo = Convert.ToInt64(order.OrderNo);
            req.CustomerNo = order.CustomerNo;
            req.PrinterName = string.Empty;
            // The row mapping lives in OrderHelper.ConvertOrderModelToRequest, so changes to how
            // rows are sent belong there.
            req.Items = OrderHelper.ConvertOrderModelToRequest(order.OrderRows);
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
            };

            string data = JsonConvert.SerializeObject(req, settings);


            var res = await ServiceHelper.PostRequestAsync<ReportBackDeliveryResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.ReportBackDelivery, server.ServersFullAddress), data);
            return res;
        }
        #endregion

        #region TempLogistikService Methods

        /// <summary>
        /// Reports a finished pick built from raw package data. It posts to ReportPicklist rather
        /// than ReportPicklist2 and marks the request as master.
        /// </summary>
        internal static async Task<ReportPicklistResponse> ReportPicklist(string ordernr, TKolli[] kolli, string aprinter, DateTime skickas)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // UserId is fixed at -1 while Username still comes from the current user. SendDate
            // becomes null when skickas is DateTime.MinValue, so passing default(DateTime) sends
            // no date, and any other value is sent as is. DocumentNo is parsed from ordernr by
            // Convert.ToInt64: non-numeric text throws FormatException and a null string gives 0.
            ReportPicklistRequest req = new ReportPicklistRequest()
            {
                AccessKey = server.AccessKey,
                UserId = -1,
                Username = ApplicationController.CurrentUser.Username,
                KolliData = ToKolliItems(kolli),
                DocumentNo = Convert.ToInt64(ordernr),
                Printername = aprinter,
                SendDate = skickas != DateTime.MinValue ? skickas : (DateTime?)null,
                IsMaster = true
            };

            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
            };

            string data = JsonConvert.SerializeObject(req, settings);


            var res = await ServiceHelper.PostRequestAsync<ReportPicklistResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.ReportPicklist, server.ServersFullAddress), data);
            return res;
        }

        /// <summary>
        /// The kolli data of a picklist report: the packages with their rows.
        /// </summary>
        internal static ReportPicklistRequestKolliItem[] ToKolliItems(TKolli[] kolli)
        {
            // A null kolli array gives null KolliData rather than an empty array. A package whose
            // rader is null gets null Lines. Otherwise each package and each of its rows maps one
            // to one in order: for example, two packages with three rows and zero rows give two
            // items with three lines and an empty Lines array.
            return kolli?.Select(w => new ReportPicklistRequestKolliItem
            {
                Quantity = w.antal,
                BestBefore = w.bastfore,
                BatchNo = w.batchnr,
                GrossWeight = w.bruttovikt,
                GrossVolume = w.bruttovolym,
                SquareMeter = w.flakmeter,
                Packagetext = w.forpfulltext,
                PackageCode = w.forpkod,
                Height = w.height,
                Width = w.width,
                Identity = w.kolliidentitet,
                Length = w.length,
                NetWeight = w.nettovikt,
                NetVolume = w.nettovolym,
                Number = w.nr,
                Lines = w.rader?.Select(q => new ReportPicklistRequestKolliItemLine()
                {
                    ArticleNo = q.Artnr,
                    BatchNo = q.Batchnr,
                    DueDate = q.DueDate,
                    Name = q.Name,
                    Quantity = q.Quantity,
                    Serial = q.Serial,
                    RowNo = q.GalbemexRowNumber
                }).ToArray()
            }).ToArray();
        }

        /// <summary>
        /// Anropar Logistikservicen och skickar med rapporten om borttagen artikel.
        /// </summary>
        /// <param name="edit"></param>
        /// <param name="artNr"></param>
        /// <param name="picked"></param>
        /// <param name="ordno"></param>
        /// <param name="rowno"></param>
        /// <param name="batchNumber"></param>
        /// <param name="serialNumber"></param>
        /// <param name="bestBefore"></param>
        /// <returns></returns>
        internal static async Task<ReportPicklistRowResponse> ReportPicklistRow(int edit, string artNr, double picked, int ordno, int rowno, string batchNumber, string serialNumber, string bestBefore)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // Mode carries the edit argument unchanged. BestBefore is the text after
            // ApplicationController.ConvertBestBefore, so that method decides which formats are
            // accepted. OrderNo and RowNo are ints, unlike the long order numbers used elsewhere
            // in this file.
            var req = new ReportPicklistRowRequest()
            {
                AccessKey = server.AccessKey,
                OrderNo = ordno,
                ArticleNo = artNr,
                BatchNo = batchNumber,
                BestBefore = ApplicationController.ConvertBestBefore(bestBefore),
                Mode = edit,
                Quantity = picked,
                RowNo = rowno,
                SerialNo = serialNumber,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
            };

            string data = JsonConvert.SerializeObject(req, settings);


            var res = await ServiceHelper.PostRequestAsync<ReportPicklistRowResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.ReportPicklistRow, server.ServersFullAddress), data);
            return res;
        }

        /// <summary>
        /// Anropar Logistikservicen och ändrar utleveransorderns fraktkod
        /// </summary>
        /// <param name="documentNo"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        internal static async Task<SetDispatcherForOrderResponse> SetOrderDispatcher(long documentNo, string code)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // The dispatcher code is sent exactly as given, with no check here for empty or
            // unknown codes.
            SetDispatcherForOrderRequest req = new SetDispatcherForOrderRequest()
            {
                AccessKey = server.AccessKey,
                OrderNo = documentNo,
                DispatcherCode = code,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);


            var res = await ServiceHelper.PostRequestAsync<SetDispatcherForOrderResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.SetDispatcherForOrder, server.ServersFullAddress), data);
            return res;
        }


        /// <summary>
        /// Anropar Logistikservicen och ändrar utleveransorderns leveranssätt
        /// </summary>
        /// <param name="documentNo"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        internal static async Task<SetOrderWayOfDeliveryResponse> SetOrderWayOfDelivery(long documentNo, string code)
        {
            Feature.Settings.SettingsServerModel server = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
            // Same shape as SetOrderDispatcher, but it fills WayOfDeliveryCode and posts to the
            // SetOrderWayOfDelivery method.
            var req = new SetOrderWayOfDeliveryRequest()
            {
                AccessKey = server.AccessKey,
                OrderNo = documentNo,
                WayOfDeliveryCode = code,
                UserId = ApplicationController.GetCurrentUsersId(),
                Username = ApplicationController.CurrentUser.Username
            };

            string data;
            data = JsonConvert.SerializeObject(req);


            var res = await ServiceHelper.PostRequestAsync<SetOrderWayOfDeliveryResponse>(ServiceHelper.GetMethodUrl(LogistikMethods.SetOrderWayOfDelivery, server.ServersFullAddress), data);
            return res;
        }
        #endregion
    }
}

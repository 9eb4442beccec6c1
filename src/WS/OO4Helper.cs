using System;
using System.Threading.Tasks;
using Android.Util;

using Logistik.Models.OrderEntry;

using Logistik.WS;
using Logistik.Helpers;
using Logistik.Controllers;
using System.Linq;
using MainService;
using OO4Service;
using Logistik.Models.OrderEntry.View;
using Order = Logistik.Models.OrderEntry.View.Order;
using OrderHead = Logistik.Models.OrderEntry.View.OrderHead;
using Logistik.Feature.Settings;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Order = Logistik.Models.OrderEntry.View.Order;
using OrderHead = Logistik.Models.OrderEntry.View.OrderHead;

namespace Logistik.WS
{
    /// <summary>
    /// Static gateway to the business-system service: each call builds a request, resolves its
    /// endpoint through AccessHelper, serialises it to JSON and posts it via ServiceHelper. Most
    /// wrappers pass the service's response straight through, so callers must check for null and
    /// for State == -1 themselves.
    /// </summary>
    public class OO4Helper {
        public static async Task<SettingsModel> GetSettingsOO4(string accessKey) {
            try {
                GetSettingsRequest getSettingsRequest = new GetSettingsRequest()
                {
                    AccessKey = accessKey
                };

                GetSettingsResponse result = await GetSettings(getSettingsRequest);

                // A null response means the post returned nothing. It is turned into an exception
                // so callers never receive a half-built SettingsModel.
                if (result == null) {
                    throw new Exception("Failed to get data from service");
                }

                // State -1 is the service's failure marker, and its ErrorMessage is carried into
                // the exception text.
                if (result.State == -1) {
                    throw new Exception("GetSettings failed " + result.ErrorMessage);
                }

                // This instance is replaced on the next line by the model built from the response.
                SettingsModel settingsModel = new SettingsModel();
                settingsModel = OrderHelper.CreateSettingsModelFromResponse(result);
                // hasData is set only after the response has been validated and mapped, so it
                // marks settings that actually came from the service.
                settingsModel.hasData = true;

                return settingsModel;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("GetSettingsOO4", ex.Message);
                // A bare "throw" keeps the original stack trace after logging.
                throw;
            }
        }

        private static async Task<GetSettingsResponse> GetSettings(GetSettingsRequest req) {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetSettings);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetSettingsResponse>(uri, jsonObject);
        }

        /// <summary>
        /// Uses the genuinely synchronous post, so it avoids the blocking-on-async pattern used by
        /// GetRegisterSync.
        /// </summary>
        private static GetSettingsResponse GetSettingsSync(GetSettingsRequest req) {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetSettings);
            var jsonObject = AccessHelper.ToJSON(req);
            return ServiceHelper.PostRequestSync<GetSettingsResponse>(uri, jsonObject);
        }

        /// <summary>
        /// Synchronous counterpart of GetSettingsOO4 that reads the access key from the active
        /// stored server instead of taking it as a parameter. Its validation and its logging tag
        /// match the async version.
        /// </summary>
        public static SettingsModel GetSettingsOO4Sync() {
            try
            {
                // A missing active server makes the AccessKey read throw, and that exception is
                // logged and rethrown like a service failure.
                var activeOO4Server = SQLiteController.GetActiveServer(ServerStaticPrefix.OO4Svc);
                GetSettingsRequest getSettingsRequest = new GetSettingsRequest()
                {
                    AccessKey = activeOO4Server.AccessKey
                };

                GetSettingsResponse result = GetSettingsSync(getSettingsRequest);

                if (result == null)
                {
                    throw new Exception("Failed to get data from service");
                }

                if (result.State == -1)
                {
                    throw new Exception("GetSettings failed " + result.ErrorMessage);
                }

                SettingsModel settingsModel = new SettingsModel();
                settingsModel = OrderHelper.CreateSettingsModelFromResponse(result);
                settingsModel.hasData = true;

                return settingsModel;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("GetSettingsOO4", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Unlike the other wrappers, any exception here is logged and swallowed and null is
        /// returned. A null result can therefore mean a transport or serialisation failure, not
        /// only an empty reply.
        /// </summary>
        internal static async Task<CreateOrderResponse> CreateOrder(CreateOrderRequest req)
        {
        try {
                var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.CreateOrder);
                var jsonObject = AccessHelper.ToJSON(req);
                return await ServiceHelper.PostRequestAsync<CreateOrderResponse>(uri, jsonObject);
        }catch (Exception ex)
            {
                Android.Util.Log.Error("Parse request for orderToGalbemex, getOrderNr", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Loads an order and its customer, both by number, and maps them into the app's Order
        /// model. The caller supplies the access key for the order lookup.
        /// </summary>
        public static async Task<Order> LoadOrder(string accesskey, int orderNr, string customernr)
        {
            Order order = new Order();
            try {

                GetOrderRequest req = new GetOrderRequest()
                {
                    AccessKey = accesskey,
                    OrderNr = orderNr
                };
                var respObj = await GetOrder(req);

                // A missing response or State -1 yields null rather than an exception, so callers
                // must treat null as "order not found or service error".
                if (respObj == null || respObj.State == -1)
                {
                    return null;
                }

                // The customer is fetched with the active server's key, not the accesskey
                // argument, so the two calls can use different keys. The customer response is not
                // checked for null or State before it is mapped.
                GetCustomerResponse customerResp = await GetCustomer(customernr);

                // The raw head and rows are stored on the shared Globals instance before the Order
                // is built, so they stay set even if a later mapping step throws. Other screens
                // read whatever order was loaded most recently.
                Globals.Instance.orderHeadInstance = respObj.OrderHead;
                // Throws if the response carries no rows, because ToList is called on OrderRows
                // without a null check.
                Globals.Instance.orderRowsInstance = respObj.OrderRows.ToList();

                order = Order.CreateOrderFromRequest(respObj);
                Customer customer = Customer.CreateFromGetCustomerRequest(customerResp);
                // OrderNr is taken from the argument, not from the response, so the model always
                // carries the number that was asked for.
                order.OrderNr = orderNr.ToString();
                order.OrderHead = OrderHead.CreateOrderHeadFromResponse(respObj, customer);
                // The lines are linked to order.Id as set by CreateOrderFromRequest, so this must
                // run after that call.
                order.OrderLines = Order.OrderLine.CreateOrderLinesFromResponse(respObj, order.Id);

                return order;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("ApplicationController.SearcharticlesAsync", ex.Message);
                // "throw ex" resets the stack trace to this frame, so callers see the failure as
                // originating here rather than in GetOrder, GetCustomer or the model builders.
                throw ex;
            }
        }
        public static async Task<GetOrderResponse> GetOrder(GetOrderRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetOrder);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetOrderResponse>(uri, jsonObject);
        }

        /// <summary>
        /// Reads the access key from the active stored server, so no key needs to be passed in.
        /// GetCustomer and GetContactsForCustomer work the same way.
        /// </summary>
        internal static async Task<GetCompanyInfoResponse> GetCompanyInfo()
        {
            var activeOO4Server = SQLiteController.GetActiveServer(ServerStaticPrefix.OO4Svc);
            GetCompanyInfoRequest req = new GetCompanyInfoRequest
            {
                AccessKey = activeOO4Server.AccessKey
            };

            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetCompanyInfo);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetCompanyInfoResponse>(uri, jsonObject);
        }

        internal static async Task<GetCustomerResponse> GetCustomer(string custNr)
        {
            var activeOO4Server = SQLiteController.GetActiveServer(ServerStaticPrefix.OO4Svc);
            GetCustomerRequest req = new GetCustomerRequest
            {
                AccessKey = activeOO4Server.AccessKey,
                Nr = custNr
            };

            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetCustomer);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetCustomerResponse>(uri, jsonObject);
        }

        internal static async Task<CreateCustomerResponse> CreateCustomer(CreateCustomerRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.CreateCustomer);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<CreateCustomerResponse>(uri, jsonObject);
        }
        internal static async Task<UpdateCustomerResponse> UpdateCustomer(UpdateCustomerRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.UpdateCustomer);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<UpdateCustomerResponse>(uri, jsonObject);
        }

        internal static async Task<SearchCustomerResponse> SearchCustomer(SearchCustomerRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.SearchCustomer);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<SearchCustomerResponse>(uri, jsonObject);
        }

        internal static async Task<SearchArticleResponseOO> SearchArticles(SearchArticleRequestOO req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.Searcharticle);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<SearchArticleResponseOO>(uri, jsonObject);
        }


        internal static async Task<GetArticlesResponse> GetArticles(GetArticlesRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.Getarticles);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetArticlesResponse>(uri, jsonObject);
        }

        internal static async Task<GetArticleResponse> GetArticle(GetArticleRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.Getarticle);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetArticleResponse>(uri, jsonObject);
        }

        /// <summary>
        /// Returns the booking response re-serialised as a JSON string, not as a typed object. A
        /// null response becomes the text "null".
        /// </summary>
        internal static async Task<string> GetArticleBookingDetails(GetArticleBookingsRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetArticleBookings);
            var jsonObject = AccessHelper.ToJSON(req);
            return JsonConvert.SerializeObject(await ServiceHelper.PostRequestAsync<GetArticleBookingsResponse>(uri, jsonObject));
        }

        internal static async Task<GetArticlesAndArticleGroupsResponse> GetArticlesAndGroups(GetArticlesAndArticleGroupsRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetArticlesAndGroups);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetArticlesAndArticleGroupsResponse>(uri, jsonObject);
        }

        internal static async Task<SearchOrderResponse> SearchOrder(SearchOrderRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.SearchOrder);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<SearchOrderResponse>(uri, jsonObject);
        }

        internal static async Task<GetPackagesForOrderResponse> GetPackagesForOrder(GetPackageForOrderRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetPackagesForOrder);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetPackagesForOrderResponse>(uri, jsonObject);
        }
        internal static async Task<SaveFavoritesResponse> SaveFavorites(SaveFavoritesRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.SaveFavorites);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<SaveFavoritesResponse>(uri, jsonObject);
        }

        internal static async Task<GetFavoritesResponse> GetFavorites(GetFavoritesRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetFavorites);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetFavoritesResponse>(uri, jsonObject);
        }

        /// <summary>
        /// Takes the same request and response types as CreateOrder and differs only in the
        /// endpoint. Unlike CreateOrder, it lets exceptions propagate.
        /// </summary>
        internal static async Task<CreateOrderResponse> UpdateOrder(CreateOrderRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.UpdateOrder);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<CreateOrderResponse>(uri, jsonObject);
        }

        /// <summary>
        /// The current user's id is stamped onto the request before it is serialised, overwriting
        /// any value the caller set. The same applies to the delivery-note and pick-list prints,
        /// but not to PrintDeliveryClaim.
        /// </summary>
        internal static async Task<PrintOrderAckResponse> PrintOrderAck(PrintOrderAckRequest req)
        {
            req.UserId = ApplicationController.GetCurrentUsersId();
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.PrintOrderAck);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<PrintOrderAckResponse>(uri, jsonObject);
        }
        internal static async Task<PrintDeliveryNoteResponse> PrintDeliveryNote(PrintDeliveryNoteRequest req)
        {
            req.UserId = ApplicationController.GetCurrentUsersId();
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.PrintDeliveryNote);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<PrintDeliveryNoteResponse>(uri, jsonObject);
        }

        internal static async Task<PrintPickListResponse> PrintPickList(PrintPicklistRequest req)
        {
            req.UserId = ApplicationController.GetCurrentUsersId();
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.PrintPickList);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<PrintPickListResponse>(uri, jsonObject);
        }
        /// <summary>
        /// Blocks the calling thread on the async post. Calling this from a thread with a
        /// synchronisation context, such as the UI thread, can deadlock if the awaited code resumes
        /// on that context.
        /// </summary>
        internal static GetRegisterResponse GetRegisterSync(GetRegisterRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetRegister);
            var jsonObject = AccessHelper.ToJSON(req);
            return ServiceHelper.PostRequestAsync<GetRegisterResponse>(uri, jsonObject).GetAwaiter().GetResult();
        }

        internal static async Task<GetRegisterResponse> GetRegisterAsync(GetRegisterRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetRegister);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetRegisterResponse>(uri, jsonObject);
        }

        internal static async Task<GetUnitResponse> GetUnitsAsync(GetUnitRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetUnits);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetUnitResponse>(uri, jsonObject);
        }

        internal static async Task<PrintDeliveryClaimResponse> PrintDeliveryClaim(PrintDeliveryClaimRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.PrintDeliveryClaim);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<PrintDeliveryClaimResponse>(uri, jsonObject);
        }

        internal static async Task<GetSellersResponse> GetSellersList(GetSellersRequest req)
        {
            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetSellers);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetSellersResponse>(uri, jsonObject);
        }

        internal static async Task<GetContactsResponse> GetContactsForCustomer(string custNr)
        {
            var activeOO4Server = SQLiteController.GetActiveServer(ServerStaticPrefix.OO4Svc);
            GetContactsRequest req = new GetContactsRequest
            {
                AccessKey = activeOO4Server.AccessKey,
                CustomerNr = custNr
            };

            var uri = AccessHelper.GetURIAndSetAccessKey(req, ERPMethods.GetContacts);
            var jsonObject = AccessHelper.ToJSON(req);
            return await ServiceHelper.PostRequestAsync<GetContactsResponse>(uri, jsonObject);
        }
    }
}

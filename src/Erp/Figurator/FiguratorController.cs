/*
 * Exposes the ERP API as static methods the app calls for units, sales and purchase orders,
 * products, stock-take, transfer and adjustment journals, shipping, printing and login. A static
 * constructor runs once. It builds the shared HttpClient's base address from the active Figurator
 * server record, stores that address under BaseUrl in CustomContext, and resolves each provider
 * field from CustomContext. Most methods forward to a single provider call, and many list methods
 * fetch one page, usually page 1 with 50 entries, and return only its Data. Login state is shared
 * across members. AuthenticateUser puts the token on Client's default headers and caches it under
 * AUTH_ plus the username, LogOutUser clears both, and the product methods that pass Client re-add
 * the cached token when the header is missing. Units are cached under one fixed key that GetUnits
 * and GetDecimalsForUnit both read and fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Dpab.Figurator.Libs.Sdk.Features.Application;
using Dpab.Figurator.Libs.Sdk.Features.Application.Context;

using Android.Content;
using Dpab.Figurator.Libs.Shared.Features.Api.Authentication.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Api.Authentication.Models;
using Dpab.Figurator.Libs.Shared.Features.Api.Pagination.Models;
using Dpab.Figurator.Libs.Shared.Features.Application.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Cache.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Cache.Models;
using Dpab.Figurator.Libs.Shared.Features.Company.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Common;
using Dpab.Figurator.Libs.Shared.Features.Journal.Purchase.Interface;
using Dpab.Figurator.Libs.Shared.Features.Journal.Purchase.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductAdjustmentJournals.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductAdjustmentJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductCauses.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductCauses.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductLocation;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Warehouse.Interface;
using Dpab.Figurator.Libs.Shared.Features.Printing.Interface;
using Dpab.Figurator.Libs.Shared.Features.Printing.Models;
using Dpab.Figurator.Libs.Shared.Features.Sales.OrderShippingInfo.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Sales.OrderShippingInfo.Models;
using Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Models;
using Dpab.Figurator.Libs.Shared.Features.Shipping.Interface;
using Dpab.Figurator.Libs.Shared.Features.Shipping.Models;
using Dpab.Figurator.Libs.Shared.Features.Supplier.Interface;
using Dpab.Figurator.Libs.Shared.Features.Supplier.Models;
using Dpab.Figurator.Libs.Shared.Features.Unit.Interface;
using Dpab.Figurator.Libs.Shared.Features.Unit.Models;
using Dpab.Figurator.Libs.Shared.Features.WorkOrders.Interface;
using Dpab.Figurator.Libs.Shared.Features.WorkOrders.Models;
using Flurl;
using Logistik.Controllers;
using Logistik.Common.Enums;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using Newtonsoft.Json;
using Warehouse = Dpab.Figurator.Libs.Shared.Features.Warehouse.Models.Warehouse;

namespace Logistik.Erp.Figurator;

/// <summary>
/// Every member is static, so the providers, Client and Client's default headers are shared by all
/// callers in the process.
/// </summary>
public class FiguratorController
{
    /// <summary>
    /// Each provider is static readonly and assigned once in the static constructor from whatever
    /// CustomContext.Resolve returns at that moment.
    /// </summary>
    private static readonly IWarehouseProvider _warehouseProvider;
    private static readonly ICacheProvider _cacheProvider;
    private static readonly IProductAdjustmentJournalProvider _productAdjustmentJournalProvider;
    private static readonly IProductTransferJournalProvider _productTransferJournalProvider;
    private static readonly IProductTransferJournalLineProvider _productTransferJournalLineProvider;
    private static readonly IProductStockTakeJournalProvider _productStockTakeJournalProvider;
    private static readonly IProductStockTakeJournalLineProvider _productStockTakeJournalLineProvider;
    private static readonly IPurchaseOrderProvider _purchaseOrderProvider;
    private static readonly IPurchaseOrderLineProvider purchaseOrderLineProvider;
    private static readonly IProductSerialProvider _productSerialProvider;
    private static readonly IProductBatchProvider _productBatchProvider;
    private static readonly ISalesOrderProvider _salesOrderProvider;
    private static readonly ISalesOrderLineProvider _salesOrderLineProvider;
    private static readonly IProductProvider _productProvider;
    private static readonly IProductCauseProvider _productCauseProvider;
    private static readonly IAuthenticationProvider _authenticationProvider;
    private static readonly IApplicationProvider _applicationProvider;
    private static readonly ISupplierProvider _supplierProvider;
    private static readonly IShippingProvider _shippingProvider;
    private static readonly IOrderShippingInfoProvider _orderShippingInfoProvider;
    private static readonly IPrintProvider _printProvider;
    private static readonly IUnitProvider _unitProvider;
    private static readonly IWorkOrderProvider _workOrderProvider;
    
    /// <summary>
    /// Shared HttpClient whose BaseAddress is the Figurator server URL. It stays null if no active
    /// Figurator server is stored when the class is first used. Its DefaultRequestHeaders carry the
    /// AuthorizationToken set at login, for requests sent through it.
    /// </summary>
    public static HttpClient Client;

    /// <summary>
    /// Runs once, before the first access to any member. An exception here, such as a Port that
    /// int.Parse cannot read, surfaces as TypeInitializationException on every later access to the
    /// class.
    /// </summary>
    static FiguratorController()
    {
        #region ApiServices
        // The server record is read only here for the address, so changing the active server later
        // does not change Client's BaseAddress. GetProductsAsync reads the record again on each
        // call for its WarehouseId.
        var server = SQLiteController.GetActiveServerByServerType(ServerType.Figurator);
        // If no active Figurator server is stored, this block is skipped, Client stays null and
        // BaseUrl is not set.
        if (server is not null)
        {
            // Flurl assembles the address from the stored host, port and scheme. The port must
            // parse as an int or FormatException is thrown.
            var baseUrl = new Url()
            {
                Host = server.ServerAddress,
                Port = int.Parse(server.Port),
                Scheme = server.Protocol,
            };

            // Flurl's Url is changed in place, so the suffix segment, appended without full
            // encoding, is part of both ToString results below.
            baseUrl.AppendPathSegment(server.Suffix, false);
            // The same string is stored under BaseUrl and used as Client's BaseAddress, so both
            // refer to the same server.
            CustomContext.Set("BaseUrl", baseUrl.ToString());
            Client = new HttpClient
            {
                BaseAddress = new Uri(baseUrl.ToString())
            };
        }
   
        #endregion
        
        #region ProviderServices

        // Providers are resolved whether or not a server was found, so they exist even when Client
        // is null.
        _warehouseProvider = CustomContext.Resolve<IWarehouseProvider>();
        _cacheProvider = CustomContext.Resolve<ICacheProvider>();
        _productAdjustmentJournalProvider = CustomContext.Resolve<IProductAdjustmentJournalProvider>();
        _productTransferJournalProvider = CustomContext.Resolve<IProductTransferJournalProvider>();
        _productTransferJournalLineProvider = CustomContext.Resolve<IProductTransferJournalLineProvider>();
        _purchaseOrderProvider = CustomContext.Resolve<IPurchaseOrderProvider>();
        purchaseOrderLineProvider = CustomContext.Resolve<IPurchaseOrderLineProvider>();
        _salesOrderProvider = CustomContext.Resolve<ISalesOrderProvider>();
        _salesOrderLineProvider = CustomContext.Resolve<ISalesOrderLineProvider>();
        _authenticationProvider = CustomContext.Resolve<IAuthenticationProvider>();
        _productProvider = CustomContext.Resolve<IProductProvider>();
        _applicationProvider = CustomContext.Resolve<IApplicationProvider>();
        _productStockTakeJournalProvider = CustomContext.Resolve<IProductStockTakeJournalProvider>();
        _productStockTakeJournalLineProvider = CustomContext.Resolve<IProductStockTakeJournalLineProvider>();
        _supplierProvider = CustomContext.Resolve<ISupplierProvider>();
        _productSerialProvider = CustomContext.Resolve<IProductSerialProvider>();
        _productBatchProvider = CustomContext.Resolve<IProductBatchProvider>();
        _printProvider = CustomContext.Resolve<IPrintProvider>();
        _shippingProvider = CustomContext.Resolve<IShippingProvider>();
        _orderShippingInfoProvider = CustomContext.Resolve<IOrderShippingInfoProvider>();
        _unitProvider = CustomContext.Resolve<IUnitProvider>();
        _productCauseProvider = CustomContext.Resolve<IProductCauseProvider>();
        _workOrderProvider = CustomContext.Resolve<IWorkOrderProvider>();
        #endregion
    }

    /// <summary>
    /// Returns units keyed by UnitId. It fetches them once and serves later calls from the cache.
    /// Only page 1 with 50 entries is requested, so any units past the first 50 never appear. A
    /// duplicate UnitId makes ToDictionary throw ArgumentException before anything is cached.
    /// </summary>
    public static async Task<Dictionary<string, DpabUnit>> GetUnits()
    {
        // The key is the fixed string PC_1, also used by GetDecimalsForUnit, so whichever of the
        // two runs first fills the entry for both.
        var cacheKey = $"PC_{1}";
        var productCauses = _cacheProvider.Get<Dictionary<string, DpabUnit>>(cacheKey);

        // A null from the cache triggers the fetch. A cached dictionary, even an empty one, is
        // returned as it is.
        if (productCauses == null)
        {
            productCauses = (await _unitProvider.GetUnitListAsync(new DpabUnitQuery(), 1, 50, 0)).Data.ToDictionary(x => x.UnitId, x=> x);
            _cacheProvider.Set(cacheKey, productCauses);
        }

        return productCauses;
    }
    
    /// <summary>
    /// Synchronous lookup of a unit's NumberOfDecimals by UnitId. It returns null when the unit is
    /// not among the cached units, and a null unitKey makes TryGetValue throw
    /// ArgumentNullException.
    /// </summary>
    public static int? GetDecimalsForUnit(string unitKey)
    {
        var cacheKey = $"PC_{1}";
        var productCauses = _cacheProvider.Get<Dictionary<string, DpabUnit>>(cacheKey);
        
        if (productCauses == null)
        {
            // On a cache miss the async fetch runs on a thread-pool thread through Task.Run, and
            // the caller blocks in GetResult until it completes. An exception from the fetch is
            // rethrown as itself rather than wrapped in AggregateException.
            productCauses = Task.Run(async () =>
            {
                return await _unitProvider.GetUnitListAsync(new DpabUnitQuery(), 1, 50, 0);
            }).GetAwaiter().GetResult().Data.ToDictionary(x => x.UnitId, x=> x);
            _cacheProvider.Set(cacheKey, productCauses);
        }



        // The dictionary uses the default string comparer, so matching is case-sensitive. Example:
        // a cached unit with UnitId "st" and NumberOfDecimals 0 gives 0, while "ST" or an unknown
        // key gives null, which lets callers tell a zero-decimal unit from a missing one.
        if (!productCauses.TryGetValue(unitKey, out var value))
        {
            return null;
        }

        return (int)value.NumberOfDecimals;

    }

    /// <summary>
    /// Returns pickable work orders sorted by WorkOrderId. It returns an empty list when
    /// ErpHelper.IsAgri() is true and also when anything inside throws, so a failed request looks
    /// the same to callers as having no work orders.
    /// </summary>
    public static async Task<List<DpabPickableWorkOrders>> GetPickableWorkOrders()
    {
        try
        {
            if (ErpHelper.IsAgri())
            {
                return new List<DpabPickableWorkOrders>();
            }

            // Only page 1 with 50 entries is requested, and the sort orders that page alone, not
            // the full set on the server.
            return (await _workOrderProvider.GetPickableWorkOrdersAsync(new DpabPickableWorkOrdersQuery(), 1, 50)).OrderBy(x => x.WorkOrderId).ToList();
        }
        catch
        {
            return new List<DpabPickableWorkOrders>();
        }
    }

    /// <summary>
    /// This method and the next two each return the Data of page 1, 50 entries, skip 0, from the
    /// shipping provider, with no caching between calls.
    /// </summary>
    public static async Task<List<DpabDeliveryMethod>> GetWaysOfDelivery()
    {
        return (await _shippingProvider.GetDeliveryMethodListAsync(new DpabDeliveryMethodQuery(), 1, 50, 0)).Data;
    }

    public static async Task<List<DpabFreightForwarder>> GetDispatchers()
    {
        return (await _shippingProvider.GetFreightForwarderListAsync(new DpabFreightForwarderQuery(), 1, 50, 0)).Data;
    }

    public static async Task<List<DpabDeliveryTerm>> GetTermsOfDelivery()
    {
        return (await _shippingProvider.GetDeliveryTermListAsync(new DpabDeliveryTermQuery(), 1, 50, 0)).Data;
    }

    public static async Task RemoveSalesOrderLine(string salesOrderId, string lineId)
    {
        await _salesOrderLineProvider.DeleteAsync(salesOrderId, lineId);
    }
    
    public static async Task RemovePurchaseOrderLine(string salesOrderId, string lineId)
    {
        await purchaseOrderLineProvider.DeleteAsync(salesOrderId, lineId);
    }

    public static async Task<DpabOrderShippingInfo> PostOrderShippingInfo(DpabSalesOrder salesOrder, DpabOrderShippingInfo journal)
    {
        return await _orderShippingInfoProvider.PostAsync(salesOrder, journal);
    }

    /// <summary>
    /// The lock status comes straight from the provider. This class keeps no record of held locks,
    /// so releasing one through UnlockPurchaseOrderAsync is up to the caller. The sales order,
    /// stock-take and transfer journal pairs below work the same way.
    /// </summary>
    public static async Task<EntityLockStatus> LockPurchaseOrderAsync(string id)
    {
        return await _purchaseOrderProvider.LockAsync(id);
    }

    public static async Task UnlockPurchaseOrderAsync(string id)
    {
        await _purchaseOrderProvider.UnlockAsync(id);
    }

    public static async Task<EntityLockStatus> LockSalesOrderAsync(string id)
    {
        return await _salesOrderProvider.LockAsync(id);
    }

    public static async Task PrintDeliveryNote(string orderId)
    {
        await _salesOrderProvider.DeliveryNote(orderId);
    }

    public static async Task<string> LatestJournal(string id, DpabOrderJournalType journalType)
    {
        return await _salesOrderProvider.LatestJournal(id, journalType);
    }

    public static async Task UnlockSalesOrderAsync(string id)
    {
        await _salesOrderProvider.UnlockAsync(id);
    }

    public static async Task<PrintLabel> PostLabelAsync(PrintLabel label)
    {
        return await _printProvider.PostAsync(label);
    }

    public static async Task<List<string>> GetPrintListAsync()
    {
        return await _printProvider.GetListAsync();
    }

    /// <summary>
    /// pageNumber and pageSize default to 1 and 200 and are passed through, so callers can go past
    /// the fixed 50-entry pages used by most lists here.
    /// </summary>
    public static async Task<List<DpabSalesOrderListItem>> GetSalesOrderList(SalesOrderListQuery query, int pageNumber = 1, int pageSize = 200)
    {
        return (await _salesOrderProvider.GetListAsync(query: query, pageNumber, pageSize)).Data;
    }

    public static async Task SalesFraktExport(string id)
    {
        await _salesOrderProvider.FraktExport(id);
    }

    public static async Task<DpabSalesOrder> UpdateSalesOrder(DpabSalesOrder salesOrder, string id)
    {
        return await _salesOrderProvider.PutAsync(id: id, resource: salesOrder);
    }

    public static async Task<DpabSalesOrderPosting> PostingSalesOrder(DpabSalesOrderPosting posting, string id)
    {
        return await _salesOrderProvider.PostingAsync(posting: posting, id: id);
    }

    /// <summary>
    /// Only page 1 with 50 lines of the order is returned.
    /// </summary>
    public static async Task<List<DpabSalesOrderLine>> GetSalesOrderLines(string salesId)
    {
        return (await _salesOrderLineProvider.GetListAsync(salesId, 1, 50)).Data;
    }

    public static async Task<DpabSalesOrderLine> GetSalesOrderLine(string salesOrderId, string lineId)
    {
        return await _salesOrderLineProvider.GetAsync(salesOrderId: salesOrderId, lineId: lineId);
    }

    public static async Task<DpabSalesOrder> GetSalesOrder(string id)
    {
        return await _salesOrderProvider.GetAsync(id: id);
    }

    public static async Task<DpabSalesOrderLine> AddSalesOrderLine(string salesId, DpabSalesOrderLine salesOrderLine)
    {
        return await _salesOrderLineProvider.PostAsync(salesOrderId: salesId, resource: salesOrderLine);
    }

    /// <summary>
    /// productStockTakeJournalLine is the sales order line sent for lineId on the order
    /// salesOrderId.
    /// </summary>
    public static async Task<DpabSalesOrderLine> UpdateSalesOrderLine(string salesOrderId, string lineId, DpabSalesOrderLine productStockTakeJournalLine)
    {
        return await _salesOrderLineProvider.PutAsync(salesOrderId: salesOrderId, lineId: lineId, resource: productStockTakeJournalLine);
    }

    public static async Task<DpabPurchaseOrder> AddPurchaseOrder(DpabPurchaseOrder dpabPurchaseOrder)
    {
        return await _purchaseOrderProvider.PostAsync(resource: dpabPurchaseOrder);
    }

    public static async Task<DpabPurchaseOrderLine> AddPurchaseOrderLine(string purchaseOrderId, DpabPurchaseOrderLine dpabPurchaseOrderLine)
    {
        return await purchaseOrderLineProvider.PostAsync(purchaseOrderId, resource: dpabPurchaseOrderLine);
    }

    /// <summary>
    /// purchaseOrderId is passed as the provider's journalId argument, and
    /// productStockTakeJournalLine is the purchase order line sent for lineId.
    /// </summary>
    public static async Task<DpabPurchaseOrderLine> UpdatePurchaseOrderLine(string purchaseOrderId, string lineId, DpabPurchaseOrderLine productStockTakeJournalLine)
    {
        return await purchaseOrderLineProvider.PutAsync(journalId: purchaseOrderId, lineId: lineId, resource: productStockTakeJournalLine);
    }

    /// <summary>
    /// Paging is taken from the caller, defaulting to page 1 with 200 entries, and ToList copies
    /// Data into a new list.
    /// </summary>
    public static async Task<List<DpabPurchaseOrder>> GetPurchaseOrders(DpabPurchaseOrderListQuery query, int pageNumber = 1, int pageSize = 200)
    {
        return (await _purchaseOrderProvider.GetListAsync(query: query, pageNumber: pageNumber, pageSize: pageSize)).Data.ToList();
    }

    public static async Task<DpabPurchaseOrder> GetPurchaseOrder(string id)
    {
        return await _purchaseOrderProvider.GetAsync(id: id);
    }

    public static async Task<DpabPurchaseOrderPosting> PostingPurchaseOrder(DpabPurchaseOrderPosting order, string purchaseOrderId) 
    {
        return await _purchaseOrderProvider.PostingAsync(posting: order, id: purchaseOrderId);
    }

    /// <summary>
    /// Serials here and batches in the next method are limited to page 1 with 50 entries per
    /// product.
    /// </summary>
    public static async Task<List<ProductSerial>> GetProductSerialAsync(string productId)
    {
        return (await _productSerialProvider.GetProductSerialAsync(productId, 1, 50)).Data;
    }
    
    public static async Task<List<ProductBatch>> GetProductBatchAsync(string productId)
    {
        return (await _productBatchProvider.GetProductBatchAsync(productId, 1, 50)).Data;
    }

    public static async Task<ProductBatch> PostProductBatchAsync(string productId, CreateProductBatch batch)
    {
        return await _productBatchProvider.PostProductBatchAsync(productId, batch);
    }

    public static async Task<ProductSerial> PostProductSerialAsync(string productId, CreateProductSerial productSerial)
    {
        return await _productSerialProvider.PostProductSerialAsync(productId, productSerial);
    }

    public static async Task<List<DpabErpCompany>> GetCompaniesAsync()
    {
        return await _applicationProvider.GetCompaniesAsync();
    }

    /// <summary>
    /// Only the first 50 warehouses, from page 1, are returned.
    /// </summary>
    public static async Task<List<Warehouse>> GetWarehousesAsync()
    {
        return (await _warehouseProvider.GetWarehousesAsync(1, 50)).Data;
    }

    /// <summary>
    /// The locations of a warehouse; only the first 50 are returned.
    /// </summary>
    public static async Task<List<ProductLocationListResponse>> GetProductLocationsAsync(string warehouseId)
    {
        return (await _warehouseProvider.GetWarehouseLocationsAsync(warehouseId, 1, 50)).Data.ToList();
    }

    public static async Task<List<DpabProductCause>> GetProductCausesAsync()
    {
        return (await _productCauseProvider.GetListAsync(1, 50)).Data.ToList();
    }

    /// <summary>
    /// Order matters. The request is posted first, so if PostAsync throws, the existing header,
    /// cached token and stored credentials stay unchanged. On success the token replaces any
    /// previous AuthorizationToken header and is cached for the header-restoring product methods.
    /// The username, password and company id are then stored in CustomContext.
    /// </summary>
    public static async Task AuthenticateUser(string username, string password, string companyId, Context context)
    {
        var authRequest = new AuthenticationRequest()
        {
            UserName = username,
            Password = password,
            CompanyId = companyId
        };
        
        // The relative endpoint authenticate is resolved against Client's BaseAddress, so this
        // needs the static constructor to have created Client.
        var authResponse = await PostAsync<AuthenticationResponse>("authenticate", authRequest, context);
        
        // DefaultRequestHeaders.Add appends a value rather than replacing one, so the old token is
        // removed first. Without this, a second login would send two AuthorizationToken values.
        if (Client.DefaultRequestHeaders.Contains("AuthorizationToken"))
        {
            Client.DefaultRequestHeaders.Remove("AuthorizationToken");
        }
            
        Client.DefaultRequestHeaders.Add("AuthorizationToken", authResponse.Token);
        // Example: logging in as user1 caches the token under AUTH_user1, which GetProductsAsync
        // looks up when the header is missing and CustomContext's Username is user1.
        var cacheKey = $"AUTH_{username}";
        _cacheProvider.Set(cacheKey, authResponse.Token);
            
        CustomContext.Set("Username", username);
        CustomContext.Set("Password", password);
        CustomContext.Set("CompanyId", companyId);
    }
    
    /// <summary>
    /// Serializes data with Newtonsoft.Json into a UTF-8 JSON body, posts it to endpoint relative
    /// to Client's BaseAddress, and deserializes a success response body into T. Every non-success
    /// status throws HttpRequestException with the localized gw_loginInvalidCredentials text from
    /// context's resources, whatever the endpoint or status. Transport failures surface as
    /// HttpClient's own exceptions.
    /// </summary>
    public static async Task<T> PostAsync<T>(string endpoint, object data, Context context)
    {
        var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

        var response = await Client.PostAsync(endpoint, content);
        if (response.IsSuccessStatusCode)
        {
            var responseData = await response.Content.ReadAsStringAsync();
            // A response body of null deserializes to null for reference types.
            return JsonConvert.DeserializeObject<T>(responseData);
        }

        throw new HttpRequestException(context.Resources.GetString(Resource.String.gw_loginInvalidCredentials));
    }

    /// <summary>
    /// Clears the session. The cached token is overwritten with an empty string rather than
    /// removed, Username and Password are blanked, and CompanyId is left in CustomContext.
    /// </summary>
    public static void LogOutUser()
    {
        // The username must be read before it is blanked below, because the cache key is built
        // from it.
        var key = CustomContext.Get<string>("Username");
        var cacheKey = $"AUTH_{key}";
        _cacheProvider.Set(cacheKey, string.Empty);
        CustomContext.Set("Username", string.Empty);
        CustomContext.Set("Password", string.Empty);

        // The header is removed only if present, so calling this with no token set does not throw.
        if (Client.DefaultRequestHeaders.Contains("AuthorizationToken"))
        {
            Client.DefaultRequestHeaders.Remove("AuthorizationToken");
        }
    }

    /// <summary>
    /// Fetches one product with standard locations, stock information and active dimensions for the
    /// WarehouseId on the active Figurator server record, which is read on every call. The request
    /// goes through Client.
    /// </summary>
    public static async Task<DpabProduct> GetProductsAsync(string productId)
    {
        var warehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;
        // If the header is missing, the token cached under AUTH_ plus the current CustomContext
        // username is added first. After LogOutUser that cached value is an empty string, so an
        // empty token is what gets added.
        if (!Client.DefaultRequestHeaders.Contains("AuthorizationToken"))
        {
            var username = CustomContext.Get<string>("Username");
            var cacheKeyToken = $"AUTH_{username}";
            var authToken = _cacheProvider.Get<string>(cacheKeyToken);
            Client.DefaultRequestHeaders.Add("AuthorizationToken", authToken);
        }
        
        return await _productProvider.GetProductAsync(Client, productId, new GetProductOptions()
        {
            WithStandardLocations = true,
            WithStockInformation = true,
            Warehouse = warehouseId,
            WithActiveDimensions = true
        });
    }
    
    /// <summary>
    /// Blocking variant. It runs the provider overload that takes only productId on a thread-pool
    /// thread and waits for it. It neither checks nor adds the AuthorizationToken header and
    /// requests none of the options used by GetProductsAsync.
    /// </summary>
    public static DpabProduct GetSync(string artno)
    {
        return Task.Run(async () =>
        {
            return await _productProvider.GetProductAsync(productId: artno);
        }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Restores the header the same way as GetProductsAsync, then sends the product update through
    /// Client.
    /// </summary>
    public static async Task<DpabProduct> UpdateProductAsync(string productId, DpabProduct product)
    {
        if (!Client.DefaultRequestHeaders.Contains("AuthorizationToken"))
        {
            var username = CustomContext.Get<string>("Username");
            var cacheKeyToken = $"AUTH_{username}";
            var authToken = _cacheProvider.Get<string>(cacheKeyToken);
            Client.DefaultRequestHeaders.Add("AuthorizationToken", authToken);
        }
        
        return await _productProvider.UpdateProductAsync(Client, productId, product);
    }
    
    /// <summary>
    /// Same header restore, then changes the product's standard location through Client and returns
    /// the provider's result.
    /// </summary>
    public static async Task<ProductStandardLocation> UpdateStandardProductLocationAsync(string productId, DpabChangeProductStandardLocation changeProductStandardLocation)
    {
        if (!Client.DefaultRequestHeaders.Contains("AuthorizationToken"))
        {
            var username = CustomContext.Get<string>("Username");
            var cacheKeyToken = $"AUTH_{username}";
            var authToken = _cacheProvider.Get<string>(cacheKeyToken);
            Client.DefaultRequestHeaders.Add("AuthorizationToken", authToken);
        }
        
        return await _productProvider.UpdateProductStandardLocationAsync(Client, productId, changeProductStandardLocation);
    }
    
    /// <summary>
    /// This query overload returns at most 50 products from page 1. It uses the provider overload
    /// without Client, so no header restore happens here.
    /// </summary>
    public static async Task<List<DpabProduct>> GetProductsAsync(ProductListQuery query)
    {
        return (await _productProvider.GetProductsAsync(query: query, pageNumber: 1, pageSize: 50)).Data.ToList();
    }

    /// <summary>
    /// Any exception from PingAsync, whatever its cause, yields false, so this reports reachability
    /// and does not throw.
    /// </summary>
    public static async Task<bool> IsServerUpAsync()
    {
        try
        {
            await _applicationProvider.PingAsync();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Creating and committing are separate calls. A journal created here stays uncommitted until
    /// CommitAdjustmentJournalAsync is called with its id.
    /// </summary>
    public static async Task<ProductAdjustmentJournal> AdjustmentAsync(ProductAdjustmentJournal request)
    {
        return await _productAdjustmentJournalProvider.PostAsync(resource: request);
    }

    public static async Task<ProductAdjustmentJournal> CommitAdjustmentJournalAsync(string id)
    {
        return await _productAdjustmentJournalProvider.CommitJournalAsync(journalId: id);
    }
    
    /// <summary>
    /// Posted defaults to false, so a call without arguments lists unposted stock-take journals.
    /// The PaginatedResponse is returned as it is rather than unwrapped to Data.
    /// </summary>
    public static async Task<PaginatedResponse<ProductStockTakeJournalListItem>> GetStockTakeProductJournalsAsync(bool posted = false, int pageNumber = 1, int pageSize = 50)
    {
        var productJournalListQuery = new ProductJournalListQuery()
        {
            Posted = posted
        };
        
        return await _productStockTakeJournalProvider.GetListAsync(productJournalListQuery, pageNumber, pageSize);
    }

    public static async Task<EntityLockStatus> LockStockTakeJournalAsync(string id)
    {
        return await _productStockTakeJournalProvider.LockAsync(id);
    }

    public static async Task UnlockStockTakeJournalAsync(string id)
    {
        await _productStockTakeJournalProvider.UnlockAsync(id);
    }

    public static async Task<ProductStockTakeJournal> GetStockTakeProductJournalAsync(string id)
    {
        return await _productStockTakeJournalProvider.GetAsync(id);
    }

    /// <summary>
    /// The journal's own JournalId picks the target, so request must not be null. Whatever the
    /// provider returns is discarded.
    /// </summary>
    public static async Task UpdateStockTakeProductJournalAsync(ProductStockTakeJournal request)
    {
        await _productStockTakeJournalProvider.PutAsync(request.JournalId, request);
    }
    
    public static async Task<ProductStockTakeJournal> CommitStockTakeJournalAsync(string journalId)
    {
        return await _productStockTakeJournalProvider.CommitJournalAsync(journalId);
    }

    /// <summary>
    /// Creates a stock-take journal. Its lines are added through SaveJournalLine, and
    /// CommitStockTakeJournalAsync commits it by id.
    /// </summary>
    public static async Task<ProductStockTakeJournal> AddStockTakeJournalAsync(ProductStockTakeJournal journal)
    {
        return await _productStockTakeJournalProvider.PostAsync(journal);
    }
    
    public static async Task<ProductTransferJournal> CommitTransferJournalAsync(string journalId)
    {
        return await _productTransferJournalProvider.CommitJournalAsync(journalId);
    }

    /// <summary>
    /// Same header restore as GetProductsAsync, then page 1 with 50 of the product's available
    /// locations, fetched through Client.
    /// </summary>
    public static async Task<List<ProductLocationListResponse>> GetProductAvailableLocationsAsync(string productId)
    {
        if (!Client.DefaultRequestHeaders.Contains("AuthorizationToken"))
        {
            var username = CustomContext.Get<string>("Username");
            var cacheKeyToken = $"AUTH_{username}";
            var authToken = _cacheProvider.Get<string>(cacheKeyToken);
            Client.DefaultRequestHeaders.Add("AuthorizationToken", authToken);
        }
        
        return (await _productProvider.GetProductLocationsAsync(Client, productId, 1, 50)).Data.ToList();
    }

    public static async Task<ProductTransferJournal> TransferProducts(ProductTransferJournal request)
    {
        return await _productTransferJournalProvider.PostAsync(request);
    }
    
    /// <summary>
    /// The query and paging are passed through unchanged, and the full PaginatedResponse is
    /// returned.
    /// </summary>
    public static async Task<PaginatedResponse<ProductTransferJournalListItem>> GetProductTransferJournalsAsync(ProductJournalListQuery query, int pageNumber = 1, int pageSize = 50)
    {
        return await _productTransferJournalProvider.GetListAsync(query, pageNumber, pageSize);
    }
    
    public static async Task<EntityLockStatus> LockProductTransferJournalAsync(string id)
    {
        return await _productTransferJournalProvider.LockAsync(id);
    }

    public static async Task UnlockProductTransferJournalAsync(string id)
    {
        await _productTransferJournalProvider.UnlockAsync(id);
    }

    public static async Task DeleteProductTransferJournalAsync(string id)
    {
        await _productTransferJournalProvider.DeleteAsync(id);
    }

    public static async Task<ProductTransferJournal> GetProductTransferJournalAsync(string id)
    {
        return await _productTransferJournalProvider.GetAsync(id);
    }

    public static async Task<ProductTransferJournal> UpdateProductTransferJournalAsync(string id, ProductTransferJournal journal)
    {
        return await _productTransferJournalProvider.PutAsync(id, journal);
    }

    public static async Task<ProductTransferJournalLine> UpdateProductTransferJournalLineAsync(string journalId, string lineId,
        ProductTransferJournalLine productTransferJournalLine)
    {
        return await _productTransferJournalLineProvider.PutAsync(journalId: journalId, lineId: lineId, resource: productTransferJournalLine);
    }

    public static async Task<ProductTransferJournalLine> AddProductTransferJournalLineAsync(string journalId, ProductTransferJournalLine productTransferJournalLine)
    {
        return await _productTransferJournalLineProvider.PostAsync(journalId: journalId, resource: productTransferJournalLine);
    }

    /// <summary>
    /// productTransferJournalLine is passed to the provider as lineId.
    /// </summary>
    public static async Task RemoveProductTransferJournalLineAsync(string journalId, string productTransferJournalLine)
    {
        await _productTransferJournalLineProvider.DeleteAsync(journalId: journalId, lineId: productTransferJournalLine);
    }
    
    /// <summary>
    /// Deletes a line from a stock-take journal. productTransferJournalLine is passed as lineId.
    /// </summary>
    public static async Task RemoveStockTakeJournalLineProviderAsync(string journalId, string productTransferJournalLine)
    {
        await _productStockTakeJournalLineProvider.DeleteAsync(journalId: journalId, lineId: productTransferJournalLine);
    }

    /// <summary>
    /// Adds a new line to the stock-take journal journalId. UpdateJournalLine below replaces an
    /// existing line by lineId.
    /// </summary>
    public static async Task<ProductStockTakeJournalLine> SaveJournalLine(string journalId, ProductStockTakeJournalLine line)
    {
        return await _productStockTakeJournalLineProvider.PostAsync(journalId: journalId, resource: line);
    }
    
    public static async Task<ProductStockTakeJournalLine> UpdateJournalLine(string journalId, string lineId, ProductStockTakeJournalLine line)
    {
        return await _productStockTakeJournalLineProvider.PutAsync(journalId: journalId, resource: line,lineId: lineId);
    }

    public static async Task<DpabSupplier> GetSupplierAsync(string supplierId)
    {
        return await _supplierProvider.GetAsync(supplierId);
    }

    /// <summary>
    /// Paging and skip come from the caller, defaulting to page 1, 50 entries and skip 0. ToList
    /// copies the returned Data into a new list.
    /// </summary>
    public static async Task<List<DpabSupplier>> GetSupplierListAsync(DpabSupplierListQuery query, int pageNumber = 1, int pageSize = 50, int skip = 0)
    {
        return (await _supplierProvider.GetListAsync(query: query, pageNumber: pageNumber, pageSize: pageSize, skip: skip)).Data.ToList();
    }
}

// The SDK's providers: each method is one call of the Figurator REST API (paths under api/).
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Dpab.Figurator.Libs.Shared.Features.Api.Pagination.Models;
using Dpab.Figurator.Libs.Shared.Features.Application.Interfaces;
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

using static Dpab.Figurator.Libs.Sdk.Features.Api.ApiClient;
using WarehouseModel = Dpab.Figurator.Libs.Shared.Features.Warehouse.Models.Warehouse;

namespace Dpab.Figurator.Libs.Sdk.Features.Api
{
    /// <summary>
    /// Application-level calls that take no ids.
    /// </summary>
    internal sealed class ApplicationProvider : IApplicationProvider
    {
        /// <summary>
        /// A JSON array becomes the list. An empty body gives null rather than an empty list.
        /// </summary>
        public Task<List<DpabErpCompany>> GetCompaniesAsync()
            => ApiClient.GetAsync<List<DpabErpCompany>>("api/companies");

        /// <summary>
        /// Works as a reachability check. Any 2xx completes the task and the body is discarded. A
        /// missing BaseUrl throws before anything is sent, and a failing status throws through
        /// ApiClient's status mapping.
        /// </summary>
        public Task PingAsync()
            => ApiClient.GetAsync<object>("api/ping");
    }

    /// <summary>
    /// Warehouse lists, paged through the page and pageSize query values.
    /// </summary>
    internal sealed class WarehouseProvider : IWarehouseProvider
    {
        /// <summary>
        /// Example: pageNumber 1 and pageSize 25 request "api/warehouses?page=1&amp;pageSize=25".
        /// The numbers are sent as given, with no range check here.
        /// </summary>
        public Task<PaginatedResponse<WarehouseModel>> GetWarehousesAsync(int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<WarehouseModel>>("api/warehouses" + Query(("page", pageNumber), ("pageSize", pageSize)));

        /// <summary>
        /// The id is escaped as a single segment, so "WH 1" becomes "WH%201".
        /// </summary>
        public Task<PaginatedResponse<ProductLocationListResponse>> GetWarehouseLocationsAsync(string warehouseId, int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<ProductLocationListResponse>>($"api/warehouses/{Segment(warehouseId)}/locations" + Query(("page", pageNumber), ("pageSize", pageSize)));
    }

    internal sealed class WorkOrderProvider : IWorkOrderProvider
    {
        /// <summary>
        /// Unlike most list calls, the result is a plain list rather than a PaginatedResponse.
        /// </summary>
        public Task<List<DpabPickableWorkOrders>> GetPickableWorkOrdersAsync(DpabPickableWorkOrdersQuery query, int pageNumber, int pageSize)
            => ApiClient.GetAsync<List<DpabPickableWorkOrders>>("api/workorders/pickable" + Query(("page", pageNumber), ("pageSize", pageSize)));
    }

    internal sealed class UnitProvider : IUnitProvider
    {
        /// <summary>
        /// Zero values are still sent, because Query drops only nulls: page 2, size 10 and skip 0
        /// give "?page=2&amp;pageSize=10&amp;skip=0".
        /// </summary>
        public Task<PaginatedResponse<DpabUnit>> GetUnitListAsync(DpabUnitQuery query, int pageNumber, int pageSize, int skip)
            => ApiClient.GetAsync<PaginatedResponse<DpabUnit>>("api/units" + Query(("page", pageNumber), ("pageSize", pageSize), ("skip", skip)));
    }

    /// <summary>
    /// Three lookups that share the same page, pageSize and skip query shape.
    /// </summary>
    internal sealed class ShippingProvider : IShippingProvider
    {
        public Task<PaginatedResponse<DpabDeliveryMethod>> GetDeliveryMethodListAsync(DpabDeliveryMethodQuery query, int pageNumber, int pageSize, int skip)
            => ApiClient.GetAsync<PaginatedResponse<DpabDeliveryMethod>>("api/shipping/deliverymethods" + Query(("page", pageNumber), ("pageSize", pageSize), ("skip", skip)));

        public Task<PaginatedResponse<DpabFreightForwarder>> GetFreightForwarderListAsync(DpabFreightForwarderQuery query, int pageNumber, int pageSize, int skip)
            => ApiClient.GetAsync<PaginatedResponse<DpabFreightForwarder>>("api/shipping/freightforwarders" + Query(("page", pageNumber), ("pageSize", pageSize), ("skip", skip)));

        public Task<PaginatedResponse<DpabDeliveryTerm>> GetDeliveryTermListAsync(DpabDeliveryTermQuery query, int pageNumber, int pageSize, int skip)
            => ApiClient.GetAsync<PaginatedResponse<DpabDeliveryTerm>>("api/shipping/deliveryterms" + Query(("page", pageNumber), ("pageSize", pageSize), ("skip", skip)));
    }

    /// <summary>
    /// Looks up suppliers either by id or by search text.
    /// </summary>
    internal sealed class SupplierProvider : ISupplierProvider
    {
        /// <summary>
        /// A null id becomes an empty segment, which leaves the path as "api/suppliers/".
        /// </summary>
        public Task<DpabSupplier> GetAsync(string supplierId)
            => ApiClient.GetAsync<DpabSupplier>($"api/suppliers/{Segment(supplierId)}");

        /// <summary>
        /// A null query object or null Query text leaves "query" out of the URL. The paging values
        /// are always sent.
        /// </summary>
        public Task<PaginatedResponse<DpabSupplier>> GetListAsync(DpabSupplierListQuery query, int pageNumber, int pageSize, int skip)
            => ApiClient.GetAsync<PaginatedResponse<DpabSupplier>>("api/suppliers" + Query(("query", query?.Query), ("page", pageNumber), ("pageSize", pageSize), ("skip", skip)));
    }

    /// <summary>
    /// Lists printers and prints labels.
    /// </summary>
    internal sealed class PrintProvider : IPrintProvider
    {
        public Task<List<string>> GetListAsync()
            => ApiClient.GetAsync<List<string>>("api/printers");

        /// <summary>
        /// The label goes out as a JSON body, and the label the server returns is deserialized as
        /// the result.
        /// </summary>
        public Task<PrintLabel> PostAsync(PrintLabel label)
            => ApiClient.PostAsync<PrintLabel>("api/printing/labels", label);
    }

    internal sealed class OrderShippingInfoProvider : IOrderShippingInfoProvider
    {
        /// <summary>
        /// Both objects travel in one anonymous wrapper, serialized as a JSON object with
        /// SalesOrder and ShippingInfo properties.
        /// </summary>
        public Task<DpabOrderShippingInfo> PostAsync(DpabSalesOrder salesOrder, DpabOrderShippingInfo shippingInfo)
            => ApiClient.PostAsync<DpabOrderShippingInfo>("api/salesorders/shippinginfo", new { SalesOrder = salesOrder, ShippingInfo = shippingInfo });
    }

    /// <summary>
    /// Sales order search, read, update, posting, locking and document calls, all under
    /// api/salesorders.
    /// </summary>
    internal sealed class SalesOrderProvider : ISalesOrderProvider
    {
        /// <summary>
        /// Search is a POST: filters travel as the JSON body and paging goes in the URL. A null
        /// query sends no body.
        /// </summary>
        public Task<PaginatedResponse<DpabSalesOrderListItem>> GetListAsync(SalesOrderListQuery query, int pageNumber, int pageSize)
            => ApiClient.PostAsync<PaginatedResponse<DpabSalesOrderListItem>>("api/salesorders/search" + Query(("page", pageNumber), ("pageSize", pageSize)), query);

        public Task<DpabSalesOrder> GetAsync(string id)
            => ApiClient.GetAsync<DpabSalesOrder>($"api/salesorders/{Segment(id)}");

        /// <summary>
        /// The id in the path selects the order, and the whole resource is sent as the PUT body.
        /// </summary>
        public Task<DpabSalesOrder> PutAsync(string id, DpabSalesOrder resource)
            => ApiClient.PutAsync<DpabSalesOrder>($"api/salesorders/{Segment(id)}", resource);

        /// <summary>
        /// The arguments come as posting then id, the reverse of PutAsync.
        /// </summary>
        public Task<DpabSalesOrderPosting> PostingAsync(DpabSalesOrderPosting posting, string id)
            => ApiClient.PostAsync<DpabSalesOrderPosting>($"api/salesorders/{Segment(id)}/posting", posting);

        /// <summary>
        /// Sent with no content. The returned EntityLockStatus is deserialized from the response.
        /// </summary>
        public Task<EntityLockStatus> LockAsync(string id)
            => ApiClient.PostAsync<EntityLockStatus>($"api/salesorders/{Segment(id)}/lock", null);

        /// <summary>
        /// Unlock is a DELETE on the same lock path, and any 2xx completes it.
        /// </summary>
        public Task UnlockAsync(string id)
            => ApiClient.DeleteAsync($"api/salesorders/{Segment(id)}/lock");

        /// <summary>
        /// Triggers the action with an empty POST. Any response body is read and then discarded.
        /// </summary>
        public Task DeliveryNote(string id)
            => ApiClient.PostAsync<object>($"api/salesorders/{Segment(id)}/deliverynote", null);

        /// <summary>
        /// Same empty-POST pattern as DeliveryNote, on the fraktexport path.
        /// </summary>
        public Task FraktExport(string id)
            => ApiClient.PostAsync<object>($"api/salesorders/{Segment(id)}/fraktexport", null);

        /// <summary>
        /// The enum is cast to int first because Convert.ToString inside Query would otherwise send
        /// its name. The response must be a JSON string to deserialize into string.
        /// </summary>
        public Task<string> LatestJournal(string id, DpabOrderJournalType journalType)
            => ApiClient.GetAsync<string>($"api/salesorders/{Segment(id)}/journals/latest" + Query(("type", (int)journalType)));
    }

    /// <summary>
    /// Lines are always addressed under their sales order id.
    /// </summary>
    internal sealed class SalesOrderLineProvider : ISalesOrderLineProvider
    {
        /// <summary>
        /// Paging values go in the query, and the order id is escaped into the path.
        /// </summary>
        public Task<PaginatedResponse<DpabSalesOrderLine>> GetListAsync(string salesOrderId, int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<DpabSalesOrderLine>>($"api/salesorders/{Segment(salesOrderId)}/lines" + Query(("page", pageNumber), ("pageSize", pageSize)));

        /// <summary>
        /// Both ids are escaped separately, so a "/" in either one cannot shift the path.
        /// </summary>
        public Task<DpabSalesOrderLine> GetAsync(string salesOrderId, string lineId)
            => ApiClient.GetAsync<DpabSalesOrderLine>($"api/salesorders/{Segment(salesOrderId)}/lines/{Segment(lineId)}");

        /// <summary>
        /// Creates a line on the order and returns the server's copy.
        /// </summary>
        public Task<DpabSalesOrderLine> PostAsync(string salesOrderId, DpabSalesOrderLine resource)
            => ApiClient.PostAsync<DpabSalesOrderLine>($"api/salesorders/{Segment(salesOrderId)}/lines", resource);

        public Task<DpabSalesOrderLine> PutAsync(string salesOrderId, string lineId, DpabSalesOrderLine resource)
            => ApiClient.PutAsync<DpabSalesOrderLine>($"api/salesorders/{Segment(salesOrderId)}/lines/{Segment(lineId)}", resource);

        /// <summary>
        /// Any 2xx completes the delete. An unknown line surfaces as NotFoundException when the
        /// server answers 404.
        /// </summary>
        public Task DeleteAsync(string salesOrderId, string lineId)
            => ApiClient.DeleteAsync($"api/salesorders/{Segment(salesOrderId)}/lines/{Segment(lineId)}");
    }

    /// <summary>
    /// Follows the same search, posting and lock pattern as SalesOrderProvider, under
    /// api/purchaseorders.
    /// </summary>
    internal sealed class PurchaseOrderProvider : IPurchaseOrderProvider
    {
        /// <summary>
        /// Search is a POST, with the query as the JSON body and paging in the URL.
        /// </summary>
        public Task<PaginatedResponse<DpabPurchaseOrder>> GetListAsync(DpabPurchaseOrderListQuery query, int pageNumber, int pageSize)
            => ApiClient.PostAsync<PaginatedResponse<DpabPurchaseOrder>>("api/purchaseorders/search" + Query(("page", pageNumber), ("pageSize", pageSize)), query);

        public Task<DpabPurchaseOrder> GetAsync(string id)
            => ApiClient.GetAsync<DpabPurchaseOrder>($"api/purchaseorders/{Segment(id)}");

        /// <summary>
        /// Creates an order at the collection path and returns the order as the server sends it
        /// back.
        /// </summary>
        public Task<DpabPurchaseOrder> PostAsync(DpabPurchaseOrder resource)
            => ApiClient.PostAsync<DpabPurchaseOrder>("api/purchaseorders", resource);

        /// <summary>
        /// The arguments come as posting then id, as in SalesOrderProvider.PostingAsync.
        /// </summary>
        public Task<DpabPurchaseOrderPosting> PostingAsync(DpabPurchaseOrderPosting posting, string id)
            => ApiClient.PostAsync<DpabPurchaseOrderPosting>($"api/purchaseorders/{Segment(id)}/posting", posting);

        /// <summary>
        /// Locks with an empty POST. Unlock below is a DELETE on the same path.
        /// </summary>
        public Task<EntityLockStatus> LockAsync(string id)
            => ApiClient.PostAsync<EntityLockStatus>($"api/purchaseorders/{Segment(id)}/lock", null);

        public Task UnlockAsync(string id)
            => ApiClient.DeleteAsync($"api/purchaseorders/{Segment(id)}/lock");
    }

    /// <summary>
    /// Line calls nested under the purchase order id.
    /// </summary>
    internal sealed class PurchaseOrderLineProvider : IPurchaseOrderLineProvider
    {
        public Task<DpabPurchaseOrderLine> PostAsync(string purchaseOrderId, DpabPurchaseOrderLine resource)
            => ApiClient.PostAsync<DpabPurchaseOrderLine>($"api/purchaseorders/{Segment(purchaseOrderId)}/lines", resource);

        /// <summary>
        /// The journalId argument fills the purchase order segment of the path.
        /// </summary>
        public Task<DpabPurchaseOrderLine> PutAsync(string journalId, string lineId, DpabPurchaseOrderLine resource)
            => ApiClient.PutAsync<DpabPurchaseOrderLine>($"api/purchaseorders/{Segment(journalId)}/lines/{Segment(lineId)}", resource);

        public Task DeleteAsync(string purchaseOrderId, string lineId)
            => ApiClient.DeleteAsync($"api/purchaseorders/{Segment(purchaseOrderId)}/lines/{Segment(lineId)}");
    }

    /// <summary>
    /// Product reads and updates. Overloads that take an HttpClient send on that client.
    /// </summary>
    internal sealed class ProductProvider : IProductProvider
    {
        /// <summary>
        /// A null query drops both searchField and query. SearchField is sent as its ToString()
        /// text, unlike the numeric type value in LatestJournal.
        /// </summary>
        public Task<PaginatedResponse<DpabProduct>> GetProductsAsync(ProductListQuery query, int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<DpabProduct>>("api/products" + Query(("searchField", query?.SearchField.ToString()), ("query", query?.Query), ("page", pageNumber), ("pageSize", pageSize)));

        /// <summary>
        /// Passing the caller's client makes ApiClient skip the SDK token and the 401 retry. Null
        /// options leave all four flags out, and any flags that are set are written as True or
        /// False.
        /// </summary>
        public Task<DpabProduct> GetProductAsync(HttpClient client, string productId, GetProductOptions options)
            => ApiClient.GetAsync<DpabProduct>($"api/products/{Segment(productId)}" + Query(
                ("warehouse", options?.Warehouse),
                ("withStandardLocations", options?.WithStandardLocations),
                ("withStockInformation", options?.WithStockInformation),
                ("withActiveDimensions", options?.WithActiveDimensions)), client);

        /// <summary>
        /// Goes out on the SDK's own client with its token and sends no options.
        /// </summary>
        public Task<DpabProduct> GetProductAsync(string productId)
            => ApiClient.GetAsync<DpabProduct>($"api/products/{Segment(productId)}");

        /// <summary>
        /// Uses the caller's client. The product is sent whole as the PUT body.
        /// </summary>
        public Task<DpabProduct> UpdateProductAsync(HttpClient client, string productId, DpabProduct product)
            => ApiClient.PutAsync<DpabProduct>($"api/products/{Segment(productId)}", product, client);

        /// <summary>
        /// Only the change object is sent, to the standardlocation sub-path, on the caller's
        /// client.
        /// </summary>
        public Task<ProductStandardLocation> UpdateProductStandardLocationAsync(HttpClient client, string productId, DpabChangeProductStandardLocation change)
            => ApiClient.PutAsync<ProductStandardLocation>($"api/products/{Segment(productId)}/standardlocation", change, client);

        /// <summary>
        /// Paged locations of one product, fetched on the caller's client.
        /// </summary>
        public Task<PaginatedResponse<ProductLocationListResponse>> GetProductLocationsAsync(HttpClient client, string productId, int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<ProductLocationListResponse>>($"api/products/{Segment(productId)}/locations" + Query(("page", pageNumber), ("pageSize", pageSize)), client);
    }

    /// <summary>
    /// Batches of one product: a paged list and creation.
    /// </summary>
    internal sealed class ProductBatchProvider : IProductBatchProvider
    {
        public Task<PaginatedResponse<ProductBatch>> GetProductBatchAsync(string productId, int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<ProductBatch>>($"api/products/{Segment(productId)}/batches" + Query(("page", pageNumber), ("pageSize", pageSize)));

        /// <summary>
        /// The CreateProductBatch body is posted, and the created ProductBatch is returned.
        /// </summary>
        public Task<ProductBatch> PostProductBatchAsync(string productId, CreateProductBatch batch)
            => ApiClient.PostAsync<ProductBatch>($"api/products/{Segment(productId)}/batches", batch);
    }

    /// <summary>
    /// Serials of one product, with the same shape as the batch calls.
    /// </summary>
    internal sealed class ProductSerialProvider : IProductSerialProvider
    {
        public Task<PaginatedResponse<ProductSerial>> GetProductSerialAsync(string productId, int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<ProductSerial>>($"api/products/{Segment(productId)}/serials" + Query(("page", pageNumber), ("pageSize", pageSize)));

        /// <summary>
        /// The CreateProductSerial body is posted, and the created ProductSerial is returned.
        /// </summary>
        public Task<ProductSerial> PostProductSerialAsync(string productId, CreateProductSerial serial)
            => ApiClient.PostAsync<ProductSerial>($"api/products/{Segment(productId)}/serials", serial);
    }

    internal sealed class ProductCauseProvider : IProductCauseProvider
    {
        /// <summary>
        /// No filter is sent here, only paging.
        /// </summary>
        public Task<PaginatedResponse<DpabProductCause>> GetListAsync(int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<DpabProductCause>>("api/productcauses" + Query(("page", pageNumber), ("pageSize", pageSize)));
    }

    /// <summary>
    /// Adjustment journals can be created and committed. This provider has no read or list call.
    /// </summary>
    internal sealed class ProductAdjustmentJournalProvider : IProductAdjustmentJournalProvider
    {
        public Task<ProductAdjustmentJournal> PostAsync(ProductAdjustmentJournal resource)
            => ApiClient.PostAsync<ProductAdjustmentJournal>("api/journals/adjustment", resource);

        /// <summary>
        /// Commit is an empty POST, and the journal is returned as the server reports it after
        /// committing.
        /// </summary>
        public Task<ProductAdjustmentJournal> CommitJournalAsync(string journalId)
            => ApiClient.PostAsync<ProductAdjustmentJournal>($"api/journals/adjustment/{Segment(journalId)}/commit", null);
    }

    internal sealed class ProductStockTakeJournalProvider : IProductStockTakeJournalProvider
    {
        /// <summary>
        /// A shared root, so every path of this provider starts the same way.
        /// ProductStockTakeJournalLineProvider writes the same root out in full.
        /// </summary>
        private const string Root = "api/journals/stocktake";

        /// <summary>
        /// A null query or a null Posted leaves "posted" out. A boolean value is written as True or
        /// False.
        /// </summary>
        public Task<PaginatedResponse<ProductStockTakeJournalListItem>> GetListAsync(ProductJournalListQuery query, int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<ProductStockTakeJournalListItem>>(Root + Query(("posted", query?.Posted), ("page", pageNumber), ("pageSize", pageSize)));

        public Task<ProductStockTakeJournal> GetAsync(string journalId)
            => ApiClient.GetAsync<ProductStockTakeJournal>($"{Root}/{Segment(journalId)}");

        /// <summary>
        /// Creates a journal at the root path itself.
        /// </summary>
        public Task<ProductStockTakeJournal> PostAsync(ProductStockTakeJournal resource)
            => ApiClient.PostAsync<ProductStockTakeJournal>(Root, resource);

        public Task<ProductStockTakeJournal> PutAsync(string journalId, ProductStockTakeJournal resource)
            => ApiClient.PutAsync<ProductStockTakeJournal>($"{Root}/{Segment(journalId)}", resource);

        /// <summary>
        /// Commit is an empty POST on the journal's commit sub-path.
        /// </summary>
        public Task<ProductStockTakeJournal> CommitJournalAsync(string journalId)
            => ApiClient.PostAsync<ProductStockTakeJournal>($"{Root}/{Segment(journalId)}/commit", null);

        /// <summary>
        /// Lock and unlock share one path, differing only by POST or DELETE.
        /// </summary>
        public Task<EntityLockStatus> LockAsync(string journalId)
            => ApiClient.PostAsync<EntityLockStatus>($"{Root}/{Segment(journalId)}/lock", null);

        public Task UnlockAsync(string journalId)
            => ApiClient.DeleteAsync($"{Root}/{Segment(journalId)}/lock");
    }

    /// <summary>
    /// Line calls under the stock-take journal path, each journal id and line id escaped
    /// separately.
    /// </summary>
    internal sealed class ProductStockTakeJournalLineProvider : IProductStockTakeJournalLineProvider
    {
        public Task<ProductStockTakeJournalLine> PostAsync(string journalId, ProductStockTakeJournalLine resource)
            => ApiClient.PostAsync<ProductStockTakeJournalLine>($"api/journals/stocktake/{Segment(journalId)}/lines", resource);

        public Task<ProductStockTakeJournalLine> PutAsync(string journalId, string lineId, ProductStockTakeJournalLine resource)
            => ApiClient.PutAsync<ProductStockTakeJournalLine>($"api/journals/stocktake/{Segment(journalId)}/lines/{Segment(lineId)}", resource);

        public Task DeleteAsync(string journalId, string lineId)
            => ApiClient.DeleteAsync($"api/journals/stocktake/{Segment(journalId)}/lines/{Segment(lineId)}");
    }

    /// <summary>
    /// Mirrors the stock-take provider and adds deletion of a whole journal.
    /// </summary>
    internal sealed class ProductTransferJournalProvider : IProductTransferJournalProvider
    {
        private const string Root = "api/journals/transfer";

        /// <summary>
        /// Same filter rule as the stock-take list: "posted" is sent only when a value is present.
        /// </summary>
        public Task<PaginatedResponse<ProductTransferJournalListItem>> GetListAsync(ProductJournalListQuery query, int pageNumber, int pageSize)
            => ApiClient.GetAsync<PaginatedResponse<ProductTransferJournalListItem>>(Root + Query(("posted", query?.Posted), ("page", pageNumber), ("pageSize", pageSize)));

        public Task<ProductTransferJournal> GetAsync(string journalId)
            => ApiClient.GetAsync<ProductTransferJournal>($"{Root}/{Segment(journalId)}");

        public Task<ProductTransferJournal> PostAsync(ProductTransferJournal resource)
            => ApiClient.PostAsync<ProductTransferJournal>(Root, resource);

        /// <summary>
        /// The journal id in the path selects the target, and the whole resource is sent as the
        /// body.
        /// </summary>
        public Task<ProductTransferJournal> PutAsync(string journalId, ProductTransferJournal resource)
            => ApiClient.PutAsync<ProductTransferJournal>($"{Root}/{Segment(journalId)}", resource);

        public Task<ProductTransferJournal> CommitJournalAsync(string journalId)
            => ApiClient.PostAsync<ProductTransferJournal>($"{Root}/{Segment(journalId)}/commit", null);

        /// <summary>
        /// Deletes the journal itself. The lock path below is a separate resource.
        /// </summary>
        public Task DeleteAsync(string journalId)
            => ApiClient.DeleteAsync($"{Root}/{Segment(journalId)}");

        public Task<EntityLockStatus> LockAsync(string journalId)
            => ApiClient.PostAsync<EntityLockStatus>($"{Root}/{Segment(journalId)}/lock", null);

        public Task UnlockAsync(string journalId)
            => ApiClient.DeleteAsync($"{Root}/{Segment(journalId)}/lock");
    }

    /// <summary>
    /// Line calls under the transfer journal path, each journal id and line id escaped separately.
    /// </summary>
    internal sealed class ProductTransferJournalLineProvider : IProductTransferJournalLineProvider
    {
        public Task<ProductTransferJournalLine> PostAsync(string journalId, ProductTransferJournalLine resource)
            => ApiClient.PostAsync<ProductTransferJournalLine>($"api/journals/transfer/{Segment(journalId)}/lines", resource);

        public Task<ProductTransferJournalLine> PutAsync(string journalId, string lineId, ProductTransferJournalLine resource)
            => ApiClient.PutAsync<ProductTransferJournalLine>($"api/journals/transfer/{Segment(journalId)}/lines/{Segment(lineId)}", resource);

        public Task DeleteAsync(string journalId, string lineId)
            => ApiClient.DeleteAsync($"api/journals/transfer/{Segment(journalId)}/lines/{Segment(lineId)}");
    }
}

// Provider interfaces of the Figurator API; CustomContext.Resolve hands out their implementations.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Dpab.Figurator.Libs.Shared.Features.Api.Pagination.Models;
using Dpab.Figurator.Libs.Shared.Features.Cache.Models;
using Dpab.Figurator.Libs.Shared.Features.Company.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Common;
using Dpab.Figurator.Libs.Shared.Features.Journal.Purchase.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductAdjustmentJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductCauses.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductLocation;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Printing.Models;
using Dpab.Figurator.Libs.Shared.Features.Sales.OrderShippingInfo.Models;
using Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Models;
using Dpab.Figurator.Libs.Shared.Features.Shipping.Models;
using Dpab.Figurator.Libs.Shared.Features.Supplier.Models;
using Dpab.Figurator.Libs.Shared.Features.Unit.Models;
using Dpab.Figurator.Libs.Shared.Features.WorkOrders.Models;

namespace Dpab.Figurator.Libs.Shared.Features.Api.Authentication.Interfaces
{
    /// <summary>
    /// Declares no members.
    /// </summary>
    public interface IAuthenticationProvider
    {
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Application.Interfaces
{
    public interface IApplicationProvider
    {
        /// <summary>
        /// Returns every company in one list, with no paging. About searches this list for the
        /// configured company.
        /// </summary>
        Task<List<DpabErpCompany>> GetCompaniesAsync();
        Task PingAsync();
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Cache.Interfaces
{
    /// <summary>Process-wide key/value store shared by everyone who resolves it.</summary>
    public interface ICacheProvider
    {
        /// <summary>
        /// Set accepts any object, but Get is typed. A caller must ask with the same type it
        /// stored, and what a miss returns is up to the implementation.
        /// </summary>
        T Get<T>(string key);
        void Set(string key, object value);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Warehouse.Interface
{
    public interface IWarehouseProvider
    {
        /// <summary>
        /// The model is written with its full namespace because, inside this namespace, the bare
        /// name Warehouse resolves to the namespace Journal.Stock.Warehouse and not to the model
        /// class.
        /// </summary>
        Task<PaginatedResponse<Dpab.Figurator.Libs.Shared.Features.Warehouse.Models.Warehouse>> GetWarehousesAsync(int pageNumber, int pageSize);
        /// <summary>
        /// Locations of one warehouse come back in the same ProductLocationListResponse shape that
        /// IProductProvider uses for a product's locations.
        /// </summary>
        Task<PaginatedResponse<ProductLocationListResponse>> GetWarehouseLocationsAsync(string warehouseId, int pageNumber, int pageSize);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.WorkOrders.Interface
{
    public interface IWorkOrderProvider
    {
        /// <summary>
        /// Unlike most lists here, this returns a bare List with no PaginationMeta, so the caller
        /// gets no total count. The query type has no members and carries no filter.
        /// </summary>
        Task<List<DpabPickableWorkOrders>> GetPickableWorkOrdersAsync(DpabPickableWorkOrdersQuery query, int pageNumber, int pageSize);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Unit.Interface
{
    public interface IUnitProvider
    {
        /// <summary>
        /// Takes both a page number and a skip count; how the two combine is left to the
        /// implementation.
        /// </summary>
        Task<PaginatedResponse<DpabUnit>> GetUnitListAsync(DpabUnitQuery query, int pageNumber, int pageSize, int skip);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Shipping.Interface
{
    public interface IShippingProvider
    {
        /// <summary>
        /// The three registers share one signature shape: an empty query type, then page number,
        /// page size and skip.
        /// </summary>
        Task<PaginatedResponse<DpabDeliveryMethod>> GetDeliveryMethodListAsync(DpabDeliveryMethodQuery query, int pageNumber, int pageSize, int skip);
        Task<PaginatedResponse<DpabFreightForwarder>> GetFreightForwarderListAsync(DpabFreightForwarderQuery query, int pageNumber, int pageSize, int skip);
        Task<PaginatedResponse<DpabDeliveryTerm>> GetDeliveryTermListAsync(DpabDeliveryTermQuery query, int pageNumber, int pageSize, int skip);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Supplier.Interface
{
    public interface ISupplierProvider
    {
        Task<DpabSupplier> GetAsync(string supplierId);
        Task<PaginatedResponse<DpabSupplier>> GetListAsync(DpabSupplierListQuery query, int pageNumber, int pageSize, int skip);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Printing.Interface
{
    public interface IPrintProvider
    {
        /// <summary>
        /// Returns plain strings, and PrintLabel.PrinterName is a string too, so a value from this
        /// list can be passed into a print job unchanged.
        /// </summary>
        Task<List<string>> GetListAsync();
        Task<PrintLabel> PostAsync(PrintLabel label);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Sales.OrderShippingInfo.Interfaces
{
    public interface IOrderShippingInfoProvider
    {
        /// <summary>
        /// Takes the whole sales order, not only its id, together with the shipping info to store.
        /// </summary>
        Task<DpabOrderShippingInfo> PostAsync(DpabSalesOrder salesOrder, DpabOrderShippingInfo shippingInfo);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Interfaces
{
    public interface ISalesOrderProvider
    {
        /// <summary>
        /// Has no skip parameter, unlike the unit and shipping lists.
        /// </summary>
        Task<PaginatedResponse<DpabSalesOrderListItem>> GetListAsync(SalesOrderListQuery query, int pageNumber, int pageSize);
        Task<DpabSalesOrder> GetAsync(string id);
        Task<DpabSalesOrder> PutAsync(string id, DpabSalesOrder resource);
        /// <summary>
        /// The posting comes first and the id second, the reverse of PutAsync's order, so the
        /// arguments are easy to swap by mistake.
        /// </summary>
        Task<DpabSalesOrderPosting> PostingAsync(DpabSalesOrderPosting posting, string id);
        /// <summary>
        /// LockAsync reports its outcome in an EntityLockStatus. UnlockAsync returns no status, so
        /// the caller cannot tell from it whether anything was released.
        /// </summary>
        Task<EntityLockStatus> LockAsync(string id);
        Task UnlockAsync(string id);
        /// <summary>
        /// DeliveryNote and FraktExport lack the Async suffix but still return a Task, which must
        /// be awaited to see when they finish or fail.
        /// </summary>
        Task DeliveryNote(string id);
        Task FraktExport(string id);
        Task<string> LatestJournal(string id, DpabOrderJournalType journalType);
    }

    public interface ISalesOrderLineProvider
    {
        /// <summary>
        /// Every line call takes the sales order id along with the line id, so a line is always
        /// addressed within its order.
        /// </summary>
        Task<PaginatedResponse<DpabSalesOrderLine>> GetListAsync(string salesOrderId, int pageNumber, int pageSize);
        Task<DpabSalesOrderLine> GetAsync(string salesOrderId, string lineId);
        Task<DpabSalesOrderLine> PostAsync(string salesOrderId, DpabSalesOrderLine resource);
        Task<DpabSalesOrderLine> PutAsync(string salesOrderId, string lineId, DpabSalesOrderLine resource);
        Task DeleteAsync(string salesOrderId, string lineId);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Purchase.Interface
{
    public interface IPurchaseOrderProvider
    {
        /// <summary>
        /// The purchase order has no put or delete here; changes are made per line through
        /// IPurchaseOrderLineProvider.
        /// </summary>
        Task<PaginatedResponse<DpabPurchaseOrder>> GetListAsync(DpabPurchaseOrderListQuery query, int pageNumber, int pageSize);
        Task<DpabPurchaseOrder> GetAsync(string id);
        Task<DpabPurchaseOrder> PostAsync(DpabPurchaseOrder resource);
        Task<DpabPurchaseOrderPosting> PostingAsync(DpabPurchaseOrderPosting posting, string id);
        Task<EntityLockStatus> LockAsync(string id);
        Task UnlockAsync(string id);
    }

    public interface IPurchaseOrderLineProvider
    {
        Task<DpabPurchaseOrderLine> PostAsync(string purchaseOrderId, DpabPurchaseOrderLine resource);
        Task<DpabPurchaseOrderLine> PutAsync(string journalId, string lineId, DpabPurchaseOrderLine resource);
        Task DeleteAsync(string purchaseOrderId, string lineId);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Interfaces
{
    public interface IProductProvider
    {
        Task<PaginatedResponse<DpabProduct>> GetProductsAsync(ProductListQuery query, int pageNumber, int pageSize);
        /// <summary>
        /// Only this overload takes GetProductOptions, which carries a warehouse and three With
        /// flags. It and the other client-taking methods use an HttpClient passed in by the caller.
        /// </summary>
        Task<DpabProduct> GetProductAsync(HttpClient client, string productId, GetProductOptions options);
        /// <summary>
        /// The id-only overload takes no client and no options.
        /// </summary>
        Task<DpabProduct> GetProductAsync(string productId);
        Task<DpabProduct> UpdateProductAsync(HttpClient client, string productId, DpabProduct product);
        Task<ProductStandardLocation> UpdateProductStandardLocationAsync(HttpClient client, string productId, DpabChangeProductStandardLocation change);
        Task<PaginatedResponse<ProductLocationListResponse>> GetProductLocationsAsync(HttpClient client, string productId, int pageNumber, int pageSize);
    }

    public interface IProductBatchProvider
    {
        /// <summary>
        /// Batch and serial lists are fetched per product id.
        /// </summary>
        Task<PaginatedResponse<ProductBatch>> GetProductBatchAsync(string productId, int pageNumber, int pageSize);
        /// <summary>
        /// The create model carries only the batch id, while the returned ProductBatch declares no
        /// members of its own.
        /// </summary>
        Task<ProductBatch> PostProductBatchAsync(string productId, CreateProductBatch batch);
    }

    public interface IProductSerialProvider
    {
        Task<PaginatedResponse<ProductSerial>> GetProductSerialAsync(string productId, int pageNumber, int pageSize);
        Task<ProductSerial> PostProductSerialAsync(string productId, CreateProductSerial serial);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductCauses.Interfaces
{
    public interface IProductCauseProvider
    {
        /// <summary>
        /// Takes no query, so the whole cause register is paged without a filter.
        /// </summary>
        Task<PaginatedResponse<DpabProductCause>> GetListAsync(int pageNumber, int pageSize);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductAdjustmentJournals.Interfaces
{
    public interface IProductAdjustmentJournalProvider
    {
        /// <summary>
        /// Adjustment journals can only be created and committed here. The interface has no get,
        /// put, lock or line provider for them.
        /// </summary>
        Task<ProductAdjustmentJournal> PostAsync(ProductAdjustmentJournal resource);
        Task<ProductAdjustmentJournal> CommitJournalAsync(string journalId);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Interfaces
{
    public interface IProductStockTakeJournalProvider
    {
        /// <summary>
        /// Stock-take and transfer journals share ProductJournalListQuery, and with it the Posted
        /// filter.
        /// </summary>
        Task<PaginatedResponse<ProductStockTakeJournalListItem>> GetListAsync(ProductJournalListQuery query, int pageNumber, int pageSize);
        Task<ProductStockTakeJournal> GetAsync(string journalId);
        Task<ProductStockTakeJournal> PostAsync(ProductStockTakeJournal resource);
        Task<ProductStockTakeJournal> PutAsync(string journalId, ProductStockTakeJournal resource);
        /// <summary>
        /// Committing takes only the journal id; the journal as stored on the server is what gets
        /// committed.
        /// </summary>
        Task<ProductStockTakeJournal> CommitJournalAsync(string journalId);
        Task<EntityLockStatus> LockAsync(string journalId);
        Task UnlockAsync(string journalId);
    }

    public interface IProductStockTakeJournalLineProvider
    {
        Task<ProductStockTakeJournalLine> PostAsync(string journalId, ProductStockTakeJournalLine resource);
        Task<ProductStockTakeJournalLine> PutAsync(string journalId, string lineId, ProductStockTakeJournalLine resource);
        Task DeleteAsync(string journalId, string lineId);
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Interfaces
{
    public interface IProductTransferJournalProvider
    {
        Task<PaginatedResponse<ProductTransferJournalListItem>> GetListAsync(ProductJournalListQuery query, int pageNumber, int pageSize);
        Task<ProductTransferJournal> GetAsync(string journalId);
        Task<ProductTransferJournal> PostAsync(ProductTransferJournal resource);
        Task<ProductTransferJournal> PutAsync(string journalId, ProductTransferJournal resource);
        Task<ProductTransferJournal> CommitJournalAsync(string journalId);
        /// <summary>
        /// Transfer journals can be deleted as a whole; stock-take journals have no such call.
        /// </summary>
        Task DeleteAsync(string journalId);
        Task<EntityLockStatus> LockAsync(string journalId);
        Task UnlockAsync(string journalId);
    }

    public interface IProductTransferJournalLineProvider
    {
        /// <summary>
        /// The line providers share one pattern: post under a journal id, and put or delete by
        /// journal id plus line id.
        /// </summary>
        Task<ProductTransferJournalLine> PostAsync(string journalId, ProductTransferJournalLine resource);
        Task<ProductTransferJournalLine> PutAsync(string journalId, string lineId, ProductTransferJournalLine resource);
        Task DeleteAsync(string journalId, string lineId);
    }
}

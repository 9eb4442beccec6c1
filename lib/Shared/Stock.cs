// Shared models of the Figurator API: order lines, products, product locations, causes and the
// stock journals (adjustment, stock take, transfer) with their common base.
using System.Collections.Generic;
using Dpab.Figurator.Libs.Shared.Features.Common.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Common.OrderLine;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Enums;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Models;

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Common
{
    /// <summary>Kind of document journal of an order (delivery note, invoice, ...).</summary>
    public enum DpabOrderJournalType
    {
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Common.OrderLine
{
    /// <summary>The order-line part of a journal or order line: product, unit, text, dimensions.</summary>
    public class DpabOrderLine
    {
        /// <summary>
        /// The FK_ properties hold ids of a product and a unit, not the objects themselves.
        /// </summary>
        public string FK_ProductId { get; set; }
        public string FK_UnitId { get; set; }
        public string LineText { get; set; }
        /// <summary>
        /// None of the nested objects is initialized, so reading a line's location or batch needs a
        /// null check at each level: dimension, then storage or tracking.
        /// </summary>
        public DpabProductDimension DpabProductDimension { get; set; }
    }

    public class DpabProductDimension
    {
        public DpabStorage DpabStorage { get; set; }
        public DpabTracking DpabTracking { get; set; }
    }

    public class DpabStorage
    {
        public string LocationId { get; set; }
    }

    public class DpabTracking
    {
        public string BatchId { get; set; }
        public string SerialId { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product
{
    public class DpabProduct
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string BaseUnit { get; set; }
        /// <summary>
        /// The stock, purchase and sales setups each carry their own unit id, so one product can
        /// use different units for each purpose.
        /// </summary>
        public DpabProductUnitSetup StockSetup { get; set; }
        public DpabProductUnitSetup PurchaseSetup { get; set; }
        public DpabProductUnitSetup SalesSetup { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so a product read without stock or standard
        /// locations can still be enumerated.
        /// </summary>
        public List<DpabProductStock> ProductStock { get; set; } = new List<DpabProductStock>();
        public List<ProductStandardLocation> ProductStandardLocations { get; set; } = new List<ProductStandardLocation>();
        /// <summary>
        /// No initializer, so this stays null unless it is filled in.
        /// </summary>
        public DpabActiveTransactionDimensions ActiveTransactionDimensions { get; set; }
    }

    /// <summary>Unit used for stock, purchase or sales of a product.</summary>
    public class DpabProductUnitSetup
    {
        public string FK_UnitId { get; set; }
    }

    /// <summary>Stock of a product on one location (and batch/serial).</summary>
    public class DpabProductStock
    {
        /// <summary>
        /// One row per warehouse, location, batch and serial combination. StockQuantity and
        /// Available are separate decimals, each defaulting to 0.
        /// </summary>
        public string WarehouseId { get; set; }
        public string LocationId { get; set; }
        public string TrackingBatchId { get; set; }
        public string TrackingSerialId { get; set; }
        public decimal StockQuantity { get; set; }
        public decimal Available { get; set; }
    }

    /// <summary>Which transaction dimensions a product must be booked with.</summary>
    public class DpabActiveTransactionDimensions
    {
        /// <summary>
        /// All three flags default to false, so an unfilled object reads as requiring no location,
        /// batch or serial.
        /// </summary>
        public bool LocationIdDimensionActive { get; set; }
        public bool BatchIdDimensionActive { get; set; }
        public bool SerialIdDimensionActive { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Enums
{
    public enum ProductSearchField
    {
        /// <summary>
        /// Barcode is the first member (0), so a new ProductListQuery searches by barcode unless
        /// SearchField is set.
        /// </summary>
        Barcode,
        Name
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Models
{
    public class ProductListQuery
    {
        public ProductSearchField SearchField { get; set; }
        public string Query { get; set; }
    }

    public class GetProductOptions
    {
        /// <summary>
        /// The four options default to null and false, so new GetProductOptions() names no
        /// warehouse and asks for none of the With parts.
        /// </summary>
        public string Warehouse { get; set; }
        public bool WithStandardLocations { get; set; }
        public bool WithStockInformation { get; set; }
        public bool WithActiveDimensions { get; set; }
    }

    public class ProductStandardLocation
    {
        public string WarehouseId { get; set; }
        public string LocationId { get; set; }
    }

    public class DpabChangeProductStandardLocation
    {
    }

    public class ProductBatch
    {
    }

    public class CreateProductBatch
    {
        public string BatchId { get; set; }
    }

    public class ProductSerial
    {
    }

    public class CreateProductSerial
    {
        public string Serial { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductLocation
{
    public class ProductLocationListResponse
    {
        /// <summary>
        /// Id and LocationId are separate strings; a location row carries both, together with its
        /// warehouse id.
        /// </summary>
        public string Id { get; set; }
        public string FK_WarehouseId { get; set; }
        public string LocationId { get; set; }
        public string Description { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductCauses.Models
{
    public class DpabProductCause
    {
        public string ProductCauseId { get; set; }
        public string ProductCauseDescription { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models
{
    public enum ProductJournalType
    {
        /// <summary>
        /// Transfer is the first member (0), so a journal whose JournalType was never set reads as
        /// a transfer journal.
        /// </summary>
        Transfer,
        StockTake,
        Adjustment,
        Movement
    }

    public class ProductJournalListQuery
    {
        /// <summary>
        /// Defaults to false, so a fresh query filters on Posted being false.
        /// </summary>
        public bool Posted { get; set; }
    }

    /// <summary>What every stock journal has; the journal kinds derive from it.</summary>
    public class ProductJournalCommon
    {
        public string Id { get; set; }
        public string JournalId { get; set; }
        public string Name { get; set; }
        public bool Posted { get; set; }
        public ProductJournalType JournalType { get; set; }
        public ChangeTracking ChangeTracking { get; set; }
        /// <summary>
        /// The base Lines is typed as common lines. Each journal kind below hides it with a typed
        /// list of its own.
        /// </summary>
        public List<ProductJournalLineCommon> Lines { get; set; }
    }

    /// <summary>What every stock journal line has; the line kinds derive from it.</summary>
    public class ProductJournalLineCommon
    {
        /// <summary>
        /// A Guid here, while the line providers take lineId as a string, so the id has to be
        /// turned into text for those calls. An unset id is Guid.Empty.
        /// </summary>
        public System.Guid Id { get; set; }
        public string JournalId { get; set; }
        public string ProductId { get; set; }
        public string Text { get; set; }
        public string WarehouseId { get; set; }
        public string LocationId { get; set; }
        public string BatchId { get; set; }
        public string SerialNumber { get; set; }
        public string WorkOrderID { get; set; }
        public decimal Quantity { get; set; }
        public DpabOrderLine OrderLine { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductAdjustmentJournals.Models
{
    public class ProductAdjustmentJournal : ProductJournalCommon
    {
        /// <summary>
        /// The new keyword hides the base Lines instead of overriding it, so these are two separate
        /// properties. Code that holds the journal as a ProductJournalCommon reads the base Lines,
        /// which this setter does not fill.
        /// </summary>
        public new List<ProductAdjustmentJournalLine> Lines { get; set; }
    }

    public class ProductAdjustmentJournalLine : ProductJournalLineCommon
    {
        /// <summary>
        /// CostPrice is a plain decimal, so an unset price reads as 0.
        /// </summary>
        public string ProductCauseId { get; set; }
        public decimal CostPrice { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models
{
    public class ProductStockTakeJournal : ProductJournalCommon
    {
        public new List<ProductStockTakeJournalLine> Lines { get; set; }
    }

    public class ProductStockTakeJournalLine : ProductJournalLineCommon
    {
        /// <summary>
        /// Nullable, so a line that has not been counted (null) stays distinct from a count of 0.
        /// </summary>
        public decimal? Counted { get; set; }
    }

    /// <summary>
    /// Repeats a subset of the journal fields without deriving from ProductJournalCommon, so it has
    /// no lines and no JournalType.
    /// </summary>
    public class ProductStockTakeJournalListItem
    {
        public string JournalId { get; set; }
        public string Name { get; set; }
        public bool Posted { get; set; }
        public ChangeTracking ChangeTracking { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models
{
    public class ProductTransferJournal : ProductJournalCommon
    {
        public new List<ProductTransferJournalLine> Lines { get; set; }
    }

    public class ProductTransferJournalLine : ProductJournalLineCommon
    {
        /// <summary>
        /// The To fields sit beside the inherited WarehouseId and LocationId, so one line carries
        /// both ends of a transfer.
        /// </summary>
        public string ToWarehouseId { get; set; }
        public string ToLocationId { get; set; }
    }

    public class ProductTransferJournalListItem
    {
        public string JournalId { get; set; }
        public string Name { get; set; }
        public bool Posted { get; set; }
        public ChangeTracking ChangeTracking { get; set; }
    }
}

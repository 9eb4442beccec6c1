// Shared models of the Figurator API: sales and purchase orders, shipping registers, suppliers,
// printing.
using System;
using System.Collections.Generic;
using Dpab.Figurator.Libs.Shared.Features.Journal.Common.OrderLine;

namespace Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Models
{
    public class DpabSalesOrder
    {
        public string Id { get; set; }
    }

    public class DpabSalesOrderLine
    {
        public string Id { get; set; }
        /// <summary>
        /// The product, unit, text and dimensions of the line sit in this nested object, which has
        /// no initializer and is null unless set.
        /// </summary>
        public DpabOrderLine OrderLine { get; set; }
        /// <summary>
        /// The three quantities are separate decimals that default to 0. Nothing in the model ties
        /// them together.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal DeliveredQuantity { get; set; }
        public decimal PickedQuantity { get; set; }
    }

    public class DpabSalesOrderListItem
    {
        public string Id { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// Nullable, so an order without a delivery date stays distinct from any real date.
        /// </summary>
        public DateTime? DeliveryDate { get; set; }
        public string LockedBy { get; set; }
    }

    public class DpabSalesOrderPosting
    {
        /// <summary>
        /// Defaults to false, so a posting built without setting it asks for no delivery note.
        /// </summary>
        public bool DeliveryNote { get; set; }
    }

    public class SalesOrderListQuery
    {
        public string SearchText { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Sales.OrderShippingInfo.Models
{
    public class DpabOrderShippingInfo
    {
        /// <summary>
        /// Spelled with a capital ID, matching DpabFreightForwarder.FreightForwarderID, so the two
        /// values line up by name.
        /// </summary>
        public string FreightForwarderID { get; set; }
        public string DeliveryMethodId { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Journal.Purchase.Models
{
    public class DpabPurchaseOrder
    {
        public string PurchaseOrderId { get; set; }
        public string SupplierId { get; set; }
        public DateTime? OrderDate { get; set; }
        /// <summary>
        /// No initializer, so Lines is null unless it is set, unlike PaginatedResponse.Data.
        /// </summary>
        public List<DpabPurchaseOrderLine> Lines { get; set; }
    }

    /// <summary>
    /// Location, batch and serial are flat strings on a purchase line, while a sales line nests
    /// them in DpabOrderLine.
    /// </summary>
    public class DpabPurchaseOrderLine
    {
        public string LineId { get; set; }
        public string ProductId { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal DeliveryRemainder { get; set; }
        public decimal ReceivedQuantity { get; set; }
        public string LocationId { get; set; }
        public string BatchId { get; set; }
        public string SerialId { get; set; }
    }

    public class DpabPurchaseOrderListQuery
    {
        public string SupplierId { get; set; }
        public string SupplierOrderId { get; set; }
    }

    public class DpabPurchaseOrderPosting
    {
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Shipping.Models
{
    public class DpabDeliveryMethod
    {
        public string DeliveryMethodId { get; set; }
        public string Name { get; set; }
    }

    public class DpabDeliveryMethodQuery
    {
    }

    public class DpabDeliveryTerm
    {
    }

    public class DpabDeliveryTermQuery
    {
    }

    public class DpabFreightForwarder
    {
        public string FreightForwarderID { get; set; }
        public string Description { get; set; }
    }

    public class DpabFreightForwarderQuery
    {
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Supplier.Models
{
    public class DpabSupplier
    {
        public string SupplierId { get; set; }
        public string Name { get; set; }
    }

    public class DpabSupplierListQuery
    {
        /// <summary>
        /// A single free-text field; any kind of search is left to the provider.
        /// </summary>
        public string Query { get; set; }
    }
}

namespace Dpab.Figurator.Libs.Shared.Features.Printing.Models
{
    /// <summary>A print job of a sales order's document (the pick list) on one of the API's printers.</summary>
    public class PrintLabel
    {
        public string PrinterName { get; set; }
        /// <summary>
        /// A print job names a sales order by id only, not as a whole DpabSalesOrder.
        /// </summary>
        public string SalesOrderId { get; set; }
    }
}

/*
 * Wire contracts for picking, delivery, manual stock in and out, inventory, purchase bookings and
 * delivery notes, and settings and register lookups. Each operation pairs a request, which mostly
 * opens with AccessKey and UserId, with a response that opens with the State and ErrorMessage
 * pair. Rows travel in nested item types, and GenericAddress is shared by picklists, bookings and
 * suppliers. The types hold no logic: fields left unset keep their defaults, which is null for
 * strings, arrays, lists and nullable values, and 0 or false otherwise.
 */
using System;

namespace LogistikService
{
    /// <summary>
    /// Request and response types of the Logistik web service (JSON, names as on the wire).
    /// Responses carry State (0 = OK, -1 = error) and ErrorMessage.
    /// </summary>
    public class GenericAddress
    {
        /// <summary>
        /// Used for invoice, delivery and supplier addresses. Every field is a string and any of
        /// them may be null.
        /// </summary>
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string GS1Loc { get; set; }
    }

    #region Picklist

    /// <summary>
    /// SearchField is a bare int; unlike the delivery search below, no enum in this file gives its
    /// values.
    /// </summary>
    public class GetOrdersForPickRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        public int SearchField { get; set; }
        public string SearchValue { get; set; }
    }

    public class GetOrdersForPickResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Items is null rather than empty when the server leaves it out, so check it before
        /// iterating.
        /// </summary>
        public GetOrdersForPickResponseItem[] Items { get; set; }
    }

    public class GetOrdersForPickResponseItem
    {
        /// <summary>
        /// OrderNo is a long, the same type as in GetSinglePicklistRequest, so a row's number can
        /// be passed on without conversion.
        /// </summary>
        public long OrderNo { get; set; }
        public string CustomerNo { get; set; }
        public string CustomerName { get; set; }
        public string Dispatcher { get; set; }
        public string ContractNo { get; set; }
        public string CommentField { get; set; }
        /// <summary>
        /// DeliveryDate is nullable, so a missing date reads as null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? DeliveryDate { get; set; }
        public string WayOfDeliveryCode { get; set; }
        public string PickedBy { get; set; }
        public string DeliveredBy { get; set; }
        /// <summary>
        /// PickedBy, DeliveredBy and LockedBy are free strings and are null when not sent.
        /// </summary>
        public string LockedBy { get; set; }
    }

    public class GetSinglePicklistRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        public long OrderNo { get; set; }
    }

    public class GetSinglePicklistResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// OrderNo is a long here as well.
        /// </summary>
        public long OrderNo { get; set; }
        public string CustomerNo { get; set; }
        public string CustomerName { get; set; }
        public GenericAddress InvoiceAddress { get; set; }
        public GenericAddress DeliveryAddress { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string Dispatcher { get; set; }
        public string WayOfDeliveryCode { get; set; }
        public string Email { get; set; }
        public string FaxNo { get; set; }
        public int Rating { get; set; }
        public string YourReference { get; set; }
        public string YourOrderNo { get; set; }
        /// <summary>
        /// Total is a double, while the row amounts below mix double and nullable decimal types.
        /// </summary>
        public double Total { get; set; }
        /// <summary>
        /// Header and Footer are string arrays and are null when absent.
        /// </summary>
        public string[] Header { get; set; }
        public string[] Footer { get; set; }
        public GetSinglePicklistResponseItem[] Items { get; set; }
    }

    public class GetSinglePicklistResponseItem
    {
        /// <summary>
        /// IsTextRow and RowType both describe the kind of row, and nothing here keeps them in
        /// step.
        /// </summary>
        public int RowNo { get; set; }
        public int RowType { get; set; }
        public bool IsTextRow { get; set; }
        public string ArticleNo { get; set; }
        public string ArticleName { get; set; }
        public string ArticleName2 { get; set; }
        public string Barcode { get; set; }
        public string Text { get; set; }
        public string ConnectedTextLines { get; set; }
        /// <summary>
        /// ConnectedRowNo is a plain int, so a row sent without it reads 0.
        /// </summary>
        public int ConnectedRowNo { get; set; }
        public string StockPlace { get; set; }
        public string UnitCode { get; set; }
        /// <summary>
        /// Quantity is a double, while QuantityOrdered and QuantityDelivered are nullable decimals.
        /// Converting between them needs an explicit cast, and a null value has to be handled
        /// first.
        /// </summary>
        public double Quantity { get; set; }
        public decimal? QuantityOrdered { get; set; }
        public decimal? QuantityDelivered { get; set; }
        public double? PriceEach { get; set; }
        public double? Discount { get; set; }
        public bool OwnPrice { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public decimal? ArticleWeight { get; set; }
        public decimal? ArticleVolume { get; set; }
        public string Remark1 { get; set; }
        public string Remark2 { get; set; }
    }

    public class ReportPicklistRowRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// OrderNo is an int here, while the picklist types use long. A number taken from
        /// GetSinglePicklistResponse must therefore fit within int range, at most 2,147,483,647,
        /// before it is sent.
        /// </summary>
        public int OrderNo { get; set; }
        public int RowNo { get; set; }
        public string ArticleNo { get; set; }
        public double Quantity { get; set; }
        /// <summary>
        /// Mode is a bare int whose values are not defined in this file.
        /// </summary>
        public int Mode { get; set; }
        public string BatchNo { get; set; }
        public string SerialNo { get; set; }
        /// <summary>
        /// BestBefore is nullable, so a row with no date sends null.
        /// </summary>
        public DateTime? BestBefore { get; set; }
    }

    public class ReportPicklistRowResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ReportPicklistRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// DocumentNo is a long, unlike the int OrderNo of the row and cancel requests.
        /// </summary>
        public long DocumentNo { get; set; }
        public string Printername { get; set; }
        public DateTime? SendDate { get; set; }
        public bool IsMaster { get; set; }
        /// <summary>
        /// KolliData holds ReportPicklistRequestKolliItem entries, each of which carries its own
        /// Lines array.
        /// </summary>
        public ReportPicklistRequestKolliItem[] KolliData { get; set; }
    }

    public class ReportPicklistRequestKolliItem
    {
        public int Number { get; set; }
        /// <summary>
        /// Quantity is an int here, unlike the double quantities on the lines.
        /// </summary>
        public int Quantity { get; set; }
        public string PackageCode { get; set; }
        public string Packagetext { get; set; }
        public string Identity { get; set; }
        public string BatchNo { get; set; }
        /// <summary>
        /// BestBefore, the weights, the volumes and SquareMeter are strings, while Length, Width
        /// and Height are doubles. The strings carry whatever text the sender formats, and the
        /// doubles serialize as numbers.
        /// </summary>
        public string BestBefore { get; set; }
        public string NetWeight { get; set; }
        public string NetVolume { get; set; }
        public string GrossWeight { get; set; }
        public string GrossVolume { get; set; }
        public string SquareMeter { get; set; }
        public double Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public ReportPicklistRequestKolliItemLine[] Lines { get; set; }
    }

    public class ReportPicklistRequestKolliItemLine
    {
        public int RowNo { get; set; }
        public string ArticleNo { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Quantity is a double per line.
        /// </summary>
        public double Quantity { get; set; }
        public string BatchNo { get; set; }
        public string Serial { get; set; }
        /// <summary>
        /// DueDate is a string, unlike the DateTime? BestBefore of ReportPicklistRowRequest.
        /// </summary>
        public string DueDate { get; set; }
    }

    public class ReportPicklistResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class CancelPicklistOrderRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// OrderNo is an int, as in ReportPicklistRowRequest, so the same int-range limit applies.
        /// </summary>
        public int OrderNo { get; set; }
    }

    public class CancelPicklistOrderResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class SetDispatcherForOrderRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        public long OrderNo { get; set; }
        /// <summary>
        /// DispatcherCode is a plain string with OrderNo as a long, and
        /// SetOrderWayOfDeliveryRequest below has the same shape.
        /// </summary>
        public string DispatcherCode { get; set; }
    }

    public class SetDispatcherForOrderResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class SetOrderWayOfDeliveryRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        public long OrderNo { get; set; }
        public string WayOfDeliveryCode { get; set; }
    }

    public class SetOrderWayOfDeliveryResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    #endregion

    #region Delivery

    public enum GetOrdersForDeliverySearchField
    {
        /// <summary>
        /// The members take the implicit values 0 and 1.
        /// </summary>
        All,
        Dispatcher
    }

    public class GetOrdersForDeliveryRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// SearchField is an int, so a GetOrdersForDeliverySearchField value goes on the wire once
        /// cast. An unset field is 0, which equals All.
        /// </summary>
        public int SearchField { get; set; }
        public string SearchValue { get; set; }
    }

    public class GetOrdersForDeliveryResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public GetOrdersForDeliveryResponseItem[] Items { get; set; }
    }

    public class GetOrdersForDeliveryResponseItem
    {
        public long OrderNo { get; set; }
        public string CustomerNo { get; set; }
        public string CustomerName { get; set; }
        public string Dispatcher { get; set; }
        /// <summary>
        /// Same shape as GetOrdersForPickResponseItem, except that Info1 stands where ContractNo
        /// and CommentField are.
        /// </summary>
        public string Info1 { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string WayOfDeliveryCode { get; set; }
        public string PickedBy { get; set; }
        public string DeliveredBy { get; set; }
        public string LockedBy { get; set; }
    }

    public class GetDeliveryOrderRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        public long OrderNo { get; set; }
    }

    public class GetDeliveryOrderResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public long OrderNo { get; set; }
        public string CustomerNo { get; set; }
        /// <summary>
        /// Name and YourRef take the places of CustomerName and YourReference from the picklist
        /// response. TotalAmount is a double.
        /// </summary>
        public string Name { get; set; }
        public string YourRef { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string Dispatcher { get; set; }
        public string WayOfDelivery { get; set; }
        public double TotalAmount { get; set; }
        public string SuggestedEmail { get; set; }
        public string[] Header { get; set; }
        public string[] Footer { get; set; }
        public GetDeliveryOrderResponseItem[] Items { get; set; }
    }

    public class GetDeliveryOrderResponseItem
    {
        public int RowNo { get; set; }
        public int RowType { get; set; }
        /// <summary>
        /// StructureArticleMode is a bare int whose values are not defined here.
        /// </summary>
        public int StructureArticleMode { get; set; }
        public string ArticleNo { get; set; }
        public string Barcode { get; set; }
        public string Text { get; set; }
        public string ConnectedTextLines { get; set; }
        public string StockPlace { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// QuantityOrdered and QuantityDelivered are non-nullable doubles here, so an omitted value
        /// reads 0. Weight and Volume are nullable.
        /// </summary>
        public double QuantityOrdered { get; set; }
        public double QuantityDelivered { get; set; }
        public double? Weight { get; set; }
        public double? Volume { get; set; }
        public string Remark1 { get; set; }
        public string Remark2 { get; set; }
    }

    public class ReportBackDeliveryRequest
    {
        /// <summary>
        /// Of the usual caller fields only AccessKey is present; there is no UserId or Username.
        /// </summary>
        public string AccessKey { get; set; }
        public long OrderNo { get; set; }
        public string CustomerNo { get; set; }
        public string PrinterName { get; set; }
        public ReportBackDeliveryRequestItem[] Items { get; set; }
    }

    public class ReportBackDeliveryRequestItem
    {
        public int RowNo { get; set; }
        public string ArticleNo { get; set; }
        /// <summary>
        /// Quantity is a double per row, keyed by RowNo and ArticleNo.
        /// </summary>
        public double Quantity { get; set; }
    }

    public class ReportBackDeliveryResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Success is a separate bool beside State, and each is set on its own.
        /// </summary>
        public bool Success { get; set; }
    }

    public class StoreSignatureRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public long DocumentNo { get; set; }
        /// <summary>
        /// B64Data is carried as one string against a DocumentNo that is a long.
        /// </summary>
        public string B64Data { get; set; }
    }

    public class StoreSignatureResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    #endregion

    #region Manual delivery in/out, inventory

    public class CreateManualDeliveryInRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string ArticleNo { get; set; }
        public double Quantity { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Price and Cargo are doubles.
        /// </summary>
        public double Cargo { get; set; }
        /// <summary>
        /// Date is a non-nullable DateTime, so a request sent without setting it carries
        /// DateTime.MinValue.
        /// </summary>
        public DateTime Date { get; set; }
        public string Comment { get; set; }
        public string Account { get; set; }
        public string Project { get; set; }
        public string ProfitCentre { get; set; }
        public string BatchNo { get; set; }
        public string SerialNo { get; set; }
        /// <summary>
        /// BestBefore is nullable, unlike Date, so it may be left out.
        /// </summary>
        public DateTime? BestBefore { get; set; }
    }

    public class CreateManualDeliveryInResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class CreateManualDeliveryOutRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string ArticleNo { get; set; }
        /// <summary>
        /// Same fields as the in request, without Price and Cargo; Date is likewise non-nullable.
        /// </summary>
        public double Quantity { get; set; }
        public DateTime Date { get; set; }
        public string Comment { get; set; }
        public string Account { get; set; }
        public string Project { get; set; }
        public string ProfitCentre { get; set; }
        public string BatchNo { get; set; }
        public string SerialNo { get; set; }
        public DateTime? BestBefore { get; set; }
    }

    public class CreateManualDeliveryOutResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class InventoryArticleRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string ArticleNo { get; set; }
        /// <summary>
        /// Only the article and a double quantity are carried; there is no batch, serial or
        /// location.
        /// </summary>
        public double Quantity { get; set; }
    }

    public class InventoryArticleResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public bool Success { get; set; }
    }

    public class GetOfflineArticlesRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Quantity is an int here, unlike the double quantities of the stock requests, and
        /// StartFromArticle is an article number string.
        /// </summary>
        public int Quantity { get; set; }
        public string StartFromArticle { get; set; }
    }

    public class GetOfflineArticlesResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public OfflineArticle[] Items { get; set; }
    }

    public class OfflineArticle
    {
        /// <summary>
        /// Every field is a string and any of them may be null.
        /// </summary>
        public string ArticleNo { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Barcode { get; set; }
        public string UnitCode { get; set; }
    }

    #endregion

    #region Purchase: bookings, delivery notes, suppliers

    public class GetBookingsRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// SearchField is a bare int, as in the other search requests.
        /// </summary>
        public int SearchField { get; set; }
        public string SearchValue { get; set; }
    }

    public class GetBookingsResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public GetBookingsItem[] Items { get; set; }
    }

    public class GetBookingsItem
    {
        /// <summary>
        /// BookingNo is a long.
        /// </summary>
        public long BookingNo { get; set; }
        public string SupplierNo { get; set; }
        public string SupplierName { get; set; }
        public string SupplierOrderNo { get; set; }
        /// <summary>
        /// BookingDate is nullable in this list row.
        /// </summary>
        public DateTime? BookingDate { get; set; }
    }

    public class GetSingleBookingRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public long BookingNo { get; set; }
    }

    public class GetSingleBookingResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public long BookingNo { get; set; }
        /// <summary>
        /// BookingDate and DeliveryDate are non-nullable here, unlike GetBookingsItem.BookingDate,
        /// so an omitted date reads as DateTime.MinValue instead of null.
        /// </summary>
        public DateTime BookingDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string SupplierNo { get; set; }
        public string SupplierName { get; set; }
        public string SupplierOrderNo { get; set; }
        public string ContractNo { get; set; }
        public string OurReference { get; set; }
        public string YourReference { get; set; }
        public GenericAddress InvoiceAddress { get; set; }
        public GenericAddress DeliveryAddress { get; set; }
        public bool IsDeliveryAddressChanged { get; set; }
        public GetSingleBookingResponseItem[] Items { get; set; }
    }

    public class GetSingleBookingResponseItem
    {
        public int RowNo { get; set; }
        public bool IsTextRow { get; set; }
        public string ArticleNo { get; set; }
        public string ArticleName2 { get; set; }
        public string Shortname { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// BarCode has a capital C, unlike Barcode elsewhere, and the name on the wire follows that
        /// spelling.
        /// </summary>
        public string BarCode { get; set; }
        public string UnitCode { get; set; }
        public string SupplierNo { get; set; }
        public string SupplierArticleNo { get; set; }
        /// <summary>
        /// QuantityOrdered and QuantityExpected are doubles, and DeliveryDate is non-nullable.
        /// </summary>
        public double QuantityOrdered { get; set; }
        public double QuantityExpected { get; set; }
        public DateTime DeliveryDate { get; set; }
    }

    public class CreateBookingRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// CreateMode and each item's RowType are bare ints whose values are not defined in this
        /// file.
        /// </summary>
        public int CreateMode { get; set; }
        public string SupplierNo { get; set; }
        public string SupplierOrderNo { get; set; }
        public DateTime BookingDate { get; set; }
        public string OurReference { get; set; }
        public string YourReference { get; set; }
        public GenericAddress InvoiceAddress { get; set; }
        public GenericAddress DeliveryAddress { get; set; }
        /// <summary>
        /// DeliveryAddressModified goes with DeliveryAddress; the single-booking response has
        /// IsDeliveryAddressChanged under a different name.
        /// </summary>
        public bool DeliveryAddressModified { get; set; }
        public CreateBookingRequestItem[] Items { get; set; }
    }

    public class CreateBookingRequestItem
    {
        public int RowType { get; set; }
        public string ArticleNo { get; set; }
        public string Text { get; set; }
        public double QuantityOrdered { get; set; }
        public string UnitCode { get; set; }
    }

    public class CreateBookingResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Items is an array, so one create call can answer with several booking numbers, each with
        /// its SupplierNo.
        /// </summary>
        public CreateBookingResponseItem[] Items { get; set; }
    }

    public class CreateBookingResponseItem
    {
        public long BookingNo { get; set; }
        public string SupplierNo { get; set; }
    }

    public class CreateDeliveryNoteRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        public string SupplierNo { get; set; }
        public string DeliveryNumber { get; set; }
        /// <summary>
        /// ArrivalDate and DispatchNoteDate are non-nullable, so an unset date sends
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ArrivalDate { get; set; }
        public DateTime DispatchNoteDate { get; set; }
        public string Remark1 { get; set; }
        public string Remark2 { get; set; }
        public string Remark3 { get; set; }
        /// <summary>
        /// Project and ProfitCentre appear both here and on each item.
        /// </summary>
        public string Project { get; set; }
        public string ProfitCentre { get; set; }
        /// <summary>
        /// NeedsSQLUpdate is a bool that is false when unset.
        /// </summary>
        public bool NeedsSQLUpdate { get; set; }
        public CreateDeliveryNoteRequestItem[] Items { get; set; }
    }

    public class CreateDeliveryNoteRequestItem
    {
        /// <summary>
        /// OriginalRowNo is an int that reads 0 when not set.
        /// </summary>
        public int OriginalRowNo { get; set; }
        /// <summary>
        /// BookingNo is nullable, so an item may have no booking.
        /// </summary>
        public long? BookingNo { get; set; }
        public bool IsTextRow { get; set; }
        public string ArticleNo { get; set; }
        public string SupplierArticleNo { get; set; }
        public string Barcode { get; set; }
        public string Text { get; set; }
        public double QuantityDelivered { get; set; }
        /// <summary>
        /// QuantityDelivered and QuantityBackOrder are both doubles.
        /// </summary>
        public double QuantityBackOrder { get; set; }
        public string Project { get; set; }
        public string ProfitCentre { get; set; }
        public string BatchNo { get; set; }
        public string SerialNo { get; set; }
        public DateTime? BestBefore { get; set; }
    }

    public class CreateDeliveryNoteResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// DocumentNo is a long.
        /// </summary>
        public long DocumentNo { get; set; }
    }

    public class SearchSupplierRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// SearchField is again a bare int.
        /// </summary>
        public int SearchField { get; set; }
        public string SearchValue { get; set; }
    }

    public class SearchSupplierResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public SearchSupplierResponseItem[] Items { get; set; }
    }

    public class SearchSupplierResponseItem
    {
        public string SupplierNo { get; set; }
        public string SupplierName { get; set; }
        /// <summary>
        /// Address is a GenericAddress and may be null.
        /// </summary>
        public GenericAddress Address { get; set; }
    }

    #endregion

    #region Settings and registers

    public class GetSettingsRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
    }

    public class GetSettingsResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public GetSettingsResponseKolli Kolli { get; set; }
        public GetSettingsResponseManualDeliveryOut ManualDeliveryOut { get; set; }
        public GetSettingsResponsePicklist Picklist { get; set; }
        /// <summary>
        /// Mixes this file's types with Logistik.TSettings and the nested
        /// SettingsController.DeliveryModuleSettingsModel, so this namespace depends on types from
        /// the Logistik namespace.
        /// </summary>
        public Logistik.TSettings ServerSettings { get; set; }
        public Logistik.Controllers.SettingsController.DeliveryModuleSettingsModel DeliveryModule { get; set; }
    }

    public class GetSettingsResponseKolli
    {
        /// <summary>
        /// SummarizeKolliWeightMode is a bare int whose values are not defined here.
        /// </summary>
        public int SummarizeKolliWeightMode { get; set; }
        public GetSettingsResponseKolliDefaults Defaults { get; set; }
    }

    public class GetSettingsResponseKolliDefaults
    {
        /// <summary>
        /// Every default is a string, numeric ones included, so a reader must parse the values
        /// itself.
        /// </summary>
        public string Quantity { get; set; }
        public string GrossWeight { get; set; }
        public string NetWeight { get; set; }
        public string GrossVolume { get; set; }
        public string NetVolume { get; set; }
        public string Length { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string SquareMeters { get; set; }
        public string PackageCode { get; set; }
    }

    public class GetSettingsResponseManualDeliveryOut
    {
        /// <summary>
        /// UseBatchNr, UseSerialNr and UseBestBefore are ints rather than bools.
        /// </summary>
        public int UseBatchNr { get; set; }
        public int UseSerialNr { get; set; }
        public int UseBestBefore { get; set; }
    }

    public class GetSettingsResponsePicklist
    {
        /// <summary>
        /// A single int setting that reads 0 when not sent.
        /// </summary>
        public int OrderPicklistShowCommentContract { get; set; }
    }

    public class GetLicenseFeaturesResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Each feature field is a long that reads 0 when not sent.
        /// </summary>
        public long Bestallning { get; set; }
        public long Inleverans { get; set; }
        public long InleveransMixad { get; set; }
        public long Inventering { get; set; }
        public long ManuellInleverans { get; set; }
        public long ManuellUtleverans { get; set; }
        public long OrderLeverans { get; set; }
        public long OrderPlock { get; set; }
        public long OrderOnline { get; set; }
        public long PlaceraArtikel { get; set; }
    }

    public class GetPackageTypesRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
    }

    public class GetPackageTypesResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public GetPackageTypesResponseItem[] Items { get; set; }
    }

    public class GetPackageTypesResponseItem
    {
        /// <summary>
        /// Code, Description and Text are all strings.
        /// </summary>
        public string Code { get; set; }
        public string Description { get; set; }
        public string Text { get; set; }
    }

    public class GetPrintersRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
    }

    public class GetPrintersResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public GetPrintersResponseItem[] Items { get; set; }
    }

    public class GetPrintersResponseItem
    {
        /// <summary>
        /// Name and Description are strings and may be null.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class GetDispatchersRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
    }

    public class GetDispatchersResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public GetDispatchersResponseItem[] Items { get; set; }
    }

    public class GetDispatchersResponseItem
    {
        /// <summary>
        /// Code and Name are strings.
        /// </summary>
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class GetWaysOfDeliveryRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
    }

    public class GetWaysOfDeliveryResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public WayOfDeliveryItem[] Items { get; set; }
    }

    public class WayOfDeliveryItem
    {
        /// <summary>
        /// Code and Name are strings.
        /// </summary>
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class GetProfitCentresResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Items is a List of Logistik.TProfitCentre rather than an array, unlike most responses
        /// here.
        /// </summary>
        public List<Logistik.TProfitCentre> Items { get; set; }
    }

    public class GetProjectsRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// ActiveOnly is false when unset.
        /// </summary>
        public bool ActiveOnly { get; set; }
    }

    public class GetProjectsResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Items is also a List, of Logistik.TProject.
        /// </summary>
        public List<Logistik.TProject> Items { get; set; }
    }

    public class GetAccountsRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
    }

    public class GetAccountsResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Years and accounts come back as two flat arrays; an account is tied to its year only
        /// through the YearId string that both carry.
        /// </summary>
        public GetAccountsResponseAccountYear[] AccountYears { get; set; }
        public GetAccountsResponseAccount[] Accounts { get; set; }
    }

    public class GetAccountsResponseAccountYear
    {
        public string YearId { get; set; }
        /// <summary>
        /// StartDate and EndDate are non-nullable DateTimes.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool Locked { get; set; }
    }

    public class GetAccountsResponseAccount
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string YearId { get; set; }
        public bool Active { get; set; }
    }

    public class GetCustomerRequest
    {
        public string AccessKey { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Nr is a string.
        /// </summary>
        public string Nr { get; set; }
    }

    public class GetCustomerResponse
    {
        /// <summary>
        /// Only the State and ErrorMessage pair is carried; there are no customer fields.
        /// </summary>
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    #endregion
}

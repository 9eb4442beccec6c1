/*
 * Plain data classes for the order-entry service, with no logic; System supplies DateTime and
 * System.Collections.Generic supplies List. Every request inherits GenericRequest, so each one
 * serializes its own fields plus AccessKey. Responses share no base type; each repeats State and
 * ErrorMessage, and only PrintDeliveryClaimResponse types State as the enum. Many fields are
 * nullable (int?, bool?, decimal?, DateTime?) so that an absent value stays apart from 0 or false.
 * Codes such as SearchField, Register and ArticleModes travel as plain int rather than enum types.
 */
using System;
using System.Collections.Generic;

namespace OO4Service
{
    /// <summary>
    /// Request and response types of the OO4 (order entry) web service (JSON, names as on the
    /// wire). Every request derives from GenericRequest, whose AccessKey AccessHelper stamps.
    /// Responses carry State (0 = OK, -1 = error) and ErrorMessage.
    /// </summary>
    public class GenericRequest
    {
        /// <summary>
        /// The only member every request shares. Request classes with empty bodies, such as
        /// GetSettingsRequest or GetArticlesRequest, serialize to this key alone.
        /// </summary>
        public string AccessKey { get; set; }
    }

    /// <summary>
    /// Only None (0) has a name. A C# enum can still hold any other int, so a nonzero State reads
    /// as an unnamed value, and comparing with State.None is the only named test.
    /// </summary>
    public enum State
    {
        None = 0
    }

    #region Settings and registers

    public class GetSettingsRequest : GenericRequest
    {
    }

    public class GetSettingsResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Every setting is nullable, so a setting the server leaves out reads as null rather than
        /// as 0 or false. Callers must pick a fallback for null themselves.
        /// </summary>
        public int? SEARCH_ARTICLE_BOOKINGS { get; set; }
        public int? FORCE_DELIVERED_QTY { get; set; }
        public int? INCREASE_SCANNING_METHOD { get; set; }
        public bool? USERS_MAP_TO_SALESMAN { get; set; }
        public bool? USERS_MAP_TO_OUR_REFERENCE { get; set; }
        public string USERS_MAP_TO_SALESMAN_DEF { get; set; }
        public string USERS_MAP_TO_OUR_REFERENCE_DEF { get; set; }
        /// <summary>
        /// The three documents share one settings shape. Their names match the CreateOrderRequest
        /// flags OrderAck, Picklist and DeliveryNote and the three Print*Request types.
        /// </summary>
        public GetSettingsResponseDocument ORDERACK { get; set; }
        public GetSettingsResponseDocument PICKLIST { get; set; }
        public GetSettingsResponseDocument DELIVERYNOTE { get; set; }
    }

    /// <summary>
    /// A document made for an order: PRINT as PrintModes, SEND_EMAIL as SendEmailFlagModes,
    /// DEFAULT_RECIPIENT as DefaultRecipientModes or an address, BCC.
    /// </summary>
    public class GetSettingsResponseDocument
    {
        /// <summary>
        /// PRINT and SEND_EMAIL are nullable ints, so null means "not configured" rather than mode
        /// 0.
        /// </summary>
        public int? PRINT { get; set; }
        public int? SEND_EMAIL { get; set; }
        public string DEFAULT_RECIPIENT { get; set; }
        public string BCC { get; set; }
    }

    public class GetCompanyInfoRequest : GenericRequest
    {
    }

    public class GetCompanyInfoResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public string CompanyName { get; set; }
        public string Orgnr { get; set; }
        public string TelephoneNr { get; set; }
    }

    public class GetRegisterRequest : GenericRequest
    {
        /// <summary>
        /// A plain int chosen by the caller; the reply is a flat list of Code/Name pairs whatever
        /// the register is.
        /// </summary>
        public int Register { get; set; }
    }

    public class GetRegisterResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public List<GetRegisterResponseItem> Items { get; set; }
    }

    public class GetRegisterResponseItem
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class GetUnitRequest : GenericRequest
    {
    }

    public class GetUnitResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public List<GetUnitResponseUnit> UnitTable { get; set; }
    }

    public class GetUnitResponseUnit
    {
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// An int kept per unit Code, so look it up by the Unit string that articles and order rows
        /// carry.
        /// </summary>
        public int NrOfDecimals { get; set; }
    }

    public class GetSellersRequest : GenericRequest
    {
    }

    public class GetSellersResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public List<GetSellersResponseSeller> Sellers { get; set; }
    }

    public class GetSellersResponseSeller
    {
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Two independent flags, so one entry can be a seller, a reference, both or neither.
        /// </summary>
        public bool IsSeller { get; set; }
        public bool IsReference { get; set; }
    }

    #endregion

    #region Customers

    /// <summary>
    /// SearchCustomerRequest.SearchField is an int, so these members travel as their ordinals: Nr =
    /// 0, Name = 1, Smart = 2. Reordering or inserting members changes the numbers sent.
    /// </summary>
    public enum SearchCustomerField
    {
        Nr,
        Name,
        Smart
    }

    public class GetCustomerRequest : GenericRequest
    {
        /// <summary>
        /// A string, like every customer number in these types; only order numbers are ints.
        /// </summary>
        public string Nr { get; set; }
    }

    public class GetCustomerResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public string Nr { get; set; }
        public string Name { get; set; }
        public string OrganisationNo { get; set; }
        public string EmailAddress { get; set; }
        public string Telephone { get; set; }
        public string Telephone2 { get; set; }
        public string MobileTelephone { get; set; }
        public string Fax { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryZipCode { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryCountryCode { get; set; }
        public string DeliveryCountry { get; set; }
        public string Currency { get; set; }
    }

    public class GetContactsRequest : GenericRequest
    {
        /// <summary>
        /// Selects the customer by its Nr; each contact in the reply has only Name, Telephone and
        /// Email.
        /// </summary>
        public string CustomerNr { get; set; }
    }

    public class GetContactsResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public List<GetContactsResponseItem> Items { get; set; }
    }

    public class GetContactsResponseItem
    {
        public string Name { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Carries the same fields as GetCustomerResponse except State and ErrorMessage, so a fetched
    /// customer maps onto it field by field.
    /// </summary>
    public class CreateCustomerRequest : GenericRequest
    {
        public string Nr { get; set; }
        public string Name { get; set; }
        public string OrganisationNo { get; set; }
        public string EmailAddress { get; set; }
        public string Telephone { get; set; }
        public string Telephone2 { get; set; }
        public string MobileTelephone { get; set; }
        public string Fax { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryZipCode { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryCountryCode { get; set; }
        public string DeliveryCountry { get; set; }
        public string Currency { get; set; }
    }

    public class CreateCustomerResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The response returns a Nr of its own. Read it from here rather than reusing the value
        /// that was sent.
        /// </summary>
        public string Nr { get; set; }
    }

    /// <summary>
    /// Nr picks the record. Unlike CreateCustomerRequest this type has no Name and no Currency
    /// property, so those two values can't be sent through an update.
    /// </summary>
    public class UpdateCustomerRequest : GenericRequest
    {
        public string Nr { get; set; }
        public string OrganisationNo { get; set; }
        public string EmailAddress { get; set; }
        public string Telephone { get; set; }
        public string Telephone2 { get; set; }
        public string MobileTelephone { get; set; }
        public string Fax { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryZipCode { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryCountryCode { get; set; }
        public string DeliveryCountry { get; set; }
    }

    public class UpdateCustomerResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class SearchCustomerRequest : GenericRequest
    {
        /// <summary>
        /// Carries a SearchCustomerField value cast to int. Limit is a plain int, so a request that
        /// never sets it sends 0.
        /// </summary>
        public int SearchField { get; set; }
        public string SearchValue { get; set; }
        public int Limit { get; set; }
    }

    public class SearchCustomerResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public List<SearchCustomerResponseItem> Items { get; set; }
    }

    /// <summary>
    /// Same fields as GetCustomerResponse without State and ErrorMessage, so a hit can fill a
    /// customer view without a second GetCustomer call.
    /// </summary>
    public class SearchCustomerResponseItem
    {
        public string Nr { get; set; }
        public string Name { get; set; }
        public string OrganisationNo { get; set; }
        public string EmailAddress { get; set; }
        public string Telephone { get; set; }
        public string Telephone2 { get; set; }
        public string MobileTelephone { get; set; }
        public string Fax { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryZipCode { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryCountryCode { get; set; }
        public string DeliveryCountry { get; set; }
        public string Currency { get; set; }
    }

    #endregion

    #region Articles

    /// <summary>
    /// Ordinals here are Nr = 0, Name = 1, Barcode = 2, Smart = 3. Smart is 3 in this enum but 2 in
    /// SearchCustomerField, so the two enums can't share constants.
    /// </summary>
    public enum SearchArticleFields
    {
        Nr,
        Name,
        Barcode,
        Smart
    }

    public class SearchArticleRequestOO : GenericRequest
    {
        /// <summary>
        /// Takes a SearchArticleFields value cast to int. This request has no Limit, unlike the
        /// customer search.
        /// </summary>
        public int SearchField { get; set; }
        public string SearchValue { get; set; }
    }

    public class SearchArticleResponseOO
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public List<SearchArticleResponseItem> Items { get; set; }
    }

    public class SearchArticleResponseItem
    {
        public string Nr { get; set; }
        public string Name { get; set; }
        public string ExtraName { get; set; }
        public string Unit { get; set; }
        public string Barcode { get; set; }
        public string StockPlace { get; set; }
        public string Remark1 { get; set; }
        public string Remark2 { get; set; }
        /// <summary>
        /// Non-nullable here but nullable in GetArticleResponse, so a search hit always shows a
        /// number (0 when unset), while a single fetch can return null.
        /// </summary>
        public decimal QuantityInStock { get; set; }
        public decimal Available { get; set; }
    }

    public class GetArticleRequest : GenericRequest
    {
        public string Nr { get; set; }
        /// <summary>
        /// An int flag rather than a bool. Price in the response is decimal? and can stay null
        /// whatever is sent.
        /// </summary>
        public int IncludePrice { get; set; }
    }

    public class GetArticleResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public string Nr { get; set; }
        public string Name { get; set; }
        public string ExtraName { get; set; }
        public string Unit { get; set; }
        public string Barcode { get; set; }
        public string StockPlace { get; set; }
        public string Remark1 { get; set; }
        public string Remark2 { get; set; }
        public string MainSupplier { get; set; }
        public string Currency { get; set; }
        public decimal? QuantityInStock { get; set; }
        public decimal? Available { get; set; }
        public decimal? Price { get; set; }
    }

    public class GetArticlesRequest : GenericRequest
    {
    }

    /// <summary>
    /// Holds only State and ErrorMessage; no article list is defined on this type.
    /// </summary>
    public class GetArticlesResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class GetArticlesAndArticleGroupsRequest : GenericRequest
    {
        /// <summary>
        /// A plain int; its values aren't named by any enum in these types.
        /// </summary>
        public int ArticleModes { get; set; }
    }

    public class GetArticlesAndArticleGroupsResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// A two-level tree: groups, each with its own Articles list. Articles here use ArticleNo
        /// and Description where the other article types use Nr and Name.
        /// </summary>
        public List<GetArticlesAndArticleGroupsResponseArticleGroup> ArticleGroups { get; set; }
    }

    public class GetArticlesAndArticleGroupsResponseArticleGroup
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public List<GetArticlesAndArticleGroupsResponseArticle> Articles { get; set; }
    }

    public class GetArticlesAndArticleGroupsResponseArticle
    {
        public string ArticleNo { get; set; }
        public string Description { get; set; }
    }

    public class GetArticleBookingsRequest : GenericRequest
    {
        /// <summary>
        /// Named ArticleNo here but Nr in GetArticleRequest; both take the same article number
        /// string.
        /// </summary>
        public string ArticleNo { get; set; }
    }

    public class GetArticleBookingsResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public List<GetArticleBookingsResponseItem> Items { get; set; }
    }

    /// <summary>
    /// One booking of the article: an open sales-order row (negative) or purchase-order row.
    /// </summary>
    public class GetArticleBookingsResponseItem
    {
        public string Type { get; set; }
        public string DocumentNo { get; set; }
        public int RowNo { get; set; }
        /// <summary>
        /// Nullable, so a booking can come back without a date. Sorting by date has to place nulls
        /// somewhere.
        /// </summary>
        public DateTime? Date { get; set; }
        public string No { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A signed decimal. Summing it with QuantityInStock gives a projected stock figure only
        /// under the sign rule in the comment above.
        /// </summary>
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// Used both to save and to load favorites. SortId is an int the caller sets to fix the order
    /// in which items come back.
    /// </summary>
    public class FavoritesItem
    {
        public string ArtNr { get; set; }
        public string ArtName { get; set; }
        public int SortId { get; set; }
    }

    public class SaveFavoritesRequest : GenericRequest
    {
        /// <summary>
        /// A lowercase property. The saved list is FavoritesItems here, but the reply in
        /// GetFavoritesResponse names it FavoriteItems and the template templateNr, so the two ends
        /// can't share one property name.
        /// </summary>
        public int favoritesTemplate { get; set; }
        public List<FavoritesItem> FavoritesItems { get; set; }
    }

    public class SaveFavoritesResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The spelling FileSavedSuccesfully is the name that serializes, so it must be used as it
        /// stands.
        /// </summary>
        public bool FileSavedSuccesfully { get; set; }
    }

    public class GetFavoritesRequest : GenericRequest
    {
        public int favoritesTemplate { get; set; }
    }

    public class GetFavoritesResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public int templateNr { get; set; }
        public List<FavoritesItem> FavoriteItems { get; set; }
    }

    #endregion

    #region Orders

    /// <summary>
    /// Read shape of an order, returned by GetOrderResponse. Delivered, Cancelled and Not_Done are
    /// plain bools here, while CreateOrderRequest has them as bool?.
    /// </summary>
    public class OrderHead
    {
        public int OrderNr { get; set; }
        public string CustomerNr { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryZipCode { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryCountry { get; set; }
        public string DeliveryCountryCode { get; set; }
        public string YourReferens { get; set; }
        public string YourOrderNr { get; set; }
        public string OurReferens { get; set; }
        public string Seller { get; set; }
        public string DeliveryWay { get; set; }
        public string Project { get; set; }
        public string ProfitCentre { get; set; }
        /// <summary>
        /// Nullable, so an order may have no delivery date.
        /// </summary>
        public DateTime? DeliveryDate { get; set; }
        public bool Delivered { get; set; }
        public bool Cancelled { get; set; }
        public bool Not_Done { get; set; }
    }

    public class OrderRow
    {
        public int RowNr { get; set; }
        /// <summary>
        /// Marks a row that holds only Text. Such rows can leave ArticleNr, Unit, QtyOrdered and
        /// Price empty.
        /// </summary>
        public bool IsTextRow { get; set; }
        public string ArticleNr { get; set; }
        public string Text { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// All numbers on a row are nullable, so a row without a quantity or price has null rather
        /// than 0.
        /// </summary>
        public decimal? QtyOrdered { get; set; }
        public decimal? Price { get; set; }
        public decimal? DiscountPercent { get; set; }
    }

    public class GetOrderRequest : GenericRequest
    {
        public int OrderNr { get; set; }
    }

    public class GetOrderResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public OrderHead OrderHead { get; set; }
        public List<OrderRow> OrderRows { get; set; }
    }

    public class CreateOrderRequest : GenericRequest
    {
        /// <summary>
        /// An int, so an unset value is sent as 0. CreateOrderResponse returns an OrderNr of its
        /// own, and that is the value to keep.
        /// </summary>
        public int OrderNr { get; set; }
        public string CustomerNr { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string YourOrderNr { get; set; }
        public string YourReferens { get; set; }
        public string OurReferens { get; set; }
        public string Seller { get; set; }
        public string DeliveryWay { get; set; }
        /// <summary>
        /// bool? so that null (not sent) stays apart from an explicit false. A client that builds
        /// the request from an OrderHead passes its plain bools through as true or false.
        /// </summary>
        public bool? Delivered { get; set; }
        public bool? Cancelled { get; set; }
        public bool? Not_Done { get; set; }
        /// <summary>
        /// Names match the three settings documents DELIVERYNOTE, PICKLIST and ORDERACK.
        /// ExtraDocument has no matching settings entry.
        /// </summary>
        public bool? DeliveryNote { get; set; }
        public bool? Picklist { get; set; }
        public bool? OrderAck { get; set; }
        public bool? ExtraDocument { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryZipCode { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryCountryCode { get; set; }
        public string DeliveryCountry { get; set; }
        public string Project { get; set; }
        public string ProfitCentre { get; set; }
        /// <summary>
        /// Rows have no row number, unlike OrderRow, so their order in this list is the only
        /// ordering the request carries.
        /// </summary>
        public List<CreateOrderRequestRows> Rows { get; set; }
    }

    public class CreateOrderRequestRows
    {
        public string ArticleNr { get; set; }
        public string Text { get; set; }
        public string ExtraTexts { get; set; }
        public decimal? QtyOrdered { get; set; }
        /// <summary>
        /// Both quantities are nullable. QtyDelivered sits next to
        /// GetSettingsResponse.FORCE_DELIVERED_QTY by name.
        /// </summary>
        public decimal? QtyDelivered { get; set; }
        /// <summary>
        /// Price sits in a nested object, so the amount is read as Price.Price. A null object and
        /// an object with null members are two different requests on the wire.
        /// </summary>
        public CreateOrderRequestRowPriceData Price { get; set; }
    }

    public class CreateOrderRequestRowPriceData
    {
        public decimal? Price { get; set; }
        public decimal? DiscountCurrency { get; set; }
        /// <summary>
        /// Both discount forms are nullable and sit side by side. Nothing in the type stops a
        /// caller from sending both.
        /// </summary>
        public decimal? DiscountPercent { get; set; }
    }

    public class CreateOrderResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public int OrderNr { get; set; }
    }

    public class SearchOrderData
    {
        /// <summary>
        /// A non-nullable bool, so it is always sent and defaults to false when the caller never
        /// sets it.
        /// </summary>
        public bool levererad { get; set; }
    }

    public class SearchOrderRequest : GenericRequest
    {
        /// <summary>
        /// A string here, while the print requests carry UserId as an int.
        /// </summary>
        public string UserId { get; set; }
        public int SearchField { get; set; }
        public string SearchValue { get; set; }
        public SearchOrderData SearchData { get; set; }
    }

    public class SearchOrderResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public List<SearchOrderModelResponse> Items { get; set; }
    }

    public class SearchOrderModelResponse
    {
        public int OrderNr { get; set; }
        public string CustomerNr { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A single decimal per order in the search result; no currency field comes with it.
        /// </summary>
        public decimal Total { get; set; }
        public bool Delivered { get; set; }
    }

    public class GetPackageForOrderRequest : GenericRequest
    {
        /// <summary>
        /// The order number is a string here (lower-case nr), while GetOrderRequest takes an int
        /// OrderNr. Convert it, for example 1234 becomes "1234".
        /// </summary>
        public string Ordernr { get; set; }
    }

    public class GetPackagesForOrderResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public List<GetPackageResponse> Packages { get; set; }
    }

    public class GetPackageResponse
    {
        /// <summary>
        /// Weights and volumes are decimals, but Length, Width, Height and flakmeter are strings
        /// and must be parsed before any arithmetic.
        /// </summary>
        public int KolliNr { get; set; }
        public string OrderNo { get; set; }
        public string PackageType { get; set; }
        public string PackageIdentity_SSCC { get; set; }
        public decimal NrOfPackages { get; set; }
        public decimal NettoWeight { get; set; }
        public decimal NettoVolume { get; set; }
        public decimal BruttoWeight { get; set; }
        public decimal BruttoVolume { get; set; }
        public string Length { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string flakmeter { get; set; }
        public string BatchNumber { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so a package without a date reads as DateTime.MinValue, not
        /// null.
        /// </summary>
        public DateTime BestBefore { get; set; }
        public List<GetPackageRowResponse> PackageRows { get; set; }
    }

    public class GetPackageRowResponse
    {
        /// <summary>
        /// Rows identify the order line by int OrderNr and Order_Row_Nr, while the package itself
        /// holds OrderNo as a string.
        /// </summary>
        public int OrderNr { get; set; }
        public int Order_Row_Nr { get; set; }
        public string ArticleNr { get; set; }
        public string ArticleName { get; set; }
        public decimal Quantity { get; set; }
    }

    #endregion

    #region Printing and e-mail

    public class PrintOrderAckRequest : GenericRequest
    {
        /// <summary>
        /// The three print requests share one shape: UserId, a long DocumentNo, a print pair
        /// (PrintDocument, PrinterName) and a mail triple (SendEmail, MailTo, Bcc). DocumentNo is
        /// long, so an int order number widens into it without a cast.
        /// </summary>
        public int UserId { get; set; }
        public long DocumentNo { get; set; }
        public bool PrintDocument { get; set; }
        public string PrinterName { get; set; }
        public bool SendEmail { get; set; }
        public string MailTo { get; set; }
        public string Bcc { get; set; }
    }

    public class PrintOrderAckResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public bool PrintSuccess { get; set; }
        /// <summary>
        /// Print and mail report success separately, so one can succeed while the other fails
        /// inside a response whose State is 0.
        /// </summary>
        public bool EmailSuccess { get; set; }
    }

    public class PrintDeliveryNoteRequest : GenericRequest
    {
        public int UserId { get; set; }
        public long DocumentNo { get; set; }
        public bool PrintDocument { get; set; }
        public string PrinterName { get; set; }
        public bool SendEmail { get; set; }
        public string MailTo { get; set; }
        public string Bcc { get; set; }
    }

    public class PrintDeliveryNoteResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public bool PrintSuccess { get; set; }
        public bool EmailSuccess { get; set; }
    }

    public class PrintPicklistRequest : GenericRequest
    {
        public int UserId { get; set; }
        public long DocumentNo { get; set; }
        public bool PrintDocument { get; set; }
        public string PrinterName { get; set; }
        public bool SendEmail { get; set; }
        public string MailTo { get; set; }
        public string Bcc { get; set; }
    }

    /// <summary>
    /// Spelled PickList, while the request class is PrintPicklistRequest.
    /// </summary>
    public class PrintPickListResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public bool PrintSuccess { get; set; }
        public bool EmailSuccess { get; set; }
    }

    public class PrintDeliveryClaimRequest : GenericRequest
    {
        /// <summary>
        /// Unlike the other print requests, it has no UserId and no PrinterName.
        /// </summary>
        public long DocumentNo { get; set; }
        public bool PrintDocument { get; set; }
        public bool SendEmail { get; set; }
        public string MailTo { get; set; }
        public string Bcc { get; set; }
    }

    /// <summary>
    /// State is the enum State here; the caller compares it with State.None.
    /// </summary>
    public class PrintDeliveryClaimResponse
    {
        public State State { get; set; }
        public string ErrorMessage { get; set; }
        public bool PrintSuccess { get; set; }
        /// <summary>
        /// Each channel comes with its own error string next to its success flag, so a failure can
        /// be shown per channel without relying on ErrorMessage.
        /// </summary>
        public string PrintError { get; set; }
        public bool EmailSuccess { get; set; }
        public string EmailError { get; set; }
    }

    #endregion
}

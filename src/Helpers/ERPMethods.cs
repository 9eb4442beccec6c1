/*
 * Enumerations naming operations by service area: ERP, main service, printing, logistics and
 * authentication. Every member carries a Description attribute whose text equals its identifier
 * exactly, casing included, so the string can be read back from the attribute for a given value.
 * Members have implicit values in declaration order, starting at 0. Several names, such as
 * GetCustomer, GetSettings and InventoryArticle, appear in more than one enum, so the enum type,
 * not the text, tells which group a value belongs to.
 */
using System.ComponentModel;

namespace Logistik.Helpers
{
    /// <summary>
    /// Operations for customers, articles, orders, favourites, printing, login and lookup lists
    /// such as units, sellers and contacts.
    /// </summary>
    public enum ERPMethods
    {
        /// <summary>
        /// First member, value 0, so an unassigned ERPMethods field reads as Heartbeat.
        /// </summary>
        [Description("Heartbeat")]
        Heartbeat,

        [Description("Heartbleed")]
        Heartbleed,

        [Description("ServerVersion")]
        ServerVersion,

        [Description("CreateCustomer")]
        CreateCustomer,

        [Description("GetCustomer")]
        GetCustomer,

        [Description("GetCustomers")]
        GetCustomers,

        [Description("SearchCustomer")]
        SearchCustomer,

        /// <summary>
        /// The Description keeps the lowercase "article" here and in the next two members, unlike
        /// SearchArticle in LogistikMethods.
        /// </summary>
        [Description("Getarticle")]
        Getarticle,

        [Description("Getarticles")]
        Getarticles,

        [Description("Searcharticle")]
        Searcharticle,

        [Description("CreateOrder")]
        CreateOrder,

        [Description("GetSettings")]
        GetSettings,

        [Description("SaveFavorites")]
        SaveFavorites,

        [Description("GetFavorites")]
        GetFavorites,

        [Description("GetRegister")]
        GetRegister,

        [Description("SearchOrder")]
        SearchOrder,

        [Description("GetOrder")]
        GetOrder,

        [Description("UpdateOrder")]
        UpdateOrder,

        [Description("PrintOrderAck")]
        PrintOrderAck,

        [Description("PrintDeliveryNote")]
        PrintDeliveryNote,

        [Description("PrintPickList")]
        PrintPickList,

        [Description("UpdateCustomer")]
        UpdateCustomer,

        [Description("LogIn")]
        LogIn,

        [Description("GetArticlesAndGroups")]
        GetArticlesAndGroups,

        [Description("GetPackagesForOrder")]
        GetPackagesForOrder,

        [Description("PrintDeliveryClaim")]
        PrintDeliveryClaim,

        [Description("GetArticleBookings")]
        GetArticleBookings,

        [Description("GetCompanyInfo")]
        GetCompanyInfo,

        [Description("ReportBackDelivery")]
        ReportBackDelivery,

        [Description("CreateManualDeliveryIn")]
        CreateManualDeliveryIn,

        [Description("InventoryArticle")]
        InventoryArticle,

        [Description("GetProfitCentres")]
        GetProfitCentres,

        [Description("GetProjects")]
        GetProjects,

        [Description("GetUnits")]
        GetUnits,

        [Description("GetSellers")]
        GetSellers,

        [Description("GetContacts")]
        GetContacts
    }

    /// <summary>
    /// Update information, update file and server version operations; ERPMethods uses
    /// ServerVersion, while this enum uses GetServerVersion.
    /// </summary>
    public enum MainSvc
    {
        [Description("GetUpdateInformation")]
        GetUpdateInformation,
        [Description("GetUpdateFile")]
        GetUpdateFile,
        [Description("GetServerVersion")]
        GetServerVersion
    }

    /// <summary>
    /// Two operations: printing an article and listing templates.
    /// </summary>
    public enum PrintServiceMethods
    {
        [Description("PrintArticle")]
        PrintArticle,
        [Description("GetTemplates")]
        GetTemplates
    }

    /// <summary>
    /// Picking, booking, delivery, dispatcher, signature and article-maintenance operations; the
    /// default value 0 is CancelPicklistOrder.
    /// </summary>
    public enum LogistikMethods
    {
        [Description("CancelPicklistOrder")]
        CancelPicklistOrder,
        [Description("CreateBooking")]
        CreateBooking,
        [Description("CreateDeliveryNote")]
        CreateDeliveryNote,
        [Description("CreateDeliveryNote_Batch")]
        CreateDeliveryNote_Batch,
        [Description("CreateManualDeliveryIn")]
        CreateManualDeliveryIn,
        [Description("CreateManualDeliveryOut")]
        CreateManualDeliveryOut,
        [Description("GetBookingRowFor")]
        GetBookingRowFor,
        [Description("GetBookings")]
        GetBookings,
        [Description("GetCountryCodes")]
        GetCountryCodes,
        [Description("GetDeliveryOrder")]
        GetDeliveryOrder,
        [Description("GetDispatchers")]
        GetDispatchers,
        [Description("GetDispatchNotePrintData")]
        GetDispatchNotePrintData,
        [Description("GetOfflineArticles")]
        GetOfflineArticles,
        [Description("GetOrdersForDelivery")]
        GetOrdersForDelivery,
        [Description("GetOrdersForPick")]
        GetOrdersForPick,
        [Description("GetPackageTypes")]
        GetPackageTypes,
        [Description("GetPrinters")]
        GetPrinters,
        [Description("GetProfitCentres")]
        GetProfitCentres,
        [Description("GetProjects")]
        GetProjects,
        [Description("GetSettings")]
        GetSettings,
        [Description("GetSignature")]
        GetSignature,
        [Description("GetSingleBooking")]
        GetSingleBooking,
        [Description("GetSinglePicklist")]
        GetSinglePicklist,
        [Description("GetSupplierReference")]
        GetSupplierReference,
        [Description("GetWaysOfDelivery")]
        GetWaysOfDelivery,
        [Description("InventoryArticle")]
        InventoryArticle,
        [Description("ReportBackDelivery")]
        ReportBackDelivery,
        [Description("ReportPicklist")]
        ReportPicklist,
        [Description("ReportPicklist2")]
        ReportPicklist2,
        [Description("ReportPicklistRow")]
        ReportPicklistRow,
        [Description("SearchArticle")]
        SearchArticle,
        [Description("SearchBooking")]
        SearchBooking,
        [Description("SearchSupplier")]
        SearchSupplier,
        [Description("SetArticleBarcode")]
        SetArticleBarcode,
        [Description("SetArticleStockplace")]
        SetArticleStockplace,
        [Description("SetDispatcherForOrder")]
        SetDispatcherForOrder,
        [Description("SetOrderWayOfDelivery")]
        SetOrderWayOfDelivery,
        [Description("StoreSignature")]
        StoreSignature,
        /// <summary>
        /// Members up to StoreSignature are in alphabetical order; from here they are appended,
        /// which leaves every earlier implicit value unchanged. Inserting a member higher up would
        /// shift the value of each member after it.
        /// </summary>
        [Description("GetLicenseFeatures")]
        GetLicenseFeatures,
        [Description("GetCustomer")]
        GetCustomer,
        [Description("GetAccounts")]
        GetAccounts,
        [Description("UpdateDeliveryNoteComment")]
        UpdateDeliveryNoteComment
    }   

    /// <summary>
    /// Authorize is 0 and LogOut is 1.
    /// </summary>
    public enum AuthMethods
    {
        [Description("Authorize")]
        Authorize,

        [Description("LogOut")]
        LogOut
    }
}

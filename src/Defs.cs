/*
 * Holds the shared constants for the app: preference keys, server and update defaults, barcode
 * symbology names, search field names, unit names and the enums used across screens. There is no
 * logic here. Const members are copied into callers at compile time. The static fields are set by
 * the type initializer, which runs before any of them is first read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;

namespace Logistik
{
    public static class Defs
    {
        #region SharedPreferences

        /// <summary>
        /// Keys under which settings are persisted. The stored data is found by the string value,
        /// not the member name, so changing a value leaves settings already saved under the old key
        /// unread. The In and Out groups use separate prefixes so the two manual delivery flows
        /// keep their own last-used values.
        /// </summary>
        public static class SharedPrefs
        {
            public const string ManInLastProjectCode = "ManualDeliveryIn_LastProject";
            public const string ManInLastProfitCentreCode = "ManualDeliveryIn_LastProfitCentre";
            public const string ManInLastComment = "ManualDeliveryIn_LastComment";
            public const string ManInLastAccountCode = "ManualDeliveryIn_LastAccount";
            public const string ManInRememberProjects = "ManualDeliveryIn_RememberProject";
            public const string ManInRememberProfitCentres = "ManualDeliveryIn_RememberProfitCentre";
            public const string ManInRememberComments = "ManualDeliveryIn_RememberComments";
            public const string ManInRememberAccount = "ManualDeliveryIn_RememberAccount";
            public const string ManOutLastProjectCode = "ManualDeliveryOut_LastProject";
            public const string ManOutLastProfitCentreCode = "ManualDeliveryOut_LastProfitCentre";
            public const string ManOutLastComment = "ManualDeliveryOut_LastComment";
            public const string ManOutLastAccountCode = "ManualDeliveryOut_LastAccount";
            public const string ManOutRememberProjects = "ManualDeliveryOut_RememberProject";
            public const string ManOutRememberProfitCentres = "ManualDeliveryOut_RememberProfitCentre";
            public const string ManOutRememberComments = "ManualDeliveryOut_RememberComments";
            public const string ManOutRememberAccount = "ManualDeliveryOut_RememberAccount";
            public const string speditor = "speditor";
            public const string searchArticleInfo = "searchArticleInfo";
            /// <summary>
            /// The value differs from the member name, so search for "orderentrySearchOrder" when
            /// tracing this setting.
            /// </summary>
            public const string OrderEntryLastSearchValueField = "orderentrySearchOrder";
            public const string OrderOnlineOrderMode = "OrderOnlineOrderMode";
            public const string SortModeDelivery = "SortModeDelivery";
            public const string OrderOnlineUseKolliMode = "OrderOnlineUseKolliMode";
            public const string OpenDeliveryModule = "OpenDeliveryModule";
            public const string OpenDeliveryModuleAfterPicking = "OpenDeliveryModuleAfterPicking";
            public const string purchaseSearch = "purchaseSearch";
            public const string AccessKey = "AccessKey";
            /// <summary>
            /// This key contains spaces, unlike most keys here.
            /// </summary>
            public const string GalbemexServiceHost = "Galbemex Service Host";
            public const string searchArticleLogistik = "searchArticleLogistik";
            public const string picklistSortMode = "picklistSortMode";
            public const string searchOrderField = "searchOrderField";
            public const string orderEntrySortArticles = "orderEntrySortArticles";
            public const string PicklistSettingsWriteMode = "PicklistSettingsWriteMode";
            public const string Picklist_SSCC_KolliMode = "PicklistKolliMode";
            public const string orderentrySearchCustomer = "orderentrySearchCustomer";
            public const string searchSuppliers = "searchSuppliers";
            public const string searcharticleStockPlace = "searcharticleStockPlace";

            public const string PrintWithServersPrinter = "PrintWithServersPrinter";

            /// <summary>
            /// Unlike the consts above, these are internal static fields. They are read at runtime
            /// rather than baked into callers, and they can be seen only within this assembly.
            /// </summary>
            internal static string InventoryModes = "InventoryModes";
            internal static string OrderItemsSort = "Order Items Sort";
            internal static string SortMode = "SortASCDESC";
            internal static string serverTimeout = "serverTimeout";
            internal static string OO4ServerVersion = "OO4ServerVersion";
        }
        #endregion SharedPreferences END

        #region Helper Values / Variables
        /// <summary>
        /// A fixed en-US culture makes number formatting and parsing independent of the device
        /// language, so 1.5 is written "1.5" rather than "1,5". The field is public and not
        /// readonly, so it can be replaced.
        /// </summary>
        public static IFormatProvider LOCALE = new System.Globalization.CultureInfo("en-us");
        #endregion

        #region Server Values / Variables / Service - Server Url & Port
        internal const string UpdateSoftwareName = "androidclient";
        internal const string UpdateSoftwareName1 = "legacy1"; //option to test for file legacyx
        internal const string AndroidApplicationName = "Logistik.Logistik-Signed.apk";
        internal const string FolderDownload = "/mnt/sdcard/Download";

        /// <summary>
        /// The ports are kept as strings so they can be concatenated straight into service URLs
        /// without conversion.
        /// </summary>
        public const string ServicePort = "8733"; //port som standard används i programmet, kan överridas genom firmakonfigurationen i fältet GalbemexServicePort
        public const string ServerROPort = "8099"; // port som standard används i programmet, kan överridas genom firmakonfigurationen i fältet GalbemexRoPort
        public const string Old_ServiceSuffix = "OO4";
        public const string ServiceSuffix = "DPServices";
        public const string ServerAddress = "gate.example";
        public const string ServerName = "Contoso demo";
        public const string ServerSuffixJson = "json";
        /// <summary>
        /// An enum-typed const that sets the default scheme. Its values are listed in
        /// ServerProtocol below.
        /// </summary>
        public const ServerProtocol serverProtocol = ServerProtocol.http;
        #endregion Server Values / Variables / Service - Server Url & Port

        #region DataBase
        public const string Logistik_sqlite_db_name = "Logistik.db";

        #endregion

        /// <summary>
        /// Lists are matched by exact string, so each spelling variant must appear as its own
        /// entry. "Datamatrix" is in both this list and GS1_Symbology, and "EAN13" is also in
        /// EANSymbology. A name checked against several lists can therefore match more than one.
        /// </summary>
        public static List<string> Simple_BarcodeSymbology = new List<string> { "Code_39", "EAN13", "EAN_Price", "EAN8", "Datamatrix", "Interleaved_2/5" };
        public static string EAN_WeightSymbology = "EAN_Weight";
        /// <summary>
        /// Contains the value of EAN_WeightSymbology and several case and spacing variants of the
        /// same symbologies. List.Contains is case-sensitive, so "EAN PRICE" and "EAN Price" are
        /// separate entries.
        /// </summary>
        public static List<string> EANSymbology = new List<string> { "EAN13", "EAN_Price", "EAN_Weight", "EAN8", "EAN 13", "EAN Price", "EAN PRICE", "Ean13" };
        public static List<string> GS1_Symbology = new List<string> { "GS1_128", "128", "GS1", "EAN 128", "CODE 128", "CODE128", "GS1128", "EAN128", "Datamatrix", "QRCode" };
        public static List<string> UPC_Symbology = new List<string> { "UPC A", "UPC-A" };

        /// <summary>
        /// Field names offered for searching. The figurator lists are subsets of the general lists.
        /// </summary>
        public static List<string> searchPurchasesFields = new List<string>() { "Bestnr", "Levnr", "Levnamn", "Levordernr" };
        public static List<string> figuratorSearchPurchasesFields = new List<string>() { "Levnr", "Levordernr" };
        public static List<string> searchOrderField = new List<string>() { "Alla", "Speditör", "Ordernr", "Kundnr", "Kundnamn", "Artikelnummer" };
        public static List<string> figuratorSearchOrderField = new List<string>() { "Ordernr" };

        /// <summary>
        /// Skall inte kontakta servern/Synka offline antal så fort inventering låses upp för produkten, endast om den har varit låst i 2 timmar.
        /// </summary>
        public static TimeSpan offlineInventoryTimeSync = new TimeSpan(2, 0, 0);

        /// <summary>
        /// Synka tillbaka antalet artiklar i produkttabellen.
        /// </summary>
        public static int NrOfProductToSync = 500;

        /// <summary>
        /// Built from Android's external storage path when the Defs type is initialized. Reading
        /// any static field of Defs therefore needs the Android runtime, while reading a const does
        /// not.
        /// </summary>
        public static string AndroidBackupFilesPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/BackupLogistik";

        public static string deliveryImageName = "signatureLogistikLeverans.bmp"; //Image that will be preview in when signing in DeliverInfo

        #region Enums
        public enum ServerProtocol
        {
            /// <summary>
            /// Implicit values are http = 0 and https = 1, so default(ServerProtocol) is http.
            /// </summary>
            http,
            https
        }
        public enum PreferencesType
        {
            Boolean, String, Int32
        }

        public enum DialogType
        {
            project, profitcenter, account, productlocation, productCauses
        }

        public enum Activity_Request_ScannerBuffer_Settings
        {
            Logistik, OrderOnline, Purchases
        }
        /// <summary>
        /// The Description texts can be read by reflection for display. Every text except the one
        /// for DontSort is in Swedish.
        /// </summary>
        public enum PickListSortMode
        {
            [Description("Sortera efter levdatum")]
            DeliveryDate,
            [Description("Sortera efter ordernr")]
            Ordernr,
            [Description("Sortera efter kundnr")]
            Customernr,
            [Description("Sortera efter kundnamn")]
            Customername,
            [Description("Sortera efter speditör")]
            Dispather,
            [Description("Dont sort")]
            DontSort
        }
        /// <summary>
        /// Selects whether picklist settings are written to order rows or to kolli rows. The
        /// trailing comma has no effect.
        /// </summary>
        public enum PickListSettingsWritMode
        {
            WriteToOrderRows,
            WriteToKolliRows,
        }

        public enum OrderEntryActivities
        {
            NewOrder, //Ny order
            LoadOrder //Ladda order.
        }

        public enum OrderOnlineOrderMode
        {
            SimpleMode, //Order One Article for Each Customer
            GroupedMode //Orderna grupperas och en plocklistekoll skapas för varje kundnr varje dag.
        }
        /// <summary>
        /// The implicit values run from None = 0 to CreateAutomatically = 3. Inserting a member
        /// renumbers every member after it.
        /// </summary>
        public enum OrderOnlineUseKolliMode
        {
            None, //Don't use kolli at all
            UseManually, //Skapa Kolli
            UseManuallyCreateOne, //Systemet Skapar en kolli
            CreateAutomatically //Själv välj mode. 
        }

        public enum OrderOnlineLoadOrderStatus
        {
            NewOrder,
            LoadedOrderLocally,
            LoadedOrderGalbemex
        }
        public enum OrderCreationStrategies
        {
            CreateFromTemplate,
            DoNotUseTemplate
        }
        #region Aicode
        public enum PicklistKolliMode_SSCC
        {
            CreateAutomatically_IgnoreSSCC,
            CreateFrom_Aicodes_SSCC_Or_Manually
        }

        /// <summary>
        /// Explicit numbers keep each member's integer value stable if the members are reordered.
        /// NONE = 0 is also the value of default(AiCodesQuantityMode).
        /// </summary>
        public enum AiCodesQuantityMode
        {
            NONE = 0, //No Change to quantity
            DEFAULT = 1, //Default mode which can be modyfied by user/system.
            WEIGHT = 2,
            QUANTITY = 3,
            FROM_ARTICLE = 4,
            LENGTH = 5,
            VOLYM = 6
        }
        #endregion

        #region Enum

        /// <summary>
        /// JustSave has the same value, 0, as SaveToGalbemex, so the two cannot be told apart at
        /// runtime. Comparing them gives true, and converting 0 to a name may yield either.
        /// </summary>
        public enum LineSaveStates
        {
            SaveToGalbemex = 0,
            DoNotSaveToGalbemex = 1,
            DecideForMe = 2,
            // Rows are stored as SaveToGalbemex and the order save sends JustSave rows.
            JustSave = SaveToGalbemex
        }

        /// <summary>
        /// The only member is 1, so default(ForceOrderDeliveryMode), which is 0, has no name.
        /// </summary>
        public enum ForceOrderDeliveryMode
        {
            SetAsDelivered = 1
        }

        /// <summary>
        /// None = 0 makes an unset value mean no RS30 reader.
        /// </summary>
        public enum RS30BarcodeReader
        {
            None = 0,
            OldRS30 = 1,
            NewRS30 = 2,
        }

        public enum KolliAutomaticMode
        {
            OneKolliForAllArticles,
            OneKolliForeachArticle
        }

        /// <summary>
        /// Numbering starts at 1, so a zero value matches neither Quantity nor Weight.
        /// </summary>
        public enum SplitArticlesBy
        {
            Quantity = 1,
            Weight = 2
        }

        public enum Sort
        {
            Ascending,
            Descending
        }

        // Types for rows in the order entry
        public enum TypeOfRow
        {
            Text,
            art,
        }

        /// <summary>
        /// Starts at 1, like SplitArticlesBy, so 0 is not a defined state.
        /// </summary>
        public enum InventoryModeStates
        {
            NormalState = 1,
            OfflineState = 2
        }
        public enum PurchaseTypes
        {
            None,
            DispatchNote,
            NewPurchase,
            NewPurchase_MainSupplier
        }

        /// <summary>
        /// Also starts at 1, with Picklist = 1 and Delivery = 2.
        /// </summary>
        public enum ActivityCall
        {
            Picklist = 1,
            Delivery = 2
        }

        /// <summary>
        /// The implicit values are None = 0 through Purchase_MultiPlock_Automatic_Split = 6. Adding
        /// a member anywhere but the end shifts the numbers of the members after it.
        /// </summary>
        public enum ActivitiesIntentRequest
        {
            None,
            Picklist_NewItem,
            PurchaseNewItem,
            DeliverySignature_NewItem,
            DeliverySignature_ExistingItem,
            Purhcase_Existing_Item,
            Purchase_MultiPlock_Automatic_Split,
        }

        /// <summary>
        /// Key strings for values passed between activities. Each value equals its member name.
        /// </summary>
        public static readonly string OrderRowListReturnMode = "OrderRowListReturnMode";
        public static readonly string INPUT_ORDERENTRYORDER_CUSTOMER = "INPUT_ORDERENTRYORDER_CUSTOMER";
        public static readonly string INPUT_ORDERENTRY_ORDER = "INPUT_ORDERENTRY_ORDER";
        public static string INPUT_ORDERENTRYORDER_ORDERLINEDETAILS = "INPUT_ORDERENTRYORDER_ORDERLINEDETAILS";

        /// <summary>
        /// This fixed text ends with a colon and a space, so a list of attached notes can be
        /// appended directly.
        /// </summary>
        internal static readonly string CommentOnMainDeliveryNote = "Följesedeln har följande bilagor: ";
        internal static readonly string CommentOnConnectedDeliveryNotes = "Kopplad till huvudföljesedeln:";
        #endregion
        #endregion

        /// <summary>
        /// Preference key kept next to SharedPrefs.GalbemexServiceHost. Its value,
        /// "GalbemexServiceHostOO4", is a different key.
        /// </summary>
        public static string PREF_GALBEMEX_SERVICE_HOST_004 = "GalbemexServiceHostOO4";

        //WEIGHT UNITS
        public static string[] weightUnits = { "mg", "g", "hg", "kg" };
        /// <summary>
        /// Despite its name, areaUnits lists length units, from "mm" up to "mil".
        /// </summary>
        public static string[] areaUnits = { "mm", "cm", "m", "km", "mil" };
        /// <summary>
        /// Full words and their abbreviations are listed separately, for example "minuter" and
        /// "min", so matching a unit text needs exact entries for both.
        /// </summary>
        public static string[] timeUnits = { "sekunder", "sek", "minuter", "min", "timme", "h", "dag" };
        public static string[] volumeUnits = { "dl", "cl", "ml", "l" };
        /// <summary>
        /// Names for piece and package counts, again with long and short forms listed separately.
        /// </summary>
        public static string[] peaceUnits = { "st", "styck", "pkt", "paket", "kt", "pa" };
        /// <summary>
        /// Units that combine a piece and a weight designation in one token.
        /// </summary>
        public static string[] combinedUnits = { "stkg", "skg" };
    }
}

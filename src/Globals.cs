/*
 * Holds app-wide state in one shared instance, created the first time Instance is read. That state
 * covers server settings, the order being entered and its lines, delivery and picklist orders, the
 * scanner buffer, kolli lists and several mode settings. Most reference-typed properties create an
 * empty default in their getter when the field is null. So reading them never yields null, and
 * assigning null makes the next read start over with a fresh object. The auto-properties without
 * initializers stay null until some caller assigns them. Every reader of Instance sees the same
 * objects, so a change made through one screen is visible to all others.
 */
using Android.Service.Autofill;
using Android.Util;
using Logistik.Barcode;
using Logistik.Controllers;
using Logistik.Feature.Account.Models;
using Logistik.Models;
using Logistik.Models.OrderEntry.View;
using static Logistik.Models.OrderEntry.View.Order;

namespace Logistik
{
    public class Globals
    {

        /// <summary>
        /// Backing field for Instance; it is null until the first read, after which the same object
        /// is returned each time.
        /// </summary>
        private static Globals? instance;

        private Logistik.Controllers.SettingsController? settings;

        /// <summary>
        /// Public field that reads as DateTime.MinValue until a caller assigns it.
        /// </summary>
        public DateTime WhentToSleep;

        private Logistik.Models.OrderEntry.View.Order.OrderLine? currentOrder_OOrderEntry;

        private List<Logistik.Models.OrderEntry.View.Order.OrderLine>? currentOrderLines_OOrderEntry;

        /// <summary>
        /// Backing list for TotalArticle_Grouped_Preorder.
        /// </summary>
        private List<Logistik.Models.OrderEntry.View.Order.OrderLine>? total;

        /// <summary>
        /// The getter treats this field's default value as unset and swaps in DefaultTemplate.
        /// </summary>
        private Logistik.Controllers.OrderEntryController.OrderFavoritesTemplate currentOrderTemplate;

        private Logistik.Controllers.OrderEntryController.ScreenOrientation screenOrientation;

        private Logistik.Models.OrderModel? orderDeliver;

        private TLogOrder? orderToDeliveryOriginal;

        private Logistik.Models.OrderLineModel? currentOrderLine;

        private ScannerBuffer? scannerBuffer;

        public Globals()
        {

        }

        /// <summary>
        /// Creates the shared object on the first read; later reads return that same object.
        /// </summary>
        public static Globals Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Globals();
                }

                return instance;
            }
        }

        /// <summary>
        /// Creates a SettingsController on the first read. Assigning another controller replaces it
        /// for every caller of Instance.
        /// </summary>
        public Logistik.Controllers.SettingsController ServerGeneralSettings
        {
            get
            {
                if (this.settings == null)
                {
                    this.settings = new Logistik.Controllers.SettingsController();
                }

                return this.settings;
            }
            set
            {
                this.settings = value;
            }
        }

        public bool IsDataChanged { get; set; }

        /// <summary>
        /// Each order-entry getter creates an empty OrderLine or list when its field is null. A
        /// caller can therefore reset the state by assigning null, and the next read hands back a
        /// new empty object.
        /// </summary>
        public Logistik.Models.OrderEntry.View.Order.OrderLine CurrentOrder_OOrderEntry
        {
            get
            {
                if (this.currentOrder_OOrderEntry == null)
                {
                    this.currentOrder_OOrderEntry = new Logistik.Models.OrderEntry.View.Order.OrderLine();
                }

                return this.currentOrder_OOrderEntry;
            }
            set
            {
                this.currentOrder_OOrderEntry = value;
            }
        }

        public List<Logistik.Models.OrderEntry.View.Order.OrderLine> CurrentOrderLines_OOrderEntry
        {
            get
            {
                if (this.currentOrderLines_OOrderEntry == null)
                {
                    this.currentOrderLines_OOrderEntry = new List<Logistik.Models.OrderEntry.View.Order.OrderLine>();
                }

                return this.currentOrderLines_OOrderEntry;
            }
            set
            {
                this.currentOrderLines_OOrderEntry = value;
            }
        }

        /// <summary>
        /// Same lazy pattern as the lists above, backed by the total field.
        /// </summary>
        public List<Logistik.Models.OrderEntry.View.Order.OrderLine> TotalArticle_Grouped_Preorder
        {
            get
            {
                if (this.total == null)
                {
                    this.total = new List<Logistik.Models.OrderEntry.View.Order.OrderLine>();
                }
                return total;
            }
            set
            {
                this.total = value;
            }
        }

        public Logistik.Controllers.OrderEntryController.OrderFavoritesTemplate CurrentOrderTemplate
        {

            get
            {
                // A value equal to default, whether never set or assigned explicitly, is replaced
                // with DefaultTemplate and stored. The getter therefore never returns default
                // unless DefaultTemplate is itself default.
                if (this.currentOrderTemplate == default)
                {
                    this.currentOrderTemplate = Logistik.Controllers.OrderEntryController.OrderFavoritesTemplate.DefaultTemplate;
                }

                return this.currentOrderTemplate;
            }
            set
            {
                this.currentOrderTemplate = value;
            }
        }

        /// <summary>
        /// Plain pass-through with no lazy default; it reads as the type's default value until
        /// assigned.
        /// </summary>
        public Logistik.Controllers.OrderEntryController.ScreenOrientation ScreenOrientation
        {
            get
            {
                return this.screenOrientation;
            }
            set
            {
                this.screenOrientation = value;
            }
        }

        /// <summary>
        /// OrderToDeliverSaved and OrderToDeliveryOriginal live in separate fields, each created
        /// empty on first read. Assigning one does not change the other.
        /// </summary>
        public Logistik.Models.OrderModel OrderToDeliverSaved
        {
            get
            {
                if (this.orderDeliver == null)
                {
                    this.orderDeliver = new OrderModel();
                }

                return this.orderDeliver;
            }
            set
            {
                this.orderDeliver = value;
            }
        }

        public TLogOrder OrderToDeliveryOriginal
        {
            get
            {
                if (this.orderToDeliveryOriginal == null)
                {
                    this.orderToDeliveryOriginal = new TLogOrder();
                }

                return this.orderToDeliveryOriginal;
            }
            set
            {
                this.orderToDeliveryOriginal = value;
            }
        }

        /// <summary>
        /// Picklist order line, created as an empty OrderLineModel when first read while unset.
        /// </summary>
        public Logistik.Models.OrderLineModel Current_Picklist_OrderLine_Logistik
        {
            get
            {
                if (this.currentOrderLine == null)
                {
                    this.currentOrderLine = new OrderLineModel();
                }

                return this.currentOrderLine;
            }
            set
            {
                this.currentOrderLine = value;
            }
        }

        /// <summary>
        /// Auto-properties with no default; unlike the lazy properties above, they return null
        /// until assigned.
        /// </summary>
        public OO4Service.OrderHead? orderHeadInstance { get; set; }

        public List<OO4Service.OrderRow>? orderRowsInstance { get; set; }

        public ScannerBuffer Current_ScannerBuffer
        {
            get
            {
                if (this.scannerBuffer == null)
                {
                    // The first read builds a buffer with BCType.NONE and the Logistik settings
                    // request, so readers always get a buffer even before any barcode type is
                    // chosen.
                    this.scannerBuffer = ScannerBuffer.newInstance(BCType.NONE, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                }

                return this.scannerBuffer;
            }
            set
            {
                this.scannerBuffer = value;
            }
        }

        public string? CurrentOriginalBarcode { get; set; }

        /// <summary>
        /// Declared non-nullable but not initialized, so this and the kolli lists below are null
        /// until set. The internal setter limits assignment to code in the same assembly.
        /// </summary>
        public Dictionary<int, AndroidX.Fragment.App.Fragment> CurrentFragmetsDictionary { get; internal set; }

        public List<Logistik.Models.OrderEntry.View.Order.OrderLine> PreviewArticlesForKolli { get; internal set; }

        public List<OrderLine> ListOfArticlesPerKOlli { get; set; }

        public List<KolliModel> Kolli { get; set; }

        public List<KolliRowModel> KolliRowsPreview { get; set; }

        /// <summary>
        /// The mode settings from here on are plain auto-properties holding the last assigned
        /// value, starting from each type's default.
        /// </summary>
        public Defs.OrderOnlineLoadOrderStatus OrderOnline_LoadOrderStatus { get; set; }

        public Defs.OrderOnlineOrderMode OrderOnline_OrderMode { get; set; }

        public Defs.OrderOnlineUseKolliMode CreateKolliMode { get; set; }

        /// <summary>
        /// How CreateAutomatically packs an entered order (the settings' createKolliAutomaticallySpinner).
        /// </summary>
        public Defs.KolliAutomaticMode KolliAutomaticMode { get; set; }

        public Defs.PicklistKolliMode_SSCC Picklist_Kolli_SSCCMode { get; set; }

        public Defs.PickListSettingsWritMode PicklistSettingsWriteOrderRowMode { get; set; }

        public Defs.RS30BarcodeReader RS30BarcodeReaderVersion { get; set; }

        public bool OpenDeliveryModule { get; set; }

        public bool OpenDeliveryModuleAfterPicking { get; set; }

        public bool PrintWithServersPrinter_DeliveryModule { get; set; }

        public AccountPlanModel? AccountPlanModel { get; set; }

        public List<OrderModel>? CurrentPickedOrdersGalbemex { get; set; }

    }
}

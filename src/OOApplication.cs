using Android.App;
using Android.Runtime;
using Dpab.Figurator.Libs.Sdk.Features.Api.Exceptions;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using System;
using System.Threading.Tasks;

namespace Logistik
{
    /// <summary>
    /// Registered as the Android application class, so there is one instance per process and its
    /// OnCreate runs before any activity.
    /// </summary>
#if DEBUG
    [Application(Debuggable = true)]
#else
    [Application(Debuggable = false)]
#endif
    public class OOApplication : Application
    {
        /// <summary>
        /// The Android runtime creates this object from a Java handle through this constructor, so
        /// it must stay.
        /// </summary>
        public OOApplication(IntPtr javaRef, JniHandleOwnership jni) : base(javaRef, jni)
        {
        }

        /// <summary>
        /// base.OnCreate runs first. Settings are loaded next, so they are in place before any
        /// activity starts.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            InitApplicationData();
        }

        public override void OnLowMemory()
        {
            // Forces a managed collection when the system reports low memory, then passes the
            // callback on.
            GC.Collect();
            base.OnLowMemory();
        }
        /// <summary>
        /// Drops the shared data object and reloads settings. The next read of
        /// OOApplicationData.Instance builds a fresh object.
        /// </summary>
        public void ResetApplicationData()
        {
            OOApplicationData.Dispose();
            this.InitApplicationData();
        }

        /// <summary>
        /// Copies stored choices from the default shared preferences into Globals. A missing key
        /// falls back to the given default name. A stored string that does not parse leaves the
        /// matching Globals value unchanged.
        /// </summary>
        protected void InitApplicationData()
        {
            var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

            SetGlobalsFromPrefsOrderMode(prefs.GetString("OrderOnlineOrderMode", Defs.OrderOnlineOrderMode.SimpleMode.ToString()));
            SetGlobalFromPrefsKolliModeOO4(prefs.GetString("OrderOnlineUseKolliMode", Defs.OrderOnlineUseKolliMode.None.ToString()));
            if (Enum.TryParse(prefs.GetString("OrderOnlineKolliAutomaticMode", string.Empty), out Defs.KolliAutomaticMode automaticMode))
                Globals.Instance.KolliAutomaticMode = automaticMode;
            SetPicklistSettingsFromPrefs(prefs.GetString("PicklistSettingsWriteMode", Defs.PickListSettingsWritMode.WriteToOrderRows.ToString()));

            // Missing boolean keys read as false.
            Globals.Instance.OpenDeliveryModule = prefs.GetBoolean("OpenDeliveryModule", false);
            Globals.Instance.OpenDeliveryModuleAfterPicking = prefs.GetBoolean("OpenDeliveryModuleAfterPicking", false);
            Globals.Instance.PrintWithServersPrinter_DeliveryModule = prefs.GetBoolean("PrintWithServersPrinter", false);

            this.SetGlobalFromPrefsKolliMode_SSCC(prefs.GetString("PicklistKolliMode", Defs.PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually.ToString()));

            // The handlers are attached after the settings load, so an exception thrown while
            // reading settings above does not reach them.
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;

            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        /// <summary>
        /// Shows the message briefly, then marks the exception observed so it is not escalated.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            var message = $"TaskScheduler: {e.Exception.Message}";
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                Android.Widget.Toast.MakeText(this, message, Android.Widget.ToastLength.Short).Show());

            e.SetObserved();
        }

        /// <summary>
        /// The message depends on the exception type. Validation messages are shown as they are;
        /// not-found errors and everything else use string resources.
        /// </summary>
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            switch (e.Exception)
            {
                case ValidationException ex:
                    Android.Widget.Toast.MakeText(this, ex.Message, Android.Widget.ToastLength.Short).Show();
                    break;
                case NotFoundException:
                    Android.Widget.Toast.MakeText(this, Resources.GetString(Resource.String.error_not_found), Android.Widget.ToastLength.Short).Show();
                    break;
                default:
                    Android.Widget.Toast.MakeText(this, Resources.GetString(Resource.String.error_unknown), Android.Widget.ToastLength.Short).Show();
                    break;
            }

            // Marking the throwable handled stops the runtime from treating it as fatal.
            e.Handled = true;

            var data = new System.Collections.Generic.Dictionary<string, string>
            {
                { "company", Dpab.Figurator.Libs.Sdk.Features.Application.Context.CustomContext.Get<string>("CompanyId") }
            };
        }

        /// <summary>
        /// This event only reports the exception; it cannot keep the process from ending.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as System.Exception;

            Android.Widget.Toast.MakeText(this, ex.Message, Android.Widget.ToastLength.Short).Show();
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings such as "5". Any parsed value outside the two
        /// listed cases is ignored.
        /// </summary>
        private void SetGlobalFromPrefsKolliMode_SSCC(string v)
        {
            if (Enum.TryParse(v, out Defs.PicklistKolliMode_SSCC val))
            {
                switch (val)
                {
                    case Defs.PicklistKolliMode_SSCC.CreateAutomatically_IgnoreSSCC:
                        Globals.Instance.Picklist_Kolli_SSCCMode = Defs.PicklistKolliMode_SSCC.CreateAutomatically_IgnoreSSCC;
                        break;
                    case Defs.PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually:
                        Globals.Instance.Picklist_Kolli_SSCCMode = Defs.PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Removes two stored keys. Commit writes synchronously and blocks until done.
        /// </summary>
        private static void DeleteSettingsFromPreferences(Android.Content.ISharedPreferences prefs)
        {
            Android.Content.ISharedPreferencesEditor editBarcodeSettings = prefs.Edit();
            editBarcodeSettings.Remove(Defs.PREF_GALBEMEX_SERVICE_HOST_004);
            editBarcodeSettings.Remove("OO4ServerVersion");
            editBarcodeSettings.Commit();
        }

        /// <summary>
        /// Same parse-and-map pattern for the parcel mode. Names outside the four listed cases keep
        /// the current setting.
        /// </summary>
        private static void SetGlobalFromPrefsKolliModeOO4(string v)
        {
            if (Enum.TryParse(v, out Defs.OrderOnlineUseKolliMode val))
            {
                switch (val)
                {
                    case Defs.OrderOnlineUseKolliMode.None:
                        Globals.Instance.CreateKolliMode = Defs.OrderOnlineUseKolliMode.None;
                        break;
                    case Defs.OrderOnlineUseKolliMode.UseManually:
                        Globals.Instance.CreateKolliMode = Defs.OrderOnlineUseKolliMode.UseManually;
                        break;
                    case Defs.OrderOnlineUseKolliMode.UseManuallyCreateOne:
                        Globals.Instance.CreateKolliMode = Defs.OrderOnlineUseKolliMode.UseManuallyCreateOne;
                        break;
                    case Defs.OrderOnlineUseKolliMode.CreateAutomatically:
                        Globals.Instance.CreateKolliMode = Defs.OrderOnlineUseKolliMode.CreateAutomatically;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only SimpleMode and GroupedMode are applied.
        /// </summary>
        private static void SetGlobalsFromPrefsOrderMode(string v)
        {
            if (Enum.TryParse(v, out Defs.OrderOnlineOrderMode val))
            {
                switch (val)
                {
                    case Defs.OrderOnlineOrderMode.SimpleMode:
                        Globals.Instance.OrderOnline_OrderMode = Defs.OrderOnlineOrderMode.SimpleMode;
                        break;
                    case Defs.OrderOnlineOrderMode.GroupedMode:
                        Globals.Instance.OrderOnline_OrderMode = Defs.OrderOnlineOrderMode.GroupedMode;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Applies either the order-row or the parcel-row write mode.
        /// </summary>
        private static void SetPicklistSettingsFromPrefs(string v)
        {
            if (Enum.TryParse(v, out Defs.PickListSettingsWritMode val))
            {
                switch (val)
                {
                    case Defs.PickListSettingsWritMode.WriteToOrderRows:
                        Globals.Instance.PicklistSettingsWriteOrderRowMode = Defs.PickListSettingsWritMode.WriteToOrderRows;
                        break;
                    case Defs.PickListSettingsWritMode.WriteToKolliRows:
                        Globals.Instance.PicklistSettingsWriteOrderRowMode = Defs.PickListSettingsWritMode.WriteToKolliRows;
                        break;
                    default:
                        break;
                }
            }
        }

        private void DeleteSettingsFromPreferencesLogistik(Android.Content.ISharedPreferences prefs)
        {
            Android.Content.ISharedPreferencesEditor editBarcodeSettings = prefs.Edit();

            editBarcodeSettings.Remove("Galbemex Service Host");
            editBarcodeSettings.Commit();
        }

        /// <summary>
        /// Shared data created on first access. The getter takes no lock, so the first access is
        /// expected from a single thread.
        /// </summary>
        public class OOApplicationData
        {
            private static OOApplicationData instance;

            private Models.OrderEntry.SettingsModel settingsoo4;


            /// <summary>
            /// Everything starts non-null except LogistikServer and SellersReference, which stay
            /// null until assigned.
            /// </summary>
            public OOApplicationData()
            {
                this.OrderData = new OrderEntryData();
                this.OrderPickData = new OrderPickData();
                this.OOWayOfDelivery = new System.Collections.Generic.List<RegisterWayOfDelivery>();
                this.LoadedGalbemexOrderData = new OrderEntryData();
                this.SettingsOO4 = new Models.OrderEntry.SettingsModel();

                this.OO4Server = new SettingsServerModel();
                this.CompanyInfo = new OO4Service.GetCompanyInfoResponse();
                this.UnitTabel = new System.Collections.Generic.List<UnitRegister>();
            }

            public static OOApplicationData Instance
            {
                get
                {
                    if (instance == null)
                    {
                        instance = new OOApplicationData();
                    }
                    return instance;
                }
            }

            public OO4Service.GetCompanyInfoResponse CompanyInfo { get; set; }
            public OrderEntryData LoadedGalbemexOrderData { get; set; }

            public SettingsServerModel LogistikServer { get; set; }
            public SettingsServerModel OO4Server { get; set; }
            public System.Collections.Generic.List<RegisterWayOfDelivery> OOWayOfDelivery { get; set; }
            public System.Collections.Generic.List<UnitRegister> UnitTabel { get; set; }

            public OrderEntryData OrderData { get; set; }
            public System.Collections.Generic.List<Models.SellerModel> SellersReference { get; set; }
            public OrderPickData OrderPickData { get; set; }
            public Models.OrderEntry.SettingsModel SettingsOO4
            {
                get { return settingsoo4; }
                set { settingsoo4 = value; }
            }


            /// <summary>
            /// Only clears the static reference. Code still holding the old instance keeps using
            /// it.
            /// </summary>
            public static void Dispose()
            {
                instance = null;
            }

            public class OrderEntryData
            {
                public OrderEntryData()
                {
                    articleSearchResult = new SearcharticleResult();
                }

                /// <summary>
                /// Null means no order is active.
                /// </summary>
                public int? ActiveOrderId { get; set; }
                public SearcharticleResult articleSearchResult { get; set; }
                public Models.OrderEntry.View.Customer CurrentOOCustomer { get; set; }
                public bool UpdateCustomerWithOrderSave { get; set; }
                public OrderHelper.CopyOrder CurrentOrderToCopy { get; set; }
            }

            public class RegisterWayOfDelivery
            {
                public string Code { get; set; }
                public string DisplayText { get; set; }
                public string Name { get; set; }
            }

            public class UnitRegister
            {
                public string Code { get; set; }
                public string Name { get; set; }
                /// <summary>
                /// Number of decimals for this unit.
                /// </summary>
                public int NrOfDecimals { get; set; }
            }

            public class SearcharticleResult
            {
                public Models.OrderEntry.Order.OrderLine OrderLine { get; set; }
                public int? OrderLineId { get; set; }
            }
        }

        /// <summary>
        /// AutoUpdateOrderList starts as true.
        /// </summary>
        public class OrderPickData
        {
            public OrderPickData()
            {
                AutoUpdateOrderList = true;
            }

            public bool AutoUpdateOrderList { get; set; }
        }
    }
}

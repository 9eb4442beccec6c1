/*
 * Hosts barcode scanning for several handheld families behind one activity: each resume reads
 * Build.Manufacturer, picks at most one scanner family by matching it against the string lists
 * below, and starts that family's SDK or broadcast receiver, while each pause stops any
 * button-started scan and tears the same family down again. The families' handlers shown here turn
 * a decoded read into one call to the OnBarcode event with a barcode string and a symbology name,
 * so subscribers don't need to know which SDK produced it. Button-driven scans go through
 * StartScannersOnButtonClick and StopScannerAfterButtonClick, which show and dismiss a progress
 * dialog and dispatch on the same manufacturer checks. These dispatch methods all read the static
 * deviceManufacturer, so InitScanners must have run before any of them.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Device;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Com.Cipherlab.Barcode;
using Com.Cipherlab.Barcodebase;
using Com.Honeywell.Aidc;
using Com.Honeywell.Decodemanager;
using Com.Honeywell.Decodemanager.Barcode;
using Com.Honeywell.Decodemanager.Symbologyconfig;
using Com.Rscja.Barcode;
using Logistik.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using static Com.Cipherlab.Barcode.ReaderManager;
using BarcodeScannerEventArgs = Logistik.Barcode.BarcodeScannerEventArgs;

namespace Logistik.Barcode
{
    /// <summary>
    /// Portrait-locked activity that also implements the AIDC created, barcode and trigger
    /// callbacks, so the Intermec branch delivers its AidcManager, its reads and its trigger
    /// changes straight to this object through OnCreated, OnBarcodeEvent and OnTriggerEvent.
    /// </summary>
    [Activity(Label = "LagerOrderLogistik", Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait) ]
    public class BarcodeActivity : FragmentActivity, AidcManager.ICreatedCallback, BarcodeReader.IBarcodeListener, BarcodeReader.ITriggerListener
    {
        /// <summary>
        /// Auto-stop timer for the CN51Manufacturors button scan only: StartScannersOnButtonClick
        /// creates it with a 5000 ms interval, and _timer_Elapsed disposes it and sets it back to
        /// null.
        /// </summary>
        public Timer _timer;
        /// <summary>
        /// Progress dialog shown by showDialogScan; StopScannerAfterButtonClick and ScanFailed
        /// dismiss it when it is not null.
        /// </summary>
        public Android.App.Dialog alertDialogScanner;

        public static bool IsMobilePhone = false;
        public static object CurrenctDevice;
        /// <summary>
        /// Static, so the values written by InitScanners are shared by every instance; all
        /// manufacturer dispatches below read deviceManufacturer and hit a null reference on
        /// ToUpper if it has not been set yet.
        /// </summary>
        public static string deviceName;
        public static string deviceManufacturer;
        public static string DeviceID;
        /// <summary>
        /// Set to true by InitZebraScanner on each resume that selects the Zebra branch.
        /// </summary>
        public static bool isZebraStarted = false;

        /// <summary>
        /// Manufacturer lists used by the dispatches. In InitScanners and DisableScanners,
        /// CN51Manufacturors, ManufacturorCLRS30, Manifacturer_EETGroup and HonewellManufacturor
        /// are compared with the upper-cased Build.Manufacturer, so their entries are upper case,
        /// while CaribeScannerManufactor and ZebraDevices are compared with the string exactly as
        /// reported, so their case must match the device's. Contains on an array is a whole-string
        /// comparison, not a substring search.
        /// </summary>
        public readonly string[] ManufacturorCLRS30 = new string[] { "CIPHERLAB", "COSHIP" };
        public readonly string[] CN51Manufacturors = new string[] { "INTERMEC", "FOXCONN INTERNATIONAL HOLDINGS LIMITED" };
        private readonly string HonewellManufacturor = "FOXCONN";
        /// <summary>
        /// Checked only in OnKeyDown and OnKeyUp, where it exempts those devices from having their
        /// volume keys consumed.
        /// </summary>
        private readonly string NautizX4Manufacturor = "HHG";
        private readonly string[] CaribeScannerManufactor = new string[] { "alps" };
        public readonly string[] Manifacturer_EETGroup = new string[] { "EET GROUP" };

        private readonly string[] CaribeDeviceName = new string[] { "PL-40L" };
        public readonly string[] CipherLabName = new string[] { "RK25", "RS30", "RS31" };
        public readonly string[] ZebraDevices = new string[] { "Zebra Technologies", "Motorola Solutions" };
        public readonly string[] EETGroup_Devices = new string[] { "Eagle" };

        /// <summary>
        /// Backing field for Instance; assigned only by that getter.
        /// </summary>
        private static BarcodeActivity instance = null;

        /// <summary>
        /// Picks at most one scanner family per call, testing the lists in a fixed order and
        /// stopping at the first match; a manufacturer that matches none leaves every scanner
        /// uninitialised. DisableScanners, StartScannersOnButtonClick, StopScannerAfterButtonClick
        /// and the key handlers repeat these tests, so adding a family means adding a matching
        /// branch to each of them in the same order.
        /// </summary>
        internal void InitScanners()
        {
            deviceName = Build.Model;
            deviceManufacturer = Build.Manufacturer;

            if (CN51Manufacturors.Contains(deviceManufacturer.ToUpper()))
            {
                InitIntermec();
            }
            else if (deviceManufacturer.ToUpper().Equals(HonewellManufacturor))
            {
                InitHoneywell(this);
            }
            else if (ManufacturorCLRS30.Contains(deviceManufacturer.ToUpper()))
            {
                // Failures escaping InitCLRS30 are shown as a long toast posted through
                // RunOnUiThread; exceptions from the other branches' Init methods are not caught
                // here and propagate to OnResume.
                try
                {
                    InitCLRS30(this);
                }
                catch (System.Exception ex)
                {
                    RunOnUiThread(() => { Toast.MakeText(this, "FAIL: " + ex.Message, ToastLength.Long).Show(); });
                }
            }
            else if (CaribeScannerManufactor.Contains(deviceManufacturer))
            {
                InitCaribeScanner(this);
            }
            else if (ZebraDevices.Contains(deviceManufacturer))
            {
                // Zebra and EET take two steps: the Init call builds the manager or decoder and
                // the Enable call opens it; DisableScanners undoes only the second step.
                InitZebraScanner(this);
                EnableZebraScanner(this);
            }
            else if (Manifacturer_EETGroup.Contains(deviceManufacturer.ToUpper()))
            {
                InitEETScanner(this);
                EnableEETScanner(this);
            }
        }

        /// <summary>
        /// Lazily builds one BarcodeActivity through the plain constructor on first access and
        /// returns that same object afterwards. The object is created with new, not launched by
        /// Android, and the constructor clears the static bcr, so the first access also drops the
        /// shared Intermec reader reference held at that moment.
        /// </summary>
        public static BarcodeActivity Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BarcodeActivity();
                }

                return instance;
            }
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Forces a garbage collection before finishing; any exception from it is swallowed so the
        /// call always reaches base.Finish.
        /// </summary>
        public override void Finish()
        {
            try
            {
                System.GC.Collect();
            }
            catch { }
            base.Finish();
        }

        /// <summary>
        /// Teardown order: a button-started scan is stopped first with errors ignored, then
        /// DisableScanners releases the current family's scanner, then the base pause runs. Every
        /// OnResume calls InitScanners again, so scanner resources are held only between resume and
        /// pause.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                StopScannerAfterButtonClick();
            }
            catch { }
            // Self-Code Deactivate To release to other app
            DisableScanners();
            base.OnPause();
        }

        /// <summary>
        /// Re-detects the device and starts its scanner after the base resume, pairing with
        /// DisableScanners in OnPause.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            InitScanners();
        }
        /// <summary>
        /// Creates a new MediaPlayer for the FAILED raw sound on each call, separate from the
        /// SoundPool used by the Honeywell path.
        /// </summary>
        public void PlaySoundFail()
        {
            MediaPlayer player = MediaPlayer.Create(this, Logistik.Resource.Raw.FAILED);
            player.Start();
        }
        protected override void OnDestroy()
        {            
            base.OnDestroy();
        }

        /// <summary>
        /// Mirrors InitScanners branch for branch, so the family torn down is the one that was
        /// started as long as deviceManufacturer has not changed; the Caribe and Zebra branches
        /// again compare without upper-casing.
        /// </summary>
        private void DisableScanners()
        {
            if (CN51Manufacturors.Contains(deviceManufacturer.ToUpper()))
            {
                ShutDownIntermecScanner();
            }
            else if (HonewellManufacturor.Equals(deviceManufacturer.ToUpper()))
            {
                ShutdownHoneywellScanner();
            }
            else if (ManufacturorCLRS30.Contains(deviceManufacturer.ToUpper()))
            {
                ShutdownCLRS30();
            }
            else if (CaribeScannerManufactor.Contains(deviceManufacturer))
            {
                ShutDownCaribeScanner(this);
            }
            else if (ZebraDevices.Contains(deviceManufacturer))
            {
                DisableZebraScanner();
            }
            else if (Manifacturer_EETGroup.Contains(deviceManufacturer.ToUpper()))
            {
                DisableEETScanner();
            }
        }

        /// <summary>
        /// Starts a user-requested scan: the dialog is shown first for every device, then the
        /// family decides how to decode. CN51Manufacturors devices switch on aim, light and decode
        /// and rely on the 5000 ms timer to stop them; the Honeywell branch calls DoScan, whose
        /// decode ends after ScanTimeout; CLRS30 issues a soft trigger. Other manufacturers only
        /// get the dialog here.
        /// </summary>
        public void StartScannersOnButtonClick()
        {
            //Show AlertDialog Skannar

            showDialogScan("Skannar...");
             
            if (CN51Manufacturors.Contains(deviceManufacturer.ToUpper()))
            {
                Start_Intermec_ScannersOnBtn();
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so _timer_Elapsed
                // and the StopScannerAfterButtonClick it calls run off the UI thread. Enabling
                // before attaching Elapsed still catches the first tick, which is 5 s away.
                _timer = new System.Timers.Timer(5000);              
                _timer.Enabled = true;
                _timer.Elapsed += _timer_Elapsed;                             
            }
            else if (deviceManufacturer.ToUpper().Equals(HonewellManufacturor))
            {
                DoScan();
            }
            else if (ManufacturorCLRS30.Contains(deviceManufacturer.ToUpper()))
            {
                mReaderManager.SoftScanTrigger();
            }
        }

        /// <summary>
        /// Runs once per button scan: it stops the scan, then disposes the timer and clears _timer
        /// so the auto-resetting timer does not tick again.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopScannerAfterButtonClick();          
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Dismisses the scan dialog, then stops decoding in the family-specific way:
        /// CN51Manufacturors devices turn decode, aim and light off; the Honeywell branch cancels
        /// any decode in progress; CLRS30 unregisters its receiver and calls InitCLRS30, which
        /// fetches the ReaderManager again and registers a fresh receiver. Also called from OnPause
        /// and from the CN51 auto-stop timer.
        /// </summary>
        public void StopScannerAfterButtonClick()
        {
            if (alertDialogScanner != null)
            {
                alertDialogScanner.Dismiss();
            }

            if (CN51Manufacturors.Contains(deviceManufacturer.ToUpper()))
            {
                Stop_Intermec_Scanners_OnBtn();
            }
            else if (deviceManufacturer.ToUpper().Equals(HonewellManufacturor))
            {
                CancelScan();
            }
            else if (ManufacturorCLRS30.Contains(deviceManufacturer.ToUpper()))
            {
                // Android's UnregisterReceiver requires the receiver to be registered; InitCLRS30
                // leaves it registered, and the re-registration right after means that during
                // OnPause ShutdownCLRS30 then finds a registered receiver to remove.
                UnregisterReceiver(myDataReceiver);
                InitCLRS30(this);
            }
        }

        /// <summary>
        /// Honeywell devices route the key to HoneywellOnKeyDown and still fall through to the base
        /// handler. For manufacturers outside the CLRS30, CN51 and NautizX4 sets, volume up and
        /// down are consumed by returning true so the system does not act on them; every other key
        /// reaches the base handler.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {

            if (deviceManufacturer.ToUpper().Equals(HonewellManufacturor))
            {
                HoneywellOnKeyDown(keyCode, e);
            }
            else
            {
                if (!ManufacturorCLRS30.Contains(deviceManufacturer.ToUpper()) && !CN51Manufacturors.Contains(deviceManufacturer.ToUpper()) && !NautizX4Manufacturor.Equals(deviceManufacturer.ToUpper()))
                {
                    if (keyCode == Keycode.VolumeDown)
                    {
                        return true; //Return true So the OS cannot do anything when the user pressing the physical key
                    }

                    if (keyCode == Keycode.VolumeUp)
                    {
                        return true; //Return true So the OS cannot do anything when the user pressing the physical key
                    }
                }
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Routes key-up events like OnKeyDown routes key-down; on Honeywell devices
        /// HoneywellOnKeyUp resets the scan latch and cancels the decode.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (deviceManufacturer.ToUpper().Equals(HonewellManufacturor))
            {
                HoneywellOnKeyUp(keyCode, e);
            }
            else
            {
                if (!ManufacturorCLRS30.Contains(deviceManufacturer) && !CN51Manufacturors.Contains(deviceManufacturer) && !NautizX4Manufacturor.Equals(deviceManufacturer.ToUpper()))
                {
                    if (keyCode == Keycode.VolumeDown)
                    {
                        return true; //Return true So the OS cannot do anything when the user pressing the physical key
                    }

                    if (keyCode == Keycode.VolumeUp)
                    {
                        return true; //Return true So the OS cannot do anything when the user pressing the physical key
                    }
                }
            }
            return base.OnKeyUp(keyCode, e);
        }

        /// <summary>
        /// Builds a new Dialog with the given title and the dialog_scan layout and shows it,
        /// keeping it in alertDialogScanner for the stop paths to dismiss. Any exception while
        /// building or showing is logged under ShowDialogEx and not rethrown, so a button scan
        /// still proceeds without a dialog.
        /// </summary>
        void showDialogScan(string message)
        {
            try
            {
                if (alertDialogScanner != null)
                {
                    alertDialogScanner = null;
                }

                alertDialogScanner = new Dialog(this);
                alertDialogScanner.SetTitle(message);
                alertDialogScanner.SetContentView(Logistik.Resource.Layout.dialog_scan);
                alertDialogScanner.Show();
            }
            catch (System.Exception ex)
            {
                Log.Error("ShowDialogEx", $"{ex.Message}");
            }
        }
        #region Caribe Scanner
        /// <summary>
        /// Broadcast action the Caribe receiver is registered for.
        /// </summary>
        private static string SCAN_ACTION = "scan.rcv.message";

        public CaribeScannerReceiver receiver;

        /// <summary>
        /// Creates the receiver, gives it a new ScanDevice in its sd field and registers it for
        /// SCAN_ACTION on the given context; ShutDownCaribeScanner later uses that same sd and
        /// receiver. Failures are shown as a short toast instead of propagating.
        /// </summary>
        private void InitCaribeScanner(Context context)
        {
            try
            {
                receiver = new CaribeScannerReceiver();
                IntentFilter filter = new IntentFilter();
                receiver.sd = new ScanDevice();
                filter.AddAction(SCAN_ACTION);
                context.RegisterReceiver(receiver, filter);
            }
            catch (System.Exception ex)
            {
                RunOnUiThread(() => { Toast.MakeText(context, "Fel att starta skanner" + ex.Message, ToastLength.Short).Show(); });
            }
        }

        /// <summary>
        /// Stops the ScanDevice and unregisters the receiver only when sd is set; it relies on
        /// receiver having been assigned by InitCaribeScanner.
        /// </summary>
        private void ShutDownCaribeScanner(Context context)
        {
            if (receiver.sd != null)
            {
                receiver.sd.StopScan();
                context.UnregisterReceiver(receiver);
            }
        }
        #endregion

        #region Cl RS30
        /// <summary>
        /// Set by InitCLRS30 from ReaderManager.InitInstance; used by the soft trigger in
        /// StartScannersOnButtonClick and released in ShutdownCLRS30.
        /// </summary>
        private ReaderManager mReaderManager { get; set; }

        /// <summary>
        /// Fetches the ReaderManager, builds a new CLRS30BCRCV holding a reference to it and
        /// registers that receiver for the actions added by FilterForNewRS30; it also records
        /// NewRS30 in Globals and marks the scanner enabled and idle. The context must be the
        /// activity, because OnReceive casts its context to BarcodeActivity. Any exception is
        /// logged under init rs30 and not rethrown.
        /// </summary>
        public void InitCLRS30(Context context)
        {
            try
            {
                mReaderManager = ReaderManager.InitInstance(context);

                #region BarcodeData Receiver
                myDataReceiver = new CLRS30BCRCV();
                myDataReceiver.mgr = mReaderManager;
                IntentFilter filter = new IntentFilter();
                FilterForNewRS30(filter);
                Globals.Instance.RS30BarcodeReaderVersion = Defs.RS30BarcodeReader.NewRS30;

                context.RegisterReceiver(myDataReceiver, filter);
                #endregion
                scnrenabled = true;
                isscanning = false;
            }
            catch (System.Exception ex)
            {
                Log.Error("init rs30", $"{ex.Message}");
            }

        }

        /// <summary>
        /// Actions for the receiver as InitCLRS30 registers it: soft-trigger data, the
        /// service-connected notice and GET_DATA. PASS_DATA_2_APP, which OnReceive also handles, is
        /// added only by FilterForOldRS30.
        /// </summary>
        private static void FilterForNewRS30(IntentFilter filter)
        {
            filter.AddAction("com.cipherlab.barcodebaseapi.SOFTTRIGGER_DATA");
            filter.AddAction("com.cipherlab.barcodebaseapi.SERVICE_CONNECTED");
            filter.AddAction("com.cipherlab.barcodebaseapi.GET_DATA");
        }
        private static void FilterForOldRS30(IntentFilter filter)
        {
            filter.AddAction("com.cipherlab.barcodebaseapi.SOFTTRIGGER_DATA");
            filter.AddAction("com.cipherlab.barcodebaseapi.PASS_DATA_2_APP");
            filter.AddAction("com.cipherlab.barcodebaseapi.SERVICE_CONNECTED");
        }

        /// <summary>
        /// Unregisters the current receiver, then releases the ReaderManager if one was obtained;
        /// the receiver must still be registered, as InitCLRS30 and StopScannerAfterButtonClick
        /// leave it.
        /// </summary>
        public void ShutdownCLRS30()
        {
            UnregisterReceiver(myDataReceiver);

            if (mReaderManager != null)
            {
                mReaderManager.Release();
            }
        }

        /// <summary>
        /// BroadcastReceiver for receiving Barcode Data
        /// </summary>
        public CLRS30BCRCV myDataReceiver { get; set; }
        /// <summary>
        /// Shared by the CLRS30 and Honeywell paths: InitCLRS30 and InitScanner set it true,
        /// ShutdownHoneywellScanner sets it false. Exposed through both CLRS30Enabled and
        /// ScannerEnabled.
        /// </summary>
        private bool scnrenabled = false;
        public bool CLRS30Enabled
        {
            get { return scnrenabled; }
        }

        /// <summary>
        /// Receives CipherLab barcode broadcasts. For each data action it takes the text from the
        /// Decoder_Data extra or, when that is missing, from the ReaderDataStruct in the
        /// BarcodeData extra, which also supplies a code type; the text goes through
        /// GetBarcodeSymbology and the result to BarcodeRead on the activity the receiver was
        /// registered with.
        /// </summary>
        public class CLRS30BCRCV : BroadcastReceiver
        {
            /// <summary>
            /// Set by InitCLRS30; OnReceive only checks it for null before configuring on
            /// SERVICE_CONNECTED.
            /// </summary>
            public Com.Cipherlab.Barcode.ReaderManager mgr { get; set; }
            public override void OnReceive(Context context, Android.Content.Intent intent)
            {
                var barcodeSymbologyInfo = new BarcodeSymbologyInfo();
                // codetype stays empty whenever Decoder_Data is present, so then only the prefix
                // cases in GetBarcodeSymbology yield a symbology name.
                string codetype = string.Empty;

                if (intent.Action.Equals("com.cipherlab.barcodebaseapi.SOFTTRIGGER_DATA"))
                {
                    string data = intent.GetStringExtra("Decoder_Data");
                    if (string.IsNullOrEmpty(data))
                    {
                        ReaderDataStruct struct1 = intent.Extras.Get("BarcodeData") as ReaderDataStruct;
                        data = struct1.CodeDataStr;
                        codetype = struct1.CodeTypeStr.ToString();
                    }

                    barcodeSymbologyInfo = GetBarcodeSymbology(data, codetype);

                    // context is the activity because InitCLRS30 registers this receiver with the
                    // activity as its context; the as cast yields null for any other context.
                    BarcodeActivity activity = context as BarcodeActivity;
                    activity.BarcodeRead(barcodeSymbologyInfo.Barcode, barcodeSymbologyInfo.Symbology);
                }
                else if (intent.Action.Equals("com.cipherlab.barcodebaseapi.PASS_DATA_2_APP"))
                {
                    string data = intent.GetStringExtra("Decoder_Data");
                    // This branch treats whitespace-only Decoder_Data as missing, while the other
                    // two data branches only treat null or empty that way.
                    if (string.IsNullOrWhiteSpace(data))
                    {
                        ReaderDataStruct struct1 = intent.Extras.Get("BarcodeData") as ReaderDataStruct;
                        data = struct1.CodeDataStr;
                        codetype = struct1.CodeTypeStr.ToString();
                    }
                    barcodeSymbologyInfo = GetBarcodeSymbology(data, codetype);
                    BarcodeActivity activity = context as BarcodeActivity;
                    activity.BarcodeRead(barcodeSymbologyInfo.Barcode, barcodeSymbologyInfo.Symbology);

                }
                else if (intent.Action.Equals("com.cipherlab.barcodebaseapi.GET_DATA"))
                {
                    // Only this branch catches exceptions, and only those deriving from
                    // AndroidException; they are logged and the read is dropped.
                    try
                    {
                        string data = intent.GetStringExtra("Decoder_Data");
                        if (string.IsNullOrEmpty(data))
                        {
                            ReaderDataStruct readerDataStruct = intent.Extras.Get("BarcodeData") as ReaderDataStruct;
                            data = readerDataStruct.CodeDataStr;
                            codetype = readerDataStruct.CodeTypeStr.ToString();
                        }

                        barcodeSymbologyInfo = GetBarcodeSymbology(data, codetype);
                        BarcodeActivity activity = context as BarcodeActivity;
                        activity.BarcodeRead(barcodeSymbologyInfo.Barcode, barcodeSymbologyInfo.Symbology);
                    }
                    catch (AndroidException ex)
                    {

                        Log.Error("exception while receiving barcode", $"{ex.Message}");
                    }
                }
                else if (intent.Action.Equals("com.cipherlab.barcodebaseapi.SERVICE_CONNECTED")) //wait for binding to ReaderManagerservice
                {
                    if (mgr != null)
                    {
                        ConfigureNewRS30();
                    }
                }

            }
            private void ConfigureNewRS30()
            {
            }

            private BarcodeSymbologyInfo GetBarcodeSymbology(string data, string symbology)
            {
                BarcodeSymbologyInfo barcodeSymbologyInfo = new BarcodeSymbologyInfo();
                if (data.StartsWith("]C"))
                {
                    barcodeSymbologyInfo.Symbology = $"GS1_128";
                    string code = ExtractBarcode(data);
                    barcodeSymbologyInfo.Barcode = code;


                }
                else if (data.StartsWith("]A"))
                {
                    data = ExtractBarcode(data);
                    barcodeSymbologyInfo.Barcode = data;
                    barcodeSymbologyInfo.Symbology = "Code_39";
                }
                else if (data.StartsWith("]E"))
                {
                    // ]E4 gives EAN8; any other ]E identifier goes to the EAN13 family and is
                    // classified by its first two digits.
                    if (data.StartsWith("]E4"))
                    {
                        barcodeSymbologyInfo.Barcode = ExtractBarcode(data);
                        barcodeSymbologyInfo.Symbology = "EAN8";
                    }
                    else
                    {
                        string code = ExtractBarcode(data);

                        // A code starting with 2 is classified by its second digit: 0 to 2 gives
                        // EAN_Price, 3 to 6 gives EAN_Weight, and 7 to 9 leaves Symbology empty.
                        // For example ]E02512345678903 extracts 2512345678903, num is 5, so
                        // EAN_Weight. A code shorter than two characters or with a non-digit
                        // second character throws here.
                        if (code[0] == '2')
                        {
                            int num = Convert.ToInt32(code[1].ToString());

                            if (num <= 2)
                                barcodeSymbologyInfo.Symbology = "EAN_Price";
                            else if (num <= 6)
                                barcodeSymbologyInfo.Symbology = "EAN_Weight";
                        }
                        else
                        {
                            barcodeSymbologyInfo.Symbology = "EAN13";
                        }

                        barcodeSymbologyInfo.Barcode = code;
                    }
                }
                else if (data.StartsWith("]d"))
                {
                    string code = ExtractBarcode(data);
                    barcodeSymbologyInfo.Barcode = code;
                    barcodeSymbologyInfo.Symbology = "Datamatrix";
                }
                else if (data.StartsWith("]I"))
                {
                    string code = ExtractBarcode(data);
                    barcodeSymbologyInfo.Barcode = code;
                    barcodeSymbologyInfo.Symbology = "Interleaved_2/5";

                }
                else if (data.StartsWith("]Q"))
                {
                    string code = ExtractBarcode(data);
                    barcodeSymbologyInfo.Barcode = code;
                    barcodeSymbologyInfo.Symbology = "QRCode";
                }
                else
                {
                    barcodeSymbologyInfo.Barcode = data;
                    barcodeSymbologyInfo.Symbology = symbology;
                }
                return barcodeSymbologyInfo;
            }

            /// <summary>
            /// Removes the first three characters by splitting on them with a limit of two parts
            /// and returning the second part. For ]C1(01)123 the identifier ]C1 sits at index 0, so
            /// the parts are empty and (01)123, and the result is (01)123; an input of exactly
            /// three characters yields an empty string, and a shorter one throws from Substring.
            /// </summary>
            public static string ExtractBarcode(string barcode)
            {
                string aimId = barcode.Substring(0, 3);
                string[] split = barcode.Split(new string[] { aimId }, 2, StringSplitOptions.None);
                return split[1];
            }

            /// <summary>
            /// Result holder for GetBarcodeSymbology; both properties start as empty strings rather
            /// than null.
            /// </summary>
            public class BarcodeSymbologyInfo
            {
                public string Barcode

                {
                    get; set;
                }
                public string Symbology

                {
                    get; set;
                }

                public BarcodeSymbologyInfo()
                {
                    Barcode = string.Empty;
                    Symbology = string.Empty;
                }
            }
        }

        public delegate void OnBarcodeHandler(object sender, BarcodeEventArgs e);

        /// <summary>
        /// Single delivery point for the reads handled in this class; subscribers get the barcode
        /// text and a symbology name whose spelling depends on the source: CLRS30 names such as
        /// Code_39 or EAN_Weight, SymbologyHoneywell enum names, the Intermec CodeId with QR
        /// renamed QRCode, or whatever the Zebra manager or the EET path supplies. It is raised
        /// synchronously on the thread that delivered the read.
        /// </summary>
        public event OnBarcodeHandler OnBarcode;

        /// <summary>
        /// Raises OnBarcode only when there is a subscriber; a read with none is dropped without
        /// error. Called by CLRS30BCRCV.
        /// </summary>
        public virtual void BarcodeRead(string str, string symbology)
        {
            if (OnBarcode != null)
            {
                OnBarcode(this, new BarcodeEventArgs() { Barcode = str, Symbology = symbology });
            }
        }

        #endregion
        #region EET Scanner
        /// <summary>
        /// Takes the decoder from BarcodeFactory.Instance and sets an EETGroup_DecodeCallback built
        /// with this activity; EnableEETScanner and DisableEETScanner use that decoder, so this
        /// must run first.
        /// </summary>
        public void InitEETScanner(Context context)
        {
            _eet_barcodeDecoder = BarcodeFactory.Instance.BarcodeDecoder;
            _eet_barcodeDecoder.SetDecodeCallback(new EETGroup_DecodeCallback(this));
        }

        /// <summary>
        /// Same forwarding as BarcodeRead: the pair goes to OnBarcode unchanged, and nothing
        /// happens without a subscriber.
        /// </summary>
        public void OnEETScannerScanComplete(string data, string symbology)
        {
            if (OnBarcode != null)
            {
                OnBarcode(this, new BarcodeEventArgs() { Barcode = data, Symbology = symbology });
            }
        }

        private BarcodeDecoder _eet_barcodeDecoder;

        public void EnableEETScanner(Context context)
        {
            _eet_barcodeDecoder.Open(context);
        }

        public void DisableEETScanner()
        {
            _eet_barcodeDecoder.Close();
        }
        #endregion
        #region Honeywell

        public delegate void OnKeyEnterPresssedHandler(object sender, KeyEvent e);

        public bool enterKeyPressed;

        /// <summary>
        /// Hardware scan codes compared with KeyEvent.ScanCode when the key code is Unknown; any of
        /// the three starts or cancels a Honeywell decode.
        /// </summary>
        private int SCANKEY = 148;
        private int LEFTSCANNERKEY = 87;
        private int RIGHTSCANNERKEY = 88;

        /// <summary>
        /// Honeywell decode manager; InitScanner replaces it, ShutdownHoneywellScanner releases and
        /// clears it, and DoScan and CancelScan act on it.
        /// </summary>
        private DecodeManager dm;
        /// <summary>
        /// Order matters: the SoundPool, sound map and AudioManager must exist before InitSounds
        /// fills the map and PlaySound reads them, and ScanTimeout is set to 5000 ms before
        /// InitScanner so each DoScan decodes for up to 5 seconds. SoundPool(8, Music, 0) allows
        /// eight simultaneous streams on the music stream.
        /// </summary>
        public void InitHoneywell(Context context)
        {
            sndpool = new SoundPool(8, Stream.Music, 0);
            sndsmap = new Dictionary<ScanSoundHoneywell, int>();
            audiomgr = (AudioManager)context.GetSystemService(Context.AudioService);

            InitSounds(context);

            ScannerLibrary = ScannerLibHoneywell.Honeywell;
            ScanTimeout = 5000; //Honeywell
            InitScanner(context);
        }

        //The reason of this method is because if you scan for too long, an exception will be raised. 
        //as a software way, the timeout should be monitored.
        bool mbKeyDown = true;
        /// <summary>
        /// mbKeyDown latches a held key: the first key-down starts one decode and clears the latch,
        /// repeated key-down events from holding the key are ignored, and the matching key-up sets
        /// it back. The three scanner scan codes, reported with key code Unknown, and the Enter key
        /// both start a decode; exceptions are logged and rethrown.
        /// </summary>
        public void HoneywellOnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Unknown)
            {
                try
                {
                    if (e.ScanCode == SCANKEY || e.ScanCode == LEFTSCANNERKEY || e.ScanCode == RIGHTSCANNERKEY)
                    {
                        if (mbKeyDown == true)
                        {
                            DoScan();
                            mbKeyDown = false;
                        }
                    }

                }
                catch (System.Exception ex)
                {
                    Log.Error("HoneywellOnKeyDown", $"{ex.Message}");
                    throw;
                }
            }
            else if (keyCode == Keycode.Enter)
            {
                try
                {

                    if (mbKeyDown == true)
                    {
                        DoScan();
                        mbKeyDown = false;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error("HoneywellOnKeyDown", $"{ex.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// For the scan codes, key-up resets the latch and cancels the decode at once, so releasing
        /// the trigger ends the read; for Enter both happen through the delayed post below.
        /// </summary>
        public void HoneywellOnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Unknown)
            {
                try
                {
                    if (e.ScanCode == SCANKEY || e.ScanCode == LEFTSCANNERKEY || e.ScanCode == RIGHTSCANNERKEY)
                    {
                        mbKeyDown = true;
                        CancelScan();
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error("OnKeyDownUnknownEx", $"{ex.Message}");
                    throw;
                }
            }
            else if (keyCode == Keycode.Enter)
            {
                try
                {
                    // The decode started by Enter is cancelled 3 s later, without blocking the UI
                    // thread. That leaves the read time to finish.
                    new Handler(Looper.MainLooper).PostDelayed(() =>
                    {
                        mbKeyDown = true;
                        CancelScan();
                    }, 3000);

                }
                catch (System.Exception ex)
                {
                    Log.Error("OnKeyDownEnterEx", $"{ex.Message}");
                    throw;
                }
            }
        }

        //Set the DecodeManager to listen to the Scan function in device with Honeywell Scanner.
        //Receive DecodeResult from DecodeManager.
        public void InitScanner(Context context)
        {
            // Releases any existing DecodeManager before creating a new one, so repeated calls
            // replace the manager instead of keeping two; after that release dm is null and a
            // fresh manager is always built.
            try
            {
                if (dm != null)
                {
                    try
                    {
                        dm.Release();
                        dm = null;
                    }
                    catch (System.Exception ex)
                    {
                        throw ex;
                    }
                }

                //Only instantiate an object at start it.
                if (dm == null)
                {
                    // The Handler runs on the looper of the thread that calls InitScanner, the UI
                    // thread when reached from OnResume, and dispatches on Message.What: 4096
                    // carries a DecodeResult that becomes a ScanResultHoneywell passed to
                    // ScanComplete, 4097 calls ScanFailed, and 4098 pushes a symbology
                    // configuration to dm. Other values are ignored.
                    dm = new DecodeManager(context, new Handler((m) =>
                    {
                        switch (m.What)
                        {
                            case 4096:
                                DecodeResult dr = m.Obj.JavaCast<DecodeResult>();
                                ScanResultHoneywell sr = new ScanResultHoneywell();
                                sr.Barcode = dr.BarcodeData;
                                sr.Symbology = SymbologyHoneywell.Unknown;
                                switch (dr.CodeId)
                                {
                                    case 'd':
                                        sr.Symbology = SymbologyHoneywell.EAN13;
                                        break;

                                    case 'I':
                                        sr.Symbology = SymbologyHoneywell.GS1128;
                                        break;
                                    case 'b':
                                        sr.Symbology = SymbologyHoneywell.Cod39;
                                        break;
                                    case 's':
                                        sr.Symbology = SymbologyHoneywell.QRCode;
                                        break;
                                    default:
                                        sr.Symbology = SymbologyHoneywell.Unknown;
                                        break;
                                }
                                ScanComplete(sr);
                                break;
                            case 4097:
                                ScanFailed();
                                break;
                            case 4098:


                                try
                                {

                                    // Enables EAN-13 with its check digit transmitted and enables
                                    // QR Code, then applies both in one SymbologyConfigs call;
                                    // exceptions here are rethrown out of the handler.
                                    SymbologyConfigCodeEan13 config = new SymbologyConfigCodeEan13();
                                    config.EnableCheckTransmit(true);
                                    config.EnableSymbology(true);

                                    SymbologyConfigs configs = new SymbologyConfigs();
                                    configs.AddSymbologyConfig(config);

                                    SymbologyConfigCodeQRCode config2 = new SymbologyConfigCodeQRCode();
                                    config2.EnableSymbology(true);
                                    configs.AddSymbologyConfig(config2);

                                    dm.SetSymbologyConfigs(configs);
                                }
                                catch (System.Exception ex)
                                {
                                    throw ex;
                                }
                                break;
                        }
                    }));
                }
                scnrenabled = true;
                isscanning = false;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #region Manage Sound that Honeywell Scanner Used.

        /// <summary>
        /// Honeywell scan sounds: sndpool plays them, sndsmap holds the id SoundPool.Load returned
        /// for each ScanSoundHoneywell value, and audiomgr supplies the music-stream volume. All
        /// three are created in InitHoneywell.
        /// </summary>
        private SoundPool sndpool;
        private AudioManager audiomgr;
        private Dictionary<ScanSoundHoneywell, int> sndsmap;
        /// <summary>
        /// Clears the map first so a repeated call does not hit Dictionary.Add's duplicate-key
        /// exception, then loads the four raw sounds at priority 1. SoundPool.Load returns an id
        /// immediately and loads in the background, so a sound played right after start-up may not
        /// be ready yet.
        /// </summary>
        public void InitSounds(Context context)
        {
            try
            {
                sndsmap.Clear();
                sndsmap.Add(ScanSoundHoneywell.Disabled, sndpool.Load(context, Resource.Raw.DISABLED, 1));
                sndsmap.Add(ScanSoundHoneywell.Start, sndpool.Load(context, Resource.Raw.START, 1));
                sndsmap.Add(ScanSoundHoneywell.Complete, sndpool.Load(context, Resource.Raw.COMPLETE, 1));
                sndsmap.Add(ScanSoundHoneywell.Failed, sndpool.Load(context, Resource.Raw.FAILED, 1));
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        //It helps to load and play sound respectively.
        public void PlaySound(ScanSoundHoneywell snd)
        {
            // Scales playback to the current music volume, for example volume 6 of maximum 15
            // plays at 0.4 on both channels, with priority 1, no loop and normal rate. Every
            // exception is swallowed, so a missing sound id or an uninitialised pool never reaches
            // the caller.
            try
            {
                float actvol = (float)audiomgr.GetStreamVolume(Stream.Music);
                float maxvol = (float)audiomgr.GetStreamMaxVolume(Stream.Music);
                float vol = actvol / maxvol;
                sndpool.Play(sndsmap[snd], vol, vol, 1, 0, 1);
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Releases and clears dm and marks the scanner disabled; does nothing when no manager
        /// exists, so a second call has no effect.
        /// </summary>
        public void ShutdownHoneywellScanner()
        {
            try
            {
                if (dm != null)
                {
                    dm.Release();
                    dm = null;
                    scnrenabled = false;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Starts a decode that runs for at most ScanTimeout, then plays the Start sound. dm must
        /// have been created by InitScanner; after ShutdownHoneywellScanner it is null and the call
        /// throws.
        /// </summary>
        public void DoScan()
        {
            try
            {
                dm.DoDecode(ScanTimeout);
                PlaySound(ScanSoundHoneywell.Start);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Null-checked counterpart of DoScan; used on key-up, by the delayed Enter cancel and by
        /// StopScannerAfterButtonClick.
        /// </summary>
        public void CancelScan()
        {
            try
            {
                if (dm != null)
                {
                    dm.CancelDecode();
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Called from the DecodeManager handler for a successful read: raises OnBarcode with the
        /// enum name as symbology, then plays the Complete sound even when there is no subscriber.
        /// Errors are logged and rethrown.
        /// </summary>
        public virtual void ScanComplete(ScanResultHoneywell sr)
        {

            try
            {
                if (OnBarcode != null)
                {
                    OnBarcode(this, new BarcodeEventArgs() { Barcode = sr.Barcode, Symbology = sr.Symbology.ToString() });

                }
                PlaySound(ScanSoundHoneywell.Complete);
            }
            catch (System.Exception ex)
            {
                Log.Error("Honeywell_ScanComplete", $"{ex.Message}");
                throw;
            }
        }
        /// <summary>
        /// Called for a failed decode: dismisses the scan dialog if one exists and plays the Failed
        /// sound.
        /// </summary>
        public virtual void ScanFailed()
        {

            try
            {
                if (alertDialogScanner != null)
                {
                    alertDialogScanner.Dismiss();
                }
                PlaySound(ScanSoundHoneywell.Failed);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #region Getters and Setters
        /// <summary>
        /// Set false by InitCLRS30 and InitScanner.
        /// </summary>
        public bool isscanning = false;
        public bool IsScanning
        {
            get { return isscanning; }
        }
        //From device settings, scan timeout can be setted to xxms.
        public int ScanTimeout { get; set; }

        /// <summary>
        /// Set to Honeywell by InitHoneywell.
        /// </summary>
        public ScannerLibHoneywell ScannerLibrary { get; set; }
        public bool ScannerEnabled
        {
            get { return (scnrenabled); }
        }

        #endregion

        #endregion

        #region INTERMEC
        /// <summary>
        /// Clears the static bcr, so constructing any BarcodeActivity, including through Instance,
        /// drops the Intermec reader reference shared by all instances.
        /// </summary>
        public BarcodeActivity()
        {
            bcr = null;

        }

        public bool IsIntermecDevice
        {
            get { return true; }
        }

        /// <summary>
        /// Static, so the reader and manager are shared by all instances; OnCreated sets both,
        /// ShutDownIntermecScanner clears bcr, and Start_Intermec_ScannersOnBtn,
        /// Stop_Intermec_Scanners_OnBtn and OnTriggerEvent need bcr to be set.
        /// </summary>
        public static BarcodeReader bcr { get; set; }
        public static AidcManager bcmanager { get; set; }

        /// <summary>
        /// Requests a new AidcManager only when no reader exists; the manager arrives later through
        /// OnCreated. Errors are logged, not thrown.
        /// </summary>
        public void OnConnect()
        {
          
            try
            {
                if (bcr == null)
                {
                 
                    AidcManager.Create(this, this);                   
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("OnConnectBarcodeError", $"{ex.Message}");
            }
        }

        /// <summary>
        /// Disposes the manager and the reader when present but leaves both static references set.
        /// </summary>
        public void OnDisconnect()
        {
            try
            {
                if (bcmanager != null)
                {
                    bcmanager.Dispose();
                }
              
                if (bcr != null)
                {
                    bcr.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                Log.Debug(":(", $"{ex.Message}");
            }
        }

        /// <summary>
        /// AidcManager.Create returns before the manager is ready: OnCreated receives it later and
        /// only then creates and claims the reader, so bcr stays null until that callback and the
        /// Start and Stop button methods need it set.
        /// </summary>
        public void InitIntermec()
        {
            AidcManager.Create(this, this);
            Globals.Instance.RS30BarcodeReaderVersion = Defs.RS30BarcodeReader.NewRS30;
        }
        /// <summary>
        /// Removes the listeners before releasing and disposing the reader, then clears bcr so
        /// OnConnect or a later OnCreated creates a new one.
        /// </summary>
        private void ShutDownIntermecScanner()
        {
            if (bcr != null)
            {
                bcr.RemoveBarcodeListener(this);
                bcr.RemoveTriggerListener(this);
                bcr.Release();
                bcr.Dispose();
                bcr = null;
            }
        }
        /// <summary>
        /// Turns on aiming, illumination and decoding together; the button path pairs this with a
        /// 5000 ms timer that ends in Stop_Intermec_Scanners_OnBtn.
        /// </summary>
        public void Start_Intermec_ScannersOnBtn()
        {
            bcr.Aim(true);
            bcr.Light(true);
            bcr.Decode(true);
        }
        //Stop Scanners
        public void Stop_Intermec_Scanners_OnBtn()
        {
            bcr.Decode(false);
            bcr.Aim(false);
            bcr.Light(false);
        }

        /// <summary>
        /// Maps an Intermec read event to OnBarcode: a GS1_128 CodeId has its data passed through
        /// BarcodeHelper.ExtractBarcode128, a QR CodeId is renamed QRCode, and any other CodeId is
        /// passed as is. OnBarcodeEvent applies the same mapping; without a subscriber nothing is
        /// computed.
        /// </summary>
        public virtual void BarcodeRead(BarcodeReadEvent bcread)
        {
            string id = bcread.CodeId;
            string str = bcread.BarcodeData;
            string aimid = bcread.AimId;

            if (OnBarcode != null)
            {
                if (id.Equals("GS1_128"))
                {
                    str = BarcodeHelper.ExtractBarcode128(str);
                }
                else if (id.Equals("QR"))
                {
                    id = "QRCode";
                }

                OnBarcode(this, new BarcodeEventArgs() { Barcode = str, Symbology = id });
            }
        }

        /// <summary>
        /// Callback for AidcManager.Create: stores the manager, creates the reader and, when one is
        /// returned, attaches listeners and applies properties before claiming it.
        /// </summary>
        public void OnCreated(AidcManager p0)
        {
            bcmanager = p0;
            bcr = bcmanager.CreateBarcodeReader();

            if (bcr != null)
            {
                // code that sets up the idea of barcode events, triggers, and properties
                GetSetPropertiesIntermecHoneywell();

                bcr.Claim();
            }
        }

        /// <summary>
        /// Writes a fixed set of decoder properties without reading current values: listeners are
        /// attached, the trigger is put in clientControl mode, Code 128, GS1-128, QR, Code 39, Data
        /// Matrix, UPC-A, EAN-13 and EAN-8 are enabled, Aztec, Codabar, I25 and PDF417 disabled,
        /// with length limits 48 and 80 and check digits transmitted. The bool and int literals
        /// become Java objects through Java.Lang.Object's implicit conversions.
        /// </summary>
        private void SetPropertiesIntermecHoneywell()
        {


            bcr.AddBarcodeListener(this);
            try
            {
                bcr.SetProperty("TRIG_CONTROL_MODE", "clientControl");
            }
            catch (UnsupportedPropertyException)
            {
                Toast.MakeText(this, "Failed to apply properties", ToastLength.Short).Show();
            }

            bcr.AddTriggerListener(this);

            IDictionary<string, Java.Lang.Object> properties = new Dictionary<string, Java.Lang.Object>();
            properties.Add("DEC_CODE128_ENABLED", true);
            properties.Add("DEC_GS1_128_ENABLED", true);
            properties.Add("DEC_QR_ENABLED", true);
            properties.Add("DEC_CODE39_ENABLED", true);
            properties.Add("DEC_DATAMATRIX_ENABLED", true);
            properties.Add("DEC_UPCA_ENABLE", true);
            properties.Add("DEC_EAN13_ENABLED", true);
            properties.Add("DEC_EAN8_ENABLED", true);

            properties.Add("DEC_AZTEC_ENABLED", false);
            properties.Add("DEC_CODABAR_ENABLED", false);
            properties.Add("DEC_I25_ENABLED", false);
            properties.Add("DEC_PDF417_ENABLED", false);

            properties.Add("DEC_CODE39_MAX_LENGTH", 48);
            properties.Add("DEC_GS1_128_MAX_LENGTH", 80);
            properties.Add("DEC_EAN13_CHECK_DIGIT_TRANSMIT", true);
            properties.Add("DEC_EAN8_CHECK_DIGIT_TRANSMIT", true);
            properties.Add("DEC_WINDOW_MODE", true);
            properties.Add("NTF_BAD_READ_ENABLED", false);
 

            bcr.SetProperties(properties);
        }

        /// <summary>
        /// Reads the current values of twenty decoder properties, sets each handled key whether or
        /// not the reader returned it, and writes the whole map back in one SetProperties call, so
        /// keys not handled keep the reader's values. When GetProperties returns null nothing is
        /// written. An unsupported trigger mode only shows a toast and configuration continues; any
        /// other exception ends it with a toast posted to the UI thread.
        /// </summary>
        private void GetSetPropertiesIntermecHoneywell()
        {
            try
            {
                bcr.AddBarcodeListener(this);
                try
                {
                    bcr.SetProperty("TRIG_CONTROL_MODE", "clientControl");
                }
                catch (UnsupportedPropertyException)
                {
                    Toast.MakeText(this, "Failed to apply properties", ToastLength.Short).Show();
                }

                bcr.AddTriggerListener(this);

                IList<string> listProperties = new List<string>();

                listProperties.Add("DEC_CODE128_ENABLED");
                listProperties.Add("DEC_GS1_128_ENABLED");
                listProperties.Add("DEC_QR_ENABLED");
                listProperties.Add("DEC_CODE39_ENABLED");
                listProperties.Add("DEC_DATAMATRIX_ENABLED");
                listProperties.Add("DEC_UPCA_ENABLE");
                listProperties.Add("DEC_EAN13_ENABLED");
                listProperties.Add("DEC_EAN8_ENABLED");

                listProperties.Add("DEC_AZTEC_ENABLED");
                listProperties.Add("DEC_CODABAR_ENABLED");
                listProperties.Add("DEC_I25_ENABLED");
                listProperties.Add("DEC_PDF417_ENABLED");

                listProperties.Add("DEC_CODE39_MAX_LENGTH");
                listProperties.Add("DEC_GS1_128_MAX_LENGTH");
                listProperties.Add("DEC_EAN13_CHECK_DIGIT_TRANSMIT");
                listProperties.Add("DEC_EAN8_CHECK_DIGIT_TRANSMIT");
                listProperties.Add("DEC_WINDOW_MODE");
                listProperties.Add("NTF_BAD_READ_ENABLED");
                listProperties.Add("DEC_UPCA_CHECK_DIGIT_TRANSMIT");
                listProperties.Add("DEC_UPCA_TRANSLATE_TO_EAN13");


                // The returned map is edited in place: the indexer for keys present and Add for
                // keys absent, since Add on an existing key would throw.
                IDictionary<string, Java.Lang.Object> properties = bcr.GetProperties(listProperties);
                if (properties != null)
                {
                    if (properties.ContainsKey("DEC_CODE128_ENABLED"))
                    {
                        properties["DEC_CODE128_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_CODE128_ENABLED", true);
                    }

                    if (properties.ContainsKey("DEC_GS1_128_ENABLED"))
                    {
                        properties["DEC_GS1_128_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_GS1_128_ENABLED", true);
                    }

                    if (properties.ContainsKey("DEC_QR_ENABLED"))
                    {
                        properties["DEC_QR_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_QR_ENABLED", true);
                    }

                    if (properties.ContainsKey("DEC_CODE39_ENABLED"))
                    {
                        properties["DEC_CODE39_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_CODE39_ENABLED", true);
                    }

                    if (properties.ContainsKey("DEC_DATAMATRIX_ENABLED"))
                    {
                        properties["DEC_DATAMATRIX_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_DATAMATRIX_ENABLED", true);
                    }

                    if (properties.ContainsKey("DEC_UPCA_ENABLE"))
                    {
                        properties["DEC_UPCA_ENABLE"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_UPCA_ENABLE", true);
                    }
                    if (properties.ContainsKey("DEC_EAN13_ENABLED"))
                    {
                        properties["DEC_EAN13_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_EAN13_ENABLED", true);
                    }
                    if (properties.ContainsKey("DEC_EAN8_ENABLED"))
                    {
                        properties["DEC_EAN8_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_EAN8_ENABLED", true);
                    }

                    if (properties.ContainsKey("DEC_AZTEC_ENABLED"))
                    {
                        properties["DEC_AZTEC_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_AZTEC_ENABLED", false);
                    }

                    if (properties.ContainsKey("DEC_CODABAR_ENABLED"))
                    {
                        properties["DEC_CODABAR_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_CODABAR_ENABLED", true);
                    }

                    if (properties.ContainsKey("DEC_I25_ENABLED"))
                    {
                        properties["DEC_I25_ENABLED"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_I25_ENABLED", true);
                    }

                    if (properties.ContainsKey("DEC_CODE39_MAX_LENGTH"))
                    {
                        properties["DEC_CODE39_MAX_LENGTH"] = 48;
                    }
                    else
                    {
                        properties.Add("DEC_CODE39_MAX_LENGTH", 48);
                    }

                    if (properties.ContainsKey("DEC_GS1_128_MAX_LENGTH"))
                    {
                        properties["DEC_GS1_128_MAX_LENGTH"] = 80;
                    }
                    else
                    {
                        properties.Add("DEC_GS1_128_MAX_LENGTH", 80);
                    }
                    if (properties.ContainsKey("DEC_EAN13_CHECK_DIGIT_TRANSMIT"))
                    {
                        properties["DEC_EAN13_CHECK_DIGIT_TRANSMIT"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_EAN13_CHECK_DIGIT_TRANSMIT", true);
                    }
                    if (properties.ContainsKey("DEC_EAN8_CHECK_DIGIT_TRANSMIT"))
                    {
                        properties["DEC_EAN8_CHECK_DIGIT_TRANSMIT"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_EAN8_CHECK_DIGIT_TRANSMIT", true);
                    }

                    if (properties.ContainsKey("DEC_WINDOW_MODE"))
                    {
                        properties["DEC_WINDOW_MODE"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_WINDOW_MODE", true);
                    }

                    if (properties.ContainsKey("NTF_BAD_READ_ENABLED"))
                    {
                        properties["NTF_BAD_READ_ENABLED"] = false;
                    }
                    else
                    {
                        properties.Add("NTF_BAD_READ_ENABLED", false);
                    }

                    if (properties.ContainsKey("DEC_UPCA_CHECK_DIGIT_TRANSMIT"))
                    {
                        properties["DEC_UPCA_CHECK_DIGIT_TRANSMIT"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_UPCA_CHECK_DIGIT_TRANSMIT", true);
                    }
                    if (properties.ContainsKey("DEC_UPCA_TRANSLATE_TO_EAN13"))
                    {
                        properties["DEC_UPCA_TRANSLATE_TO_EAN13"] = true;
                    }
                    else
                    {
                        properties.Add("DEC_UPCA_TRANSLATE_TO_EAN13", true);
                    }


                    bcr.SetProperties(properties);

                }


            }
            catch (System.Exception ex)
            {
                RunOnUiThread(() => { Toast.MakeText(this, "Failed to apply properties to scanner" + ex.Message, ToastLength.Short).Show(); });
            }

        }

        /// <summary>
        /// IBarcodeListener entry point for reads, with the same mapping as
        /// BarcodeRead(BarcodeReadEvent): a CodeId of QR with data ABC reaches OnBarcode as barcode
        /// ABC and symbology QRCode.
        /// </summary>
        public void OnBarcodeEvent(BarcodeReadEvent bcread)
        {
            string id = bcread.CodeId;
            string str = bcread.BarcodeData;
            string aimid = bcread.AimId;

            if (OnBarcode != null)
            {
                if (id.Equals("GS1_128"))
                {
                    str = BarcodeHelper.ExtractBarcode128(str);
                }
                else if (id.Equals("QR"))
                {
                    id = "QRCode";
                }

                OnBarcode(this, new BarcodeEventArgs() { Barcode = str, Symbology = id });
            }
        }

        /// <summary>
        /// Shows a short toast for a failed read, posted through RunOnUiThread so it works when the
        /// callback arrives off the UI thread.
        /// </summary>
        public void OnFailureEvent(BarcodeFailureEvent p0)
        {
            RunOnUiThread(() => { Toast.MakeText(this, "Fel att läsa, ingen data", ToastLength.Short).Show(); });
        }

        /// <summary>
        /// Mirrors the trigger state onto aim, light and decode, so the reader works while the
        /// state is true and stops when it becomes false.
        /// </summary>
        public void OnTriggerEvent(TriggerStateChangeEvent triggerStateChangeEvent)
        {
            bcr.Aim(triggerStateChangeEvent.State);
            bcr.Light(triggerStateChangeEvent.State);
            bcr.Decode(triggerStateChangeEvent.State);
        }

        /// <summary>
        /// Tick count of the first LogInfo call; static and only set while still 0, so all later
        /// timestamps are relative to that first call.
        /// </summary>
        public static long FirstTick = 0;
        /// <summary>
        /// Writes a Zebra-tagged, tab-separated line with milliseconds since the first call: the
        /// first call prints 0, and a call 1.5 s later prints 1500, from 15,000,000 ticks of 100
        /// ns. It uses DateTime.Now, so a clock change shifts the values.
        /// </summary>
        public static void LogInfo(string txt)
        {
            if (FirstTick == 0)
                FirstTick = DateTime.Now.Ticks;
            long tick = DateTime.Now.Ticks;
            long elapsedTicks = tick - FirstTick;
            TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
            long timeMs = Convert.ToInt64(Math.Round(elapsedSpan.TotalMilliseconds));
            Console.WriteLine($"Zebra\t{timeMs}\t{txt}");
        }
        #endregion

        #region Zebra

        /// <summary>
        /// Created by InitZebraScanner on each resume that selects Zebra; DisableZebraScanner needs
        /// it to be set.
        /// </summary>
        public ZebraDataWedgeScannerManager barcodeScannerManagerZebra;

        /// <summary>
        /// Creates a new manager and subscribes to its ScanReceived; InitScanners calls
        /// EnableZebraScanner right after.
        /// </summary>
        public void InitZebraScanner(Context context)
        {
            isZebraStarted = true;
            barcodeScannerManagerZebra = new ZebraDataWedgeScannerManager(context);
            barcodeScannerManagerZebra.ScanReceived += BarcodeScannerManagerZebra_ScanReceived;
        }

        /// <summary>
        /// Forwards the manager's data and symbology to OnBarcode unchanged; exceptions from
        /// subscribers are logged and rethrown.
        /// </summary>
        private void BarcodeScannerManagerZebra_ScanReceived(object sender, BarcodeScannerEventArgs e)
        {
            try
            {
               
                if (OnBarcode != null)
                {
                    
                    OnBarcode(this, new BarcodeEventArgs() { Barcode = e.Data, Symbology = e.Symbology });
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("BarcodeScannerManagerZebra_ScanReceived", $"{ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Defers enabling by about 20 ms onto a thread-pool thread. The timer's AutoReset is true
        /// by default, so the handler stops it first to make it fire once; the manager is enabled
        /// only if it reports Availible at that moment, and nothing retries otherwise.
        /// </summary>
        public void EnableZebraScanner(Context context)
        {
            System.Timers.Timer t = new System.Timers.Timer();
            t.Interval = 20;

            t.Elapsed += (object s, ElapsedEventArgs e) =>
            {
                t.Stop();

                if (barcodeScannerManagerZebra.Availible)
                {
                    barcodeScannerManagerZebra.Enable();
                }
            };

            t.Start();
        }

        /// <summary>
        /// Disables the manager only when it reports Availible; the ScanReceived subscription stays
        /// in place.
        /// </summary>
        public void DisableZebraScanner()
        {
            if (barcodeScannerManagerZebra.Availible)
            {
                barcodeScannerManagerZebra.Disable();
            }
        }


        #endregion
    }
}

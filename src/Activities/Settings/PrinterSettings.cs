/*
 * Manages Bluetooth printers for the delivery module. OnResume loads the printer list from SQLite
 * and fills the spinner. A scan on a background thread finds printers through PrintLibrary and
 * merges new ones into the list. The test button connects to the selected printer and disconnects
 * again. Saving marks the selected printer as default, stores the whole list, and records whether
 * the server's printer should be used. The printers list is shared by all of these, and the
 * spinner shows its names in list order, so a spinner position equals a list index.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Com.Example.Starmicronicslibrary;
using Logistik.Feature.Printer;
using Logistik.Controllers;


namespace Logistik.Activities.Settings
{
    [Activity(Label = "Leverans - inställningar")]
    public class PrinterSettings : Activity
    {
        private Spinner printerSpinner;
        private Button testBtn;
        private Button scanForNewPrintersBtn;
        private Button saveBtn;
        /// <summary>
        /// Loaded in OnResume, extended by the scan thread, and read by PopulateSpinner and the
        /// save handler.
        /// </summary>
        private List<PrintersModel> printers;
        private CheckBox usePrinterInDeliveryModule;
        private CheckBox useServerPrinterChk;  
        private ISharedPreferences prefs;
        private ISharedPreferencesEditor _editor;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            SetContentView(Resource.Layout.PrinterSettingsLayout);

            printerSpinner = FindViewById<Spinner>(Resource.Id.PrintersSpinner);
            testBtn = FindViewById<Button>(Resource.Id.testBtn);
            scanForNewPrintersBtn = FindViewById<Button>(Resource.Id.scanFornewBtn);
            saveBtn = FindViewById<Button>(Resource.Id.saveBtn);

            usePrinterInDeliveryModule = FindViewById<CheckBox>(Resource.Id.usePrinterCheckbox);
            useServerPrinterChk = FindViewById<CheckBox>(Resource.Id.useServerPrinterChk);

            scanForNewPrintersBtn.Click += ScanForNewPrintersBtn_Click;
            saveBtn.Click += SaveBtn_Click;
            testBtn.Click += TestBtn_Click;

            // Bluetooth permissions are checked once, when the screen is created.
            CheckAppPermissions();
        }

        /// <summary>
        /// Connects by the printer name shown in the spinner purely as a test; using disposes the
        /// library afterwards.
        /// </summary>
        private void TestBtn_Click(object sender, EventArgs e)
        {
            using (PrintLibrary printLibrary = new PrintLibrary())
            {
                try
                {
                    if (!string.IsNullOrEmpty(printerSpinner.SelectedItem?.ToString()))
                    {
                        printLibrary.ConnectPrinter(printerSpinner.SelectedItem?.ToString());
                        RunOnUiThread(() => {
                            Toast.MakeText(this, "Lyckades med att koppla skrivaren", ToastLength.Short).Show();
                        });
                    }
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Fel när skrivare skulle ansluta:" + ex.Message, ToastLength.Short).Show();
                    });
                }
                finally
                {
                    try
                    {
                        // Disconnect runs whether or not the connect succeeded, and any error it
                        // raises is ignored so it cannot mask the toast above.
                        printLibrary.Disconnect();
                    }
                    catch (Exception)
                    {

                    }

                }
            }
        }

        private void CheckAppPermissions()
        {
            // Below API level 23, permissions are granted at install time, so no runtime request
            // is needed.
            if ((int)Android.OS.Build.VERSION.SdkInt < 23)
            {
                return;
            }
            else
            {
                // A request is made only when neither Bluetooth nor BluetoothAdmin is granted; it
                // asks for both with request code 1.
                if (PackageManager.CheckPermission(Android.Manifest.Permission.Bluetooth, PackageName) != Permission.Granted
                    && this.PackageManager.CheckPermission(Android.Manifest.Permission.BluetoothAdmin, this.PackageName) != Permission.Granted)
                {
                    var permissions = new string[] { Android.Manifest.Permission.Bluetooth,
                        Android.Manifest.Permission.BluetoothAdmin,
                    };

                    RequestPermissions(permissions, 1);
                }
            }
        }

        /// <summary>
        /// Saves printer choices only when the list has entries; the server-printer flag is saved
        /// in every case.
        /// </summary>
        private void SaveBtn_Click(object sender, EventArgs e)
        {
            if (printers.Any())
            {
                var printerSpinnerValue = printerSpinner.SelectedItem?.ToString();

                // Matches the spinner text against stored printer names, so the first printer with
                // that name becomes the default.
                var printer = printers.Where(x => x.PrinterName == printerSpinnerValue).FirstOrDefault();                   
                // Only the chosen printer is flagged as default here. Flags already set on other
                // entries are cleared first.
                printers.ForEach(x => x.DefaultPrinter = false);
                printer.DefaultPrinter = true;
                // The delivery-module flag is set on the chosen printer only; other printers keep
                // their stored values.
                printer.PrintInDeliveryModule = usePrinterInDeliveryModule.Checked;


               // Stores the whole list, so printers found by a scan are persisted here together
               // with the new default.
               SQLiteController.SaveAllPrinters(printers);

            }
            Globals.Instance.PrintWithServersPrinter_DeliveryModule = useServerPrinterChk.Checked;
            SaveInPrefsServerPrinterSettings();
            Finish();
        }

        private void SaveInPrefsServerPrinterSettings()
        {
            prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            _editor = prefs.Edit();
            _editor.PutBoolean("PrintWithServersPrinter", useServerPrinterChk.Checked);
            _editor.Commit();
        }


        private void ScanForNewPrintersBtn_Click(object sender, EventArgs e)
        {
            // Discovery runs off the UI thread; spinner updates and error toasts are posted back
            // with RunOnUiThread.
            new Thread(() =>
            {
                try
                {
                    var newPrinters = new PrintLibrary().FindPrinters();

                    if (newPrinters.Any())
                    {
                        if (printers == null)
                        {
                            printers = new List<PrintersModel>();
                        }

                        // Iterera igenom printer och lägg till ifall namnet inte redan finns
                        if (newPrinters.Any())
                        {
                            var printerList = new List<PrintersModel>();
                            foreach (var item in newPrinters)
                            {
                                printerList.Add(new PrintersModel { PrinterName = item.PrinterName, MacAddress = item.PrinterMacAddress });
                            }

                            // A found printer is added only if both its name and MAC address
                            // differ from every listed printer. E.g. with A/mac1 listed, A/mac2
                            // and B/mac1 are skipped and B/mac2 is added.
                            printers.AddRange(printerList
                                        .Where(x => printers.All(y => y.PrinterName != x.PrinterName))
                                        .Where(x => printers.All(y => y.MacAddress != x.MacAddress)));


                            // Names are taken in list order so spinner positions match indexes in
                            // printers.
                            var printersArray = printers.Select(x => x.PrinterName);

                            RunOnUiThread(() =>
                            {
                                PopulateSpinner(printersArray.ToList());
                            });
                        }


                    }
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                    });
                }
            }).Start();

        }

        protected override void OnResume()
        {
            // Reloaded on every resume, so scanned printers that were not saved are replaced by
            // the stored list.
            printers = SQLiteController.GetPrinters();

            if (printers.Any())
            {
                var test = printers.Select(x => x.PrinterName).ToList();

                // The checkbox mirrors the PrintInDeliveryModule value of the stored default
                // printer.
                usePrinterInDeliveryModule.Checked = printers.Where(x => x.DefaultPrinter).FirstOrDefault().PrintInDeliveryModule;

                PopulateSpinner(test);
            }



            // The server-printer checkbox comes from Globals, which the save handler keeps in step
            // with the preference.
            useServerPrinterChk.Checked = Globals.Instance.PrintWithServersPrinter_DeliveryModule;
         
            base.OnResume();
        }


        /// <summary>
        /// Forces a garbage collection, ignoring any exception, before closing.
        /// </summary>
        public override void Finish()
        {
            try
            {
                System.GC.Collect();
            }
            catch (Exception ex)
            {

            }
            base.Finish();
        }

        /// <summary>
        /// Expects valuesArray to hold the printer names in the same order as printers, because the
        /// selection uses an index into printers.
        /// </summary>
        private void PopulateSpinner(List<String> valuesArray)
        {
            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item, valuesArray);
            adapter.SetDropDownViewResource(Resource.Layout.supportdimple_spinner_dropdown_item);

            printerSpinner.Adapter = adapter;

            var defaultPrinter = printers.Where(x => x.DefaultPrinter).FirstOrDefault();
            // Selects the default printer by its index, e.g. a default third in the list selects
            // spinner position 2.
            printerSpinner.SetSelection(printers.IndexOf(defaultPrinter));
        }

        /// <summary>
        /// Home, enabled in OnCreate, acts as back; the base handler is then called for every item.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}

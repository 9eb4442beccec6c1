/*
 * Lets the user choose the active server from the addresses stored in SQLite, test a connection to
 * it and save that choice together with a request timeout. OnResume reads the timeout from the
 * default shared preferences and fills the spinner from SQLiteController.GetServers, then selects
 * the entry whose full address equals the active server's. The async test appends the OO4 service
 * suffix to the selected address and asks ApplicationController for the server version; if the
 * tested address differs from ActiveSavedAddress, it offers a save dialog. Saving marks the
 * selected entry active in SQLite and writes the timeout. The save button and the dialog's Yes
 * button then reset application data and restart through the Loading activity; the Back key only
 * saves. The fields myserverList, ActiveSavedAddress, ooserverVersion and dialog carry state
 * between these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Widget;
using Logistik.Common.Helpers;
using Logistik.Controllers;
using Logistik.Extensions;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using Logistik.Models.OrderEntry;
using Logistik.Services;
using OOApplication = Logistik.OOApplication;
using Version = Logistik.Models.OrderEntry.Version;

namespace Logistik
{
    [Activity(Label = "Tjänstinställningar")]
    public class GalbemexServerSettings : Activity
    {
        private ISharedPreferences _prefs;
        private ISharedPreferencesEditor _editor;

        private Button saveBtn;
        private Button testBtn;
        private Button openLogitikaddressesBtn;
        private ProgressDialog progressDialog;
        /// <summary>
        /// Used only by the BackgroundWorker test path; a new worker replaces it on each run.
        /// </summary>
        private BackgroundWorker testConnectionWorkerLo;

        /// <summary>
        /// Server rows in the order returned by SQLite; the spinner adapter is built from this same
        /// order, so spinner positions map to list indexes.
        /// </summary>
        private List<SettingsServerModel> myserverList;
        private Spinner addressesSpinner;
        private EditText timeoutTxt;
        private CheckBox checkboxTimeout;
        /// <summary>
        /// Full address of the server treated as active; set from SQLite in
        /// PopulateServerAddressesList and from the spinner in SaveServerAddresses. The test
        /// handlers compare against it to decide whether to offer saving.
        /// </summary>
        private string ActiveSavedAddress = string.Empty;

        /// <summary>
        /// Friendly version text from the last OO4 test, written into OO4Server.ServerVersion by
        /// ResetDataAfterAddressChanged.
        /// </summary>
        private string ooserverVersion;
        /// <summary>
        /// Save-confirmation dialog, closed by its own button handlers or by the Back key.
        /// </summary>
        private Dialog dialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Android requires window features to be requested before SetContentView, so this line
            // must stay above it.
            RequestWindowFeature(WindowFeatures.IndeterminateProgress);
            SetContentView(Resource.Layout.GalbemexServerSettingsLayout);
            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            // Get controls
            saveBtn = FindViewById<Button>(Resource.Id.btnSaveServerSettings);
            testBtn = FindViewById<Button>(Resource.Id.btnTestServerSettings);
            openLogitikaddressesBtn = FindViewById<Button>(Resource.Id.openLogistikaddressesBtn);
            addressesSpinner = FindViewById<Spinner>(Resource.Id.addressesSpinner);
            timeoutTxt = FindViewById<EditText>(Resource.Id.timeoutTxt);
            checkboxTimeout = FindViewById<CheckBox>(Resource.Id.checkboxTimeout);
            // Starts with an empty list so handlers never see null before OnResume loads the real
            // rows.
            myserverList = new List<SettingsServerModel>();

            saveBtn.Click += SaveBtnClicked;
            testBtn.Click += testBtnOO4_Click;
            openLogitikaddressesBtn.Click += ShowLogistikAddresses;
            // A checked box means a stored timeout of 0, so the text field is disabled while
            // checked; SaveServerAddresses reads the Enabled state to choose what to store.
            checkboxTimeout.Click += (a, c) =>
            {
                if (checkboxTimeout.Checked)
                {
                    timeoutTxt.Enabled = false;
                }
                else
                {
                    timeoutTxt.Enabled = true;
                }
            };
        }

        public override void Finish()
        {
            // Any exception here is swallowed so that base.Finish is always reached.
            try
            {
                GC.Collect();
            }
            catch
            {
                // ignored
            }
            base.Finish();
        }

        private void GetPreferences()
        {
            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);

            // A missing key reads as 0, so on first use the checkbox starts checked and the field
            // starts disabled.
            timeoutTxt.Text = _prefs.GetInt(Defs.SharedPrefs.serverTimeout, 0).ToString();
            // Compares the text just written, so the check is true exactly when the stored integer
            // is 0.
            if (timeoutTxt.Text == "0")
            {
                checkboxTimeout.Checked = true;
                timeoutTxt.Enabled = false;
            }
            else
            {
                checkboxTimeout.Checked = false;
                timeoutTxt.Enabled = true;
            }
        }

        public override void OnBackPressed()
        {
            // Closes a save dialog still on screen before the activity leaves.
            if (dialog != null)
            {
                dialog.Dismiss();
            }

            // Persists the selection and timeout but, unlike the save button, does not reset
            // application data or restart.
            SaveServerAddresses();
            base.OnBackPressed();
        }

        protected override void OnResume()
        {
            // Runs each time the activity returns to the foreground, for example after
            // ServerSettings started by ShowLogistikAddresses, so the spinner shows the current
            // rows.
            GetPreferences();
            PopulateServerAddressesList();
            base.OnResume();
        }

        private void PopulateServerAddressesList()
        {
            try
            {
                // If no active server is stored, ActiveSavedAddress keeps its earlier value, which
                // is empty on first load.
                var activeServer = ServiceHelper.GetActiveServer();
                if (activeServer != null)
                {
                    ActiveSavedAddress = activeServer.ServersFullAddress;
                }

                var serverList = new List<string>();
                myserverList = new List<SettingsServerModel>();
                var hlp = new SQLiteController();
                myserverList = hlp.GetServers();
                if (myserverList != null)
                {
                    // The spinner shows AddressToShow, while comparisons elsewhere use
                    // ServersFullAddress; GetSelectedAddressFromSpinner maps between them.
                    var serverAddressesToShowOnly = myserverList.Select(x => x.AddressToShow).ToList();

                    serverList.AddRange(serverAddressesToShowOnly);
                    var dataAdapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_item, serverList.ToArray());
                    dataAdapter.SetDropDownViewResource(Resource.Layout.spinner_dropdown_item);
                    addressesSpinner.Adapter = dataAdapter;

                    // Example: rows A, B and C whose full address for B equals ActiveSavedAddress
                    // give lolToSelect B, so position 1 is selected.
                    var lolToSelect = myserverList.Where(x => x.ServersFullAddress == ActiveSavedAddress).FirstOrDefault();
                    addressesSpinner.SetSelection(myserverList.IndexOf(lolToSelect));
                }
                else
                {
                    // A null list gets an empty adapter so no entries from an earlier load remain
                    // visible.
                    var dataAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, new string[0]);
                    addressesSpinner.Adapter = dataAdapter;
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading is only logged, and the spinner keeps whatever adapter
                // it had.
                Log.Error("PopulateLogistikSpinner", ex.Message);
            }
        }

        private void ShowLogistikAddresses(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(ServerSettings));
            StartActivity(intent);
        }

        // Check connection to service
        private async void testBtnOO4_Click(object sender, EventArgs e)
        {
            try
            {
                // The test runs only when WifiHelper reports a usable connection; otherwise a
                // toast is shown.
                if (WifiHelper.VerifyConnectionState(this))
                {
                    progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.testSettings),
                        $"Testar anslutning mot servern...\n ", true);
                    // Lets the Back key close the progress dialog; the awaited request is not
                    // cancelled and its result is still handled.
                    progressDialog.KeyPress += progressDialog_KeyPressOO4;

                    try
                    {
                        if (myserverList != null)
                        {
                            // Get info from backend service
                            var myaddr = GetSelectedAddressFromSpinner();
                              var sb = new StringBuilder();
                                // The tested URL is the selected full address followed by
                                // ServerStaticPrefix.OO4Svc.
                                sb.Append(myaddr);
                                sb.Append(ServerStaticPrefix.OO4Svc);
                                myaddr = sb.ToString();

                                // An active address ending in "DPServices/" gets the same suffix,
                                // so the comparison below matches like with like. Example: active
                                // "X/DPServices/" becomes "X/DPServices/" plus OO4Svc, which
                                // equals myaddr when the same server is selected. The field keeps
                                // the suffix until SaveServerAddresses overwrites it.
                                if (!string.IsNullOrEmpty(ActiveSavedAddress))
                                {
                                    const string o4ServerPrefix = "DPServices/";
                                    if (ActiveSavedAddress.EndsWith(o4ServerPrefix))
                                    {
                                        ActiveSavedAddress += ServerStaticPrefix.OO4Svc;
                                    }
                                }

                                var appController = new ApplicationController();
                                // A null version counts as failure; see the throw below.
                                var version = await appController.GetServerVersion(myaddr.ToString());

                                // Stored before the null check so that a later save can write it
                                // into OO4Server.ServerVersion.
                                ooserverVersion = ServiceHelper.GetFriendlyVersion(version);


                                if (version != null)
                                {
                                    // A different address asks whether to save. The same address
                                    // shows a toast and may only fill in a missing version.
                                    if (!myaddr.Equals(ActiveSavedAddress))
                                    {
                                        // Save address and set client server
                                        var dialogBuilderOo = new AlertDialog.Builder(this);
                                        dialogBuilderOo.SetTitle(string.Format("Anslutningen lyckades. Serverversion:" +
                                                                               ServiceHelper.GetFriendlyVersion(
                                                                                   version)));
                                        dialogBuilderOo.SetMessage("Vill du spara adressen?");
                                        dialogBuilderOo.SetPositiveButton("Ja", SaveAddress);
                                        dialogBuilderOo.SetNegativeButton("Nej", CancelSavingAddress);
                                        if (dialog != null)
                                        {
                                            dialog = null;
                                        }

                                        dialog = new Dialog(this);
                                        dialog = dialogBuilderOo.Create();
                                        dialog.Show();
                                    }
                                    else
                                    {
                                        RunOnUiThread(() =>
                                        {
                                            Toast.MakeText(this, string.Format("Anslutningen lyckades. Serverversion: {0}\n{1}", ServiceHelper.GetFriendlyVersion(version), myaddr.ToString()),
                                                ToastLength.Short).Show();
                                        });
                                        // If version not set and we can connect, try GetServerVersion and fill in version:
                                        if (!string.IsNullOrEmpty(ooserverVersion) &&
                                            OOApplication
                                                .OOApplicationData.Instance.OO4Server.ServerVersion != ooserverVersion
                                            &&
                                            string.IsNullOrEmpty(OOApplication.OOApplicationData.Instance.OO4Server
                                                .ServerVersion))
                                        {
                                            OOApplication.OOApplicationData.Instance.OO4Server.ServerVersion = ooserverVersion;
                                            // A working OO4 connection also turns on the
                                            // order-entry app status.
                                            Globals.Instance.ServerGeneralSettings.OrderOnlineAppStatus = true;
                                        }

                                    }

                                }
                                else
                                {
                                    // Routes a null version to the catch below, so a null result
                                    // and any exception from the request both show the same
                                    // failure toast.
                                    throw new Exception();
                                }
                        }
                    }
                    catch
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Anslutningen misslyckades. Ingen åtkomst till server.",
                                ToastLength.Short).Show();
                        });
                    }
                    finally
                    {
                        // Runs on success and on failure, so the progress dialog never stays on
                        // screen.
                        if (progressDialog != null)
                        {
                            progressDialog.Dismiss();
                        }

                        Log.Info(this.GetType().Name, "Done testing connection to OO4 service");
                    }
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Ingen nätverksanslutning!", ToastLength.Short).Show();
                    });
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as from the network check or from
                // showing the progress dialog.
                Log.Error(this.GetType().Name, ex.Message);
            }
        }

        /// <summary>
        /// Handles the Back key for the OO4 test: it only dismisses the progress dialog, posting
        /// the dismissal to the UI thread from a short-lived thread.
        /// </summary>
        private void progressDialog_KeyPressOO4(object sender, DialogKeyEventArgs e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                if (progressDialog != null)
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        this.RunOnUiThread(delegate { progressDialog.Dismiss(); });
                    })).Start();
                }
            }
        }

        /// <summary>
        /// Handles the Back key for the BackgroundWorker test: it dismisses the progress dialog and
        /// also requests cancellation of the worker.
        /// </summary>
        private void progressDialog_KeyPress(object sender, DialogKeyEventArgs e)
        {
            // Cancel testing 'progressDialog' back button clicked
            if (e.KeyCode == Keycode.Back)
            {
                if (progressDialog != null)
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        this.RunOnUiThread(delegate { progressDialog.Dismiss(); });
                    })).Start();
                }

                if (testConnectionWorkerLo != null)
                {
                    testConnectionWorkerLo.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Same path as the dialog's Yes button: persist, then reset application data and restart.
        /// </summary>
        private void SaveBtnClicked(object sender, EventArgs e)
        {
            SaveServerAddresses();
            ResetDataAfterAddressChanged();
        }

        // Check connection to service
        private void TestLogistikBtn_Click(object sender, EventArgs e)
        {
            // BackgroundWorker variant of the test. It checks the plain selected full address,
            // without the OO4 suffix, through ConnectToServerTestingURL.
            if (WifiHelper.VerifyConnectionState(this))
            {
                // Call test connection method
                progressDialog = new ProgressDialog(this);
                progressDialog.SetTitle(Resources.GetString(Resource.String.testSettings));
                progressDialog.SetMessage("Testar anslutning med servern... ");
                progressDialog.KeyPress += progressDialog_KeyPress;
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    // Shows the dialog by posting to the UI thread, so the worker is started
                    // without waiting for the dialog.
                    this.RunOnUiThread(delegate { progressDialog.Show(); });
                })).Start();

                TestConnectionBackgroundWorker();
            }
            else
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Ingen nätverksanslutning!", ToastLength.Short).Show();
                });
            }
        }

        /// <summary>
        /// Run synchron background process for test connection
        /// </summary>
        private void TestConnectionBackgroundWorker()
        {
            try
            {
                if (testConnectionWorkerLo != null)
                {
                    testConnectionWorkerLo = null;
                }

                // A fresh worker is made each time, so a cancellation request against an earlier
                // run has no effect on this run.
                testConnectionWorkerLo = new BackgroundWorker();
                testConnectionWorkerLo.WorkerSupportsCancellation = true;
                testConnectionWorkerLo.DoWork += testConnectionWorker_DoWork;
                testConnectionWorkerLo.RunWorkerAsync();
                testConnectionWorkerLo.RunWorkerCompleted += testConnectionWorker_RunWorkerCompleted;
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Runs on a background thread, so UI work such as the toast below is posted through
        /// RunOnUiThread.
        /// </summary>
        private void testConnectionWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Get info from backend service
                var appController = new ApplicationController();
                TVersionInfo retVal = new TVersionInfo();
                // Load Server Connection Code
                if (myserverList != null)
                {
                    // Check connection based at selected item from spinner
                    string selectedAddr = GetSelectedAddressFromSpinner();
                    retVal = appController.ConnectToServerTestingURL(this, selectedAddr.ToString());
                    // A null result leaves e.Result unset, and the completion handler treats that
                    // as failure.
                    if (retVal == null)
                    {
                        testConnectionWorkerLo.CancelAsync();
                    }
                    else
                    {
                        e.Result = retVal;
                    }
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Ingen adress att ansluta till", ToastLength.Long).Show();
                    });
                    testConnectionWorkerLo.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
            }
        }

        private void testConnectionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Success means only that DoWork stored a TVersionInfo in the result.
            var hasSucceed = e.Result is TVersionInfo;
            if (!hasSucceed)
            {
                Log.Error("Server info ", "Could not connect to the service");
                Toast.MakeText(this, "Kommunikationen med servern fungerar inte", ToastLength.Short).Show();
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    this.RunOnUiThread(delegate { progressDialog.Dismiss(); });
                })).Start();
            }
            else
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    this.RunOnUiThread(delegate { progressDialog.Dismiss(); });
                })).Start();

                // Compares the plain full address, without the OO4 suffix, with
                // ActiveSavedAddress.
                if (!GetSelectedAddressFromSpinner().Equals(ActiveSavedAddress))
                {
                    // Offer to save address if succeed
                    var dialogBuilder1 = new AlertDialog.Builder(this);
                    dialogBuilder1.SetTitle("Kommunikationen med servern fungerar OK");
                    dialogBuilder1.SetMessage("Vill du spara adressen?");
                    dialogBuilder1.SetPositiveButton("Ja", SaveAddress);
                    dialogBuilder1.SetNegativeButton("Nej", CancelSavingAddress);
                    if (dialog != null)
                    {
                        dialog = null;
                    }
                    dialog = new Dialog(this);
                    dialog = dialogBuilder1.Create();
                    dialog.Show();
                }
                else
                {
                    Toast.MakeText(this, "Kommunikationen med servern fungerar", ToastLength.Short).Show();
                }
            }
        }

        /// <summary>
        /// Declining clears the stored OO4 version and closes the dialog. The spinner choice is not
        /// persisted until a save or the Back key.
        /// </summary>
        private void CancelSavingAddress(object sender, DialogClickEventArgs e)
        {
            // Reset Version settings
            OOApplication.OOApplicationData.Instance.OO4Server.ServerVersion = string.Empty;
            dialog.Dismiss();
        }

        /// <summary>
        /// Dismisses first, then follows the same persist, reset and restart path as the save
        /// button.
        /// </summary>
        private void SaveAddress(object sender, DialogClickEventArgs e)
        {
            dialog.Dismiss();

            SaveServerAddresses();
            ResetDataAfterAddressChanged();
        }

        /// <summary>
        /// Looks up the row whose full address equals ActiveSavedAddress; with no match, nothing is
        /// written. Afterwards it reloads LogistikServer from ServiceHelper so the in-memory copy
        /// follows the database.
        /// </summary>
        private void SaveLogistikActiveServerSqlite()
        {
            if (myserverList != null)
            {
                var activeServer = myserverList.Where(x =>
                    x.ServersFullAddress == ActiveSavedAddress).FirstOrDefault();
                if (activeServer != null)
                {
                    activeServer.ActiveOne = true;
                    // Only the Logistik path sets NewAddress; the OO4 path below leaves it
                    // unchanged.
                    activeServer.NewAddress = true;
                    SQLiteController.SetActiveServer(activeServer);
                    OOApplication.OOApplicationData.Instance.LogistikServer =
                        ServiceHelper.GetActiveLogistikServer();
                }
            }
        }

        /// <summary>
        /// Same lookup as SaveLogistikActiveServerSqlite; it refreshes OO4Server instead of
        /// LogistikServer.
        /// </summary>
        private void SaveOO4ActiveServerSqlite()
        {
            if (myserverList != null)
            {
                var activeServer = myserverList.Where(x =>
                    x.ServersFullAddress == ActiveSavedAddress).FirstOrDefault();
                if (activeServer != null)
                {
                    activeServer.ActiveOne = true;
                    SQLiteController.SetActiveServer(activeServer);
                    OOApplication.OOApplicationData.Instance.OO4Server =
                        ServiceHelper.GetActiveOO4Server();
                }
            }
        }

        private void SaveServerAddresses()
        {
            // Overwrites any OO4 suffix added during testing, so both lookups below use the plain
            // full address of the spinner entry.
            ActiveSavedAddress = GetSelectedAddressFromSpinner();

            SaveLogistikActiveServerSqlite();
            SaveOO4ActiveServerSqlite();
            
            // A failed parse yields 0. Example: "30" stores 30, while "abc" stores 0, the same as
            // a checked box.
            int.TryParse(timeoutTxt.Text, out int serverTimeout);

            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            _editor = _prefs.Edit();

            // A disabled field, meaning the box is checked, always stores 0 whatever text it
            // holds.
            if (timeoutTxt.Enabled)
            {
                _editor.PutInt(Defs.SharedPrefs.serverTimeout, serverTimeout);
            }
            else
            {
                _editor.PutInt(Defs.SharedPrefs.serverTimeout, 0);
            }

            // Commit writes synchronously, so the values are stored before any restart that
            // follows.
            _editor.Commit();
        }

        /// <summary>
        /// Called after SaveServerAddresses, so ActiveSavedAddress already holds the chosen full
        /// address.
        /// </summary>
        private void ResetDataAfterAddressChanged()
        {
            ((OOApplication)Application).ResetApplicationData();

            // With an address, both app statuses are switched on, and the OO4 version comes from
            // the last test; it can be null if no test ran. Without one, both statuses are
            // switched off. GotSettings is reset to false in both cases.
            if (!string.IsNullOrEmpty(ActiveSavedAddress))
            {
                Globals.Instance.ServerGeneralSettings.LogistikAppStatus = true;
                Globals.Instance.ServerGeneralSettings.OrderOnlineAppStatus = true;
                Globals.Instance.ServerGeneralSettings.GotSettings = false;
                OOApplication.OOApplicationData.Instance.OO4Server.ServerVersion = ooserverVersion;
            }
            else
            {
                Globals.Instance.ServerGeneralSettings.LogistikAppStatus = false;
                Globals.Instance.ServerGeneralSettings.OrderOnlineAppStatus = false;
                Globals.Instance.ServerGeneralSettings.GotSettings = false;
            }

            RestartApp();
        }


        /// <summary>
        /// Restart App after server change
        /// </summary>
        public void RestartApp()
        {
            // Starts Loading and closes this activity so the app starts up again against the new
            // server.
            Intent launcher = new Intent(this, typeof(Loading));
            StartActivity(launcher);
            Finish();
        }

        /// <summary>
        /// Maps the displayed text back to a full address, taking the first row whose AddressToShow
        /// matches. It returns null when nothing is selected or nothing matches, and an empty
        /// string when the list is null.
        /// </summary>
        private string GetSelectedAddressFromSpinner()
        {
            if (myserverList != null)
            {
                var serverSelected = myserverList.Where(x =>
                    x.AddressToShow == addressesSpinner.SelectedItem?.ToString()).Select(x => x.ServersFullAddress).FirstOrDefault();

                return serverSelected;
            }
            else
            {
                return string.Empty;
            }
        }

        #region OPTIONSMENU

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.server_settings_menu, menu);

            // Returning true makes the inflated menu visible.
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.nav_home:
                    // The Logistik main view takes priority over order entry. If neither status is
                    // set, the activity simply finishes.
                    if (Globals.Instance.ServerGeneralSettings.LogistikAppStatus)
                    {
                        Intent loadMain = new Intent(this, typeof(MainActivity));
                        StartActivity(loadMain);
                    }
                    else if (Globals.Instance.ServerGeneralSettings.OrderOnlineAppStatus)
                    {
                        Intent loadMain = new Intent(this, typeof(OrderEntryMainView));
                        StartActivity(loadMain);
                    }
                    Finish();
                    break;

                case Resource.Id.btnBackupConf:
                    try
                    {
                        // Backs up the SQLite settings and the preferences. Any exception from
                        // either step is shown in a long toast.
                        SettingsController.BackUpSqliteDatabaseSettings();
                        SettingsController.BackupPreferences(this);

                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Din data är sparad", ToastLength.Short).Show();
                        });
                    }
                    catch (Exception ex)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                        });
                    }
                    break;
                case Resource.Id.btnImportData:
                    try
                    {
                        // Checks permissions before restoring. Any exception from the restore
                        // steps shows the same retry message, and the app restarts only when both
                        // steps succeed.
                        CheckAppPermissions();
                        SettingsController.RestoreSqliteDatabaseSettings();
                        SettingsController.RestorePreferences(this);
                        RestartApp();
                    }
                    catch (Exception)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Try to import data after permission is granted!", ToastLength.Long).Show();
                        });
                    }
                    break;
                case Resource.Id.btnMobilePermissions:

                    break;
            }

            // Every item, including ones with no action, is reported as handled.
            return true;
        }

        private void CheckAppPermissions()
        {
            // Runtime permission requests exist only from API level 23; below that, the method
            // returns at once.
            if ((int)Build.VERSION.SdkInt < 23)
            {
                return;
            }

            // The request is made only when neither the read nor the write permission is granted,
            // and it uses request code 1.
            if (PackageManager.CheckPermission(Manifest.Permission.ReadExternalStorage, PackageName) !=
                Permission.Granted &&
                PackageManager.CheckPermission(Manifest.Permission.WriteExternalStorage, PackageName) !=
                Permission.Granted)
            {
                var permissions = new string[] { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage };
                RequestPermissions(permissions, 1);
            }
        }

        #endregion
    }
}

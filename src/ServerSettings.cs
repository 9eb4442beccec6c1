/*
 * Manages the list of saved service endpoints stored in SQLite, plus a form for adding or editing
 * one. OnResume reloads the entries into the list view. A long press opens a dialog that either
 * loads the entry into the form or deletes it after a second confirmation. Add and Demo fill the
 * form with presets, and saving builds a SettingsServerModel from the form, writes it through
 * SQLiteController and closes the activity. saveState, modelToUpdate and positionClicked carry the
 * chosen action and entry between these handlers, while three async loaders fill the company,
 * warehouse and work-order spinners from FiguratorController in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Java.Security;
using Logistik.Feature.Settings;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Common;
using Logistik.Common.Enums;
using Logistik.Erp.Figurator;
using Logistik.Erp.Figurator.Enums;
using Warehouse = Dpab.Figurator.Libs.Shared.Features.Warehouse.Models.Warehouse;
using BelnolioErpCompany = Dpab.Figurator.Libs.Shared.Features.Company.Models.DpabErpCompany;

namespace Logistik {
    /// <summary>
    /// Switches between a list mode and an edit mode by toggling layout visibility on one screen
    /// rather than opening another activity.
    /// </summary>
    [Activity(Label = "Tjänsten")]
    public class ServerSettings : Activity {
        LinearLayout addServersLayout;
        LinearLayout addServersButtonsLayout;
        LinearLayout linearLayoutAllAddresses;
        RelativeLayout allserversLayout;
        EditText addressServer;
        EditText portServer;
        EditText portROServer;
        EditText suffixServer;
        EditText nameServer;
        EditText accessKeyTxt;
        Spinner protocolSpinner;
        Spinner serverTypeSpinner;
        Spinner warehouseSpinner;
        Spinner companySpinner;

        Spinner fincialPostForStockTakeSpinner;
        ListView dataserversListView;
        TextView ourServerNameTxt;

        Button addServerBtn;

        /// <summary>
        /// Entries shown in the list. They are replaced from SQLite on every resume and handed to
        /// the row adapter as its data source.
        /// </summary>
        List<SettingsServerModel> items;
        /// <summary>
        /// Entry being edited, taken from the adapter at the long-pressed position. While set, a
        /// save writes into this same object instead of a new one and then clears the field.
        /// </summary>
        SettingsServerModel modelToUpdate;
        ISharedPreferences _prefs;
        ISharedPreferencesEditor _editor;
        /// <summary>
        /// Chooses between insert and update on save. Add, Demo and the edit dialog button set it,
        /// and each save resets it to NullState.
        /// </summary>
        SaveState saveState;
        /// <summary>
        /// Kept so an edit can turn a stored id back into a spinner position. It is null until its
        /// loader's await finishes and empty after a failed fetch; the same holds for warehouses
        /// and pickableWorkOrders.
        /// </summary>
        List<BelnolioErpCompany> companies;
        List<Warehouse> warehouses;
        List<Dpab.Figurator.Libs.Shared.Features.WorkOrders.Models.DpabPickableWorkOrders> pickableWorkOrders;
        Dialog dialog;
        /// <summary>
        /// Row index from the last long press, read later by the edit and delete dialog buttons.
        /// </summary>
        int positionClicked;
        Dialog myDialog;
        TableRow warehouseIdRow;
        TableRow companyIdRow;
        TableRow financialPostForStockTakeRow;
        /// <summary>
        /// The order of these entries sets the spinner positions, which
        /// PopulateEditAddressByPositon finds with IndexOf.
        /// </summary>
        List<string> protocolList;

        /// <summary>
        /// protocolList must exist before PopulateSpinner builds its adapter from it. The three
        /// loaders are async void, so OnCreate returns before they finish and their spinners can
        /// stay empty for a while.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ServerSettings);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            allserversLayout = FindViewById<RelativeLayout>(Resource.Id.allServersLayout);
            addServersLayout = FindViewById<LinearLayout>(Resource.Id.addserverslayout);
            addServersButtonsLayout = FindViewById<LinearLayout>(Resource.Id.ourServerButtonClicksLayout);
            addressServer = FindViewById<EditText>(Resource.Id.addressEditText);
            portServer = FindViewById<EditText>(Resource.Id.PortOrderEntryEditText);
            portROServer = FindViewById<EditText>(Resource.Id.PortROEditText);
            suffixServer = FindViewById<EditText>(Resource.Id.SuffixEditText);
            nameServer = FindViewById<EditText>(Resource.Id.NameToShowEditText);
            accessKeyTxt = FindViewById<EditText>(Resource.Id.AccessKeyTxt);
            protocolSpinner = FindViewById<Spinner>(Resource.Id.ProtocolSpinner);
            serverTypeSpinner = FindViewById<Spinner>(Resource.Id.ServerTypeSpinner);
            dataserversListView = FindViewById<ListView>(Resource.Id.SavedServersAddresses);
            linearLayoutAllAddresses = FindViewById<LinearLayout>(Resource.Id.linearLayout5);
            addServerBtn = FindViewById<Button>(Resource.Id.addServerBtn);
            Button saveServerButton = FindViewById<Button>(Resource.Id.SaveButton);
            Button btnDemoServer = FindViewById<Button>(Resource.Id.DemoServerBtn);
            Button doneBtn = FindViewById<Button>(Resource.Id.doneButton);
            ourServerNameTxt = FindViewById<TextView>(Resource.Id.OurServer);
            warehouseSpinner = FindViewById<Spinner>(Resource.Id.WarehouseSpinner);
            warehouseIdRow = FindViewById<TableRow>(Resource.Id.warehouseIdRow);
            companySpinner = FindViewById<Spinner>(Resource.Id.CompanySpinner);
            companyIdRow = FindViewById<TableRow>(Resource.Id.companyIdRow);
            financialPostForStockTakeRow = FindViewById<TableRow>(Resource.Id.financialPostForStockTakeRow);
            fincialPostForStockTakeSpinner = FindViewById<Spinner>(Resource.Id.financialPostForStockTakeSpinner);

            addServersButtonsLayout.Visibility = ViewStates.Gone;
            addServerBtn.Visibility = ViewStates.Visible;
            addServersLayout.Visibility = ViewStates.Gone;

            protocolList = new List<string> { "http", "https" };

            // Starts empty; OnResume replaces it with the stored entries.
            items = new List<SettingsServerModel>();
            PopulateSpinner();
            SetCompanySpinner();
            SetWarehousSpinner();
            SetFinancePostForStockTakeSpinner();
            ShowAllAddressesMode();

            addServerBtn.Click += AddServerBtn_Click;
            btnDemoServer.Click += DemoBtn_Click;

            nameServer.EditorAction += NameServer_EditorAction; ;

            // Re-evaluates which Figurator-only rows are shown each time the server type changes.
            serverTypeSpinner.ItemSelected += (sender, args) => UpdateView();

            saveServerButton.Click += SaveServerBtn_Click;
            dataserversListView.ItemLongClick += DataserversListView_ItemLongClick;
            // Returns to list mode without saving anything.
            doneBtn.Click += (a, c) => {
                ShowAllAddressesMode();
            };
        }

        public override void Finish() {
            try {
                GC.Collect();
            } catch (Exception ex) {

            }
            base.Finish();
        }

        /// <summary>
        /// Fills the form with preset values for a new entry. saveState is set and modelToUpdate
        /// cleared here, so the save takes the new-address branch.
        /// </summary>
        private void AddServerBtn_Click(object sender, EventArgs e) {
            saveState = SaveState.SaveNewAddress;
            modelToUpdate = null;
            portServer.Text = "8733";
            portROServer.Text = "8099";

            ourServerNameTxt.Text = "Server";
            addressServer.Text = "192.168.11.190";
            nameServer.Text = "debug";
            suffixServer.Text = "/Design_time_addresses/DPServices/";
            accessKeyTxt.Text = "";
            ShowEditMode();
        }

        /// <summary>
        /// Loads the demo preset and shows the form; nothing is stored until the user saves.
        /// </summary>
        private void DemoBtn_Click(object sender, EventArgs e) {
            ShowEditForLogistik();
            ShowEditMode();
        }

        /// <summary>
        /// Reloads every stored entry. When GetServers returns null, the list view is left as it
        /// was and items stays null until a save recreates it.
        /// </summary>
        private void RefreshDataFromSqlite() {
            items = new List<SettingsServerModel>();

            var sqlS = new SQLiteController();
            items = sqlS.GetServers();

            if (items != null) {
                UpdateListView();
            }
        }

        /// <summary>
        /// Lets the keyboard action on the name field save directly. An Unspecified action saves
        /// only on the key-down event, so the down and up events of one press save once.
        /// </summary>
        private void NameServer_EditorAction(object sender, TextView.EditorActionEventArgs e) {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done) {
                SaveNewServerAddress();
                return;
            }
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Unspecified) {
                if (e.Event != null && e.Event.Action.Equals(KeyEventActions.Down)) {
                    SaveNewServerAddress();
                    return;
                }
            }
        }


        /// <summary>
        /// Runs on the first show and on every return to this screen, so the list reflects rows
        /// changed elsewhere.
        /// </summary>
        protected override void OnResume() {
            RefreshDataFromSqlite();

            base.OnResume();
        }

        /// <summary>
        /// Keeps one adapter for the life of the list view; later calls only swap its data source
        /// to the current items.
        /// </summary>
        void UpdateListView() {
            if (dataserversListView.Adapter != null) {
                (dataserversListView.Adapter as Logistik.Adapters.ServerRowAdapter).DataSource = items;
            } else {
                var adapter = new Logistik.Adapters.ServerRowAdapter(this, items);
                dataserversListView.Adapter = adapter;
            }
        }

        void SaveServerBtn_Click(object sender, EventArgs e) {
            SaveNewServerAddress();
        }


        /// <summary>
        /// Builds the entry from the form, persists it and closes the screen. During an edit it
        /// writes into modelToUpdate, the object already held in the list, and clears that field so
        /// a later save starts fresh.
        /// </summary>
        void SaveNewServerAddress() {
            var newAddress = new SettingsServerModel();

            if (modelToUpdate != null) {
                newAddress = modelToUpdate;
                modelToUpdate = null;
            }

            newAddress.Protocol = protocolSpinner.SelectedItem?.ToString();
            newAddress.ServerAddress = addressServer.Text;
            newAddress.OurServer = ourServerNameTxt.Text;
            newAddress.Port = portServer.Text;
            newAddress.Port1 = portROServer.Text;
            newAddress.Suffix = suffixServer.Text;
            newAddress.AccessKey = accessKeyTxt.Text;
            // Company and warehouse keep their previous value when their spinner is empty, as
            // after a failed fetch. The financial post has no such fallback and becomes null.
            newAddress.CompanyId = companySpinner.SelectedItem?.ToString() ?? newAddress.CompanyId;
            newAddress.WarehouseId = warehouseSpinner.SelectedItem?.ToString() ?? newAddress.WarehouseId;
            newAddress.FinancialPostForStockTake = fincialPostForStockTakeSpinner.SelectedItem?.ToString();

            // A suffix of DPServices becomes DPServices/, while a suffix already ending in a slash
            // is left as it is.
            if (!newAddress.Suffix.EndsWith("/")) {
                newAddress.Suffix += "/";
            }

            newAddress.Name = nameServer.Text;

            var strBldr = new System.Text.StringBuilder();
            strBldr.Append(newAddress.Protocol);
            strBldr.Append("://");
            strBldr.Append(newAddress.ServerAddress);
            strBldr.Append(":");
            strBldr.Append(newAddress.Port);
            strBldr.Append("/");
            strBldr.Append(newAddress.Suffix);
            newAddress.ServersFullAddress = strBldr.ToString();
            // If the selection is missing or is not a ServerType name, TryParse leaves tp at the
            // enum's default value 0, and that value is stored.
            Enum.TryParse(serverTypeSpinner.SelectedItem?.ToString(), out ServerType tp);
            newAddress.ServerType = tp;

            // The list shows the name, or the full address when the name is empty.
            if (!string.IsNullOrEmpty(newAddress.Name)) {
                newAddress.AddressToShow = newAddress.Name;
            } else {
                newAddress.AddressToShow = newAddress.ServersFullAddress;
            }

            if (items == null) {
                items = new List<SettingsServerModel>();
            }

            // A value of 0 covers a saveState that was never assigned. New rows get the id SQLite
            // returns and are appended to items. Updates need no append because the edited object
            // already sits in the list.
            if (saveState == SaveState.SaveNewAddress || (int)saveState == 0) {
                newAddress.NewAddress = true;
                var id = SQLiteController.SaveServerAddress(newAddress);
                newAddress.Id = id;
                items.Add(newAddress);
                saveState = SaveState.NullState;
            } else if (saveState == SaveState.UpdateAddress) {
                newAddress.NewAddress = true;
                SQLiteController.UpdateServerInfo(newAddress);
                saveState = SaveState.NullState;
            }
            // Both branches end here, so every save closes the activity.
            Finish();
        }

        /// <summary>
        /// Enum.GetNames orders names by their values. PopulateEditAddressByPositon selects a type
        /// by casting its value to a position, which matches only while the values run 0, 1, 2 in
        /// order.
        /// </summary>
        void PopulateSpinner() {
            var aa = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, protocolList);
            aa.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            protocolSpinner.Adapter = aa;

            var types = Enum.GetNames(typeof(ServerType));
            ArrayAdapter<string> arrayAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, types);
            arrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            serverTypeSpinner.Adapter = arrayAdapter;
        }

        /// <summary>
        /// Fills the warehouse spinner with WarehouseId values. On any failure the list is empty,
        /// so SelectedItem is null and a save keeps the WarehouseId already stored on the entry.
        /// </summary>
        async void SetWarehousSpinner() {
            // Stays empty if the fetch throws, and the adapter is still set from it.
            var array_spinner = new List<string>();

            try {
                warehouses = await FiguratorController.GetWarehousesAsync();

                foreach (var warehouse in warehouses) {
                    array_spinner.Add(warehouse.WarehouseId);
                }
            } catch (Exception ex) {
                warehouses = new List<Warehouse>();

            }

            var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, array_spinner);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            warehouseSpinner.Adapter = adapter;
        }

        /// <summary>
        /// Lists NameId values in the same order as companies, so an index in companies is also a
        /// spinner position. A failed fetch leaves the list empty, and the adapter is still set.
        /// </summary>
        async void SetCompanySpinner() {
            var array_spinner = new List<string>();

            try {
                companies = await FiguratorController.GetCompaniesAsync();

                foreach (var company in companies) {
                    array_spinner.Add(company.NameId);
                }
            } catch (Exception ex) {

                companies = new List<BelnolioErpCompany>();
            }

            var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, array_spinner);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            companySpinner.Adapter = adapter;
        }
        /// <summary>
        /// Lists WorkOrderId values from the pickable work orders. On failure the list is empty and
        /// the financial-post row is hidden.
        /// </summary>
        async void SetFinancePostForStockTakeSpinner() {
            var array_spinner = new List<string>();

            try {
                pickableWorkOrders = await FiguratorController.GetPickableWorkOrders();

                foreach (var workOrder in pickableWorkOrders) {
                    array_spinner.Add(workOrder.WorkOrderId);
                }
            } catch (Exception ex) {

                pickableWorkOrders = new List<Dpab.Figurator.Libs.Shared.Features.WorkOrders.Models.DpabPickableWorkOrders>();
                financialPostForStockTakeRow.Visibility = ViewStates.Gone;
            }

            var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, array_spinner);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            fincialPostForStockTakeSpinner.Adapter = adapter;
        }



        /// <summary>
        /// The dialog is shown before positionClicked is stored, but both steps run in this one
        /// handler, so the field is set before any dialog button can be pressed.
        /// </summary>
        void DataserversListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e) {
            CreateMyDialog();
            positionClicked = e.Position;
        }

        /// <summary>
        /// Offers edit, delete or cancel for the long-pressed entry. The dialog is kept in a field
        /// so DeleteAddress and CancelDoing can dismiss it.
        /// </summary>
        void CreateMyDialog() {
            var alert = new AlertDialog.Builder(this);
            alert.SetTitle(Resources.GetString(Resource.String.INFO));
            alert.SetMessage(Resources.GetString(Resource.String.webSettings_ServerDial_Title));

            alert.SetPositiveButton(Resources.GetString(Resource.String.Dialog_edit), EditAddress);
            alert.SetNegativeButton(Resources.GetString(Resource.String.Dialog_delete), DeleteAddress);
            alert.SetNeutralButton(Resources.GetString(Resource.String.CANCEL), CancelDoing);

            // Create the Alert dialog
            if (dialog != null) {
                dialog = null;
            }

            dialog = new Dialog(this);
            dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// Marks the next save as an update and loads the chosen entry into the form.
        /// </summary>
        void EditAddress(object sender, DialogClickEventArgs e) {
            saveState = SaveState.UpdateAddress;
            PopulateEditAddressByPositon(positionClicked);
        }

        void DeleteAddress(object sender, DialogClickEventArgs e) {
            SettingsServerModel model = new SettingsServerModel();
            // The entry is read from the adapter at once, before the first dialog is dismissed,
            // and a second dialog then asks for confirmation.
            model = (this.dataserversListView.Adapter as Logistik.Adapters.ServerRowAdapter).DataSource[positionClicked];

            dialog.Dismiss();

            var alert = new AlertDialog.Builder(this);
            alert.SetTitle("Info");
            alert.SetMessage("Är du säkert att du vill ta bort addressen?");

            // On confirm, the row is removed from SQLite and from items. When that leaves no
            // entries, the application-wide server reference matching the entry's OurServer value
            // is cleared.
            alert.SetPositiveButton("Ja", (a, c) => {
                SQLiteController.DeleteServerFromList(model);
                items.Remove(model);

                if (items.Count == 0) {
                    if (model.OurServer.Equals(Defs.Activity_Request_ScannerBuffer_Settings.Logistik.ToString())) {
                        OOApplication.OOApplicationData.Instance.LogistikServer = null;
                    } else if (model.OurServer.Equals(Defs.Activity_Request_ScannerBuffer_Settings.OrderOnline.ToString())) {
                        OOApplication.OOApplicationData.Instance.OO4Server = null;
                    }
                }

                UpdateListView();
                // myDialog is read when the button is pressed, by which time it holds the dialog
                // created below.
                myDialog.Dismiss();
            });

            alert.SetNegativeButton("Nej", (a, c) => {
                myDialog.Dismiss();
            });

            // Create the Alert dialog
            if (myDialog != null) {
                myDialog = null;
            }
            myDialog = new Dialog(this);
            myDialog = alert.Create();
            myDialog.Show();
        }
        void CancelDoing(object sender, DialogClickEventArgs e) {
            dialog.Dismiss();
        }
        /// <summary>
        /// Turns stored values back into spinner positions. The fetched lists are null until their
        /// loaders finish, so an edit opened sooner leaves those spinners as they are. A stored id
        /// with no match gives IndexOf of null, which is -1.
        /// </summary>
        void PopulateEditAddressByPositon(int position) {
            modelToUpdate = new SettingsServerModel();

            modelToUpdate = (this.dataserversListView.Adapter as Logistik.Adapters.ServerRowAdapter).DataSource[position];

            protocolSpinner.SetSelection(protocolList.IndexOf(modelToUpdate.Protocol));
            serverTypeSpinner.SetSelection((int)modelToUpdate.ServerType);
            addressServer.Text = modelToUpdate.ServerAddress;
            portServer.Text = modelToUpdate.Port;
            portROServer.Text = modelToUpdate.Port1;
            ourServerNameTxt.Text = modelToUpdate.OurServer;
            suffixServer.Text = modelToUpdate.Suffix;
            nameServer.Text = modelToUpdate.Name;
            accessKeyTxt.Text = modelToUpdate.AccessKey;


            if (companies != null) {
                companySpinner.SetSelection(companies.IndexOf(companies?.FirstOrDefault(x => x.NameId == modelToUpdate.CompanyId)));
            }

            if (warehouses != null) {
                warehouseSpinner.SetSelection(warehouses.IndexOf(warehouses.FirstOrDefault(x => x.WarehouseId == modelToUpdate.WarehouseId)));
            }

            if (pickableWorkOrders != null) {
                fincialPostForStockTakeSpinner.SetSelection(pickableWorkOrders.IndexOf(pickableWorkOrders.FirstOrDefault(x => x.WorkOrderId == modelToUpdate.FinancialPostForStockTake)));
            }

            // Shows or hides the Figurator rows for the loaded type before switching to the form.
            UpdateView();
            ShowEditMode();
        }

        /// <summary>
        /// Demo preset. Like Add, this sets saveState so the save always creates a new row.
        /// </summary>
        void ShowEditForLogistik() {
            saveState = SaveState.SaveNewAddress;
            addressServer.Text = "demo-gateway.example";
            portServer.Text = "8733";
            portROServer.Text = "8099";
            suffixServer.Text = "DPServices";
            nameServer.Text = "Demoserver";
        }

        /// <summary>
        /// The exact opposite of ShowEditMode: it shows the two layouts that mode hides, and hides
        /// the two it shows.
        /// </summary>
        void ShowAllAddressesMode() {
            addServersButtonsLayout.Visibility = ViewStates.Gone;
            addServersLayout.Visibility = ViewStates.Gone;
            linearLayoutAllAddresses.Visibility = ViewStates.Visible;
            allserversLayout.Visibility = ViewStates.Visible;
        }

        void ShowEditMode() {
            addServersButtonsLayout.Visibility = ViewStates.Visible;
            addServersLayout.Visibility = ViewStates.Visible;
            linearLayoutAllAddresses.Visibility = ViewStates.Gone;
            allserversLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Up navigation acts as the back button; both paths return the base result.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item) {
            if (item.ItemId == Android.Resource.Id.Home) {
                this.OnBackPressed();
            } else {
                return base.OnOptionsItemSelected(item);
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Shows the warehouse, company and financial-post rows only for the Figurator type. A
        /// missing or unparsable selection counts as the default value 0.
        /// </summary>
        void UpdateView() {
            Enum.TryParse(serverTypeSpinner.SelectedItem?.ToString(), out ServerType serverType);

            if (serverType == ServerType.Figurator) {
                warehouseIdRow.Visibility = ViewStates.Visible;
                companyIdRow.Visibility = ViewStates.Visible;
                financialPostForStockTakeRow.Visibility = ViewStates.Visible;
            } else {
                warehouseIdRow.Visibility = ViewStates.Gone;
                companyIdRow.Visibility = ViewStates.Gone;
                financialPostForStockTakeRow.Visibility = ViewStates.Gone;
            }

        }


    }
}

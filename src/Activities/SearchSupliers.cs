/*
 * Lets the user look up a supplier and passes the chosen one to PurchaseCreateNew. OnCreate reads
 * the purchase type from the "CreateType" extra and wires the search field's editor action to
 * PeformSearchWithSearchView. It also restores the last search column into the spinner from shared
 * preferences. ErpHelper.IsFiguratorActive picks the search path: FiguratorController is awaited
 * directly, while the other path runs ApplicationController.GetSuppliers on a BackgroundWorker.
 * Both paths end the same way: one hit opens PurchaseCreateNew at once with the supplier as JSON,
 * several hits fill the list view (whose item click does the same), and no hit shows a toast.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Views;
using Android.Preferences;
using Logistik.Helpers;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Logistik.Models;
using Newtonsoft.Json;
using Logistik.Common.Helpers;
using Dpab.Figurator.Libs.Sdk.Features.Api.Exceptions;
using Dpab.Figurator.Libs.Shared.Features.Supplier.Models;


namespace Logistik.Activities
{
    [Activity(Label = "@string/SearchSupplier")]
    public class SearchSupliers : Activity
    {
        SearchView mySearchView;
        ProgressDialog progressDialog;
        Spinner spinnerSearchView;
        RelativeLayout searchViewlayout;
        Button CreatePurchaseBtn;
        EditText myEdittext;
        ListView listViewSearchSuppliers;
        /// <summary>
        /// Holds the Galbemex result list; each worker completion first replaces it with an empty
        /// list.
        /// </summary>
        List<Suppliers> suppliers;
        /// <summary>
        /// Set from the "CreateType" extra in OnCreate and sent as a string in every intent to
        /// PurchaseCreateNew. The create button overwrites it with NewPurchase_MainSupplier, so
        /// later list clicks in this activity send that type.
        /// </summary>
        Defs.PurchaseTypes purchaseType;
        /// <summary>
        /// Assigned in PopulateSpinner, which OnCreate calls, and SaveSpinnerSelection relies on it
        /// being set.
        /// </summary>
        ISharedPreferences _prefs;
        ISharedPreferencesEditor _editor;
        /// <summary>
        /// A new worker replaces this one on each Galbemex search. The DoWork handler reads this
        /// field to call CancelAsync.
        /// </summary>
        private BackgroundWorker backgroundWorkerProducts;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            SetContentView(Resource.Layout.searchSuppliersView);

            listViewSearchSuppliers = FindViewById<ListView>(Resource.Id.listViewSearchSuppliers);

            spinnerSearchView = FindViewById<Spinner>(Resource.Id.spinnerSearchSuppliersView);

            mySearchView = FindViewById<SearchView>(Resource.Id.searchSuppliersView);

            CreatePurchaseBtn = FindViewById<Button>(Resource.Id.createPurchaseNewPurchase);

            // Looks up the framework id of the SearchView's inner text field by name, so the
            // EditText can be fetched below, given an IME action and read directly by both
            // searches.
            int edit_text_id = mySearchView.Context.Resources.GetIdentifier("android:id/search_src_text", null, null);

            string PurchaseTypeSTR = Intent.GetStringExtra("CreateType");

            purchaseType = Logistik.Helpers.PurhcaseHelper.GetPurchaseType(PurchaseTypeSTR);

            var layoutParams = mySearchView.LayoutParameters;

            layoutParams.Width = ViewGroup.LayoutParams.WrapContent;
            layoutParams.Height = ViewGroup.LayoutParams.WrapContent;
            mySearchView.LayoutParameters = layoutParams;

            // Both the Figurator mode and the dispatch note type hide the create button, leaving
            // only a supplier search as the way forward.
            if (ErpHelper.IsFiguratorActive)
            {
                CreatePurchaseBtn.Visibility = ViewStates.Gone;
            }

            if (purchaseType == Defs.PurchaseTypes.DispatchNote)
            {
                CreatePurchaseBtn.Visibility = ViewStates.Gone;
            }

            myEdittext = FindViewById<EditText>(edit_text_id);
            // Makes the soft keyboard offer a search action, which the handler below treats as a
            // request to search.
            myEdittext.ImeOptions = ImeAction.Search;


            listViewSearchSuppliers.ItemClick += ListViewSearchSuppliers_ItemClick;
            // The soft keyboard's search action starts a search. A hardware Enter arrives as
            // ImeNull with a key event, and only its key-down starts one, so the matching key-up
            // does not start a second search.
            myEdittext.EditorAction += async (sender, e) =>
            {
                if (e.ActionId == ImeAction.Search)
                {
                    await PeformSearchWithSearchView(mySearchView.Query);
                }
                else if (e.ActionId == ImeAction.ImeNull)
                {
                    if (e.Event.Action.Equals(KeyEventActions.Down))
                    {
                        await PeformSearchWithSearchView(mySearchView.Query);
                    }
                }
            };

            // The column spinner becomes visible once the search icon is used.
            mySearchView.SearchClick += delegate
            {
                spinnerSearchView.Visibility = ViewStates.Visible;
            };

            // Opens the search view expanded, so the text field is ready without tapping the icon
            // first.
            mySearchView.Iconified = false;

            CreatePurchaseBtn.Click += CreatePurchaseBtn_Click;

            // Must run in OnCreate, because it sets _prefs, which SaveSpinnerSelection later uses.
            PopulateSpinner();
        }

        /// <summary>
        /// Forces a full garbage collection before the activity closes. The empty catch makes sure
        /// base.Finish still runs if the collect throws.
        /// </summary>
        public override void Finish()
        {
            try
            {
                // Korrigerar OutOfMemory Exception.
                // Orsakar en hel del korv i minnet som inte verkar städas så svinet städas efter ett tag.
                System.GC.Collect();
            }
            catch { }
            base.Finish();
        }

        private void CreatePurchaseBtn_Click(object sender, EventArgs e)
        {
            purchaseType = Defs.PurchaseTypes.NewPurchase_MainSupplier;

            var intent = new Intent(this, typeof(PurchaseCreateNew));
            intent.PutExtra("CreateType", purchaseType.ToString());
            // An empty string, not JSON, is sent as the supplier, unlike the paths that pick a
            // supplier.
            intent.PutExtra("Supplier", string.Empty);
            StartActivity(intent);
        }

        private void ListViewSearchSuppliers_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                Suppliers supplier = (listViewSearchSuppliers.Adapter as ArrayAdapter<Suppliers>).GetItem(e.Position);
                var intent = new Intent(this, typeof(PurchaseCreateNew));
                intent.PutExtra("CreateType", purchaseType.ToString());
                // The supplier is serialized with Newtonsoft in the same way as the single-hit
                // paths, so PurchaseCreateNew receives one format from every route.
                intent.PutExtra("Supplier", JsonConvert.SerializeObject(supplier));
                StartActivity(intent);

            }
            catch (Exception ex)
            {
                RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.ErrorReadingLeverantor) + " " + ex.Message, ToastLength.Short).Show(); });
            }
        }

        /// <summary>
        /// Searches the business system through Figurator when ErpHelper.IsFiguratorActive is set,
        /// otherwise through the Galbemex path. The query argument is passed along, but both paths
        /// read the text field directly instead.
        /// </summary>
        private async Task PeformSearchWithSearchView(String query)
        {
            if (ErpHelper.IsFiguratorActive)
            {
                await PeformFiguratorSearchWithSearchView(query);
            }
            else
            {
                PeformGalbemexSearchWithSearchView(query);
            }
        }

        /// <summary>
        /// Without a connection, only a toast is shown. Otherwise the method shows the progress
        /// dialog, locks the spinner and the text field, builds the query, saves the spinner choice
        /// and awaits the lookup. The finally block unlocks both controls and dismisses the dialog
        /// whether the lookup returned or threw.
        /// </summary>
        private async Task PeformFiguratorSearchWithSearchView(String query)
        {
            if (WifiHelper.VerifyConnectionState(this))
            {
                try
                {
                    RunOnUiThread(() => { StartProgressDialog(Resources.GetString(Resource.String.ReadingierLeverantor)); });

                    SearchQuerySuppliers search = new SearchQuerySuppliers();

                    String searchFieldSelected = spinnerSearchView.SelectedItem?.ToString();

                    spinnerSearchView.Enabled = false;
                    myEdittext.Enabled = false;
                    search.SearchName = myEdittext.Text;

                    // Maps the spinner text to a search column. Any other text, including a null
                    // selection, falls back to levnr; for example, an empty spinner gives a number
                    // lookup.
                    switch (searchFieldSelected)
                    {
                        case "Levnamn":
                            search.SearchField = TLevSokFalt.levnamn;
                            break;
                        case "Levnr":
                            search.SearchField = TLevSokFalt.levnr;
                            break;
                        default:
                            search.SearchField = TLevSokFalt.levnr;
                            break;
                    }
                    // Saving before the lookup keeps the chosen column even when the search fails.
                    SaveSpinnerSelection();

                    //perform the search
                    await SearchFiguratorSuppliers(search);
                }
                catch (Exception e)
                {
                    // Any exception from the lookup that is not swallowed inside it, such as a
                    // list query failure, is logged and shown in a long toast.
                    Android.Util.Log.Error("OrderEntrySearchCustomer.PerformSearch", e.Message);
                    RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.SchemavisningMisslyckades) + "\r\n" + e.Message, ToastLength.Long).Show(); });
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        DismissProgressDialog();
                        spinnerSearchView.Enabled = true;
                        myEdittext.Enabled = true;
                    });
                }
            }
            else
            {
                RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.InternetUnavailable), ToastLength.Long).Show(); });
            }
        }
        /// <summary>
        /// Prepares the query in the same way as the Figurator path, but only starts a
        /// BackgroundWorker and returns. This method's finally block therefore runs right after the
        /// worker starts, and the result is handled later in workerProducts_RunWorkerCompleted.
        /// </summary>
        private void PeformGalbemexSearchWithSearchView(String query)
        {
            if (WifiHelper.VerifyConnectionState(this))
            {
                try
                {
                    RunOnUiThread(() => { StartProgressDialog(Resources.GetString(Resource.String.ReadingierLeverantor)); });

                    SearchQuerySuppliers search = new SearchQuerySuppliers();

                    String searchFieldSelected = spinnerSearchView.SelectedItem?.ToString();

                    spinnerSearchView.Enabled = false;
                    myEdittext.Enabled = false;
                    search.SearchName = myEdittext.Text;

                    switch (searchFieldSelected)
                    {
                        case "Levnamn":
                            search.SearchField = TLevSokFalt.levnamn;
                            break;
                        case "Levnr":
                            search.SearchField = TLevSokFalt.levnr;
                            break;
                        default:
                            search.SearchField = TLevSokFalt.levnr;
                            break;
                    }
                    SaveSpinnerSelection();

                    //perform the search
                    BackgroundWorkerProducts(search);
                }
                catch (Exception e)
                {
                    Android.Util.Log.Error("OrderEntrySearchCustomer.PerformSearch", e.Message);
                    RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.SchemavisningMisslyckades) + "\r\n" + e.Message, ToastLength.Long).Show(); });
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        DismissProgressDialog();
                        spinnerSearchView.Enabled = true;
                        myEdittext.Enabled = true;
                    });
                }
            }
            else
            {
                RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.InternetUnavailable), ToastLength.Long).Show(); });
            }

        }

        /// <summary>
        /// The search column picks the call: levnr fetches one supplier by the exact text, and any
        /// other column sends the text as a free query to GetSupplierListAsync. Either result is
        /// mapped to Suppliers, using Name and SupplierId, before the count decides what happens
        /// next.
        /// </summary>
        private async Task SearchFiguratorSuppliers(SearchQuerySuppliers search)
        {
            // This local list hides the suppliers field, so this path never changes the field.
            List<DpabSupplier> suppliers = new List<DpabSupplier>();Suppliers supplier;
            if (search.SearchField == TLevSokFalt.levnr)
            {
                // A failed number lookup (an unknown number is NotFoundException) adds nothing to
                // the list, so the count stays 0 and the not-found toast is shown.
                DpabSupplier newSupplier = null;
                try
                {
                    newSupplier = await FiguratorController.GetSupplierAsync(search.SearchName);
                }
                catch (NotFoundException)
                {
                }
                // A returned supplier with an empty SupplierId is treated as not found, so it is
                // not added.
                if (newSupplier != null && !string.IsNullOrEmpty(newSupplier.SupplierId))
                    suppliers.Add(newSupplier);
            }
            else
            {
                // Exceptions from this call are not caught here. They reach the caller's catch,
                // which shows a toast.
                var numberOfSuppliers = await FiguratorController.GetSupplierListAsync(new DpabSupplierListQuery { Query = search.SearchName }, 1, 50, 0);
                suppliers.AddRange(numberOfSuppliers);
            }

            // For example, a levnr search that finds its number gives a count of 1, so the list is
            // skipped and PurchaseCreateNew opens directly.
            if (suppliers.Count == 1)
            {
                DismissProgressDialog();

                supplier = new();

                supplier = suppliers.Select(x => new Suppliers()
                {
                    SupplierName = x.Name,
                    SupplierNr = x.SupplierId
                }).FirstOrDefault();


                var intent = new Intent(this, typeof(PurchaseCreateNew));
                intent.PutExtra("CreateType", purchaseType.ToString());
                intent.PutExtra("Supplier", JsonConvert.SerializeObject(supplier));
                StartActivity(intent);
            }
            else if (suppliers.Count > 0)
            {
                DismissProgressDialog();

                // The list rows show the supplier name and SupplierId as the number.
                List<Suppliers> _suppliers = suppliers.Select(x => new Suppliers()
                {
                    SupplierName = x.Name,
                    SupplierNr = x.SupplierId
                }).ToList();

                PopulateView(_suppliers);
            }
            else
            {
                Toast.MakeText(this, "Fann ingen leverantör " + search.SearchName, ToastLength.Short).Show();
                DismissProgressDialog();
            }
        }

        /// <summary>
        /// Fills the spinner from the spinner_searchParts_column_Value array and restores the value
        /// saved under "searchSuppliers". GetPosition matches by text, so the saved string must
        /// equal an array entry. With nothing saved, the spinner keeps its first entry.
        /// </summary>
        private void PopulateSpinner()
        {

            ArrayAdapter adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.spinner_searchParts_column_Value, Resource.Layout.support_simple_spinner_dropdown_item);
            adapter.SetDropDownViewResource(Resource.Layout.support_simple_spinner_dropdown_item);
            spinnerSearchView.Adapter = adapter;

            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            string spinnerSelectedValue = _prefs.GetString("searchSuppliers", string.Empty);

            if (!string.IsNullOrEmpty(spinnerSelectedValue))
            {
                int spinnerPosition = adapter.GetPosition(spinnerSelectedValue);
                spinnerSearchView.SetSelection(spinnerPosition);
            }
        }

        /// <summary>
        /// Commit writes synchronously. A null selection is stored as null, which PopulateSpinner
        /// later treats as empty.
        /// </summary>
        private void SaveSpinnerSelection()
        {
            _editor = _prefs.Edit();
            _editor.PutString("searchSuppliers", spinnerSearchView.SelectedItem?.ToString());
            _editor.Commit();
        }

        /// <summary>
        /// Each call stores a new indeterminate dialog from ProgressDialog.Show in the field and
        /// hooks the key handler, so Back can close it.
        /// </summary>
        private void StartProgressDialog(String message)
        {
            if (progressDialog != null)
            {
                progressDialog = null;
            }

            progressDialog = new ProgressDialog(this, 1);
            progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.PleaseWait), message, true);
            progressDialog.KeyPress += new EventHandler<DialogKeyEventArgs>(progressDialog_KeyPress);
        }

        /// <summary>
        /// Posts Dismiss to the UI thread, so the worker's completion and the search paths can call
        /// it from any thread. It does nothing if no dialog has been shown yet.
        /// </summary>
        private void DismissProgressDialog()
        {
            if (progressDialog != null)
            {
                RunOnUiThread(() =>
                {
                    progressDialog.Dismiss();
                });
            }
        }

        /// <summary>
        /// Back only hides the dialog. The search keeps running and still acts on its result when
        /// it finishes.
        /// </summary>
        private void progressDialog_KeyPress(object sender, DialogKeyEventArgs e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                if (progressDialog != null)
                {
                    new Thread(() =>
                    {

                        RunOnUiThread(() =>
                        {
                            //Hide the loading box   
                            progressDialog.Dismiss();

                        });

                    }).Start();
                }

            }
        }

        /// <summary>
        /// DoWork runs on a thread-pool thread. RunWorkerCompleted is raised through the
        /// synchronization context captured here on the UI thread, which is why its handler updates
        /// views directly.
        /// </summary>
        private void BackgroundWorkerProducts(SearchQuerySuppliers search)
        {
            try
            {
                if (backgroundWorkerProducts != null)
                {
                    backgroundWorkerProducts = null;
                }
                backgroundWorkerProducts = new BackgroundWorker();
                backgroundWorkerProducts.WorkerSupportsCancellation = true;
                backgroundWorkerProducts.DoWork += BackgroundWorkerProducts_DoWork;
                backgroundWorkerProducts.RunWorkerCompleted += workerProducts_RunWorkerCompleted;
                backgroundWorkerProducts.RunWorkerAsync(search);
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("StartBackgroundWorkerEx", ex.Message);
            }
        }

        /// <summary>
        /// Copies the query, then blocks this worker thread until the async GetSuppliers finishes.
        /// A null list calls CancelAsync and leaves e.Result unset, and an exception is logged and
        /// also leaves it unset.
        /// </summary>
        private void BackgroundWorkerProducts_DoWork(System.Object? sender, DoWorkEventArgs e)
        {
            try
            {
                ApplicationController model = new ApplicationController();
                SearchQuerySuppliers search = new SearchQuerySuppliers();
                search.SearchName = ((SearchQuerySuppliers)e.Argument).SearchName;
                search.SearchField = ((SearchQuerySuppliers)e.Argument).SearchField;
                List<Suppliers> suppliers = null;

                Task.Run(async () =>
                {
                    suppliers = await model.GetSuppliers(this, search.SearchName, search.SearchField);
                }).GetAwaiter().GetResult();

                if (suppliers == null)
                {
                    backgroundWorkerProducts.CancelAsync();
                }
                else
                {
                    // Retrieve suppliers as enumerable of object
                    e.Result = new SearchQueryResults { items = suppliers.Cast<object>().ToList() };
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("BackgroundWorkerProducts exception", ex.Message);
            }
        }

        /// <summary>
        /// Branches on the number of results. Zero shows a toast with the typed text appended, one
        /// opens PurchaseCreateNew at once, and more fill the list. Every exception here is only
        /// logged.
        /// </summary>
        private void workerProducts_RunWorkerCompleted(System.Object? sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                suppliers = new List<Suppliers>();

                SearchQueryResults result = e.Result as SearchQueryResults;

                if (!e.Cancelled)
                {
                    if (result.items.Cast<Suppliers>().ToList().Count == 0)
                    {
                        Toast.MakeText(this, Resources.GetString(Resource.String.ErrorFaultReadingLeverantor) + myEdittext.Text, ToastLength.Short).Show();
                        DismissProgressDialog();
                    }
                    else if (result.items.Cast<Suppliers>().ToList().Count == 1)
                    {
                        DismissProgressDialog();
                        suppliers = result.items.Cast<Suppliers>().ToList();

                        Suppliers supplier = new Suppliers();

                        supplier = suppliers.FirstOrDefault();

                        var intent = new Intent(this, typeof(PurchaseCreateNew));


                        intent.PutExtra("CreateType", purchaseType.ToString());
                        intent.PutExtra("Supplier", JsonConvert.SerializeObject(supplier));
                        StartActivity(intent);
                    }
                    else if (result.items.Cast<Suppliers>().ToList().Count > 1)
                    {
                        DismissProgressDialog();
                        suppliers = result.items.Cast<Suppliers>().ToList();
                        PopulateView(suppliers);
                    }
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("BackgroundWorkerProductsEX", ex.Message);
            }
        }
        /// <summary>
        /// SimpleListItem1 shows each item's ToString(). The item click reads the same adapter back
        /// by position.
        /// </summary>
        private void PopulateView(List<Suppliers> suppliers)
        {
            listViewSearchSuppliers.Adapter = new ArrayAdapter<Suppliers>(this, Android.Resource.Layout.SimpleListItem1, suppliers);
        }

        /// <summary>
        /// Home acts as Back, and the item is still passed on to the base class.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return base.OnMenuItemSelected(featureId, item);
        }

    }
}

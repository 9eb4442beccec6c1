/*
 * Runs stock counting in one of two modes chosen from preferences. The user finds an article by
 * search or scan; SetProduct shows it; ReportBtn_Click either reports the count at once or queues
 * it in SQLite, and in both cases then adds it to the history list. In offline mode
 * SyncOfflineArticles fills SQLite with articles to search, and ReportOfflineBtn_Click sends the
 * queue and, when all of it succeeds, drops those articles. The static mode field is shared across
 * instances and set on every OnCreate.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Logistik.Adapters;
using Logistik.Barcode;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Logistik
{
    /// <summary>
    /// Inventory count on Galbemex. Online (pref InventoryModes 1) every count is reported at once;
    /// offline (2) the articles are fetched first, counts are queued in SQLite and the queue is
    /// reported later. Below, the history of counts.
    /// </summary>
    [Activity(Label = "@string/StockTake", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class InventoryActivity : BarcodeActivity
    {
        /// <summary>
        /// The mode in use; SQLiteController.SaveReportedProd_InventoryHistory stores it with each
        /// count.
        /// </summary>
        public static Defs.InventoryModeStates inventoryModeState;

        private readonly ApplicationController appController = new ApplicationController();
        private readonly SQLiteController sqliteController = new SQLiteController();
        private Spinner searchSpinner;
        private EditText searchTxt, quantityTxt;
        private TextView modeTxt, artNo, artName, stockPlace, alreadyTxt, syncInfoTxt;
        private Button reportBtn;
        private LinearLayout offlineButtons;
        private ListView historyList;
        /// <summary>
        /// currentProd is the article picked for counting; it is null until one is chosen and again
        /// after a successful report.
        /// </summary>
        private InventoryModel currentProd;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.InventoryActivity);

            modeTxt = FindViewById<TextView>(Resource.Id.inventoryModeTxt);
            searchSpinner = FindViewById<Spinner>(Resource.Id.inventorySearchSpinner);
            searchTxt = FindViewById<EditText>(Resource.Id.inventorySearchTxt);
            artNo = FindViewById<TextView>(Resource.Id.inventoryArtNo);
            artName = FindViewById<TextView>(Resource.Id.inventoryArtName);
            stockPlace = FindViewById<TextView>(Resource.Id.inventoryStockPlace);
            alreadyTxt = FindViewById<TextView>(Resource.Id.inventoryAlreadyTxt);
            quantityTxt = FindViewById<EditText>(Resource.Id.inventoryQty);
            reportBtn = FindViewById<Button>(Resource.Id.inventoryReportBtn);
            offlineButtons = FindViewById<LinearLayout>(Resource.Id.inventoryOfflineButtons);
            syncInfoTxt = FindViewById<TextView>(Resource.Id.inventorySyncInfoTxt);
            historyList = FindViewById<ListView>(Resource.Id.inventoryHistoryList);

            // The search button runs SearchArticlesAsync with the field chosen in the spinner;
            // null text is searched as an empty string.
            searchSpinner.SetUpArticleSearch(this, FindViewById<Button>(Resource.Id.inventorySearchBtn), searchTxt,
                () => SearchArticlesAsync(searchTxt.Text ?? string.Empty, searchSpinner.SelectedSearchField()));
            reportBtn.Click += ReportBtn_Click;
            FindViewById<Button>(Resource.Id.inventorySyncBtn).Click += (s, e) => SyncOfflineArticles();
            FindViewById<Button>(Resource.Id.inventoryReportOfflineBtn).Click += ReportOfflineBtn_Click;
            FindViewById<Button>(Resource.Id.inventoryDeleteHistoryBtn).Click += (s, e) =>
            {
                // Clears the stored count history and redraws the now empty list.
                SQLiteController.DeleteInventoryHistory();
                PopulateHistory();
            };
            // Scans are handled as searches; the handler is removed in Finish.
            OnBarcode += InventoryActivity_OnBarcode;

            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // Only a stored value of 2 selects offline mode; any other value, or no value (default
            // 1), selects normal mode.
            inventoryModeState = prefs.GetInt(Defs.SharedPrefs.InventoryModes, 1) == 2 ? Defs.InventoryModeStates.OfflineState : Defs.InventoryModeStates.NormalState;
            if (inventoryModeState == Defs.InventoryModeStates.OfflineState)
            {
                modeTxt.Text = Resources.GetString(Resource.String.btn_inventory_offline);
                ShowSyncInfo();
                // No articles fetched yet, or the last fetch is older than Defs.offlineInventoryTimeSync.
                if (sqliteController.VerifyInventoryLastOfflineSync())
                {
                    new AlertDialog.Builder(this)
                        .SetTitle(Resources.GetString(Resource.String.btn_inventory_offline))
                        .SetMessage(Resources.GetString(Resource.String.InventorySyncNeeded))
                        .SetPositiveButton(Resources.GetString(Resource.String.btn_sync_articles), (s, e) => SyncOfflineArticles())
                        .SetNegativeButton(Resources.GetString(Resource.String.Cancel), (s, e) => { })
                        .Create().Show();
                }
            }
            else
            {
                modeTxt.Text = Resources.GetString(Resource.String.btn_inventory_online);
                // The sync and queued-report buttons only apply offline and are hidden here.
                offlineButtons.Visibility = ViewStates.Gone;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The history is rebuilt on every resume, so counts made while away are shown.
            PopulateHistory();
        }

        public override void Finish()
        {
            OnBarcode -= InventoryActivity_OnBarcode;
            base.Finish();
        }

        private void PopulateHistory()
        {
            // Each row shows article number, quantity, and date and mode joined by a space.
            var items = sqliteController.GetInventoryHistory()
                .Select(q => new Tuple<string, string, string>(q.ProdNo, q.QuantityToReport, q.DateInventory + " " + q.ModeInventory))
                .ToList();
            historyList.Adapter = new InventoryAdapter(this, items);
        }

        private void ShowSyncInfo()
        {
            // The text is followed by the number of articles stored for offline use.
            syncInfoTxt.Text = Resources.GetString(Resource.String.InventorySyncedArticles) + " " + sqliteController.GetAllOfflineSavedarticles();
        }

        private async void InventoryActivity_OnBarcode(object sender, BarcodeEventArgs e)
        {
            // A scanned code is always searched as the streckkod field, whatever the spinner
            // shows.
            await SearchArticlesAsync(e.Barcode, TLogArtikelsokFalt.streckkod);
        }

        private async Task SearchArticlesAsync(string searchValue, TLogArtikelsokFalt searchField)
        {
            // Online the server is searched (stock goods only); offline the fetched articles.
            var found = inventoryModeState == Defs.InventoryModeStates.OfflineState
                ? sqliteController.GetProductsInventoryOfflineMode(searchValue, searchField)
                : await appController.GetarticleFromGalbemexInventoryModel(searchValue, this, searchField);
            this.ChooseFoundArticle(searchValue, found,
                () => new InventoryAdapter(this, found.Select(p => new Tuple<string, string, string>(p.ProdNo, p.ProdName, p.StockPlace)).ToList()), SetProduct);
        }

        private void SetProduct(InventoryModel product)
        {
            currentProd = product;
            artNo.Text = product.ProdNo;
            artName.Text = product.ProdName;
            stockPlace.Text = product.StockPlace;
            // Offline, the stored OfflineAlreadyInventoried text is shown as it is; online, it is
            // the quantity already reported and the last date in yyyy-MM-dd, e.g. "5
            // (yyyy-MM-dd)", or empty when there is no date.
            alreadyTxt.Text = inventoryModeState == Defs.InventoryModeStates.OfflineState
                ? product.OfflineAlreadyInventoried
                : product.LastInventoryDate == null ? string.Empty : product.QuantityAlreadyReported + " (" + product.LastInventoryDate.Value.ToString("yyyy-MM-dd") + ")";
            // The quantity is cleared and focused so the count can be typed straight away.
            quantityTxt.Text = string.Empty;
            quantityTxt.RequestFocus();
        }

        private async void ReportBtn_Click(object sender, EventArgs e)
        {
            if (!this.CanReport(currentProd, quantityTxt))
            {
                return;
            }

            // The quantity is stored as the text typed, already accepted by CanReport.
            currentProd.QuantityToReport = quantityTxt.Text;
            if (inventoryModeState == Defs.InventoryModeStates.OfflineState)
            {
                // If queueing fails, the method returns: no history entry is written and the form
                // keeps its values.
                if (!SQLiteController.SaveOfflineInventoriedProduct(currentProd))
                {
                    return;
                }
            }
            else
            {
                // The button is off while the report is in flight, so one count is not sent twice.
                reportBtn.Enabled = false;
                var reported = await appController.ReportProductInventoryToGalbemex(currentProd, this);
                reportBtn.Enabled = true;
                if (!reported)
                {
                    return;
                }
            }

            // History is written only after the count was queued or reported; then the form is
            // cleared for the next article.
            SQLiteController.SaveReportedProd_InventoryHistory(currentProd);
            Toast.MakeText(this, Resources.GetString(Resource.String.InventorySaved) + " " + currentProd.ProdNo, ToastLength.Short).Show();
            currentProd = null;
            artNo.Text = artName.Text = stockPlace.Text = alreadyTxt.Text = quantityTxt.Text = string.Empty;
            PopulateHistory();
        }

        /// <summary>
        /// Fetches every article for offline counting on a background worker, showing the count
        /// received so far, and stores them in SQLite.
        /// </summary>
        private void SyncOfflineArticles()
        {
            // The counter is local, so each sync starts from 0 and adds each batch, e.g. batches
            // of 500 and 300 show 500, then 800.
            int received = 0;
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            // The worker thread waits for the async fetch so its list becomes e.Result; a thrown
            // exception ends up in e.Error. The worker is passed so the fetch can report progress.
            worker.DoWork += (s, e) => e.Result = appController.GetAllProductsForOfflineInventory(worker, this).GetAwaiter().GetResult();
            worker.ProgressChanged += (s, e) =>
            {
                received += ((OnReceiveProductsEventArgs)e.UserState).NrOfarticles;
                syncInfoTxt.Text = Resources.GetString(Resource.String.InventorySyncedArticles) + " " + received;
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                // An error or a result that is not a list counts as failure, as does a failed
                // SQLite save; in every case the stored count is then shown again.
                var products = e.Error == null ? e.Result as List<InventoryOfflineModel> : null;
                if (products == null || !SQLiteController.SaveOfflineInventoryProductsSqlite(products))
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.InventorySyncFailed), ToastLength.Long).Show();
                }
                ShowSyncInfo();
            };
            worker.RunWorkerAsync();
        }

        private async void ReportOfflineBtn_Click(object sender, EventArgs e)
        {
            var failed = await InventoryOfflineController.ReportToGalbemexOfflineInventoriedProducts(this);
            // 0 means every queued count was reported; a positive number is the count that failed;
            // a negative one shows no toast and only refreshes the screen.
            if (failed == 0)
            {
                // Everything is reported: the fetched articles are dropped, so the next count
                // starts with a fresh fetch.
                SQLiteController.DeleteAllOfflineSyncedarticles();
                Toast.MakeText(this, Resources.GetString(Resource.String.InventoryOfflineReported), ToastLength.Long).Show();
            }
            else if (failed > 0)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.InventoryOfflineFailed) + " " + failed, ToastLength.Long).Show();
            }
            ShowSyncInfo();
            PopulateHistory();
        }
    }
}

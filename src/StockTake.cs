/*
 * Shows a paged list of product stock-take journals fetched from FiguratorController and opens
 * ProductJournalDetails for a tapped row. The list is filtered by the posted checkbox and
 * optionally by search text. OnResume, the fetch button, the keyboard search action, the posted
 * checkbox and the refresh menu item all go through GetProductJournals. That method fetches one
 * page, records the server's total count and hands the rows to PopulateListViewItems.
 * PopulateListViewItems creates the adapter and scroll listener on its first call; later it clears
 * and refills the adapter for page 1, or appends rows for higher pages. LoadMoreItems advances
 * pageNumber one page at a time, and isLoading keeps two page loads from overlapping.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using AndroidX.RecyclerView.Widget;
using Logistik.Barcode;
using Logistik.Models;
using static Android.Icu.Text.CaseMap;
using String = System.String;
using StringComparison = System.StringComparison;
using Logistik.Helpers;
using Logistik.Erp.Figurator.Modules.StockTake.Adapters;
using Newtonsoft.Json;
using Dpab.Figurator.Libs.Shared.Features.Api.Pagination.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Common.Models;
using Logistik.Extensions;
using Logistik.Common.Helpers;
using Logistik.Erp.Figurator;


namespace Logistik
{
    [Activity(Label = "@string/StockTake", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class StockTake : BarcodeActivity, IOnScrollListener
    {
        /// <summary>
        /// Rows mapped from the last fetched page; rebuilt on every PopulateListViewItems call and
        /// handed to the adapter when it is first created.
        /// </summary>
        List<StockTakeRecyclerViewAdapterModel> items;
        private ProgressDialog? progressDialog;
        private EditText? searchValueTxt;
        private TextView? PickCountTxt;
        private String dialogMessage = string.Empty;
        private RecyclerView? mRecyclerView;
        private RecyclerView.LayoutManager? mLayoutManager;
        private StockTakeRecyclerViewAdapter? mAdapter;
        /// <summary>
        /// Saved position for instance state; -1 means there is no position to restore.
        /// </summary>
        int lastfocusnr = -1;
        private bool _searchPosted = false;
        private string? productSearchQuery;
        private CheckBox? checkBoxPosted;
        private ImageButton? searchButton;
        private ImageButton? addJournalButton;
        private LinearLayout? searchPanel;
        /// <summary>
        /// Last page loaded. GetOrdersBtn_Click resets it to 1, LoadMoreItems increments it, and a
        /// failed scroll load steps it back one.
        /// </summary>
        int pageNumber = 1;
        /// <summary>
        /// Page size for manual fetches, scroll loading and resume, so all paths share one page
        /// size.
        /// </summary>
        int pageSize = 50; // Number of items per page
        /// <summary>
        /// Set from the server's TotalCount on each fetch. It counts all journals for the posted
        /// filter, not only the rows that match the search text.
        /// </summary>
        int totalItems; // Total number of items
        /// <summary>
        /// True while LoadMoreItems awaits a page, so a second scroll event does not request the
        /// same page again.
        /// </summary>
        bool isLoading;


        /// <summary>
        /// Wires views and handlers only; the first data load happens in OnResume, and the adapter
        /// is created by the first PopulateListViewItems call.
        /// </summary>
        protected override void OnCreate(Bundle? bundle)
        {
            try
            {
                base.OnCreate(bundle);
                RequestWindowFeature(WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.stocktake);

                ActionBar!.NavigationMode = ActionBarNavigationMode.Standard;
                ActionBar.SetHomeButtonEnabled(true);
                ActionBar.SetDisplayHomeAsUpEnabled(true);
                this.items = new List<StockTakeRecyclerViewAdapterModel>();
                mRecyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView1);
                searchValueTxt = FindViewById<EditText>(Resource.Id.SearchValueTxt);
                var GetOrdersBtn = FindViewById<Button>(Resource.Id.GetOrders);
                var NewArticleBtn = FindViewById<Button>(Resource.Id.NewArticle);
                PickCountTxt = FindViewById<TextView>(Resource.Id.PicksCount);
                checkBoxPosted = FindViewById<CheckBox>(Resource.Id.check_box_posted);
                this.searchButton = FindViewById<ImageButton>(Resource.Id.searchBtn);
                this.addJournalButton = FindViewById<ImageButton>(Resource.Id.addJournalBtn);
                this.searchPanel = FindViewById<LinearLayout>(Resource.Id.search_panel);
                // addScrollListener later replaces this layout manager with a new one.
                mLayoutManager = new LinearLayoutManager(this);                
                mRecyclerView.SetLayoutManager(mLayoutManager);

                searchValueTxt.EditorAction += SearchValueTxt_EditorAction;
                GetOrdersBtn.Click += GetOrdersBtn_Click;
                checkBoxPosted.CheckedChange += PostedCheckBox_CheckedChange;
                // Clears focus so the search field does not take focus when the screen opens.
                searchValueTxt.ClearFocus();

                addJournalButton.Visibility = ViewStates.Gone;
                searchButton.Click += SearchButton_Click;
            }
            catch (System.Exception ex)
            {
                // Any setup failure is reported as a short toast instead of crashing the activity.
                RunOnUiThread(() => Toast.MakeText(this, Resources?.GetString(Resource.String.customer) + " " + ex.Message, ToastLength.Short).Show());
            }
        }

        private async void AddJournalButton_Click(object? sender, EventArgs e)
        {
            ProductStockTakeJournal journal = new ProductStockTakeJournal();

            journal.JournalId = "";
            journal.Name = "";
            journal.Id = "";
            journal.JournalType = Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models.ProductJournalType.Transfer;
            journal.ChangeTracking = new ChangeTracking
            {
                CreatedDate = DateTime.UtcNow,
                CreatedBy = "",
                ChangedDate = DateTime.UtcNow,
                ChangedBy = ""
            };

            journal.Posted = false;
            journal.Lines = new List<ProductStockTakeJournalLine>();

            var newJournal = await FiguratorController.AddStockTakeJournalAsync(journal);
            var intent = new Intent(this, typeof(ProductJournalDetails));
            intent.PutExtra("JournalId", newJournal.JournalId);
            intent.PutExtra("ProductJournalType", "Transfer");
            StartActivity(intent);

        }

        private void SearchButton_Click(object? sender, EventArgs e)
        {
            // Toggles the panel. Any state other than Gone, including Invisible, is switched to
            // Gone.
            if (this.searchPanel!.Visibility == ViewStates.Gone)
            {
                this.searchPanel!.Visibility = ViewStates.Visible;
            }
            else
            {
                this.searchPanel!.Visibility = ViewStates.Gone;
            }
        }
       
        /// <summary>
        /// Hands the activity to the scroll listener and gives the listener and the RecyclerView
        /// the same layout manager, so the listener reads positions from the manager that actually
        /// lays out the rows.
        /// </summary>
        public void addScrollListener()
        {
            LinearLayoutManager layoutManager = new LinearLayoutManager(this);
            var scroll = new XamarinRecyclerViewOnScrollListener(layoutManager, this);
            mRecyclerView!.AddOnScrollListener(scroll);
            mRecyclerView!.SetLayoutManager(layoutManager);
        }

        /// <summary>
        /// Appends the next page of journals, using the shared pageNumber, pageSize and totalItems
        /// fields.
        /// </summary>
        public async Task LoadMoreItems()
        {
            // Ensure that there are more items to load
            if (this.mAdapter!.ItemCount < pageSize)
            {
                return; // No more items to load
            }
            // With pageSize 50 and totalItems 125, loading stops once the adapter holds 125 rows.
            // isLoading is reset only if the await completes.
            if (!isLoading && this.mAdapter!.ItemCount < totalItems)
            {
                isLoading = true;
                pageNumber++; // Move to the next page
                await GetProductJournals(pageNumber, pageSize); // Load the next set of items
                isLoading = false;
            }
        }

        /// <summary>
        /// Changing the posted filter reruns the search from page 1 so the list matches the new
        /// filter.
        /// </summary>
        private void PostedCheckBox_CheckedChange(object? sender, CompoundButton.CheckedChangeEventArgs e)
        {
            GetOrdersBtn_Click(new object(), new EventArgs());
        }

        private void SearchValueTxt_EditorAction(object? sender, TextView.EditorActionEventArgs e)
        {
            // Check whether the Search key or the Enter key on the keyboard was pressed 
            if (e.ActionId == ImeAction.Search || (e.ActionId == ImeAction.ImeNull && e.Event.Action.Equals(KeyEventActions.Down)))
            {
                // Reuses the fetch button handler, so a keyboard search also restarts at page 1.
                GetOrdersBtn_Click(new object(), new EventArgs());
            }
        }

        /// <summary>
        /// Runs a fresh search from page 1 with pageSize items per page.
        /// </summary>
        private async void GetOrdersBtn_Click(object? sender, EventArgs e)
        {
            // Resetting the field makes the next LoadMoreItems ask for page 2.
            pageNumber = 1;
            await GetProductJournals(1, this.pageSize);
        }

        /// <summary>
        /// The parameters shadow the fields of the same names, so the field pageNumber changes here
        /// only in the catch block.
        /// </summary>
        private async Task GetProductJournals(int pageNumber = 1, int pageSize = 50)
        {
            // Times the whole call, including the progress dialog and list update; the result is
            // written to the console in finally.
            var stopwatchLine = System.Diagnostics.Stopwatch.StartNew();

            try
            {

                // Without a connection it shows a toast and returns; finally still runs and
                // dismisses any dialog.
                var state = WifiHelper.VerifyConnectionState(this);
                if (state)
                {
                    // Stored in a field so the UI-thread lambda below can read it.
                    this.dialogMessage = this.Resources?.GetString(Resource.String.loadingitemdata) ?? "";

                    this.RunOnUiThread(() =>
                    {
                        ShowProgressDialog(this.Resources?.GetString(Resource.String.WarningWindowTitle) ?? "", dialogMessage);
                    });

                    // The checkbox state chooses between posted and unposted journals on the
                    // server side; paging is also done by the server.
                    PaginatedResponse<ProductStockTakeJournalListItem> transferProducts = await FiguratorController.GetStockTakeProductJournalsAsync((bool)this.checkBoxPosted?.Checked!, pageNumber, pageSize)!;

                    this.totalItems = transferProducts.Meta!.TotalCount;
                    // The search text filters only the rows of the fetched page, not the whole
                    // journal set.
                    if (searchValueTxt!.Text != "")
                    {
                        // Matches the text anywhere in Name or JournalId, ignoring case under the
                        // current culture; for example "ab" matches the name "Lab 3".
                        PopulateListViewItems(transferProducts.Data!.Where(x => x.Name!.Contains(searchValueTxt!.Text!, StringComparison.CurrentCultureIgnoreCase) || x.JournalId!.Contains(searchValueTxt!.Text!, StringComparison.CurrentCultureIgnoreCase)), pageNumber);
                    }
                    else
                    {
                        PopulateListViewItems(transferProducts.Data, pageNumber);

                    }
                }
                else
                {
                    RunOnUiThread(() => Toast.MakeText(this, Resources?.GetString(Resource.String.MsgNoInternetConnectionAvailable), ToastLength.Short).Show());
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GettingOrders", ex.Message);
                // Only a scroll load rolls back. If loading page 3 fails, the field returns to 2,
                // so the next LoadMoreItems requests page 3 again.
                if (isLoading)
                {
                    this.pageNumber = pageNumber - 1;
                }
            }
            finally
            {
                // Always runs on the UI thread, whether the fetch succeeded, failed or found no
                // connection.
                RunOnUiThread(() => progressDialog?.Dismiss());
                Console.WriteLine(string.Format("Closing SearchOrdersAsyncTask took: {0}", stopwatchLine.ElapsedMilliseconds));
                stopwatchLine.Stop();
            }

        }

        public override bool OnCreateOptionsMenu(IMenu? menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater!.Inflate(Resource.Menu.menu_overview, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);
            var id = item.ItemId;

            switch (id)
            {
                case Resource.Id.menu_ERP_Controler:
                    Intent MainActivity = new Intent(this, typeof(MainActivity));
                    StartActivity(MainActivity);
                    break;
                case Resource.Id.menu_UserSetings:
                    Intent UserSettings = new Intent(this, typeof(UserSettings));
                    StartActivity(UserSettings);
                    break;
                // Drops the stored dialog reference, then starts a fresh search from page 1.
                case Resource.Id.menu_refresh:

                    if (progressDialog != null)
                    {
                        progressDialog = null;
                    }

                    GetOrdersBtn_Click(new object(), new EventArgs());
                    break;
                // The action bar's Up arrow behaves like the back button.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }

            return true;
        }

        /// <summary>
        /// Maps fetched journals to adapter rows and updates the count label; pageNumber decides
        /// whether existing rows are replaced or extended.
        /// </summary>
        private void PopulateListViewItems(IEnumerable<ProductStockTakeJournalListItem>? lines, int pageNumber)
        {

            try
            {

                // A missing Data list is treated as an empty page.
                if (lines == null)
                {
                    lines = new List<ProductStockTakeJournalListItem>();
                }

                this.items = new List<StockTakeRecyclerViewAdapterModel>();
                if (!lines.Any())
                {
                    RunOnUiThread(() => Toast.MakeText(this, Resources?.GetString(Resource.String.no_articles_on_page), ToastLength.Short).Show());
                }
                this.items = lines.Select(line => new StockTakeRecyclerViewAdapterModel
                {
                    JournalId = line.JournalId,
                    Name = line.Name,
                    Posted = line.Posted,
                    ChangedDate = line.ChangeTracking!.ChangedDate
                }).ToList();

                // On the first call the adapter is created on the UI thread, then set on the
                // RecyclerView. RunOnUiThread runs its action immediately when already on the UI
                // thread, and the next lines rely on mAdapter being set by then.
                if (this.mAdapter == null)
                {
                    RunOnUiThread(() => mAdapter = new StockTakeRecyclerViewAdapter(this.items));
                    mRecyclerView!.SetAdapter(mAdapter);
                    mAdapter.ItemClick += OnItemClick;
                    // The scroll listener is added only once, together with the adapter.
                    addScrollListener();
                }
                else
                {
                    // Update the adapter on the UI thread
                    RunOnUiThread(() =>
                    {
                        // Page 1 means a fresh search or a resume reload, so the old rows are
                        // removed before the new ones are added; higher pages are appended.
                        if (pageNumber == 1)
                        {
                            this.mAdapter!.DataSource!.Clear();
                        }

                        foreach (var item in this.items)
                        {
                            this.mAdapter!.add(item);
                        }
                    });
                }
                if (!lines.Any())
                {
                    PickCountTxt!.Text = Resources?.GetString(Resource.String.no_articles) ?? "";
                }
                else
                {
                    // The label shows the number of rows in this call. For example, after
                    // appending a 50-row page 2, it reads 50 even though the adapter holds 100
                    // rows.
                    PickCountTxt!.Text = $"{Resources?.GetString(Resource.String.TotalCountTxt)}{lines.Count()}";
                }


            }
            catch (Exception e)
            {
                RunOnUiThread(() => Toast.MakeText(this, Resources?.GetString(Resource.String.errorPopulatingOrders) + " " + e.Message, ToastLength.Short).Show());
                // Rethrown after the toast; the catch in GetProductJournals logs it.
                throw;
            }
        }

        public void HideKeyboard(View pview)
        {
            pview.ClearFocus();
            var inputMethodManager = (InputMethodManager)GetSystemService(Activity.InputMethodService)!;
            // ImplicitOnly hides the keyboard only if it was not opened explicitly by the user.
            inputMethodManager.HideSoftInputFromWindow(pview.WindowToken, HideSoftInputFlags.ImplicitOnly);
        }

        /// <summary>
        /// e is the tapped adapter position, used as an index into the adapter's current rows.
        /// </summary>
        private void OnItemClick(object? sender, int e)
        {
            var intent = new Intent(this, typeof(ProductJournalDetails));
            var journal = this.mAdapter!.DataSource![e];
            intent.PutExtra("JournalId", journal.JournalId);
            intent.PutExtra("ProductJournalType", "StockTake");
            StartActivity(intent);
        }

        private void ShowProgressDialog(string title, string message)
        {
            if (this.progressDialog != null)
            {
                this.progressDialog = null;
            }

            // The final true makes the dialog indeterminate, since the fetch reports no progress.
            this.progressDialog = ProgressDialog.Show(this, title, message, true);
        }

        private void DismissProgressDialog()
        {
            try
            {
                if (this.progressDialog != null && this.progressDialog.IsShowing)
                {
                    // Waits 3 seconds on a background task before dismissing on the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        System.Threading.Thread.Sleep(3000);
                        RunOnUiThread(() => this.progressDialog.Dismiss());
                    });
                }
            }
            catch (Exception e)
            {
                RunOnUiThread(() => Toast.MakeText(this, Resources?.GetString(Resource.String.MsgWaitWinError) + " " + e.Message, ToastLength.Long).Show());
            }
        }

        /// <summary>
        /// Every resume reloads all pages up to the current pageNumber as one first page, which
        /// replaces the rows already shown.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            // For example, after scrolling to pageNumber 3 it requests page 1 with size 150. The
            // field stays 3, so the next LoadMoreItems asks for page 4 with size 50.
            await GetProductJournals(1, this.pageNumber * this.pageSize); // Load first page initially
        }

        protected override void OnPause()
        {
            // Schedules the dialog to close after its 3-second delay.
            this.RunOnUiThread(DismissProgressDialog);
            base.OnPause();
        }

        public override void Finish()
        {
            // Forces a garbage collection before the activity finishes.
            GC.Collect();
            base.Finish();
        }

        protected override void OnSaveInstanceState(Bundle? outState)
        {
            base.OnSaveInstanceState(outState);
            base.OnSaveInstanceState(outState);
            // Saved as a string, so OnRestoreInstanceState parses it back with Convert.ToInt32.
            outState!.PutString("LastPosition", this.lastfocusnr.ToString());
        }

        protected override void OnRestoreInstanceState(Bundle? savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            this.lastfocusnr = Convert.ToInt32(savedInstanceState!.GetString("LastPosition"));
            // Scrolls only when a position was saved and an adapter exists to scroll in.
            if (lastfocusnr != -1)
            {
                if (this.mAdapter != null)
                {
                    this.mRecyclerView!.SmoothScrollToPosition(this.lastfocusnr);
                }
            }
        }
    }
}

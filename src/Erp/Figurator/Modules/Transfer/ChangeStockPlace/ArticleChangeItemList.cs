/*
 * Shows transfer journals a page at a time and lets the user create a journal or open an existing
 * one. OnCreate wires the views and the scroll listener. OnResume, the posted checkbox and the
 * refresh menu each reload from page 1. LoadMoreItems adds later pages. GetTransferJournals is the
 * one loader: it builds the adapter on the first call, replaces its rows for page 1 and appends
 * rows for later pages. A new journal comes back through OnActivityResult and opens at once, just
 * like a tapped row.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Logistik.Helpers;
using Logistik.Erp.Figurator.Modules.StockTake.Adapters;
using Newtonsoft.Json;

namespace Logistik.Erp.Figurator.Modules.Transfer.ChangeStockPlace
{
    /// <summary>
    /// Figurator "place article": a paged list of transfer journals. "New" creates a journal and
    /// opens it; tapping a journal opens its lines.
    /// </summary>
    [Activity(Label = "@string/TransferJournals")]
    public class ArticleChangeItemList : Activity, IOnScrollListener
    {
        private RecyclerView mRecyclerView;
        private StockTakeRecyclerViewAdapter mAdapter;
        private CheckBox checkBoxPosted;
        private TextView PickCountTxt;
        /// <summary>
        /// pageNumber is the last page requested; every reload sets it back to 1 before asking for
        /// page 1, so the next LoadMoreItems asks for page 2.
        /// </summary>
        int pageNumber = 1;
        int pageSize = 10;
        /// <summary>
        /// TotalCount as reported by the last response; LoadMoreItems compares the adapter's item
        /// count against it.
        /// </summary>
        int totalItems;
        /// <summary>
        /// Set while a later page is loading, so a second scroll event during that load does not
        /// request the same page twice.
        /// </summary>
        bool isLoading;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.stocktake);

            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            mRecyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView1);
            checkBoxPosted = FindViewById<CheckBox>(Resource.Id.check_box_posted);
            PickCountTxt = FindViewById<TextView>(Resource.Id.PicksCount);
            // The search panel and its button in the shared stocktake layout are hidden, because
            // this list has no search.
            FindViewById<LinearLayout>(Resource.Id.search_panel).Visibility = ViewStates.Gone;
            FindViewById<ImageButton>(Resource.Id.searchBtn).Visibility = ViewStates.Gone;
            FindViewById<ImageButton>(Resource.Id.addJournalBtn).Click += AddJournalButton_Click;
            // Switching between posted and unposted journals restarts the list at page 1, so rows
            // from the other filter are replaced, not appended to.
            checkBoxPosted.CheckedChange += async (s, e) => { pageNumber = 1; await GetTransferJournals(1, pageSize); };

            var layoutManager = new LinearLayoutManager(this);
            mRecyclerView.SetLayoutManager(layoutManager);
            // The activity is handed to the listener as its IOnScrollListener, and its
            // LoadMoreItems fetches the next page.
            mRecyclerView.AddOnScrollListener(new XamarinRecyclerViewOnScrollListener(layoutManager, this));
        }

        protected override async void OnResume()
        {
            base.OnResume();
            pageNumber = 1;
            // Reloading on every resume also shows a journal that was created or changed in an
            // activity opened from here.
            await GetTransferJournals(1, pageSize);
        }

        public async Task LoadMoreItems()
        {
            // Nothing is requested before the first load has built the adapter, or once the
            // adapter holds TotalCount items; e.g. with TotalCount 25 and 10 rows shown, page 2 is
            // requested.
            if (!isLoading && mAdapter != null && mAdapter.ItemCount < totalItems)
            {
                isLoading = true;
                pageNumber++;
                await GetTransferJournals(pageNumber, pageSize);
                // GetTransferJournals catches its own exceptions, so this line runs even after a
                // failed load.
                isLoading = false;
            }
        }

        private async Task GetTransferJournals(int page, int size)
        {
            try
            {
                // The posted filter is read from the checkbox at call time, so every page of one
                // listing uses the same filter only while the checkbox is left alone.
                var journals = await FiguratorController.GetProductTransferJournalsAsync(new ProductJournalListQuery { Posted = checkBoxPosted.Checked }, page, size);
                totalItems = journals.Meta.TotalCount;
                var items = journals.Data.Select(x => new StockTakeRecyclerViewAdapterModel
                {
                    JournalId = x.JournalId,
                    Name = x.Name,
                    Posted = x.Posted,
                    ChangedDate = x.ChangeTracking?.ChangedDate ?? DateTime.MinValue
                }).ToList();

                if (mAdapter == null)
                {
                    // The first successful load creates the adapter and hooks the click handler
                    // once; later loads only change its data.
                    mAdapter = new StockTakeRecyclerViewAdapter(items);
                    mAdapter.ItemClick += OnItemClick;
                    mRecyclerView.SetAdapter(mAdapter);
                }
                else if (page == 1)
                {
                    mAdapter.DataSource = items;
                }
                else
                {
                    // Pages after the first are appended one item at a time through the adapter's
                    // add.
                    items.ForEach(mAdapter.add);
                }
                // The label is the TotalCountTxt resource followed directly by the total, e.g. the
                // text then 25.
                PickCountTxt.Text = $"{Resources.GetString(Resource.String.TotalCountTxt)}{totalItems}";
            }
            catch (Exception ex)
            {
                // Any failure, whether network or parsing, is shown as a short toast, and the list
                // keeps its current rows.
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
            }
        }

        private void AddJournalButton_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(CreateJournalActivity));
            intent.PutExtra("ProductJournalType", "Transfer");
            // Request code 1, although OnActivityResult does not check the request code.
            StartActivityForResult(intent, 1);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only an OK result whose "model" extra names ProductTransferJournal is handled; a
            // cancelled or other result does nothing.
            if (resultCode == Result.Ok && data?.GetStringExtra("model") == nameof(ProductTransferJournal))
            {
                // The created journal arrives as JSON in "modelData", and only its JournalId is
                // used.
                var journal = JsonConvert.DeserializeObject<ProductTransferJournal>(data.GetStringExtra("modelData"));
                OpenJournal(journal.JournalId);
            }
        }

        private void OnItemClick(object sender, int e)
        {
            // The click gives a position, which indexes the adapter's current DataSource.
            OpenJournal(mAdapter.DataSource[e].JournalId);
        }

        private void OpenJournal(string journalId)
        {
            var intent = new Intent(this, typeof(ProductJournalDetails));
            intent.PutExtra("JournalId", journalId);
            intent.PutExtra("ProductJournalType", "Transfer");
            StartActivity(intent);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.menu_overview, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.menu_ERP_Controler:
                    StartActivity(new Intent(this, typeof(MainActivity)));
                    break;
                case Resource.Id.menu_UserSetings:
                    StartActivity(new Intent(this, typeof(UserSettings)));
                    break;
                case Resource.Id.menu_refresh:
                    pageNumber = 1;
                    // The task is discarded because GetTransferJournals reports its own errors by
                    // toast.
                    _ = GetTransferJournals(1, pageSize);
                    break;
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }
            // Returns true for every item, including ones not handled in the switch.
            return true;
        }
    }
}

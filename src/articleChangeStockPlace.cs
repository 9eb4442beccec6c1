/*
 * Two paths start a search. The search button first stores the chosen search field in preferences.
 * A scan is turned into a query through BarcodeHelper. Both paths end in SearchArticles, which
 * replaces the products list and rebuilds the list adapter on the UI thread. Tapping a row, or a
 * search with exactly one hit, opens StockPlaceDialog for that product and passes it PopulateList.
 * While that dialog is showing, scans fill its fields and start no search.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Logistik.Adapters;
using Logistik.Barcode;
using Logistik.Helpers;
using Logistik.Models;
using Logistik.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Logistik
{
    /// <summary>
    /// "Placera artikel" (Galbemex): find an article by number, name or barcode, or scan it, and
    /// change its barcode and stock place in the StockPlaceDialog. A scan while the dialog is open
    /// fills the focused field of the dialog.
    /// </summary>
    [Activity(Label = "@string/mnu_change_stockplace", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class articleChangeStockPlace : BarcodeActivity
    {
        private Spinner searchField;
        private EditText searchText;
        private ListView articleList;
        private StockPlaceDialog stockPlaceDialog;
        private List<ProductInfoModel> products = new List<ProductInfoModel>();
        private ISharedPreferences _prefs;
        ArticleService _articleService;

        public articleChangeStockPlace()
        {
            // Taken from ServiceLocator when the activity is constructed, before OnCreate runs.
            _articleService = ServiceLocator.GetService<ArticleService>();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.articleChangeStockPlace);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            searchField = FindViewById<Spinner>(Resource.Id.changeStockPlaceSearchField);
            searchText = FindViewById<EditText>(Resource.Id.changeStockPlaceSearchText);
            articleList = FindViewById<ListView>(Resource.Id.changeStockPlaceArticles);

            var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.Spinner_Item_Array, Resource.Layout.SpinnerLayout);
            adapter.SetDropDownViewResource(Resource.Layout.SpinnerDialogLayout);
            searchField.Adapter = adapter;
            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // Restores the search field used last. GetPosition gives -1 for a stored string that
            // is not in the adapter.
            searchField.SetSelection(adapter.GetPosition(_prefs.GetString("searcharticleStockPlace", string.Empty)));

            FindViewById<Button>(Resource.Id.changeStockPlaceSearchBtn).Click += async (s, e) => await SearchBySpinner();
            // The row index is used directly on products. This works because PopulateList builds
            // the rows from products in the same order.
            articleList.ItemClick += (s, e) => ShowChangeStockPlaceDialog(products[e.Position]);
            OnBarcode += ArticleChangeStockPlace_OnBarcode;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home goes through the same path as Back. True is returned for every item, so no menu
            // item reaches the base class.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return true;
        }

        private async Task SearchBySpinner()
        {
            var editor = _prefs.Edit();
            // Stored before the search runs, so the next OnCreate restores it even if the search
            // fails.
            editor.PutString("searcharticleStockPlace", searchField.SelectedItem?.ToString());
            editor.Commit();

            await SearchArticles(searchText.Text, searchField.SelectedSearchField());
        }

        /// <summary>
        /// Lists the hits; a single hit opens the dialog at once.
        /// </summary>
        private async Task SearchArticles(string value, TLogArtikelsokFalt field)
        {
            try
            {
                // A null search text is sent as an empty string.
                var found = await _articleService.GetArticleFromProductInfoModel(value ?? string.Empty, this, field);
                // The list and the adapter change together on the UI thread, which keeps
                // item-click indices in step with the rows shown.
                RunOnUiThread(() =>
                {
                    products = found;
                    PopulateList();
                    // With no hits the list is still rebuilt, so it shows empty, and the toast
                    // names the searched value.
                    if (products.Count == 0)
                    {
                        Toast.MakeText(this, Resources.GetString(Resource.String.ID_NO_SUCH_ARTICLE) + " " + value, ToastLength.Short).Show();
                    }
                    else if (products.Count == 1)
                    {
                        ShowChangeStockPlaceDialog(products[0]);
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception from the service becomes a short toast with its message. The
                // previous products and list stay as they were.
                RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.ID_ERRROR_SEARCH) + ": " + ex.Message, ToastLength.Short).Show(); });
            }
        }

        private async void ArticleChangeStockPlace_OnBarcode(object sender, BarcodeEventArgs e)
        {
            // Checked before any parsing, so a scan made while editing never replaces the search
            // results.
            if (stockPlaceDialog != null && stockPlaceDialog.IsShowing)
            {
                RunOnUiThread(() => PopulateDialogFromBarcode(e));
                return;
            }

            // A GS1 symbology whose data passes the AI parser is searched by the parsed AIs. Any
            // other code, including a GS1 code that fails the parse, goes through the
            // simple-barcode query.
            var search = Defs.GS1_Symbology.Contains(e.Symbology) && BarcodeHelper.AiParserVerifyBarcode(e, out var ai)
                ? BarcodeHelper.GS1_Read_Create_SearchQuery(e, ai, Defs.Activity_Request_ScannerBuffer_Settings.Logistik)
                : BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            await SearchArticles(search.SearchName, search.SearchField);
        }

        /// <summary>
        /// A scan goes into the focused dialog field; after the barcode the stock place is next.
        /// </summary>
        private void PopulateDialogFromBarcode(BarcodeEventArgs e)
        {
            // If the stock place field has focus, the scan replaces its text. Otherwise the scan
            // becomes the barcode and focus moves on, so the next scan fills the stock place.
            if (stockPlaceDialog.StockplaceTxt.HasFocus)
            {
                stockPlaceDialog.StockplaceTxt.Text = e.Barcode;
            }
            else
            {
                stockPlaceDialog.BarcodeTxt.Text = e.Barcode;
                stockPlaceDialog.StockplaceTxt.RequestFocus();
            }
        }

        private void ShowChangeStockPlaceDialog(ProductInfoModel product)
        {
            // The dialog is kept so OnBarcode can tell whether it is showing. PopulateList is
            // passed so the dialog can refresh the list.
            stockPlaceDialog = StockPlaceDialog.Show(this, product, _articleService, PopulateList);
        }

        private void PopulateList()
        {
            // Each row shows product number, name and stock place, in the order of products.
            articleList.Adapter = new InventoryAdapter(this, products.Select(p => new Tuple<string, string, string>(p.ProdNo, p.ProdName, p.StockPlace)).ToList());
        }
    }
}

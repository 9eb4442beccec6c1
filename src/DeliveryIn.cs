/*
 * Manual delivery-in screen. A search (spinner field and text) or a barcode scan runs
 * SearchArticlesAsync, which asks ArticleService and passes the chosen hit to SetProduct;
 * currentProd then holds the article to report. ReportBtn_Click builds a ProductDeliveryModel and
 * sends it through DeliveryInService. Only after an OK answer does it write local history, save
 * the remembered fields to shared preferences and clear the form. Which of project, profit centre,
 * comment and account are remembered is read from preferences once, in OnCreate.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Logistik.Barcode;
using Logistik.Controllers;
using Logistik.Feature.DeliverIn;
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
    /// Manual delivery in: an article is searched or scanned, then quantity, price (unit in-price,
    /// or with shipping price per TManualDeliveryInPriceMode), project, profit centre, account and
    /// comment are entered and reported; below, the history of reported deliveries in.
    /// </summary>
    [Activity(Label = "@string/ManualIn", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DeliveryIn : BarcodeActivity
    {
        private readonly ArticleService _articleService;
        private readonly DeliveryInService _deliveryInService = new DeliveryInService();
        private Spinner searchSpinner;
        private EditText searchTxt, quantityTxt, priceTxt, shippingPriceTxt, projectTxt, profitCentreTxt, accountTxt, commentTxt;
        private TextView artNo, artName, artUnit;
        private RadioButton totalPriceRadio;
        private TableRow shippingPriceRow;
        private ListView historyList;
        private Button reportBtn;
        /// <summary>
        /// Null until an article is chosen, and null again after a successful report; CanReport is
        /// given it before each report.
        /// </summary>
        private ProductInfoModel currentProd;
        private ISharedPreferences _prefs;
        private bool _rememberProject, _rememberProfitCentre, _rememberComments, _rememberAccount;

        public DeliveryIn()
        {
            _articleService = ServiceLocator.GetService<ArticleService>();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.DeliveryIn);

            searchSpinner = FindViewById<Spinner>(Resource.Id.deliveryInSearchSpinner);
            searchTxt = FindViewById<EditText>(Resource.Id.deliveryInSearchTxt);
            artNo = FindViewById<TextView>(Resource.Id.deliveryInArtNo);
            artName = FindViewById<TextView>(Resource.Id.deliveryInArtName);
            artUnit = FindViewById<TextView>(Resource.Id.deliveryInUnit);
            quantityTxt = FindViewById<EditText>(Resource.Id.deliveryInQty);
            priceTxt = FindViewById<EditText>(Resource.Id.deliveryInPrice);
            shippingPriceTxt = FindViewById<EditText>(Resource.Id.deliveryInShippingPrice);
            shippingPriceRow = FindViewById<TableRow>(Resource.Id.deliveryInShippingPriceRow);
            totalPriceRadio = FindViewById<RadioButton>(Resource.Id.deliveryInTotalPriceRadio);
            projectTxt = FindViewById<EditText>(Resource.Id.deliveryInProject);
            profitCentreTxt = FindViewById<EditText>(Resource.Id.deliveryInProfitCentre);
            accountTxt = FindViewById<EditText>(Resource.Id.deliveryInAccount);
            commentTxt = FindViewById<EditText>(Resource.Id.deliveryInComment);
            historyList = FindViewById<ListView>(Resource.Id.deliveryInHistoryList);
            reportBtn = FindViewById<Button>(Resource.Id.deliveryInReportBtn);

            // The search button or field runs a search on the spinner's selected field; a null
            // text is searched as empty.
            searchSpinner.SetUpArticleSearch(this, FindViewById<Button>(Resource.Id.deliveryInSearchBtn), searchTxt,
                () => SearchArticlesAsync(searchTxt.Text ?? string.Empty, searchSpinner.SelectedSearchField()));
            FindViewById<Button>(Resource.Id.deliveryInDeleteHistoryBtn).Click += (s, e) =>
            {
                // Deletes the whole local delivery-in history, then redraws the list.
                SQLiteController.DeleteDeliveryInHistory();
                PopulateHistory();
            };
            // Shipping price is only entered when the total (in-price and shipping) is used.
            totalPriceRadio.CheckedChange += (s, e) => shippingPriceRow.Visibility = e.IsChecked ? ViewStates.Visible : ViewStates.Gone;
            // Also set once at start, since CheckedChange fires only on later changes.
            shippingPriceRow.Visibility = totalPriceRadio.Checked ? ViewStates.Visible : ViewStates.Gone;
            reportBtn.Click += ReportBtn_Click;
            // Removed again in Finish.
            OnBarcode += DeliveryIn_OnBarcode;

            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // Defaults: project and profit centre are remembered unless turned off; comment and
            // account are not remembered unless turned on.
            _rememberProject = _prefs.GetBoolean(Defs.SharedPrefs.ManInRememberProjects, true);
            _rememberProfitCentre = _prefs.GetBoolean(Defs.SharedPrefs.ManInRememberProfitCentres, true);
            _rememberComments = _prefs.GetBoolean(Defs.SharedPrefs.ManInRememberComments, false);
            _rememberAccount = _prefs.GetBoolean(Defs.SharedPrefs.ManInRememberAccount, false);
            PopulateRememberedValues();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The history is reloaded on every resume, not only on create.
            PopulateHistory();
        }

        public override void Finish()
        {
            OnBarcode -= DeliveryIn_OnBarcode;
            base.Finish();
        }

        private void PopulateRememberedValues()
        {
            // Only remembered fields are filled; the others keep their current text.
            if (_rememberProject)
                projectTxt.Text = _prefs.GetString(Defs.SharedPrefs.ManInLastProjectCode, string.Empty);
            if (_rememberProfitCentre)
                profitCentreTxt.Text = _prefs.GetString(Defs.SharedPrefs.ManInLastProfitCentreCode, string.Empty);
            if (_rememberComments)
                commentTxt.Text = _prefs.GetString(Defs.SharedPrefs.ManInLastComment, string.Empty);
            if (_rememberAccount)
                accountTxt.Text = _prefs.GetString(Defs.SharedPrefs.ManInLastAccountCode, string.Empty);
        }

        private void StoreValuesTilNextTime()
        {
            var editor = _prefs.Edit();
            if (_rememberProject)
                editor.PutString(Defs.SharedPrefs.ManInLastProjectCode, projectTxt.Text ?? string.Empty);
            if (_rememberProfitCentre)
                editor.PutString(Defs.SharedPrefs.ManInLastProfitCentreCode, profitCentreTxt.Text ?? string.Empty);
            if (_rememberComments)
                editor.PutString(Defs.SharedPrefs.ManInLastComment, commentTxt.Text ?? string.Empty);
            if (_rememberAccount)
                editor.PutString(Defs.SharedPrefs.ManInLastAccountCode, accountTxt.Text ?? string.Empty);
            // Commit writes the values at once, before the fields are cleared in ReportBtn_Click.
            editor.Commit();
        }

        private void PopulateHistory()
        {
            // The history comes from local SQLite, not from the server.
            historyList.ShowDeliveryHistory(this, new SQLiteController().GetDeliveryInHistory());
        }

        private async void DeliveryIn_OnBarcode(object sender, BarcodeEventArgs e)
        {
            // A scan always searches the barcode field, whatever the spinner shows.
            await SearchArticlesAsync(e.Barcode, TLogArtikelsokFalt.streckkod);
        }

        private async Task SearchArticlesAsync(string searchValue, TLogArtikelsokFalt searchField)
        {
            try
            {
                var found = await _articleService.GetArticleFromProductInfoModel(searchValue, this, searchField);
                // ChooseFoundArticle gets the hits, a factory for a picker adapter that lists
                // "number  name", and SetProduct to run on the chosen product.
                this.ChooseFoundArticle(searchValue, found,
                    () => new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, found.Select(p => p.ProdNo + "  " + p.ProdName).ToList()), SetProduct);
            }
            catch (Exception ex)
            {
                // Server error states thrown by ArticleService end here as a toast with their
                // message.
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        private void SetProduct(ProductInfoModel product)
        {
            currentProd = product;
            artNo.Text = product.ProdNo;
            artName.Text = product.ProdName;
            artUnit.Text = product.Unit;
            // Focus moves to quantity, the next value to enter.
            quantityTxt.RequestFocus();
        }

        private async void ReportBtn_Click(object sender, EventArgs e)
        {
            if (!this.CanReport(currentProd, quantityTxt))
            {
                return;
            }

            // The shipping price is used only in UseTotal mode; otherwise 0 is sent, whatever the
            // field holds.
            var priceMode = totalPriceRadio.Checked ? TManualDeliveryInPriceMode.UseTotal : TManualDeliveryInPriceMode.UseInPriceOnly;
            // DateDelivery is today's local date; quantity and prices are parsed by
            // ConvertToDouble.
            var productToReport = new ProductDeliveryModel
            {
                ProdNo = currentProd.ProdNo,
                ProdName = currentProd.ProdName,
                Unit = currentProd.Unit,
                DateDelivery = DateTime.Now.ToString("yyyy-MM-dd"),
                Quantity = quantityTxt.Text.ConvertToDouble(),
                Price = priceTxt.Text.ConvertToDouble(),
                ShippingPrice = priceMode == TManualDeliveryInPriceMode.UseTotal ? shippingPriceTxt.Text.ConvertToDouble() : 0,
                Project = projectTxt.Text,
                Resenh = profitCentreTxt.Text,
                Account = accountTxt.Text,
                Comment = commentTxt.Text,
                DeliveryIn = true
            };

            try
            {
                // The button is disabled during the call so the same delivery is not sent twice;
                // finally re-enables it on every path, including the early return.
                reportBtn.Enabled = false;
                var response = await _deliveryInService.Report(productToReport);
                // On a null or non-OK answer the form is left as it is, so the same entry can be
                // sent again.
                if (response == null || response.State != (int)ResponseOK.OK)
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.ErrorDeliveryIn) + "\r\n" + response?.ErrorMessage, ToastLength.Long).Show();
                    return;
                }

                // The delivery is written to local history only after the server has accepted it.
                SQLiteController.ReportDeliveryInSQLite(productToReport);
                // Must run before the fields are cleared below, otherwise empty values would be
                // stored.
                StoreValuesTilNextTime();
                // Fields not remembered are cleared; remembered ones show what was just stored.
                projectTxt.Text = profitCentreTxt.Text = accountTxt.Text = commentTxt.Text = string.Empty;
                PopulateRememberedValues();
                Toast.MakeText(this, Resources.GetString(Resource.String.SuccessfulReportedIn), ToastLength.Long).Show();
                currentProd = null;
                artNo.Text = artName.Text = artUnit.Text = string.Empty;
                quantityTxt.Text = priceTxt.Text = shippingPriceTxt.Text = string.Empty;
                PopulateHistory();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.ErrorDeliveryIn) + "\r\n" + ex.Message, ToastLength.Long).Show();
            }
            finally
            {
                reportBtn.Enabled = true;
            }
        }
    }
}

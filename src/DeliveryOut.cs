/*
 * Lets the user find an article by typed text or by a scanned barcode, then opens
 * DeliveryOutProduct with the matches, and lists the local history of reported deliveries out
 * below. Both paths build a SearchQueryProducts and meet in SearchArticlesAsync. That method
 * queries ArticleService and turns each hit into a ProductDeliveryModel dated today. It passes the
 * list and the query's scanner buffer on as JSON extras. The history comes from SQLiteController
 * and is reloaded on every resume, so rows added while the product screen was open show when the
 * user returns.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Logistik.Barcode;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models;
using Logistik.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Logistik
{
    /// <summary>
    /// Manual delivery out, search step: an article is searched or scanned and handed to
    /// DeliveryOutProduct with the scanner buffer; below, the history of reported deliveries out.
    /// </summary>
    [Activity(Label = "@string/ManualOut", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DeliveryOut : BarcodeActivity
    {
        /// <summary>
        /// Taken from the ServiceLocator when the activity object is constructed, which is before
        /// OnCreate runs.
        /// </summary>
        private readonly ArticleService _articleService;
        private Spinner searchSpinner;
        private EditText searchTxt;
        private ListView historyList;

        public DeliveryOut()
        {
            _articleService = ServiceLocator.GetService<ArticleService>();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.DeliveryOut);

            searchSpinner = FindViewById<Spinner>(Resource.Id.deliveryOutSearchSpinner);
            searchTxt = FindViewById<EditText>(Resource.Id.deliveryOutSearchTxt);
            historyList = FindViewById<ListView>(Resource.Id.deliveryOutHistoryList);
            // The spinner, the search button and the text field go to SetUpArticleSearch together
            // with SearchTyped as the callback for a typed search.
            searchSpinner.SetUpArticleSearch(this, FindViewById<Button>(Resource.Id.deliveryOutSearchBtn), searchTxt, SearchTyped);
            // The stored rows are deleted first and the list is then reloaded, so it shows the
            // emptied table instead of the old entries.
            FindViewById<Button>(Resource.Id.deliveryOutDeleteHistoryBtn).Click += (s, e) =>
            {
                SQLiteController.DeleteDeliveryOutHistory();
                PopulateHistory();
            };
            // Subscribed here and removed again in Finish, so the handler does not stay on
            // OnBarcode after the activity ends.
            OnBarcode += DeliveryOut_OnBarcode;
        }

        protected override void OnResume()
        {
            base.OnResume();
            PopulateHistory();
        }

        public override void Finish()
        {
            OnBarcode -= DeliveryOut_OnBarcode;
            base.Finish();
        }

        private void PopulateHistory()
        {
            historyList.ShowDeliveryHistory(this, new SQLiteController().GetDeliveryOutHistory());
        }

        private async Task SearchTyped()
        {
            // Typed text is searched on the field chosen in the spinner (Artnr/Benämning/Streckkod).
            var search = new SearchQueryProducts
            {
                SearchName = searchTxt.Text ?? string.Empty,
                SearchField = searchSpinner.SelectedSearchField(),
                buffer = ScannerBuffer.newInstance(BCType.NONE, Defs.Activity_Request_ScannerBuffer_Settings.Logistik)
            };
            // A typed search goes through the same lookup as a scan; its buffer is created with
            // BCType.NONE because no barcode was read.
            await SearchArticlesAsync(search);
        }

        private async void DeliveryOut_OnBarcode(object sender, BarcodeEventArgs e)
        {
            SearchQueryProducts search;
            // The barcode is tried as EAN first, then as GS1 with application identifiers, and
            // only then as a plain code. The first check that accepts it builds the query, so a
            // code that passes both checks is read as EAN.
            if (BarcodeHelper.EANParserVerifyBarcode(e.Barcode, out var ep))
            {
                search = BarcodeHelper.EAN_Read_Create_SearchQuery(ep, e.Barcode, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            }
            else if (BarcodeHelper.AiParserVerifyBarcode(e, out var ai))
            {
                search = BarcodeHelper.GS1_Read_Create_SearchQuery(e, ai, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            }
            else
            {
                search = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            }
            await SearchArticlesAsync(search);
        }

        private async Task SearchArticlesAsync(SearchQueryProducts search)
        {
            try
            {
                var found = await _articleService.GetArticleFromProductInfoModel(search.SearchName, this, search.SearchField);
                // With no match, the searched text is shown in a short toast and nothing is
                // started; the user stays on this screen.
                if (found.Count == 0)
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.ID_NO_SUCH_ARTICLE) + " " + search.SearchName, ToastLength.Short).Show();
                    return;
                }

                // Only number, name and unit are copied from each hit. The delivery date is
                // today's date, already turned into yyyy-MM-dd text.
                var products = found.Select(p => new ProductDeliveryModel
                {
                    ProdNo = p.ProdNo,
                    ProdName = p.ProdName,
                    Unit = p.Unit,
                    DateDelivery = DateTime.Now.ToString("yyyy-MM-dd")
                }).ToList();
                // The Microsoft date format applies only to DateTime values in the serialized
                // models; DateDelivery is already a string and is written as it is.
                var dateTimeConverter = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
                var intent = new Intent(this, typeof(Activities.DeliveryOutProduct));
                intent.PutExtra("ProductsDelivery", JsonConvert.SerializeObject(products, dateTimeConverter));
                // The query's scanner buffer goes as a second JSON extra beside the product list.
                intent.PutExtra("ScannerBuffer", JsonConvert.SerializeObject(search.buffer));
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                // A failure in the lookup, the mapping or the start of the next screen shows the
                // exception message in a long toast, and the user stays on the search screen.
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}

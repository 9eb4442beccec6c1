/*
 * Shows one article and returns the quantity the user picks for it. The article comes from the
 * articleInfo extra, or is built from the scanned barcode when that extra is missing. The quantity
 * field starts with the barcode's own quantity or a count based on the unit. Scanning the same
 * barcode again adds one, and saving sends the typed quantity back as a one-element JSON list. The
 * barcode handler is attached in OnCreate and detached in Finish.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Logistik.Barcode;
using Logistik.Common.Helpers;
using Logistik.Helpers;
using Logistik.Models.OrderEntry.View;
using Newtonsoft.Json;

namespace Logistik.Activities
{
    /// <summary>
    /// The quantity for an article found by a scan or a search, or for a tapped line. Extras:
    /// articleInfo (JSON Article; Quantity is what the line holds already) and ScannerBuffer.
    /// Result Ok: articleInfo = JSON list of the Article with the chosen Quantity.
    /// </summary>
    [Activity(Label = "@string/ArticleInformation")]
    public class SearchArticleInfoQuantityLogistik : BarcodeActivity
    {
        /// <summary>
        /// The shown article; SaveQuantity overwrites its Quantity with the chosen amount before
        /// returning it.
        /// </summary>
        private Article article;
        private ScannerBuffer buffer;
        private EditText quantityTxt;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SearchArticleInfoQuantityLogistik);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // Json.NET turns "null" into null, so a missing ScannerBuffer extra ends in an empty
            // new ScannerBuffer rather than an exception.
            buffer = JsonConvert.DeserializeObject<ScannerBuffer>(Intent.GetStringExtra("ScannerBuffer") ?? "null") ?? new ScannerBuffer();
            var articleInfo = Intent.GetStringExtra("articleInfo");
            // Without an answer from the article service the caller sends no article: the scanned
            // code is all there is to go on.
            article = string.IsNullOrEmpty(articleInfo) ? new Article { Barcode = buffer.OriginalParsedBarcode } : JsonConvert.DeserializeObject<Article>(articleInfo);

            FindViewById<TextView>(Resource.Id.articleNoTxt).Text = article.ArtNr ?? article.Barcode;
            FindViewById<TextView>(Resource.Id.articleNameTxt).Text = article.Description;
            // The number of decimals follows the article's unit, so stock and quantities keep one
            // format on this screen.
            FindViewById<TextView>(Resource.Id.inStockTxt).Text = article.QuantityInStock.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));
            FindViewById<TextView>(Resource.Id.currentQuantityTxt).Text = article.Quantity.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));

            quantityTxt = FindViewById<EditText>(Resource.Id.quantityTxt);
            // A quantity read from the barcode (GS1, weight EAN) comes first; otherwise one unit.
            var scannedQuantity = buffer.Items[DataType.QUANTITY].Value;
            quantityTxt.Text = string.IsNullOrEmpty(scannedQuantity) ? BarcodeHelper.SetCorrectArticlesScannedBasedByUnit(article.Unit, buffer).ToString() : scannedQuantity;
            quantityTxt.RequestFocus();
            quantityTxt.EditorAction += (sender, e) =>
            {
                // Done comes from the soft keyboard; Enter on a hardware keyboard arrives as
                // ImeNull with a key event, and only its Down action counts, so one key press
                // saves once.
                if (e.ActionId == ImeAction.Done || (e.ActionId == ImeAction.ImeNull && e.Event.Action == KeyEventActions.Down))
                {
                    SaveQuantity();
                }
            };
            FindViewById<Button>(Resource.Id.saveQuantityBtn).Click += delegate { SaveQuantity(); };
            OnBarcode += SearchArticleInfoQuantityLogistik_OnBarcode;
        }

        public override void Finish()
        {
            // Detaching here stops a finished screen from reacting to later scans.
            OnBarcode -= SearchArticleInfoQuantityLogistik_OnBarcode;
            base.Finish();
        }

        /// <summary>Scanning the same article again counts one more.</summary>
        private void SearchArticleInfoQuantityLogistik_OnBarcode(object sender, BarcodeEventArgs e)
        {
            // An article without a barcode never matches, so every scan only shows the
            // other-article toast. For example, a field holding 2 becomes 3 on a matching rescan.
            if (!string.IsNullOrEmpty(article.Barcode) && article.Barcode == e.Barcode)
            {
                quantityTxt.Text = (SVCultureInvaraint.ConvertToDecimalCultureInfo(quantityTxt.Text) + 1).ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));
            }
            else
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.OtherArticleScanned), ToastLength.Short).Show();
            }
        }

        private void SaveQuantity()
        {
            // The comma becomes a dot, so "1,5" and "1.5" both parse as 1.5 under the invariant
            // culture; text that does not parse shows a toast and keeps the screen open.
            if (!decimal.TryParse(quantityTxt.Text.Trim().Replace(",", "."), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var quantity))
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.quantityvalidation), ToastLength.Short).Show();
                return;
            }
            article.Quantity = quantity;
            var intent = new Intent();
            // The result is a list even for one article, which is the form the caller reads from
            // articleInfo.
            intent.PutExtra("articleInfo", JsonConvert.SerializeObject(new List<Article> { article }));
            SetResult(Result.Ok, intent);
            Finish();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Home leaves with Canceled, so the caller keeps the line's quantity unchanged.
                SetResult(Result.Canceled);
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

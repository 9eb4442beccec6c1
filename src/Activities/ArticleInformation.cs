/*
 * Shows an article card built from intent extras once, in OnCreate. currentProduct is the state
 * shared by the whole screen. PopulateView copies its fields into the views. The stock-place
 * dialog and ReloadArticle each change or replace currentProduct and then redraw through
 * PopulateView. Stocks and bookings are drawn only at creation, so a reload does not refresh them.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Logistik.Helpers;
using Logistik.Models;
using Logistik.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Logistik.Activities
{
    /// <summary>
    /// The article card: the fields of the ProductInfoModel handed in "Product", the stock per
    /// place ("Stocks", JSON) and the bookings ("BookingInfo"). Its menu changes the article's
    /// barcode and stock place, reloads the article, or leaves for the settings or the main menu.
    /// </summary>
    [Activity(Label = "@string/ArticleInformation", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ArticleInformation : Activity
    {
        private ProductInfoModel currentProduct;
        ArticleService _articleService;

        public ArticleInformation()
        {
            // Resolved in the constructor, before OnCreate, so the service is there for every menu
            // action.
            _articleService = ServiceLocator.GetService<ArticleService>();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ArticleInformation);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // A missing "Product" extra gives an empty model instead of null, so PopulateView can
            // still read every field; the card then shows blanks.
            currentProduct = Intent.GetParcelableExtra("Product").JavaCast<ProductInfoModel>() ?? new ProductInfoModel();
            PopulateView();

            // A missing extra becomes the JSON text "null". Newtonsoft deserializes that to null
            // instead of throwing on a null string, so the stock text ends up empty.
            var stocks = JsonConvert.DeserializeObject<List<ProductInfoStock>>(Intent.GetStringExtra("Stocks") ?? "null");
            // One row per place, written as location id, colon, then the quantity formatted by
            // ToString_With_Predefinied_Decimals.
            FindViewById<TextView>(Resource.Id.artInfoStocks).Text = stocks == null ? string.Empty
                : string.Join("\n", stocks.Select(s => $"{s.LocationId}: {s.StockQuantity.ToString_With_Predefinied_Decimals()}"));
            // Same "null" fallback as for Stocks. A missing response or a null Items list both
            // leave the bookings text empty.
            var bookings = JsonConvert.DeserializeObject<OO4Service.GetArticleBookingsResponse>(Intent.GetStringExtra("BookingInfo") ?? "null");
            FindViewById<TextView>(Resource.Id.artInfoBookings).Text = bookings?.Items == null ? string.Empty
                : string.Join("\n", bookings.Items.Select(b => $"{b.Type} {b.DocumentNo}: {b.Quantity.ToString_With_Predefinied_Decimals()}"));
        }

        /// <summary>
        /// Reads nothing but currentProduct, so it has to run after every change to that field.
        /// </summary>
        private void PopulateView()
        {
            FindViewById<TextView>(Resource.Id.artInfoArtNr).Text = currentProduct.ProdNo;
            FindViewById<TextView>(Resource.Id.artInfoName).Text = currentProduct.ProdName;
            FindViewById<TextView>(Resource.Id.artInfoExtraName).Text = currentProduct.ExtraDescription;
            FindViewById<TextView>(Resource.Id.artInfoBarcode).Text = currentProduct.Barcode;
            FindViewById<TextView>(Resource.Id.artInfoStockPlace).Text = currentProduct.StockPlace;
            FindViewById<TextView>(Resource.Id.artInfoUnit).Text = currentProduct.Unit;
            FindViewById<TextView>(Resource.Id.artInfoInStock).Text = currentProduct.QuantityInStock;
            FindViewById<TextView>(Resource.Id.artInfoAvailable).Text = currentProduct.AvailableInStock;
            FindViewById<TextView>(Resource.Id.artInfoSupplier).Text = currentProduct.MainSupplier;
            FindViewById<TextView>(Resource.Id.artInfoNote1).Text = currentProduct.Note1;
            FindViewById<TextView>(Resource.Id.artInfoNote2).Text = currentProduct.Note2;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.ArticleInformationMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The base result is ignored, and true is returned for every item, including unknown
            // ones.
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.action_mainmenu:
                    StartActivity(new Intent(this, typeof(MainActivity)));
                    break;
                case Resource.Id.action_usersettings:
                    StartActivity(new Intent(this, typeof(UserSettings)));
                    break;
                case Resource.Id.action_materialCommission:
                    ReloadArticle();
                    break;
                case Resource.Id.action_changeStockplace:
                    // Passes the current product object and PopulateView, so the dialog can redraw
                    // the card after it changes that object.
                    StockPlaceDialog.Show(this, currentProduct, _articleService, PopulateView);
                    break;
                case Android.Resource.Id.Home:
                    // The Home arrow behaves exactly like the back button.
                    OnBackPressed();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Reads the article again by its exact article number, so the card shows the server's values.
        /// </summary>
        private async void ReloadArticle()
        {
            try
            {
                // Searches by exact article number. Only the first hit is used; an empty result
                // leaves the card unchanged.
                var product = (await _articleService.GetArticleFromProductInfoModel(currentProduct.ProdNo, this, TLogArtikelsokFalt.artnr_exakt)).FirstOrDefault();
                if (product != null)
                {
                    // The swap and the redraw run in one UI-thread action, so the views never show
                    // a half-replaced product.
                    RunOnUiThread(() =>
                    {
                        currentProduct = product;
                        PopulateView();
                    });
                }
            }
            catch (Exception ex)
            {
                // On any failure the card keeps its old values, and only the exception message is
                // shown, in a short toast.
                RunOnUiThread(() => { Toast.MakeText(this, ex.Message, ToastLength.Short).Show(); });
            }
        }
    }
}

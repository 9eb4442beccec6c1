/*
 * Shows one purchase line, or a bare article, for goods receiving. The user types or scans the
 * quantity received and an optional rest, and the updated line is returned to the calling activity
 * as its result. OnCreate takes the line from PurchaseController.Instance and an optional
 * ProductInfoModel and ScannerBuffer from the intent, then PopulateView fills the screen. When
 * there is no line with an article number, the article is turned into a line with PurchaseNo -1.
 * Scans arriving through OnBarcode fill the change-barcode/stock-place dialog while it is showing.
 * Otherwise, when a ScannerBuffer came in, they add to the quantity field after checking that the
 * scan matches the buffer's OriginalParsedBarcode. SavePickedPurchaseProduct updates picked,
 * remainder and rest flags, sends the line and buffer back as JSON via SetResult and finishes;
 * Finish unhooks the barcode handler.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Logistik.Adapters;
using Logistik.Barcode;
using Logistik.Common.Helpers;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models;
using Logistik.Services;
using Logistik.WS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Flurl.Util;
using Nito.AsyncEx;

namespace Logistik.Activities
{
    [Activity(Label = "Artikel information", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PurchaseProduct : BarcodeActivity
    {
        private TextView bestnr, artnr, artname, artextaname, expectednr, quantityalreadyPicked, stockPlaceTxt;
        private LinearLayout bestNrLayout;
        private LinearLayout annanBenRow;
        private LinearLayout restRow;
        /// <summary>
        /// barcodeDialogTxt and stockplaceDialogTxt stay null until ShowChangeStockPlaceDialog has
        /// run, and they are rebound each time it runs; PopulateDialogFromBarcode checks them for
        /// null before use.
        /// </summary>
        private EditText purchQty, purchRest, barcodeEditText, barcodeDialogTxt, stockplaceDialogTxt;
        /// <summary>
        /// The line being received, taken from PurchaseController.Instance in OnCreate or built by
        /// ConvertModel in PopulateView; SavePickedPurchaseProduct serializes it as the result.
        /// </summary>
        private PurchaseLineModel purchaseModel;
        /// <summary>
        /// Dialog last created; while IsShowing is true, PurchaseProduct_OnBarcode sends scans into
        /// the dialog instead of the quantity field.
        /// </summary>
        private AlertDialog alertdialog;
        /// <summary>
        /// Article passed under "ArticleInformation"; it stays null when that extra is absent, and
        /// ShowChangeStockPlaceDialog reads its fields without a null check.
        /// </summary>
        private ProductInfoModel currentProduct;
        /// <summary>
        /// Data of the scan that opened this screen; its OriginalParsedBarcode is the reference
        /// that every later scan is compared with, and when it is null scans outside the dialog are
        /// ignored.
        /// </summary>
        private ScannerBuffer scannerBuffer;
        /// <summary>
        /// Set through the out parameters of the BarcodeHelper verify calls and read right after,
        /// so a verify call must precede GetAiCode or GetBarcode.
        /// </summary>
        private AiParser ai;
        private EANParser ep;
        ArticleService _articleService;

        public PurchaseProduct()
        {
            _articleService = ServiceLocator.GetService<ArticleService>();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Android requires window features to be requested before SetContentView, so this
            // order must stay.
            RequestWindowFeature(WindowFeatures.ActionBar);

            SetContentView(Resource.Layout.PurchaseProduct);

            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            //Läsa in fält
            bestnr = FindViewById<TextView>(Resource.Id.purOrdnrInput);
            bestNrLayout = FindViewById<LinearLayout>(Resource.Id.purOrdNrLayout);
            artnr = FindViewById<TextView>(Resource.Id.purArtNrInput);
            artname = FindViewById<TextView>(Resource.Id.purArtNameInput);
            artextaname = FindViewById<TextView>(Resource.Id.purArtExtraNameInput);
            expectednr = FindViewById<TextView>(Resource.Id.purExpectedQuantInput);
            purchQty = FindViewById<EditText>(Resource.Id.purchQty);
            purchRest = FindViewById<EditText>(Resource.Id.purRestQuant);
            annanBenRow = FindViewById<LinearLayout>(Resource.Id.annanBenRow);
            restRow = FindViewById<LinearLayout>(Resource.Id.restRow);
            quantityalreadyPicked = FindViewById<TextView>(Resource.Id.purAlreadyPickQuantInput);
            stockPlaceTxt = FindViewById<TextView>(Resource.Id.purStockPlace);
            Button reportBtn = FindViewById<Button>(Resource.Id.purchbtn);
            Button deletePicked = FindViewById<Button>(Resource.Id.purDeletePick);

            // With the figurator ERP the rest fields are hidden and SavePickedPurchaseProduct
            // instead checks the quantity against DeliveryRemainder.
            if(ErpHelper.IsFiguratorActive)
            {
                annanBenRow.Visibility = ViewStates.Gone;
                restRow.Visibility = ViewStates.Gone;
            }

            //Knappar och andra händelser
            reportBtn.Click += ReportBtn_Click;
            deletePicked.Click += DeletePicked_Click;
            purchRest.EditorAction += PurchRest_EditorAction;
            // Subscribed here and removed in Finish.
            OnBarcode += PurchaseProduct_OnBarcode;

            purchaseModel = new PurchaseLineModel();
            // Replaces the fresh instance with the controller's line, which may lack an article
            // number; PopulateView then falls back to currentProduct.
            purchaseModel = PurchaseController.Instance.PurchaseProduct;

            if (this.Intent.GetParcelableExtra("ArticleInformation").JavaCast<ProductInfoModel>() != null)
            {
                currentProduct = this.Intent.GetParcelableExtra("ArticleInformation").JavaCast<ProductInfoModel>();
            }

            // The buffer arrives as a JSON string; a missing or empty extra leaves scannerBuffer
            // null and turns off scan matching.
            if (!string.IsNullOrEmpty(this.Intent.GetStringExtra("ScannerBuffer")))
            {
                scannerBuffer = JsonConvert.DeserializeObject<ScannerBuffer>(this.Intent.GetStringExtra("ScannerBuffer"));
            }

            // Must run after the intent reads above, because it chooses between the purchase line
            // and the article and applies the buffer's quantity.
            PopulateView();
        }

        /// <summary>
        /// Saves on the Done action or on a hardware Enter key. For the latter the action is
        /// ImeNull, and only the key-down event is accepted, so one key press does not save twice.
        /// </summary>
        private void PurchRest_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Done)
            {
                SavePickedPurchaseProduct();
            }
            else if (e.ActionId == ImeAction.ImeNull)
            {
                if (e.Event.Action.Equals(KeyEventActions.Down))
                {
                    SavePickedPurchaseProduct();
                }
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            this.MenuInflater.Inflate(Resource.Menu.ArticleInformationMenu, menu);
            return true;
        }

        /// <summary>
        /// Returns true for every item, handled or not.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.action_mainmenu:
                    Intent intentHome = new Intent(this, typeof(MainActivity));
                    StartActivity(intentHome);
                    break;
                case Resource.Id.action_usersettings:
                    Intent intentUserSettings = new Intent(this, typeof(UserSettings));
                    StartActivity(intentUserSettings);
                    break;
                case Resource.Id.action_materialCommission:
                    // Runs the async lookup on a pool thread and blocks the menu handler until the
                    // lookup and StartActivity have finished.
                    Task.Run(async () => await ShowarticleInfo()).GetAwaiter().GetResult();
                    break;
                case Resource.Id.action_changeStockplace:
                    ShowChangeStockPlaceDialog();
                    break;     
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Builds a new dialog each time and points the dialog field references at its edit texts,
        /// so later scans and SaveNewBarcode read this dialog's values.
        /// </summary>
        private void ShowChangeStockPlaceDialog()
        {
            View dialogView = LayoutInflater.Inflate(Resource.Layout.StockPlaceDialog, null);
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Ändra artikel streckkod/lagerplats");

            alert.SetView(dialogView);
            TextView prodNoDialogTxt = dialogView.FindViewById<TextView>(Resource.Id.prodNoDialogTxt);
            TextView prodNameDialogTxt = dialogView.FindViewById<TextView>(Resource.Id.prodNameDialogTxt);
            this.barcodeDialogTxt = dialogView.FindViewById<EditText>(Resource.Id.barcodeDialogTxt);
            this.stockplaceDialogTxt = dialogView.FindViewById<EditText>(Resource.Id.stockplaceDialogTxt);

            // Prefills from currentProduct, so this menu action expects an article to have been
            // passed in.
            prodNoDialogTxt.Text = currentProduct.ProdNo;
            prodNameDialogTxt.Text = currentProduct.ProdName;
            barcodeDialogTxt.Text = currentProduct.Barcode;
            stockplaceDialogTxt.Text = currentProduct.StockPlace;

            if (alertdialog != null)
            {
                alertdialog = null;
            }

            // OK sends both fields through SaveNewBarcode; Cancel only dismisses.
            alert.SetPositiveButton(this.Resources.GetString(Resource.String.txt_ok), SaveNewBarcode);
            alert.SetNegativeButton(this.Resources.GetString(Resource.String.txt_cancel), CancelSavingBarcode);

            alertdialog = alert.Create();
            alertdialog.Show();
        }

        /// <summary>
        /// Looks up the line's article by exact article number and opens ArticleInformation for it.
        /// Booking details are added only when Galbemex is active and the OO4 setting is present and
        /// set to TRUE.
        /// </summary>
        private async Task ShowarticleInfo()
        {
            try
            {
                List<ProductInfoModel> articleList = new List<ProductInfoModel>();
                // Exact article-number search on the line's ProductNo; the first match is used.
                articleList = await _articleService.GetArticleFromProductInfoModel(purchaseModel.ProductNo, this, TLogArtikelsokFalt.artnr_exakt);
                var product = new ProductInfoModel();
                // Can be null when no article matches. ProdNo is then read only in the Galbemex
                // booking branch, and the exception is logged.
                product = articleList.FirstOrDefault();
                string bookingInfo = null;

                Intent intent = new Intent(this, typeof(ArticleInformation));

                if (ErpHelper.IsGalbemexActive)
                {
                    if (OOApplication.OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS.HasValue)
                    {
                        if(OOApplication.OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS.Value == (int)SEARCH_ARTICLE_BOOKINGS.TRUE)
                        {
                            OO4Service.GetArticleBookingsRequest getArticleBookingsRequest = new OO4Service.GetArticleBookingsRequest()
                            {
                                ArticleNo = product.ProdNo,
                            };
                            getArticleBookingsRequest.AccessKey = ServiceHelper.GetActiveOO4Server().AccessKey;
                            bookingInfo = await OO4Helper.GetArticleBookingDetails(getArticleBookingsRequest);
                            if (!string.IsNullOrWhiteSpace(bookingInfo))
                            {
                                intent.PutExtra("BookingInfo", bookingInfo);
                            }
                        }
                    }
                }
                
                intent.PutExtra("Application", "Logistik");
                // The product is attached whether or not the booking branch ran.
                intent.PutExtra("Product", product);

                StartActivity(intent);
            }
            catch (Exception e)
            {
                // On any failure nothing is started and only the message is logged.
                Android.Util.Log.Error("GetartInfoInventory", e.Message);
            }
        }

        /// <summary>
        /// Builds a single-field text dialog for a new barcode that shares the OK and Cancel
        /// handlers with the stock-place dialog.
        /// </summary>
        private void CreateBacodeDialog()
        {
            AlertDialogHelper alertDialogHelper = new AlertDialogHelper();
            var builder = alertDialogHelper.CreateSearchDialog(this, "Ändra streckkod", "Ny streckkod");
            barcodeEditText = new EditText(this);

            builder.SetView(barcodeEditText);
            alertdialog = builder.Create();

            // The dialog that is shown comes from the second Create, so it includes the buttons
            // added here.
            builder.SetPositiveButton(this.Resources.GetString(Resource.String.txt_ok), SaveNewBarcode);
            builder.SetNegativeButton(this.Resources.GetString(Resource.String.txt_cancel), CancelSavingBarcode);

            alertdialog = builder.Create();
            alertdialog.Show();
        }

        private void CancelSavingBarcode(object sender, DialogClickEventArgs e)
        {
            alertdialog.Dismiss();
        }

        /// <summary>
        /// Sends the article number shown on screen together with the dialog's barcode and stock
        /// place. On success it updates the stock-place label, currentProduct, the buffer's
        /// OriginalParsedBarcode and the line's Barcode, so scans of the new code then match in
        /// SimpleBarcode_IncreaseQuantity. When the service returns false nothing changes. The
        /// dialog is dismissed in every case.
        /// </summary>
        private async void SaveNewBarcode(object sender, DialogClickEventArgs e)
        {
            try
            {
                ProductInfoModel prod = new ProductInfoModel();
                prod.ProdNo = artnr.Text;
                prod.Barcode = barcodeDialogTxt.Text;
                prod.StockPlace = stockplaceDialogTxt.Text;
                if (await _articleService.ArticleChange_Barcode_Stock(this, prod))
                {
                    this.RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Lyckades att spara ny information", ToastLength.Short).Show();
                        stockPlaceTxt.Text = prod.StockPlace;
                        currentProduct.StockPlace = prod.StockPlace;
                        currentProduct.Barcode = prod.Barcode;
                        if (scannerBuffer != null)
                        {
                            scannerBuffer.OriginalParsedBarcode = prod.Barcode;
                        }
                        purchaseModel.Barcode = prod.Barcode;
                    });
                }
            }
            catch (Exception ex)
            {
                this.RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Det gick inte att spara ändringarna:" + ex.Message, ToastLength.Short).Show();
                });
            }
            finally
            {
                this.RunOnUiThread(() =>
                {
                    alertdialog.Dismiss();
                });
            }
        }

        /// <summary>
        /// Resets the already-picked amount on the local model only; it is sent back only if the
        /// line is saved afterwards.
        /// </summary>
        private void DeletePicked_Click(object sender, EventArgs e)
        {
            purchaseModel.QuantityAlreadyPicked = 0;
            quantityalreadyPicked.Text = SVCultureInvaraint.ToString_With_Predefinied_Decimals((double?)purchaseModel.QuantityAlreadyPicked, UnitHelper.NrOfDecimalsFromArticle(purchaseModel));
        }

        /// <summary>
        /// Exceptions from saving are only logged, and the screen stays open.
        /// </summary>
        private void ReportBtn_Click(object sender, EventArgs e)
        {
            try
            {
                SavePickedPurchaseProduct();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("ReportPickedPurchase", ex.Message);
            }
        }

        /// <summary>
        /// Proceeds if either field has text. Example: ExpectedNo 10, QuantityAlreadyPicked 4,
        /// DeliveryRemainder 6, entering 6 gives QuantityPicked 6, QuantityAlreadyPicked 10 and
        /// DeliveryRemainder 0. Because 10 &gt;= 10, RestFlagIsSet ends up true even with an empty
        /// rest field.
        /// </summary>
        private void SavePickedPurchaseProduct()
        {
            if (!string.IsNullOrEmpty(purchQty.Text) || !string.IsNullOrEmpty(purchRest.Text))
            {
                if (ErpHelper.IsFiguratorActive)
                {
                    // Figurator check: zero or negative quantities are refused. A quantity above
                    // the remainder is refused too, for example 5.5 against a remainder of 5, and
                    // the toast shows the remainder with two decimals.
                    if(SVCultureInvaraint.ConvertToDouble(purchQty.Text) <= 0)
                    {
                        Toast.MakeText(this, this.Resources.GetString(Resource.String.valueCanNotBeZero), ToastLength.Short).Show();
                        return;
                    }
                    if (SVCultureInvaraint.ConvertToDouble(purchQty.Text) > (double)purchaseModel.DeliveryRemainder)
                    {
                        Toast.MakeText(this, this.Resources.GetString(Resource.String.txt_deliveryRemainder) + " " + purchaseModel.DeliveryRemainder.ToString("0.00") + " ", ToastLength.Short).Show();
                        return;
                    }
                }

                // Order matters here: this scan's quantity is added to the already-picked total
                // and subtracted from the remainder, with the remainder kept as decimal.
                purchaseModel.QuantityPicked = SVCultureInvaraint.ConvertToDouble(purchQty.Text);
                purchaseModel.QuantityAlreadyPicked += purchaseModel.QuantityPicked;
                purchaseModel.DeliveryRemainder -= (decimal)purchaseModel.QuantityPicked;

                // A typed rest is kept and marked as set by the user; an empty rest field clears
                // the flag but keeps any earlier Rest value.
                if (!string.IsNullOrEmpty(purchRest.Text))
                {
                    purchaseModel.Rest = SVCultureInvaraint.ConvertToDouble(purchRest.Text);
                    purchaseModel.RestFlagIsSet = true;
                    purchaseModel.RestSetByUser = true;
                }
                else
                {
                    purchaseModel.RestFlagIsSet = false;
                }

                // Applied after the rest branch, so reaching the expected amount sets the flag
                // even when the rest field was empty.
                if (purchaseModel.QuantityAlreadyPicked >= purchaseModel.ExpectedNo)
                {
                    purchaseModel.RestFlagIsSet = true;
                }

                // Only a warning, and the save goes on. It compares this entry alone, not the
                // running total, with ExpectedNo, and it is skipped for lines built from an
                // article (PurchaseNo -1).
                if (purchaseModel.QuantityPicked > purchaseModel.ExpectedNo && purchaseModel.PurchaseNo != -1)
                {
                    Toast.MakeText(this, this.Resources.GetString(Resource.String.txt_quantityHigherThanExpectedPick), ToastLength.Short).Show();
                }

                Intent purchaseDetails = new Intent(this, typeof(PurchaseDetails));
                var settings = new JsonSerializerSettings()
                {

                    DateFormatHandling = Newtonsoft.Json.DateFormatHandling.MicrosoftDateFormat
                };
                string purchaseModelJSON = JsonConvert.SerializeObject(purchaseModel, settings);
                purchaseDetails.PutExtra("PurchaseLineModel", purchaseModelJSON);
                purchaseDetails.PutExtra("RestFlag", purchaseModel.RestFlagIsSet);
                // The buffer is serialized even when null, which Json.NET writes as "null".
                purchaseDetails.PutExtra("ScannerBuffer", JsonConvert.SerializeObject(scannerBuffer));
                // The result must be set before Finish so the caller receives it.
                SetResult(Result.Ok, purchaseDetails);

                Finish();
            }
            else
            {
                Toast.MakeText(this, "Antal är tomt", ToastLength.Short).Show();
            }
        }

        private void PopulateView()
        {
            if (purchaseModel != null && !string.IsNullOrEmpty(purchaseModel.ProductNo))
            {
                artnr.Text = purchaseModel.ProductNo;
                bestnr.Text = purchaseModel.PurchaseNo.ToString();
                // Hides the order-number row for PurchaseNo 0 or below, which includes the -1 used
                // by ConvertModel.
                bestNrLayout.Visibility = purchaseModel.PurchaseNo > 0 ? ViewStates.Visible : ViewStates.Gone;
                artname.Text = purchaseModel.ProductName;
                artextaname.Text = purchaseModel.ExtraName;

                expectednr.Text = SVCultureInvaraint.ToString_With_Predefinied_Decimals((double?)purchaseModel.ExpectedNo, UnitHelper.NrOfDecimalsFromArticle(purchaseModel));
                // A zero Rest or already-picked amount leaves that field as the layout defines it.
                if (purchaseModel.Rest != 0)
                {
                    purchRest.Text = purchaseModel.Rest.ToString();
                }
                if (purchaseModel.QuantityAlreadyPicked != 0)
                {
                    quantityalreadyPicked.Text = SVCultureInvaraint.ToString_With_Predefinied_Decimals((double?)purchaseModel.QuantityAlreadyPicked, UnitHelper.NrOfDecimalsFromArticle(purchaseModel));
                }
                if (currentProduct != null)
                {
                    stockPlaceTxt.Text = currentProduct.StockPlace;
                }
                
                // Hides the soft keyboard for both input fields.
                InputMethodManager manager = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
                var inputToken = purchQty.WindowToken;
                manager.HideSoftInputFromWindow(inputToken, HideSoftInputFlags.None);
                inputToken = purchRest.WindowToken;
                manager.HideSoftInputFromWindow(inputToken, HideSoftInputFlags.None);
            }
            else
            {
                // Fallback when the controller's line has no article number: the screen and
                // purchaseModel come from the passed article. When both are missing the fields
                // stay empty and purchaseModel is not replaced.
                if (currentProduct != null && !String.IsNullOrEmpty(currentProduct.ProdNo))
                {
                    artnr.Text = currentProduct.ProdNo;
                    artname.Text = currentProduct.ProdName;
                    artextaname.Text = currentProduct.ExtraDescription;
                    stockPlaceTxt.Text = currentProduct.StockPlace;
                    purchaseModel = ConvertModel(currentProduct);
                }
            }
            // Prefills the quantity from the opening scan when it is a GS1 or weight barcode.
            if (scannerBuffer != null)
            {
                VerifyBCType(scannerBuffer);
            }
        }

        /// <summary>
        /// Builds a line with no purchase order: PurchaseNo -1 hides the order-number row and skips
        /// the over-quantity warning. The line is marked changed and dated today as yyyy-MM-dd. If
        /// any assignment throws, a toast is shown and the partly filled model is still returned.
        /// </summary>
        private PurchaseLineModel ConvertModel(ProductInfoModel artInfo)
        {
            PurchaseLineModel model = new PurchaseLineModel();
            try
            {
                model.ProductNo = artInfo.ProdNo;
                model.ProductName = artInfo.ProdName;
                model.PurchaseNo = -1;
                model.Barcode = artInfo.Barcode;
                model.ChangesMade = true;
                model.ExtraName = artInfo.ExtraDescription;
                model.PurchaseDate = DateTime.Now.ToString("yyyy-MM-dd");
                model.Unit = artInfo.Unit;
            }
            catch (Exception e)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, e.Message, ToastLength.Short).Show();
                });
            }
            return model;
        }

        /// <summary>
        /// Only GS1 and EAN_WEIGHT buffers carry a quantity to copy; for other types the quantity
        /// field is left untouched.
        /// </summary>
        private void VerifyBCType(ScannerBuffer scannerBuffer)
        {
            if (scannerBuffer != null)
            {
                switch (scannerBuffer.BCType)
                {
                    case BCType.GS1:
                        purchQty.Text = scannerBuffer.Items[DataType.QUANTITY].Value;
                        break;
                    case BCType.EAN_WEIGHT:
                        purchQty.Text = scannerBuffer.Items[DataType.QUANTITY].Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Scans go to the dialog when it is showing. Otherwise the opening scan's type decides how
        /// a new scan is checked and counted, and without a buffer the scan is ignored.
        /// </summary>
        private void PurchaseProduct_OnBarcode(object sender, BarcodeEventArgs e)
        {
            try
            {
                if (alertdialog != null && alertdialog.IsShowing)
                {
                    PopulateDialogFromBarcode(e);
                }
                else
                {
                    if (scannerBuffer != null)
                    {
                        switch (scannerBuffer.BCType)
                        {
                            case BCType.GS1:
                                // A scan that does not parse as GS1 is ignored without a message.
                                if (BarcodeHelper.AiParserVerifyBarcode(e, out ai))
                                {
                                    GS1_VerifyExisting_ScannerBuffer(e, scannerBuffer);
                                }
                                break;
                            case BCType.EAN_WEIGHT:
                                // A weight barcode adds its weight, an article EAN adds one after
                                // an exact match, and a scan that does not parse as EAN is
                                // rejected with a toast.
                                if (BarcodeHelper.EANParserVerifyBarcode(e.Barcode, out ep))
                                {
                                    EanBarcode eanScannedNow = ep.GetBarcode(e.Barcode);
                                    if (eanScannedNow.TypeOfBarcode == EanBarcode.BarcodeType.Weight)
                                    {
                                        EANP_VerifyAndPopulateView(e, eanScannedNow);
                                    }
                                    else
                                    {
                                        SimpleBarcode_IncreaseQuantity(e);
                                    }
                                }
                                else
                                {
                                    RunOnUiThread(() =>
                                    {
                                        Toast.MakeText(this, "Det är inte samma streckkod typ som är på artikeln", ToastLength.Short).Show();
                                    });
                                }
                                break;
                            // Any other buffer type counts plain barcodes one by one.
                            default:
                                SimpleBarcode_IncreaseQuantity(e);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Misslyckades att uppdatera antal: " + ex.Message, ToastLength.Short).Show();
                });
            }
        }

        /// <summary>
        /// The focused field decides where the scan goes. After a barcode is filled in, focus moves
        /// to the stock-place field so the next scan lands there.
        /// </summary>
        private void PopulateDialogFromBarcode(BarcodeEventArgs e)
        {
            if (barcodeDialogTxt != null && barcodeDialogTxt.HasFocus)
            {
                if (BarcodeHelper.AiParserVerifyBarcode(e, out ai))
                {
                    AiCode aiCode = ai.GetAiCode();
                    if (!string.IsNullOrEmpty(aiCode.GTIN) || !string.IsNullOrEmpty(aiCode.GTINorContent))
                    {
                        // The GTIN is preferred, and GTINorContent is used only when the GTIN is
                        // empty.
                        string gtin = string.IsNullOrEmpty(aiCode.GTIN) ? aiCode.GTINorContent : aiCode.GTIN;
                        barcodeDialogTxt.Text = gtin;
                        stockplaceDialogTxt.RequestFocus();
                    }
                }
                else
                {
                    if (BarcodeHelper.EANParserVerifyBarcode(e.Barcode, out ep))
                    {
                        EanBarcode eanBarcode = ep.GetBarcode(e.Barcode);
                        if (eanBarcode.TypeOfBarcode == EanBarcode.BarcodeType.Weight)
                        {
                            // Rebuilds the code with the "20" prefix and a zero tail so every
                            // weight of one article gives the same stored barcode. Example:
                            // CompositeArtno "12345" gives "201234500000". The event's Barcode is
                            // overwritten as well.
                            e.Barcode = "20" + eanBarcode.CompositeArtno + "00000";
                            barcodeDialogTxt.Text = e.Barcode;
                            stockplaceDialogTxt.RequestFocus();
                        }
                        else if (eanBarcode.TypeOfBarcode == EanBarcode.BarcodeType.Article)
                        {
                            barcodeDialogTxt.Text = e.Barcode;
                            stockplaceDialogTxt.RequestFocus();
                        }
                    }
                    else
                    {
                        // Codes that parse as neither GS1 nor EAN are used exactly as scanned.
                        barcodeDialogTxt.Text = e.Barcode;
                        stockplaceDialogTxt.RequestFocus();
                    }
                }
            }
            else if(stockplaceDialogTxt != null && stockplaceDialogTxt.HasFocus)
            {
                stockplaceDialogTxt.Text = e.Barcode;
            }
        }

        /// <summary>
        /// The quantity comes from OrderHelper according to the settings and may be null, in which
        /// case nothing changes. A scan with a GTIN must match OriginalParsedBarcode, while a scan
        /// without one is added without any comparison.
        /// </summary>
        private void GS1_VerifyExisting_ScannerBuffer(BarcodeEventArgs e, ScannerBuffer scannerBuffer)
        {
            AiCode aiCode = ai.GetAiCode();

            decimal? quantity = OrderHelper.Set_GS1_Quantity_By_Settings(aiCode, purchaseModel);

            if (!string.IsNullOrEmpty(aiCode.GTIN) || !string.IsNullOrEmpty(aiCode.GTINorContent))
            {
                string gtin = string.IsNullOrEmpty(aiCode.GTIN) ? aiCode.GTINorContent : aiCode.GTIN;
                if (scannerBuffer.OriginalParsedBarcode != gtin)
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Det är inte samma GTIN/Content som är på artikeln", ToastLength.Short).Show();
                    });
                    return;
                }
                else
                {
                    if(quantity != null)
                    {
                        quantity = PopulateViewWithQuantityGS1(scannerBuffer, quantity);
                    }
                }
            }
            else
            {
                if (quantity != null)
                {
                    quantity = PopulateViewWithQuantityGS1(scannerBuffer, quantity);
                }
            }
        }

        /// <summary>
        /// Adds the scanned quantity to the current field value; for example, a field of "2" plus 3
        /// gives 5, formatted with the article's decimals. If the field converts to null, lifted
        /// nullable arithmetic makes the sum null. The result is also written into the buffer so
        /// that it travels back on save.
        /// </summary>
        private decimal? PopulateViewWithQuantityGS1(ScannerBuffer scannerBuffer, decimal? quantity)
        {
            decimal? oldQuantity = SVCultureInvaraint.ConvertToDecimalCultureInfo(purchQty.Text);
            quantity = quantity + oldQuantity;
            scannerBuffer.Items[DataType.QUANTITY].Value = SVCultureInvaraint.ToString_With_Predefinied_Decimals(quantity, UnitHelper.NrOfDecimalsFromArticle(currentProduct));
            RunOnUiThread(() =>
            {
                purchQty.Text = scannerBuffer.Items[DataType.QUANTITY].Value;
            });
            return quantity;
        }


        /// <summary>
        /// Normalizes the decimal separator to the current culture before parsing. Example: "2,5"
        /// in a culture using "." becomes "2.5" and then 3.5. Empty or unparsable text parses as 0,
        /// giving 1.
        /// </summary>
        private string IncreaseQuantityByOne()
        {
            double antalValue = 0;
            string tmpValue = purchQty.Text;

            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
            {
                tmpValue = tmpValue.Replace(",", ".");
            }
            else
            {
                tmpValue = tmpValue.Replace(".", ",");
            }

            Double.TryParse(tmpValue, out antalValue);
            antalValue += 1;

            tmpValue = SVCultureInvaraint.ToString_With_Predefinied_Decimals((double?)antalValue, UnitHelper.NrOfDecimalsFromArticle(currentProduct));

            return tmpValue;
        }

        private void EANP_VerifyAndPopulateView(BarcodeEventArgs e, EanBarcode eanScannedNow)
        {
            // Accepts the scan only if its rebuilt article code equals the buffer's code. Example:
            // field "1.2" plus a scanned weight of 0.8 gives 2.0, which is written to the buffer
            // and the field.
            if (scannerBuffer.OriginalParsedBarcode == "20" + eanScannedNow.CompositeArtno + "00000")
            {
                decimal? quantity = SVCultureInvaraint.ConvertToDecimalCultureInfo(purchQty.Text);
                quantity = quantity + Convert.ToDecimal(eanScannedNow.Quantity);
                scannerBuffer.Items[DataType.QUANTITY].Value = SVCultureInvaraint.ToString_With_Predefinied_Decimals(quantity, UnitHelper.NrOfDecimalsFromArticle(currentProduct));
                RunOnUiThread(() =>
                {
                    purchQty.Text = scannerBuffer.Items[DataType.QUANTITY].Value;
                });
                return;
            }
            else
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Det är inte samma streckkod typ som är på artikeln", ToastLength.Short).Show();
                });
                return;
            }
        }

        private void SimpleBarcode_IncreaseQuantity(BarcodeEventArgs e)
        {
            // Exact string match against the buffer. Each match adds one, and the cursor is placed
            // after the new value.
            if (scannerBuffer.OriginalParsedBarcode == e.Barcode)
            {
                string tmpValue = IncreaseQuantityByOne();
                RunOnUiThread(() =>
                {
                    purchQty.Text = tmpValue;
                    purchQty.SetSelection(tmpValue.Length);
                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Det är inte samma streckkod som är på artikeln", ToastLength.Short).Show();
                });
            }

        }

        /// <summary>
        /// Unhooks the barcode handler so a finishing screen gets no more scans; errors from the
        /// removal are swallowed, and a collection is forced before the base Finish.
        /// </summary>
        public override void Finish()
        {
            try
            {
                OnBarcode -= PurchaseProduct_OnBarcode;
            }
            catch (Exception)
            {
            }
            finally
            {
                GC.Collect();
            }

            base.Finish();
        }
    }
}

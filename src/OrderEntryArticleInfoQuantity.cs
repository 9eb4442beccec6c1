/*
 * Shows one article passed in as JSON through the launching Intent, lets the user enter a quantity
 * and an optional discount, and stores the result as an order line through OrderEntryController
 * before closing. OnCreate reads the Intent extras, fills the stock and price views, restores the
 * discount fields when an existing order line is supplied, and wires the click, editor, long-click
 * and barcode handlers. The save button and the keyboard Done or Enter key all go through
 * SaveArticleToOrderLine, which shares the nr_of_clicks counter so that only the first trigger
 * saves unless that save throws. A scanned barcode that matches the article raises the typed
 * quantity. The menu item and a long press on the reserved label both open ArticleInformation,
 * with booking details from the service when the settings ask for them.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Java.Nio.Channels;
using Logistik.Activities;
using Logistik.Common.Helpers;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models;
using Logistik.Models.OrderEntry.View;
using Logistik.WS;
using Newtonsoft.Json;
using OO4Service;
using static Logistik.OOApplication;
using static Android.Provider.Settings;

namespace Logistik
{
    /// <summary>
    /// Registers the screen as an Android activity whose title comes from the ArticleInformation
    /// string resource.
    /// </summary>
    [Activity(Label = "@string/ArticleInformation")]
    public class OrderEntryArticleInfoQuantity : Logistik.Barcode.BarcodeActivity
    {
        /// <summary>
        /// Created in OnCreate and used both to store the favorite flag and to add or update the
        /// order line on save.
        /// </summary>
        private OrderEntryController oController;
        /// <summary>
        /// Comes from the "orderId" Intent extra and defaults to 0 when it is absent. It is written
        /// onto every saved line, replacing any OrderId copied from an existing line.
        /// </summary>
        private int orderId;
        private EditText quantityOrdered;
        private EditText discountTxt;
        private CheckBox setRest;
        private Spinner discountSpinner;
        private Article article;
        private RelativeLayout relativiLayoutEditPrices;
        /// <summary>
        /// Set only when the "orderLine" extra is non-empty. When it is non-null, OnCreate restores
        /// the line's discount and prices and SaveArticleToOrderLine copies its identity fields.
        /// </summary>
        private Models.OrderEntry.View.Order.OrderLine orderLine;
        private TextView priceText;
        /// <summary>
        /// Shows article.Quantity. On save its text is parsed and added to the newly entered
        /// quantity.
        /// </summary>
        private TextView quantitySelectedBefore;
        private TextView artQuantiyOrderedinStockLabel;
        private LinearLayout productLocationLinearLayout;
        /// <summary>
        /// Filled by the long-click handler with the booking details fetched for the article.
        /// </summary>
        private string bookingResponse;
        private IMenuItem artInfo;
        /// <summary>
        /// Shared by the save button and the editor action. Only the trigger that takes it to 1
        /// saves. It goes back to 0 only when a save throws, so a failed save can be retried.
        /// </summary>
        private int nr_of_clicks;

        /// <summary>
        /// Detaches the barcode handler that OnCreate attached, so scans no longer reach this
        /// activity once it is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            IDisposable[] o = { quantityOrdered, setRest, relativiLayoutEditPrices, priceText, quantitySelectedBefore, artInfo };
            OnBarcode -= OrderEntryArticleInfoQuantity_OnBarcode;
            base.OnDestroy();
        }

        /// <summary>
        /// The order of steps matters. The layout must be set before any FindViewById call, and the
        /// article must be deserialized before the views are filled and before the handlers that
        /// read it are wired.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ArticleInformationQuantity);
            // The Home button enabled here is handled in OnOptionsItemSelected as a back press.
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            var txtArtnr = FindViewById<TextView>(Resource.Id.txtArtnr);
            var txtArtNamn = FindViewById<TextView>(Resource.Id.txtArtNamn);
            var txtAntalILager = FindViewById<TextView>(Resource.Id.txtAntalILager);
            var txtBestAntal = FindViewById<TextView>(Resource.Id.txtBestAntal);
            var txtReservAntal = FindViewById<TextView>(Resource.Id.txtReservAntal);
            this.artQuantiyOrderedinStockLabel = FindViewById<TextView>(Resource.Id.txtReservAntalLabel);
            this.quantitySelectedBefore = FindViewById<TextView>(Resource.Id.txtAntalLevInfo);
            var artUnitCongtentCount = FindViewById<TextView>(Resource.Id.txtEnhet);
            var txtLevAntal = FindViewById<TextView>(Resource.Id.txtLevAntal);

            var textSetRest = FindViewById<TextView>(Resource.Id.txtSetRest);
            this.setRest = FindViewById<CheckBox>(Resource.Id.cbSetRest);
            this.discountSpinner = FindViewById<Spinner>(Resource.Id.discount_type);
            var setFavorite = FindViewById<CheckBox>(Resource.Id.cbFavorite);

            this.quantityOrdered = FindViewById<EditText>(Resource.Id.etQuantity);
            this.priceText = FindViewById<TextView>(Resource.Id.txtPrice);
            this.discountTxt = FindViewById<EditText>(Resource.Id.discount);
            var btnSave = FindViewById<Button>(Resource.Id.btnSaveArticleQuantity);
            var editPrices = FindViewById<Button>(Resource.Id.btnEditPrices);
            var closeEditPrices = FindViewById<ImageButton>(Resource.Id.btnCloseEditPrices);
            this.relativiLayoutEditPrices = FindViewById<RelativeLayout>(Resource.Id.relativi_layout_edit_prices);
            this.productLocationLinearLayout = FindViewById<LinearLayout>(Resource.Id.productLocationLinearLayout);
            // The price edit panel starts hidden. The editPrices button toggles it.
            this.relativiLayoutEditPrices.Visibility = ViewStates.Gone;
            this.oController = new OrderEntryController();

            // The set-as-rest checkbox stays hidden, but its Checked state is still written to
            // art.SetAsRest on save.
            this.setRest.Visibility = ViewStates.Gone;
            this.priceText.ImeOptions = ImeAction.Next;
            this.priceText.Enabled = false;

            this.quantityOrdered.RequestFocus();
            this.orderId = Intent.GetIntExtra("orderId", 0);

            // The scanner buffer supplies the starting quantity, which is read at 122 only when
            // the article is present.
            var scannerBuffer = JsonConvert.DeserializeObject<ScannerBuffer>(Intent.GetStringExtra("ScannerBuffer"));
            var articleInfo = Intent.GetStringExtra("articleInfo");
            var orderLineJson = Intent.GetStringExtra("orderLine");
            if (!String.IsNullOrEmpty(orderLineJson))
            {
                this.orderLine = JsonConvert.DeserializeObject<Models.OrderEntry.View.Order.OrderLine>(orderLineJson);
            }

            article = JsonConvert.DeserializeObject<Models.OrderEntry.View.Article>(articleInfo);

            // With Galbemex active, the product location section is hidden.
            if (ErpHelper.IsGalbemexActive)
            {
                this.productLocationLinearLayout.Visibility = ViewStates.Gone;
            }

            PopulateSpinner();

            if (article != null)
            {
                txtArtnr.Text = article.ArtNr;
                txtArtNamn.Text = article.Description;
                // Each stock figure is formatted with the number of decimals UnitHelper derives
                // from the article's unit.
                txtAntalILager.Text = article.QuantityInStock.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));
                txtBestAntal.Text = article.QuantityAvailable.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));
                txtReservAntal.Text = article.QuantityOrderedInStock.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));

                // The quantity field starts with the scanned QUANTITY value, while the previously
                // selected amount is shown separately below it.
                this.quantityOrdered.Text = scannerBuffer.Items[DataType.QUANTITY].Value;
                this.quantitySelectedBefore.Text = article.Quantity.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));

                if (!string.IsNullOrEmpty(article.Unit))
                {
                    // A unit of "kg" is displayed as "/kg" next to the quantity.
                    artUnitCongtentCount.Text =  "/"+ article.Unit;
                }
                
                setFavorite.Checked = (bool)article.Favorite;

                if (orderLine != null)
                {
                    // A calculated price that differs from the Galbemex price means the line already
                    // carries a discount or new price. In that case the original Galbemex price is
                    // shown struck through, and the discount fields are restored.
                    if (orderLine.CalculatedPrice != orderLine.GalbemexPrice)
                    {
                        // An asterisk after the price marks a percent or currency discount. For
                        // example, a price of 100 with a 10 percent discount shows "100.00 *". A
                        // NewPrice discount shows the plain price, because the new price is
                        // already stored in Price.
                        if (orderLine.Discount != null && orderLine.DiscountType != OrderHelper.DiscountModel.DiscountType.NewPrice)
                        {
                            this.priceText.Text = orderLine.Price.ToString_With_Predefinied_Decimals(2) + " *";
                        }
                        else
                        {
                            this.priceText.Text = orderLine.Price.ToString_With_Predefinied_Decimals(2);
                        }
                        // The set-rest label is reused here to show the original Galbemex price,
                        // struck through by the paint flag on the next line.
                        textSetRest.Text = orderLine.GalbemexPrice.ToString_With_Predefinied_Decimals(2);
                        textSetRest.PaintFlags = PaintFlags.StrikeThruText;
                        this.discountTxt.Text = orderLine.Discount.ToString_With_Predefinied_Decimals(2);
                        // The spinner positions 0 to 3 must follow the order of the discount_type
                        // array (None, Percent, Currency, NewPrice), because saving maps the
                        // selected text back to a type by its string.
                        switch (orderLine.DiscountType)
                        {
                            case Helpers.OrderHelper.DiscountModel.DiscountType.None:
                                {
                                    this.discountSpinner.SetSelection(0);
                                    break;
                                }
                            case Helpers.OrderHelper.DiscountModel.DiscountType.Percent:
                                {
                                    this.discountSpinner.SetSelection(1);
                                    break;
                                }
                            case Helpers.OrderHelper.DiscountModel.DiscountType.Currency:
                                {
                                    this.discountSpinner.SetSelection(2);
                                    break;
                                }
                            case Helpers.OrderHelper.DiscountModel.DiscountType.NewPrice:
                                {
                                    this.discountSpinner.SetSelection(3);
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // When the prices match, no strike-through is shown. The line's own price
                        // is used when it has one, and otherwise the article's price.
                        if (orderLine.Price != null)
                        {
                            textSetRest.Visibility = ViewStates.Gone;
                            this.priceText.Text = orderLine.Price.ToString_With_Predefinied_Decimals(2);
                        }
                        else
                        {
                            textSetRest.Visibility = ViewStates.Gone;
                            this.priceText.Text = article.Price.ToString_With_Predefinied_Decimals(2);
                        }
                    }
                }
                else
                {
                    // For a new line, focus goes to the quantity field and the soft keyboard is
                    // opened so the user can type at once.
                    this.quantityOrdered.RequestFocus();
                    ShowHideKeyboard.ShowKeyboard(quantityOrdered, this);
                    textSetRest.Visibility = ViewStates.Gone;
                    this.priceText.Text = article.Price.ToString_With_Predefinied_Decimals(2);
                }
            }

            this.quantityOrdered.EditorAction += QuantityOrdered_EditorAction;

            artQuantiyOrderedinStockLabel.LongClick += ArtQuantiyOrderedinStockLabel_LongClick;

            // A second tap while the first save is still running, or after it has succeeded, does
            // nothing because the counter is already above 1.
            btnSave.Click += delegate
            {
                nr_of_clicks++;
                if (nr_of_clicks <= 1)
                {
                    SaveArticleToOrderLine(article);
                }
            };

            // Toggling the favorite updates the article in memory and stores the flag through the
            // controller straight away, separately from saving the order line.
            setFavorite.Click += delegate
            {
                article.Favorite = setFavorite.Checked;
                this.oController.AddorUpdateFavoriteToSqlite(article);
            };

            // Opening the panel moves focus to the discount field. Closing it returns focus to the
            // quantity field.
            editPrices.Click += delegate
            {
                if (this.relativiLayoutEditPrices.Visibility == ViewStates.Gone)
                {
                    this.relativiLayoutEditPrices.Visibility = ViewStates.Visible;
                    this.discountTxt.RequestFocus();
                }
                else
                {
                    this.relativiLayoutEditPrices.Visibility = ViewStates.Gone;
                    this.quantityOrdered.RequestFocus();
                }
            };

            // Barcode events are attached last, after the article has been set, because the
            // handler compares against article.Barcode.
            OnBarcode += OrderEntryArticleInfoQuantity_OnBarcode;
        }

        /// <summary>
        /// Builds a booking request from the article number and the active service's access key. A
        /// non-null response leads to GetMoreArticleInfo(string), which decides on its own whether
        /// to fetch again. Any exception ends the handler with no message to the user.
        /// </summary>
        private async void ArtQuantiyOrderedinStockLabel_LongClick(object sender, View.LongClickEventArgs e)
        {
            var request = new OO4Service.GetArticleBookingsRequest
            {
                ArticleNo = this.article.ArtNr,
                AccessKey = ServiceHelper.GetActiveOO4Server().AccessKey
            };

            try
            {
                bookingResponse = await OO4Helper.GetArticleBookingDetails(request);

                if (bookingResponse != null)
                {
                    await GetMoreArticleInfo(bookingResponse);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Saves on the soft keyboard's Done action. It also saves on ImeNull, which is what a
        /// hardware Enter key produces. That event arrives for both key down and key up, so
        /// checking for Down makes one press count once.
        /// </summary>
        private void QuantityOrdered_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Done)
            {
                nr_of_clicks++;
                if (nr_of_clicks <= 1)
                {
                    SaveArticleToOrderLine(article);
                }
            }
            else if (e.ActionId == ImeAction.ImeNull)
            {
                if (e.Event.Action.Equals(KeyEventActions.Down))
                {
                    nr_of_clicks++;
                    if (nr_of_clicks <= 1)
                    {
                        SaveArticleToOrderLine(article);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the discount spinner from the discount_type string array. The positions of that
        /// array are the ones OnCreate selects by index.
        /// </summary>
        void PopulateSpinner()
        {
            var adapter = ArrayAdapter.CreateFromResource(
                    this, Resource.Array.discount_type, Resource.Layout.SpinnerItem);

            adapter.SetDropDownViewResource(Resource.Layout.SpinnerDropDownItem);

            this.discountSpinner.Adapter = adapter;
        }

        /// <summary>
        /// A scan of a different barcode only shows a toast and leaves the quantity as it is. For a
        /// matching scan, the increment comes from the increase-mode setting, and a null, zero or
        /// negative increment is ignored.
        /// </summary>
        private void OrderEntryArticleInfoQuantity_OnBarcode(object sender, Barcode.BarcodeEventArgs e)
        {
            if (e.Barcode != article.Barcode)
            {
                Toast.MakeText(this, "Det är inte samma streckkod som är på artikeln", ToastLength.Long).Show();
                return;
            }
            else
            {
                var quantity = OrderHelper.GetQuantity_Settings_IncreaseMode();
                if (quantity != null)
                {
                    if (quantity > 0)
                    {
                        // The quantity field is updated on the UI thread because the barcode event
                        // may not arrive on it.
                        RunOnUiThread(() =>
                        {
                            IncreaseQuantityFromServer((decimal)quantity);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Parses the current field text, adds the increment and writes the sum back. For example,
        /// "2" plus an increment of 1 gives 3.
        /// </summary>
        public void IncreaseQuantityFromServer(decimal d)
        {
            decimal quantity = SVCultureInvaraint.ConvertToDecimalCultureInfo(quantityOrdered.Text);
            quantity = quantity + d;
            quantityOrdered.Text = quantity.ToStringCultureInfoNonZero();
        }

        /// <summary>
        /// Builds a fresh order line from the article and the entered values, prices it from the
        /// discount fields, and then adds or updates it before closing the activity.
        /// </summary>
        private void SaveArticleToOrderLine(Article art)
        {
            try
            {
                string qait = quantityOrdered.Text;

                string qa = this.quantitySelectedBefore.Text;

                var d1 = SVCultureInvaraint.ConvertToDecimalCultureInfo(qait);
                var d2 = SVCultureInvaraint.ConvertToDecimalCultureInfo(qa);

                // The stored quantity is the entered amount plus the amount selected before. For
                // example, entering 3 when 2 was already selected stores 5.
                art.Quantity = d1 + d2;
                art.SetAsRest = this.setRest.Checked;
                //Here we aggregate and update to the data store

                Models.OrderEntry.View.Order.OrderLine orderLine = new Models.OrderEntry.View.Order.OrderLine();
                // When an existing line is edited, its ids, place, package, prices, group and
                // Galbemex row number carry over, so the update targets the same row and keeps its
                // original price basis.
                if (this.orderLine != null)
                {
                    orderLine.Id = this.orderLine.Id;
                    orderLine.RowNumber = this.orderLine.RowNumber;
                    orderLine.KolliNr = this.orderLine.KolliNr;
                    orderLine.OrderId = this.orderLine.OrderId;
                    orderLine.Price = this.orderLine.Price;
                    orderLine.GalbemexPrice = this.orderLine.GalbemexPrice;
                    orderLine.CalculatedPrice = this.orderLine.CalculatedPrice;
                    orderLine.GroupNr = this.orderLine.GroupNr;
                    orderLine.GroupName = this.orderLine.GroupName;
                    orderLine.GalbemexRowNumber = this.orderLine.GalbemexRowNumber;
                }
                else
                {
                    // For a new line, the line Id comes from the article, and the price,
                    // calculated price and Galbemex price all start at the article price.
                    orderLine.Id = art.Id;
                    orderLine.Price = art.Price;
                    orderLine.CalculatedPrice = art.Price;
                    orderLine.GalbemexPrice = art.Price;
                }

                orderLine.OrderId = orderId;
                orderLine.ArtNr = art.ArtNr;
                orderLine.Description = art.Description;
                orderLine.TextRow = art.TextRow;
                orderLine.QuantityOrdered = art.Quantity;
                orderLine.Currency = art.Currency;
                orderLine.Unit = art.Unit;
                orderLine.Weight = art.Weight;
                // The discount type is looked up from the spinner's displayed text. A null
                // selection is passed on as null.
                orderLine.DiscountType = Helpers.OrderHelper.DiscountModel.getDiscountTypeByString(this.discountSpinner.SelectedItem?.ToString());
                // With an empty discount field, no discount is recalculated, so CalculatedPrice
                // keeps the value copied or set above.
                if (!string.IsNullOrEmpty(this.discountTxt.Text))
                {
                    orderLine.Discount = SVCultureInvaraint.ConvertToDecimalCultureInfo(this.discountTxt.Text);
                    switch (orderLine.DiscountType)
                    {
                        case Helpers.OrderHelper.DiscountModel.DiscountType.None:
                            {
                                orderLine.DiscountType = Helpers.OrderHelper.DiscountModel.DiscountType.None;
                                orderLine.CalculatedPrice = orderLine.Price;
                                break;
                            }
                        case Helpers.OrderHelper.DiscountModel.DiscountType.Currency:
                            {
                                orderLine.DiscountType = Helpers.OrderHelper.DiscountModel.DiscountType.Currency;
                                // A currency discount subtracts a fixed amount. For example, a
                                // price of 100 with a discount of 15 gives 85.
                                orderLine.CalculatedPrice = orderLine.Price - orderLine.Discount;
                                break;
                            }
                        case Helpers.OrderHelper.DiscountModel.DiscountType.NewPrice:
                            {
                                orderLine.DiscountType = Helpers.OrderHelper.DiscountModel.DiscountType.NewPrice;
                                // NewPrice replaces Price with the typed value itself, so both
                                // Price and CalculatedPrice become that value.
                                orderLine.Price = SVCultureInvaraint.ConvertToDecimalCultureInfo(this.discountTxt.Text);
                                orderLine.CalculatedPrice = orderLine.Price;
                                break;
                            }
                        case Helpers.OrderHelper.DiscountModel.DiscountType.Percent:
                            {
                                orderLine.DiscountType = Helpers.OrderHelper.DiscountModel.DiscountType.Percent;
                                // A percent discount takes that share off the price, with a null
                                // price or discount treated as 0. For example, 100 - 100 * (10 /
                                // 100) gives 90.
                                orderLine.CalculatedPrice = (orderLine.Price ?? 0) - (orderLine.Price ?? 0) * ((orderLine.Discount ?? 0) / 100);
                                break;
                            }
                    }
                }

                // The row total is computed from the priced line and the combined quantity.
                orderLine.TotalSumma = OrderHelper.CalcRowTotalAfterChanged(orderLine, art.Quantity);
                // The choice depends on the article's Id, not on the line's Id. An article Id of
                // -1 adds a new row, and any other value updates the existing one.
                if (art.Id == -1)
                {
                    oController.AddOrderLineToOrderInDatabase(orderLine);
                }
                else
                {
                    oController.UpdateOrderLineInDatabase(orderLine);
                }

                // The activity closes only after the database call returns without throwing.
                Finish();

            }
            catch (Exception ex)
            {
                // Resetting the counter lets the save button or the Enter key try again after a
                // failed save.
                nr_of_clicks = 0;
            }
        }

        /// <summary>
        /// Runs each time the menu is prepared and retitles the menuArtsInf item from optionMenu.
        /// The item must exist in the inflated menu for SetTitle to work.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            this.artInfo = menu.FindItem(Resource.Id.menuArtsInf);
            artInfo.SetTitle("Mer artikel info");

            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.optionMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menuStart:
                    Intent startPage = new Intent(this, typeof(MainActivity));
                    StartActivity(startPage);
                    break;
                case Resource.Id.menuOptions:
                    Intent settings = new Intent(this, typeof(UserSettings));
                    StartActivity(settings);
                    break;
                case Resource.Id.menuArtsInf:
                    // The returned task is discarded, so its exceptions are not observed here.
                    _ = GetMoreArticleInfo();
                    break;
                // The action bar's Home arrow behaves like the back button.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
                default:
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Copies the article's descriptive fields and its formatted stock figures into a
        /// ProductInfoModel. It then fetches bookings only when the SEARCH_ARTICLE_BOOKINGS setting
        /// equals 1, attaches them when they are not blank, and starts ArticleInformation with the
        /// model.
        /// </summary>
        private async Task GetMoreArticleInfo()
        {
            var model = new ProductInfoModel();
            model.ProdName = article.Description;
            model.ProdNo = article.ArtNr;
            model.Unit = article.Unit;
            model.Barcode = article.Barcode;

            model.ExtraDescription = article.ExtraDescription;
            model.Note1 = article.Remark1;
            model.Note2 = article.Remark2;
            model.StockPlace = article.StockPlace;
            model.AvailableInStock = article.QuantityAvailable.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));
            model.QuantityInStock = article.QuantityInStock.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));

            Intent intent = new Intent(this, typeof(Activities.ArticleInformation));


            // This local variable hides the field of the same name, so the fetch here leaves the
            // field unchanged.
            string bookingResponse = null;
            //should search bookings
            if (OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS != null)
            {
                if (OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS == 1)
                {
                    var request = new OO4Service.GetArticleBookingsRequest
                    {
                        ArticleNo = model.ProdNo,
                        AccessKey = ServiceHelper.GetActiveOO4Server().AccessKey
                    };
                    bookingResponse = await OO4Helper.GetArticleBookingDetails(request);
                    if (!string.IsNullOrWhiteSpace(bookingResponse))
                    {
                        intent.PutExtra("BookingInfo", bookingResponse);
                    }
                }
            }
            intent.PutExtra("Product", model);
            intent.PutExtra("Application", "OrderOnline"); //default application

            StartActivity(intent);
        }

        /// <summary>
        /// Builds the same model as the parameterless overload. It sets the parameter to null and
        /// makes its own fetch under the same setting check.
        /// </summary>
        private async Task GetMoreArticleInfo(string bookingResponse)
        {
            var model = new ProductInfoModel();
            model.ProdName = article.Description;
            model.ProdNo = article.ArtNr;
            model.Unit = article.Unit;
            model.Barcode = article.Barcode;

            model.ExtraDescription = article.ExtraDescription;
            model.Note1 = article.Remark1;
            model.Note2 = article.Remark2;
            model.StockPlace = article.StockPlace;
            model.AvailableInStock = article.QuantityAvailable.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));
            model.QuantityInStock = article.QuantityInStock.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));

            Intent intent = new Intent(this, typeof(Activities.ArticleInformation));
            //should search bookings
            bookingResponse = null;
            if (OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS != null)
            {
                if (OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS == 1)
                {
                    var request = new OO4Service.GetArticleBookingsRequest
                    {
                        ArticleNo = model.ProdNo,
                        AccessKey = ServiceHelper.GetActiveOO4Server().AccessKey
                    };
                    bookingResponse = await OO4Helper.GetArticleBookingDetails(request);
                    if (!string.IsNullOrWhiteSpace(bookingResponse))
                    {
                        intent.PutExtra("BookingInfo", bookingResponse);
                    }
                }
            }
            intent.PutExtra("Product", model);
            intent.PutExtra("Application", "OrderOnline"); //default application
            // BookingInfo is written again regardless of the earlier check. The extra is therefore
            // present even when the fetch was skipped or came back blank, and in that case it
            // holds null or the blank text.
            intent.PutExtra("BookingInfo", bookingResponse);
            StartActivity(intent);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}

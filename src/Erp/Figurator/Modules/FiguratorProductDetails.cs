/*
 * Shows one product so the user can pick it against a purchase line or book it as an article, and
 * returns the result to the calling activity. OnCreate reads the Figurator warehouse, loads its
 * locations and the product from the server, then fills the form in one of two modes chosen by the
 * "model" intent extra. A hosted BatchAndSerialNumberFragment holds the batch and serial inputs,
 * and the location autocomplete, barcode scans and fragment callbacks all update the shared
 * location and quantity fields. SaveAsync validates those fields, registers unknown batch and
 * serial values, and finishes with Result.Ok and the updated model serialized into the result
 * intent.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductLocation;
using Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Models;
using Flurl.Http;
using Flurl.Http.Configuration;
using Logistik.Barcode;
using Logistik.Common.Enums;
using Logistik.Controllers;
using Logistik.Erp.Figurator.Exceptions;
using Logistik.Erp.Figurator.Fragments;
using Logistik.Models;
using Logistik.Models.OrderEntry.View;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using static System.Collections.Specialized.BitVector32;
using AlertDialog = Android.App.AlertDialog;

namespace Logistik.Erp.Figurator.Modules
{
    [Activity(Label = "Plock av artikel")]
    public class FiguratorProductDetails : BarcodeActivity, QuantityChangeListener
    {
        /// <summary>
        /// Warehouse of the active Figurator server. It is read in OnCreate and read again in
        /// OnResume, so a server change made elsewhere takes effect when the user returns.
        /// </summary>
        private string _warehouseId;
        private EditText stockTxt;
        private EditText artBarcode;
        private EditText selectedQuantity;
        private TextView? _productId;
        private TextView artName;
        private TextView expected;
        private TextView orderNumber;
        private TextView alreadyPicked;
        private TextView AvailableQuantity;
        private TextView StandardLocationText;
        private TextView artUnit;
        private AutoCompleteTextView? availableProductLocationsAC;
        private Dialog? _dialog;
        private ActionBar actionBar;
        private LinearLayout linearLayoutInfo;
        private LinearLayout frameLayout;
        private LinearLayout alreadyPickedRow;
        private LinearLayout expextedRow;
        private LinearLayout QuantityRow;
        private LinearLayout StandardLocationLayout;
        private LinearLayout linearUnitLayout;
        private SearchView? searchView;
        Button _saveButton;
        private ProgressDialog? _progressDialog;
        private DpabProduct _product;
        /// <summary>
        /// Every location of the warehouse, not only those holding this product. It fills the
        /// location dropdown.
        /// </summary>
        private List<ProductLocationListResponse> _productLocations = new List<ProductLocationListResponse> { };
        /// <summary>
        /// Created by SetBatchAndSerialFragment in either mode. Save, validation and quantity
        /// lookup read its batchNumberAC and serialNumberAC texts.
        /// </summary>
        private BatchAndSerialNumberFragment batchAndSerialfragment;
        private ISharedPreferences _prefs;
        private ISharedPreferencesEditor _editor;
        /// <summary>
        /// Set only in purchase-pick mode. SaveAsync uses a null value here to choose the
        /// article-booking path.
        /// </summary>
        private ProductInfoModel articleModel;
        private DpabSalesOrderLine? orderLine;
        /// <summary>
        /// Location last chosen from the dropdown, by scan or by SetAvailableProductLocation.
        /// SetAvailableQuantity matches stock rows on it.
        /// </summary>
        private string? _selectedProductLocationSource;
        /// <summary>
        /// Intent that started the activity. The article-booking save returns its result through
        /// this same intent.
        /// </summary>
        private Intent prevIntent;
        private Dialog myDialog;
        private Spinner spinner;
        private EditText spinnerText;
        private Article? article;
        private PurchaseLineModel? purchaseModel;
        /// <summary>
        /// When the "NewProduct" extra is true, the available-quantity row is hidden.
        /// </summary>
        private bool NewProduct;
        private LinearLayout AvailableQuantityRow;

        /// <summary>
        /// The steps run in order inside one async method, so _productLocations is loaded before
        /// SetBatchAndSerialFragment builds the location dropdown from it.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            // Flurl global settings apply to every Flurl call in the process, not only those made
            // from this screen.
            FlurlHttp.GlobalSettings.Timeout = TimeSpan.FromSeconds(10);
            base.OnCreate(savedInstanceState);
            this.ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            this.ActionBar.SetHomeButtonEnabled(true);
            this.ActionBar.SetDisplayHomeAsUpEnabled(true);
            SetContentView(Resource.Layout.figurator_product_details);

            prevIntent = Intent;

            _productId = FindViewById<TextView>(Resource.Id.productIdTxt);
            alreadyPicked = FindViewById<TextView>(Resource.Id.alreadyPickedTxt);
            AvailableQuantity = FindViewById<TextView>(Resource.Id.AvailableQuantity);
            orderNumber = FindViewById<TextView>(Resource.Id.orderNumberTxt);
            expected = FindViewById<TextView>(Resource.Id.expectedTxt);
            artName = FindViewById<TextView>(Resource.Id.artNameTxt);
            artBarcode = FindViewById<EditText>(Resource.Id.artBarcodeTxt);
            stockTxt = FindViewById<EditText>(Resource.Id.stockBalanceTxt);
            linearLayoutInfo = FindViewById<LinearLayout>(Resource.Id.linearLayoutInfo);
            frameLayout = FindViewById<LinearLayout>(Resource.Id.frameLayout);
            alreadyPickedRow = FindViewById<LinearLayout>(Resource.Id.alreadyPickedRow);
            QuantityRow = FindViewById<LinearLayout>(Resource.Id.QuantityRow);
            expextedRow = FindViewById<LinearLayout>(Resource.Id.expextedRow);
            selectedQuantity = FindViewById<EditText>(Resource.Id.selectedQuantityTxt);
            availableProductLocationsAC = FindViewById<AutoCompleteTextView>(Resource.Id.availableProductLocationsAC);

            AvailableQuantityRow = FindViewById<LinearLayout>(Resource.Id.AvailableQuantityRow);
            
            StandardLocationText = FindViewById<TextView>(Resource.Id.StandardLocationTxt);
            StandardLocationLayout = FindViewById<LinearLayout>(Resource.Id.StandardLocationLayout);
            artUnit = FindViewById<TextView>(Resource.Id.artUnitTxt);
            linearUnitLayout = FindViewById<LinearLayout>(Resource.Id.UnitLayout);

            // Adding Events to Handle AutoComplete Dropdown
            availableProductLocationsAC.Click += AvailableProductLocationsAC_Click;
            availableProductLocationsAC.FocusChange += AvailableProductLocationsAC_FocusChange;
            availableProductLocationsAC.ItemClick += AvailableProductLocationsAC_ItemClick;

            _saveButton = FindViewById<Button>(Resource.Id.saveBtn);
            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            OnBarcode += Helper_OnBarcode;
            _warehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;
            // Awaited before either mode runs, because SetAvailableProductLocation reads this list
            // when the fragment is set up.
            _productLocations = await FiguratorController.GetProductLocationsAsync(_warehouseId);
            // The quantity starts at zero. Product-barcode scans increment from this value.
            selectedQuantity.Text = "0.00";

            _saveButton.Click += async (e, args) =>
            {
                await SaveAsync();
            };

            NewProduct = Intent.GetBooleanExtra("NewProduct", false);

            if (NewProduct)
            {
                AvailableQuantityRow.Visibility = ViewStates.Gone;
            }

            // "ProductInfoModel" means picking a purchase line and "Article" means booking an
            // article. Any other value leaves the mode-specific fields unset.
            string model = Intent.GetStringExtra("model");
            //Checking Load for Pick
            if (model == "ProductInfoModel")
            {
                // The parcelable extra is cast through JavaCast so its properties can be read as a
                // ProductInfoModel.
                articleModel = (ProductInfoModel)Intent.GetParcelableExtra("ArticleInformation").JavaCast<ProductInfoModel>();
                // The purchase line itself comes from the PurchaseController singleton, not from
                // the intent.
                purchaseModel = PurchaseController.Instance.PurchaseProduct;
                // Populate For Pick
                _productId.Text = purchaseModel.ProductNo;
                alreadyPicked.Text = purchaseModel.QuantityAlreadyPicked.ToString("0.00");
                expected.Text = purchaseModel.ExpectedNo.ToString("0.00");
                _product = await FiguratorController.GetProductsAsync(articleModel.ProdNo);
                // The product's standard location for this warehouse. It is empty when no
                // standard-location entry matches _warehouseId.
                var standardLocations = _product.ProductStandardLocations.FirstOrDefault(x => x.WarehouseId == _warehouseId)?.LocationId ?? string.Empty;
                StandardLocationText.Text = standardLocations;
                artName.Text = _product.Name;
                // The purchase unit is shown when it is set. For example, a blank FK_UnitId falls
                // back to BaseUnit.
                artUnit.Text = !string.IsNullOrWhiteSpace(_product.PurchaseSetup?.FK_UnitId) ? _product.PurchaseSetup?.FK_UnitId : _product.BaseUnit;
                // Passes the line's stored batch, serial and location so a line that was picked
                // before reopens with its previous choices.
                SetBatchAndSerialFragment(_product, purchaseModel.BatchNr, purchaseModel.SerialNr, locationId: purchaseModel.LocationId);
                availableProductLocationsAC.Text = purchaseModel.LocationId;

                // For Restflag Disabled the save Button
                if (purchaseModel.ExpectedNo == (double)purchaseModel.QuantityAlreadyPicked)
                {
                    _saveButton.Visibility = ViewStates.Gone;
                    QuantityRow.Visibility= ViewStates.Gone;
                    availableProductLocationsAC.InputType = Android.Text.InputTypes.Null;
                    batchAndSerialfragment.DisabledSerial = true;
                    batchAndSerialfragment.DisabledBatch= true;
                }
                else
                {
                    _saveButton.Visibility = ViewStates.Visible;
                    QuantityRow.Visibility = ViewStates.Visible;
                }
                expextedRow.Visibility = ViewStates.Visible;
                alreadyPickedRow.Visibility = ViewStates.Visible;
                // The fragment calls OnQuantityChange through this listener.
                batchAndSerialfragment.quantityChangeListener = this;
            }
            else if(model == "Article")
            {
                // Populating Picking Booking
                article = JsonConvert.DeserializeObject<Article>(Intent.GetStringExtra("modelData"));
                // The product number comes from the Article JSON in the "modelData" extra.
                _product = await FiguratorController.GetProductsAsync(article.ArtNr);
                artName.Text = _product.Name;
                _productId.Text = article.ArtNr;

                artUnit.Text = !string.IsNullOrWhiteSpace(_product.PurchaseSetup?.FK_UnitId) ? _product.PurchaseSetup?.FK_UnitId : _product.BaseUnit;
                // Booking starts with blank batch, serial and location. Expected and
                // already-picked rows are hidden because there is no purchase line to compare
                // against.
                SetBatchAndSerialFragment(_product, batch: "", serail: "", locationId: "");
                expextedRow.Visibility = ViewStates.Gone;
                alreadyPickedRow.Visibility = ViewStates.Gone;
                batchAndSerialfragment.quantityChangeListener = this;
            }
            // These flags are copied from the intent after the fragment exists, so they need a
            // mode to have created it.
            batchAndSerialfragment.EnableNewBatch = Intent.GetBooleanExtra("EnableNewBatch", false);
            batchAndSerialfragment.EnableNewSerial = Intent.GetBooleanExtra("EnableNewSerial", false);
        }

        /// <summary>
        /// Asks for confirmation first. Only the positive button calls removeLine, and the negative
        /// button just closes the dialog.
        /// </summary>
        private void Remove()
        {
            myDialog = new Dialog(this);
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(Resources.GetString(Resource.String.Delete));
            builder.SetMessage(Resources.GetString(Resource.String.AskRemoveLine));
            builder.SetPositiveButton(Resources.GetString(Resource.String.Yes), (a, c) =>
            {
                removeLine();
            });
            builder.SetNegativeButton(Resources.GetString(Resource.String.No), (a, c) =>
            {
                myDialog.Dismiss();
            });
            myDialog = builder.Create();
            myDialog.Show();
        }

        /// <summary>
        /// Sends the unchanged purchase line back to PurchaseDetails with "remove" set to true and
        /// "RestFlag" set to false, then closes the activity. The dates use Json.NET's Microsoft
        /// date format, the same setting SaveAsync uses.
        /// </summary>
        private void removeLine()
        {

            Intent prevIntent = new Intent(this, typeof(Activities.PurchaseDetails));
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
            };
            //Serialize PurchaseLineModel object
            String jsonPurchaseModel = JsonConvert.SerializeObject(purchaseModel, settings);
            //Passing PurchaseLineModel object as Json to PurchaseDetails
            prevIntent.PutExtra("PurchaseLineModel", jsonPurchaseModel);
            prevIntent.PutExtra("remove", true);
            prevIntent.PutExtra("RestFlag", false);
            SetResult(Result.Ok, prevIntent);
            Finish();
        }

        /// <summary>
        /// Looks for the stock row that matches the selected location and the fragment's current
        /// serial and batch texts, and shows its Available quantity. With no match the previous
        /// text stays. Exceptions are caught and leave the display as it was.
        /// </summary>
        private void SetAvailableQuantity()
        {
            try
            {
                if ((_product is not null) && _product.ProductStock.Count > 0)
                {
                    var stockAvailable = _product.ProductStock.FirstOrDefault(x => x.LocationId == _selectedProductLocationSource && x.TrackingSerialId == batchAndSerialfragment?.serialNumberAC?.Text && x.TrackingBatchId == batchAndSerialfragment?.batchNumberAC?.Text);
                    if (stockAvailable is not null)
                    {
                        AvailableQuantity.Text = stockAvailable.Available.ToString("0.00");
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The dropdown lists the distinct non-empty location ids of the warehouse. A non-empty
        /// locationId is preselected. SetText with false does not filter the dropdown, and the
        /// matching stock quantity is then shown.
        /// </summary>
        private void SetAvailableProductLocation(DpabProduct _product, string locationId)
        {
            try
            {
                if (_product is not null)
                {
                    var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, _productLocations.Where(x => x.LocationId != "").Select(x => x.LocationId).Distinct().ToArray());
                    availableProductLocationsAC.Adapter = adapter;

                    if (!string.IsNullOrEmpty(locationId))
                    {
                        availableProductLocationsAC.SetText(locationId, false);
                        _selectedProductLocationSource = locationId;
                        SetAvailableQuantity();
                    }
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                });
            }
        }

        #region EventHandler For locationIdAc AutoComplete

        /// <summary>
        /// Opening the dropdown on click, and on focus below, lists all locations without requiring
        /// typing first.
        /// </summary>
        private void AvailableProductLocationsAC_Click(object? e, EventArgs args)
        {
            var autoCompleteTextView = e as AutoCompleteTextView;
            autoCompleteTextView.ShowDropDown();
        }

        private void AvailableProductLocationsAC_FocusChange(object? e, View.FocusChangeEventArgs args)
        {
            var autoCompleteTextView = e as AutoCompleteTextView;
            autoCompleteTextView.ShowDropDown();
        }
        /// <summary>
        /// The chosen text is read back from the adapter by position. The fragment gets the new
        /// location with blank batch and serial values.
        /// </summary>
        private void AvailableProductLocationsAC_ItemClick(object? sender, AdapterView.ItemClickEventArgs e)
        {
            int position = e.Position;

            var arrayAdapter = availableProductLocationsAC.Adapter as ArrayAdapter<string>;
            var locationId = arrayAdapter.GetItem(position);
            _selectedProductLocationSource = locationId;
            batchAndSerialfragment.SetLocation(locationId, "", "");
        }

        #endregion
        /// <summary>
        /// newInstance takes serial before batch, the opposite of this method's parameter order.
        /// With an order line and an active batch or serial dimension, the tracking values and,
        /// when set, the storage location come from the order line. Otherwise the given values are
        /// used. The fragment is added to the fragmentBatchAndSerial container under its class name
        /// as tag.
        /// </summary>
        private void SetBatchAndSerialFragment(DpabProduct product, string batch = "", string serail = "", string locationId = "")
        {
            var transaction = SupportFragmentManager.BeginTransaction();
            if (orderLine != null && (product.ActiveTransactionDimensions.BatchIdDimensionActive || product.ActiveTransactionDimensions.SerialIdDimensionActive))
            {
                var batchId = orderLine.OrderLine.DpabProductDimension.DpabTracking.BatchId;
                var serialId = orderLine.OrderLine.DpabProductDimension.DpabTracking.SerialId;
                if (orderLine.OrderLine.DpabProductDimension.DpabStorage != null &&
                    orderLine.OrderLine.DpabProductDimension.DpabStorage.LocationId != null)
                {
                    locationId = orderLine.OrderLine.DpabProductDimension.DpabStorage.LocationId;
                }
                batchAndSerialfragment = BatchAndSerialNumberFragment.newInstance(product, serialId, batchId, locationId);
                SetAvailableProductLocation(product, orderLine.OrderLine.DpabProductDimension.DpabStorage.LocationId);
            }
            else
            {
                batchAndSerialfragment = BatchAndSerialNumberFragment.newInstance(product, serail, batch, locationId);
                SetAvailableProductLocation(product, "");
            }
            transaction.Add(Resource.Id.fragmentBatchAndSerial, batchAndSerialfragment, nameof(BatchAndSerialNumberFragment));
            transaction.Commit();
        }

        #region "Barcode"
        /// <summary>
        /// Unsubscribes the barcode handler that OnCreate attached, so scans stop reaching this
        /// activity once it finishes.
        /// </summary>
        public override void Finish()
        {
            OnBarcode -= Helper_OnBarcode;
            base.Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _warehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;
        }
        #endregion

        /// <summary>
        /// Each early return and each failure shows a message and leaves the activity open. Only a
        /// completed save sets Result.Ok and finishes.
        /// </summary>
        private async Task SaveAsync()
        {
            try
            {
                // Matches on the typed location, batch and serial. The result is not read later in
                // this method.
                var productStockItem = _product.ProductStock
                .FirstOrDefault(x => x.LocationId == this.availableProductLocationsAC.Text &&
                                    x.TrackingBatchId == batchAndSerialfragment?.batchNumberAC?.Text &&
                                    x.TrackingSerialId == batchAndSerialfragment?.serialNumberAC?.Text);
                
                // A batch text of "TBD" is rejected with its own message through
                // InvalidBatchException.
                if((batchAndSerialfragment == null ? "" : batchAndSerialfragment.batchNumberAC.Text) == "TBD")
                {
                    throw new InvalidBatchException();
                }
                (bool valid, var message) = ValidateLocationBatchAndSerialNumber(_product, availableProductLocationsAC?.Text, batchAndSerialfragment?.batchNumberAC?.Text, batchAndSerialfragment?.serialNumberAC?.Text);
                if (valid)
                {
                    DismissProgressDialog();
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, message, ToastLength.Long).Show();
                    });
                    return;
                }

                // An empty quantity text skips saving, and no message is shown here.
                if (!string.IsNullOrEmpty(selectedQuantity.Text))
                {
                    StartProgressDialog(Resources.GetString(Resource.String.Validation_Loading));

                    //Load for booking
                    if (articleModel == null)
                    {
                        //create new Article
                        List<Article> articles = new List<Article>();
                        // decimal.Parse throws on non-numeric text. The general catch below then
                        // shows the error dialog.
                        article.Quantity = decimal.Parse(selectedQuantity.Text);
                        article.StockPlace = availableProductLocationsAC.Text;
                        article.Batch = batchAndSerialfragment == null ? "" : batchAndSerialfragment.batchNumberAC.Text;
                        article.SerialNumber = batchAndSerialfragment == null ? "" : batchAndSerialfragment.serialNumberAC.Text;
                        article.LocationId = availableProductLocationsAC.Text;
                        articles.Add(article);
                        // New batch and serial values are registered with the server before the
                        // article is returned. Their own failures only show a toast, and saving
                        // continues.
                        await SaveBatchNumber();
                        await SaveSerialNumber();
                        // The article goes back as a one-element JSON list under "articleInfo".
                        prevIntent.PutExtra("articleInfo", JsonConvert.SerializeObject(articles));
                        SetResult(Result.Ok, prevIntent);
                        Finish();
                    }

                    //Load for Pick
                    else
                    {
                        if (!string.IsNullOrEmpty(selectedQuantity.Text))
                        {
                            // Entered quantity must be zero or more and no higher than
                            // DeliveryRemainder. For example, with a remainder of 5, entering 6
                            // shows the message followed by "5.00" and stops.
                            if (double.Parse(selectedQuantity.Text) < 0)
                            {
                                Toast.MakeText(this, Resources.GetString(Resource.String.ValueGreaterThanZero), ToastLength.Short).Show();
                                DismissProgressDialog();
                                return;
                            }
                            if (double.Parse(selectedQuantity.Text) > (double)purchaseModel.DeliveryRemainder)
                            {
                                Toast.MakeText(this, Resources.GetString(Resource.String.ValueLessThanExpected) + " " + purchaseModel.DeliveryRemainder.ToString("0.00") + " ", ToastLength.Short).Show();
                                DismissProgressDialog();
                                return;
                            }
                            await SaveBatchNumber();
                            await SaveSerialNumber();
                            // The entered value replaces the previous picked amounts instead of
                            // adding to them. For example, remainder 5 and entry 3 give
                            // QuantityPicked 3, QuantityAlreadyPicked 3 and remainder 2.
                            purchaseModel.QuantityPicked = double.Parse(selectedQuantity.Text);
                            purchaseModel.QuantityAlreadyPicked = purchaseModel.QuantityPicked;
                            purchaseModel.DeliveryRemainder -= (decimal)purchaseModel.QuantityPicked;
                            purchaseModel.BatchNr = batchAndSerialfragment == null ? "" : batchAndSerialfragment.batchNumberAC.Text;
                            purchaseModel.SerialNr = batchAndSerialfragment == null ? "" : batchAndSerialfragment.serialNumberAC.Text;
                            purchaseModel.LocationId = availableProductLocationsAC.Text;
                            Intent prevIntent = new Intent(this, typeof(Activities.PurchaseDetails));
                            JsonSerializerSettings settings = new JsonSerializerSettings
                            {
                                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                            };
                            //Serialize PurchaseLineModel object
                            String jsonPurchaseModel = JsonConvert.SerializeObject(purchaseModel, settings);
                            //Passing PurchaseLineModel object as Json to PurchaseDetails
                            prevIntent.PutExtra("PurchaseLineModel", jsonPurchaseModel);
                            // The caller gets the updated line as JSON and the line's
                            // RestFlagIsSet value.
                            prevIntent.PutExtra("RestFlag", purchaseModel.RestFlagIsSet);
                            SetResult(Result.Ok, prevIntent);
                            Finish();
                        }
                        else
                        {
                            Toast.MakeText(this, "Antal är tomt", ToastLength.Short).Show();
                        }
                    }
                }
            }
            catch (InvalidBatchException ex)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.BatchNumberTBD), ToastLength.Long).Show();
                });
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    DisplayDialogQuestions(Resources.GetString(Resource.String.ErrorOccur), Resources.GetString(Resource.String.ConnectionOrOfflineErrorDescription));
                });
            }
        }

        /// <summary>
        /// Checks location, then batch, then serial, and only for product dimensions that are
        /// active. It returns (true, message) for the first blank required value and (false, "")
        /// when all pass.
        /// </summary>
        private (bool valid, string message) ValidateLocationBatchAndSerialNumber(DpabProduct product, string? locationId, string? batch, string? serial)
        {
            string message = "";
            bool valid = false;
            if (product != null && product.ActiveTransactionDimensions.LocationIdDimensionActive && string.IsNullOrWhiteSpace(locationId))
            {
                return (true, Resources.GetString(Resource.String.ValueCannotBeNull));
            }

            if (product != null && product.ActiveTransactionDimensions.BatchIdDimensionActive && string.IsNullOrWhiteSpace(batch))
            {
                return (true, Resources.GetString(Resource.String.IncorrectBatchNumber));
            }
            if (product != null && product.ActiveTransactionDimensions.SerialIdDimensionActive && string.IsNullOrWhiteSpace(serial))
            {
                return (true, Resources.GetString(Resource.String.IncorrectSerialNumber));
            }
            return (valid, message);
        }

        /// <summary>
        /// A serial that is not in the fragment's serial dropdown counts as new and is posted for
        /// this product. Errors are shown as a toast and not rethrown.
        /// </summary>
        private async Task SaveSerialNumber()
        {
            try
            {
                string serial = batchAndSerialfragment.serialNumberAC.Text;
                if (!string.IsNullOrEmpty(serial))
                {
                    int position = (batchAndSerialfragment.serialNumberAC.Adapter as ArrayAdapter<string>).GetPosition(serial);
                    if (position < 0)
                    {
                        CreateProductSerial productSerial = new()
                        {
                            Serial = serial
                        };
                        await FiguratorController.PostProductSerialAsync(_product.Id, productSerial);
                    }
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                });
            }
        }

        /// <summary>
        /// Works like SaveSerialNumber for the batch field: an entered batch missing from the
        /// dropdown adapter is posted as a new product batch.
        /// </summary>
        private async Task SaveBatchNumber()
        {
            try
            {
                string batchNumber = batchAndSerialfragment.batchNumberAC.Text;
                if (!string.IsNullOrEmpty(batchNumber))
                {
                    int position = (batchAndSerialfragment.batchNumberAC.Adapter as ArrayAdapter<string>).GetPosition(batchNumber);
                    if (position < 0)
                    {
                        CreateProductBatch productBatchNumber = new()
                        {
                            BatchId = batchNumber
                        };
                        await FiguratorController.PostProductBatchAsync(_product.Id, productBatchNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                });
            }
        }
        /// <summary>
        /// Checks in order: quantity above zero, destination set, and source different from
        /// destination. For example, quantity 0 reports the first message even when the locations
        /// are also equal.
        /// </summary>
        private bool ValidateData(string locationId, string toLocationId, decimal quantity)
        {
            if (quantity <= 0)
            {
                Toast.MakeText(this, "Quantity need to greater than zero", ToastLength.Short).Show();
                return false;
            }

            if (string.IsNullOrEmpty(toLocationId))
            {
                Toast.MakeText(this, "Please select destination location", ToastLength.Short).Show();
                return false;
            }

            if (locationId == toLocationId)
            {
                Toast.MakeText(this, "Source and destination location can't be the same", ToastLength.Short).Show();
                return false;
            }


            return true;
        }
        /// <summary>
        /// The title uses a TextView at 18 dip in place of the default title. OK dismisses the
        /// dialog through closeDialogBox, and the method always returns true.
        /// </summary>
        private bool DisplayDialogQuestions(string title, string message)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);

            TextView myMsg = new TextView(this);
            myMsg.Text = title;
            myMsg.SetTextSize(ComplexUnitType.Dip, 18);
            alert.SetCustomTitle(myMsg);

            alert.SetMessage(message);
            alert.SetPositiveButton("OK", closeDialogBox);

            _dialog = alert.Create();
            _dialog.Show();

            return true;
        }

        #region Event Handlers
        /// <summary>
        /// This event trap is triggered by an activity scanner used to receive barcode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Helper_OnBarcode(object? sender, BarcodeEventArgs e)
        {
            StopScannerAfterButtonClick();
            // Blank scans, and scans before the product has loaded, are ignored.
            if (!string.IsNullOrWhiteSpace(e.Barcode) && _product is not null)
            {
                // A code other than the product barcode is treated as a location. It is accepted
                // only if the product has a stock row at that location, for example a scanned
                // "A-01" with no stock row there shows InvalidLocation.
                if (e.Barcode != _product.Barcode)
                {
                    var selectProductLocation = _product.ProductStock.FirstOrDefault(x => x.LocationId == e.Barcode);
                    if (selectProductLocation is not null)
                    {
                        availableProductLocationsAC.SetText(e.Barcode, false);
                        _selectedProductLocationSource = e.Barcode;
                        SetAvailableQuantity();
                        batchAndSerialfragment.SetLocation(e.Barcode, "", "");
                    }
                    else
                    {
                        Toast.MakeText(this, Resources.GetString(Resource.String.InvalidLocation), ToastLength.Short).Show();
                    }
                    return;
                }
                else
                {
                    // Each scan adds one. For example, 2.00 becomes 3.00. Text that does not parse
                    // counts as zero.
                    decimal.TryParse(selectedQuantity.Text, out decimal quantity);
                    selectedQuantity.Text = (quantity+1).ToString("0.00");
                }
            }
        }

        #endregion
        /// <summary>
        /// Dismisses the dialog stored by DisplayDialogQuestions.
        /// </summary>
        private void closeDialogBox(object? sender, DialogClickEventArgs e)
        {
            _dialog.Dismiss();
        }

        /// <summary>
        /// Runs the three server calls one after another and returns the product, its available
        /// locations and the warehouse locations together.
        /// </summary>
        private async Task<(DpabProduct, List<ProductLocationListResponse>, List<ProductLocationListResponse>)> SearchArticlesAsync(string productId)
        {
            var product = await FiguratorController.GetProductsAsync(productId);
            var availableProductLocations = await FiguratorController.GetProductAvailableLocationsAsync(productId);
            var availableLocations = await FiguratorController.GetProductLocationsAsync(_warehouseId);
            return (product, availableProductLocations, availableLocations);
        }

        /// <summary>
        /// Shows the product id, hides the info section and shows the frame section. Only the
        /// product argument is read.
        /// </summary>
        private void PopulateView(DpabProduct? product, List<ProductLocationListResponse> availableProductLocations, List<ProductLocationListResponse> availableLocations)
        {
            _productId.Text = product.Id.ToString();
            linearLayoutInfo.Visibility = ViewStates.Gone;
            RunOnUiThread(() =>
                {
                    frameLayout.Visibility = ViewStates.Visible;
                });
        }

        /// <summary>
        /// Any earlier dialog reference is dropped, and ProgressDialog.Show creates and shows the
        /// indeterminate dialog that is kept. The key handler lets the back key close it.
        /// </summary>
        private void StartProgressDialog(string message)
        {
            if (_progressDialog != null)
            {
                _progressDialog = null;
            }

            _progressDialog = new ProgressDialog(this, 1);
            _progressDialog = ProgressDialog.Show(
                this,
                Resources.GetString(Resource.String.Validation_Please_Wait),
                message,
                true
            );

            _progressDialog.KeyPress += ProgressDialog_KeyPress;
        }

        /// <summary>
        /// The dismiss is posted to the UI thread because SaveAsync calls this from async code.
        /// </summary>
        private void DismissProgressDialog()
        {
            if (_progressDialog != null && _progressDialog.IsShowing)
            {
                RunOnUiThread(() =>
                {
                    _progressDialog.Dismiss();
                });
            }
        }

        /// <summary>
        /// Back closes the progress dialog and clears the reference. The key is marked handled so
        /// it does not also go back from the activity.
        /// </summary>
        private void ProgressDialog_KeyPress(object? sender, DialogKeyEventArgs e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                if (_progressDialog != null && _progressDialog.IsShowing)
                {
                    RunOnUiThread(() =>
                    {
                        _progressDialog.Dismiss();
                        _progressDialog = null;
                    });
                }
                e.Handled = true;
            }
        }
        #region Menu
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.menu_search, menu);
            return true;

        }

        /// <summary>
        /// Home acts as back and removeRow asks to delete the line. Handled items still return the
        /// base result.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;

                case Resource.Id.removeRow:
                    Remove();
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }
            return base.OnOptionsItemSelected(item);
        }
        #endregion
        /// <summary>
        /// Called by the batch/serial fragment with a quantity, which is shown in the
        /// available-quantity field.
        /// </summary>
        public void OnQuantityChange(decimal quantity)
        {
            AvailableQuantity.Text = quantity.ToString("0.00");
        }
    }
}

/*
 * Lets the user add an article to a sales order from a handheld. OnCreate reads the article JSON
 * and order number from the intent, then loads the warehouse's locations and the product. It fills
 * the shared product-details layout with the expected and already-picked rows hidden, and hosts a
 * BatchAndSerialNumberFragment for batch and serial input. Choosing a location passes it to that
 * fragment, and a scan of the product's barcode adds one to the quantity. SaveAsync validates,
 * posts the new line and hands the article and new line id back. Finish detaches the barcode
 * handler.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Dpab.Figurator.Libs.Shared.Features.Journal.Common.OrderLine;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductLocation;
using Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Models;
using Logistik.Barcode;
using Logistik.Common.Enums;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Logistik.Erp.Figurator.Fragments;
using Logistik.Models.OrderEntry.View;
using Logistik.Validator;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Logistik
{
    /// <summary>
    /// Figurator: picks an article that is not on the sales order (from SearchArticleLogistik with
    /// parentActivity OrderDetails): location, batch/serial and quantity as in
    /// FiguratorProductDetails' "Article" mode; saving adds the line to the order and returns
    /// articleInfo (a list with the article) and orderLineId.
    /// </summary>
    [Activity(Label = "Plock av artikel")]
    public class PickUpArticleActivity : BarcodeActivity
    {
        /// <summary>
        /// Deserialized from the modelData extra. On save its quantity, location, batch and serial
        /// are overwritten with what was posted, and it is returned as the only element of
        /// articleInfo.
        /// </summary>
        private Article article;
        /// <summary>
        /// Null until GetProductsAsync returns. The barcode handler checks for null because scans
        /// are heard from the start. SaveAsync does not check, because the save button is wired
        /// only after loading has succeeded.
        /// </summary>
        private DpabProduct product;
        /// <summary>
        /// Starts as an empty list so it is never null. OnCreate replaces it with the warehouse's
        /// locations, and it is used only to fill the location suggestions.
        /// </summary>
        private List<ProductLocationListResponse> productLocations = new List<ProductLocationListResponse>();
        /// <summary>
        /// Created after the product loads. The location ItemClick handler uses it without a check,
        /// which works because the autocomplete gets its adapter, and so its items, in the same
        /// synchronous run just before this is created.
        /// </summary>
        private BatchAndSerialNumberFragment batchAndSerialfragment;
        private AutoCompleteTextView availableProductLocationsAC;
        private EditText selectedQuantity;

        /// <summary>
        /// async void lifecycle override. The view wiring runs at once, then the method yields at
        /// the first await, so the screen shows empty fields until both loads finish.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            SetContentView(Resource.Layout.figurator_product_details);

            availableProductLocationsAC = FindViewById<AutoCompleteTextView>(Resource.Id.availableProductLocationsAC);
            selectedQuantity = FindViewById<EditText>(Resource.Id.selectedQuantityTxt);
            FindViewById<LinearLayout>(Resource.Id.expextedRow).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.alreadyPickedRow).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.orderNumberTxt).Text = Intent.GetStringExtra("orderNumber");
            // Picking a suggestion passes the chosen location id to the fragment, with empty
            // strings for the other two arguments.
            availableProductLocationsAC.ItemClick += (s, e) => batchAndSerialfragment.SetLocation((availableProductLocationsAC.Adapter as ArrayAdapter<string>).GetItem(e.Position), "", "");
            // Subscribed before loading, so scans are already heard while loading;
            // Helper_OnBarcode ignores them until product is set.
            OnBarcode += Helper_OnBarcode;

            try
            {
                // Bad JSON, no active Figurator server or a failed request all land in the catch.
                // It shows the message and closes the activity without SetResult, so the caller
                // gets Android's default canceled result.
                article = JsonConvert.DeserializeObject<Article>(Intent.GetStringExtra("modelData"));
                // The warehouse comes from the stored active server of type Figurator, so only
                // that warehouse's locations are offered.
                var warehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;
                productLocations = await FiguratorController.GetProductLocationsAsync(warehouseId);
                product = await FiguratorController.GetProductsAsync(article.ArtNr);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Finish();
                return;
            }
            FindViewById<TextView>(Resource.Id.productIdTxt).Text = article.ArtNr;
            FindViewById<TextView>(Resource.Id.artNameTxt).Text = product.Name;
            // The sales unit is used when it is set and not blank; otherwise the base unit is
            // used, including when SalesSetup is null. SaveAsync reads this TextView back as
            // FK_UnitId, so what is shown here is what gets posted.
            FindViewById<TextView>(Resource.Id.artUnitTxt).Text = !string.IsNullOrWhiteSpace(product.SalesSetup?.FK_UnitId) ? product.SalesSetup.FK_UnitId : product.BaseUnit;
            // Entries whose id is the empty string are dropped and repeated ids are merged. For
            // example, locations A1, A1 and one with an empty id give the single choice A1.
            availableProductLocationsAC.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, productLocations.Where(x => x.LocationId != "").Select(x => x.LocationId).Distinct().ToArray());
            // Starts at zero, which SaveAsync rejects, so a quantity must be typed or scanned
            // before saving.
            selectedQuantity.Text = "0.00";

            // Built from the loaded product and three empty strings, and added to the container
            // with its type name as the tag.
            batchAndSerialfragment = BatchAndSerialNumberFragment.newInstance(product, "", "", "");
            var transaction = SupportFragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.fragmentBatchAndSerial, batchAndSerialfragment, nameof(BatchAndSerialNumberFragment));
            transaction.Commit();

            // Wired last, so a save can only start once product and fragment both exist.
            FindViewById<Button>(Resource.Id.saveBtn).Click += async (s, e) => await SaveAsync();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow sets Canceled explicitly, so the caller gets no articleInfo or
            // orderLineId.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                SetResult(Result.Canceled);
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A scan of the article's barcode adds one to the quantity.
        /// </summary>
        private void Helper_OnBarcode(object sender, BarcodeEventArgs e)
        {
            // The check and the update of the quantity field both run on the UI thread.
            RunOnUiThread(() =>
            {
                // Only an exact match with the product's barcode counts. The current text is
                // parsed with the invariant culture and rewritten with two decimals, so 2.00
                // becomes 3.00. Text that does not parse leaves the field as it is.
                if (product != null && e.Barcode == product.Barcode && decimal.TryParse(selectedQuantity.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out var quantity))
                    selectedQuantity.Text = (quantity + 1).ToString("0.00", CultureInfo.InvariantCulture);
            });
        }

        /// <summary>
        /// Checks in order: quantity, then location when the product's location dimension is
        /// active, then batch/serial through BatchAndSerialValidator. Each check stops at its first
        /// failure with a toast. On success it creates the order line, copies the same values into
        /// article and returns both to the caller.
        /// </summary>
        private async System.Threading.Tasks.Task SaveAsync()
        {
            // Commas are turned into dots before an invariant parse, so 2,5 and 2.5 both give 2.5.
            // Empty, unparsable, zero and negative values are rejected.
            if (!decimal.TryParse((selectedQuantity.Text ?? string.Empty).Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var quantity) || quantity <= 0)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.valueCanNotBeZero), ToastLength.Short).Show();
                return;
            }
            // A location is required only when the product has the location dimension active;
            // otherwise an empty location may be sent.
            if (product.ActiveTransactionDimensions.LocationIdDimensionActive && string.IsNullOrWhiteSpace(availableProductLocationsAC.Text))
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.validation_location), ToastLength.Short).Show();
                return;
            }
            try
            {
                // Throws on invalid batch or serial input. The catch below shows the message and
                // keeps the activity open for correction.
                BatchAndSerialValidator.ValidateAndThrow(batchAndSerialfragment);
                // The line is created with ordered and picked quantity equal. Batch and serial are
                // sent as null when the fragment's fields are null.
                var line = await FiguratorController.AddSalesOrderLine(Intent.GetStringExtra("orderNumber"), new DpabSalesOrderLine
                {
                    Quantity = quantity,
                    PickedQuantity = quantity,
                    OrderLine = new DpabOrderLine
                    {
                        FK_ProductId = product.Id,
                        FK_UnitId = FindViewById<TextView>(Resource.Id.artUnitTxt).Text,
                        LineText = product.Name,
                        DpabProductDimension = new DpabProductDimension
                        {
                            DpabStorage = new DpabStorage { LocationId = availableProductLocationsAC.Text },
                            DpabTracking = new DpabTracking { BatchId = batchAndSerialfragment.batchNumberAC?.Text, SerialId = batchAndSerialfragment.serialNumberAC?.Text }
                        }
                    }
                });

                // The returned article mirrors what was posted: the location goes into both
                // StockPlace and LocationId, and null batch or serial becomes an empty string.
                article.Quantity = quantity;
                article.StockPlace = availableProductLocationsAC.Text;
                article.LocationId = availableProductLocationsAC.Text;
                article.Batch = batchAndSerialfragment.batchNumberAC?.Text ?? string.Empty;
                article.SerialNumber = batchAndSerialfragment.serialNumberAC?.Text ?? string.Empty;
                var result = new Intent();
                // Serialized as a JSON list holding this one article.
                result.PutExtra("articleInfo", JsonConvert.SerializeObject(new List<Article> { article }));
                result.PutExtra("orderLineId", line.Id);
                SetResult(Result.Ok, result);
                Finish();
            }
            catch (Exception ex)
            {
                // No result is set and the activity stays open, so Save can be pressed again.
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        public override void Finish()
        {
            // Unsubscribing here covers the cancel, save and load-failure exits, since each of
            // them calls Finish.
            OnBarcode -= Helper_OnBarcode;
            base.Finish();
        }
    }
}

/*
 * Edits one stock-take journal line, received as JSON in the starting Intent, and hands the edited
 * line back to the caller as JSON in the result Intent. OnCreate loads the product and then builds
 * a batch/serial fragment; for new lines it also fills a location dropdown, and it loads pickable
 * work orders to offer and preselect one. A barcode scan either adds one to the counted quantity
 * or changes the displayed location. Saving checks the input, copies the screen values into the
 * shared _selectedItem, validates it and finishes with Result.Ok. Removing deletes the line
 * through FiguratorController first and then finishes with a remove flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using System.Globalization;
using Logistik.Barcode;
using Logistik.Erp.Figurator;
using Logistik.Controllers;
using Logistik.Erp.Figurator.Fragments;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models;
using Logistik.Helpers;
using static Android.App.ActionBar;
using Dpab.Figurator.Libs.Shared.Features.WorkOrders.Models;
using Logistik.Erp.Figurator.Modules.StockTake.Adapters;
using Logistik.Common.Enums;
using Logistik.Common.Helpers;
using Logistik.Erp.Figurator.Exceptions;
using Logistik.Validator;

namespace Logistik.Activities.Picklist
{
    /// <summary>
    /// Implements QuantityChangeListener so that it can be registered with the batch/serial
    /// fragment when the line is new.
    /// </summary>
    [Activity(Label = "Redigera rad")]
    public class ProductJournalItemEdit : BarcodeActivity, QuantityChangeListener
    {
        /// <summary>
        /// Intent extra key for the serialized ProductStockTakeJournalLineModel. OnCreate
        /// deserializes it without a null check, so the caller must supply it.
        /// </summary>
        public const string ProductJournalItem = "ProductJournalItem";
        private TextView _productJournalLineProductId;
        private TextView _productJournalLinesText;
        private TextView _productJournalLinesLocationId;
        private TextView _productJournalLinesWarehouseId;
        private TextView _productJournalLinesSerialNumber;
        private TextView _productJournalLinesBatchId;
        private TextView _productJournalLinesUnit;
        private TextView ProductJournalLinesUnitText;
        private AutoCompleteTextView availableProductLocationsAC;
        /// <summary>
        /// Location for a new line. It is set by single-location auto-selection or by a dropdown
        /// pick. It stays null if neither happens, and save copies it onto the line only when
        /// _newLine is true.
        /// </summary>
        private string _selectedProductLocation = null;
        /// <summary>
        /// Read from the "newLine" extra, which defaults to false. It decides which location row is
        /// shown and whether save writes the location and warehouse.
        /// </summary>
        private bool _newLine = false;
        private EditText _productJournalLinesCounted;
        private Button _saveButton;
        /// <summary>
        /// Working copy of the line. Save and remove both change and serialize this same object.
        /// </summary>
        private ProductStockTakeJournalLineModel _selectedItem;
        /// <summary>
        /// Kept so that back navigation can return the incoming Intent unchanged.
        /// </summary>
        private Intent prevIntent;
        private DpabProduct _product;
        BatchAndSerialNumberFragment batchAndSerialfragment;
        private LinearLayout tableProductJournalLinesLocationSelector;
        private TableRow tableRowPickableWorkOrder;
        private TableRow tableRowUnit;
        private TableRow tableProductJournalLinesLocationText;
        private TableRow tableProductJournalLinesWarehouse;
        /// <summary>
        /// Set by preselection or by a dropdown pick. Save and remove read pickableWorkOrderAC.Text
        /// instead of this field.
        /// </summary>
        private string _selectedPickableWorkOrders;
        public AutoCompleteTextView pickableWorkOrderAC = new AutoCompleteTextView(Android.App.Application.Context);
        /// <summary>
        /// Starts empty, so SaveButton_Click does not require a work order until the async load in
        /// OnCreate has filled this list.
        /// </summary>
        List<DpabPickableWorkOrders> _pickableWorkOrders = new List<DpabPickableWorkOrders>();
        /// <summary>
        /// This is async void, so the screen appears before the awaited calls return. _product and
        /// batchAndSerialfragment are assigned only after the first await, and the save and barcode
        /// handlers are attached after that.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature((int)WindowFeatures.CustomTitle);
            SetContentView(Resource.Layout.productjournallineedit_view);
            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            var active = SQLiteController.GetActiveServerByServerType(ServerType.Figurator);
            string warehouseId = active.WarehouseId;

            _productJournalLineProductId = FindViewById<TextView>(Resource.Id.textViewProductJournalLinesProduct);
            _productJournalLinesText = FindViewById<TextView>(Resource.Id.textViewProductJournalLinesText);
            _productJournalLinesCounted = FindViewById<EditText>(Resource.Id.editTextProductJournalLinesCounted);
            _productJournalLinesUnit = FindViewById<TextView>(Resource.Id.textViewProductJournalLinesUnit);

            _productJournalLinesLocationId = FindViewById<TextView>(Resource.Id.textViewProductJournalLinesLocation);
            _productJournalLinesWarehouseId = FindViewById<TextView>(Resource.Id.textViewProductJournalLinesWarehouse);
            _saveButton = FindViewById<Button>(Resource.Id.saveButton);

            tableRowPickableWorkOrder = FindViewById<TableRow>(Resource.Id.tableRowPickableWorkOrder);
            pickableWorkOrderAC = FindViewById<AutoCompleteTextView>(Resource.Id.textViewProductJournalListPickableWorkOrders);
            ProductJournalLinesUnitText = FindViewById<TextView>(Resource.Id.textViewProductJournalLinesUnit);
            availableProductLocationsAC = FindViewById<AutoCompleteTextView>(Resource.Id.availableProductLocationsAC);

            tableProductJournalLinesLocationText = FindViewById<TableRow>(Resource.Id.tableProductJournalLinesLocationText);
            tableProductJournalLinesWarehouse = FindViewById<TableRow>(Resource.Id.tableProductJournalLinesWarehouse);
            tableProductJournalLinesLocationSelector = FindViewById<LinearLayout>(Resource.Id.tableProductJournalLinesLocationSelector);

            availableProductLocationsAC.Click += AutoCompleteShowDropdownOnClick;
            availableProductLocationsAC.FocusChange += AutoCompleteShowDropdownOnFocus;
            availableProductLocationsAC.ItemClick += ListView_Location_Source_ItemClick;

            // Hidden in both modes, even though the warehouse id is still written into its
            // TextView below.
            tableProductJournalLinesWarehouse.Visibility = Android.Views.ViewStates.Gone;

            prevIntent = Intent;
            string productJournalLine = Intent.GetStringExtra(ProductJournalItem);
            _newLine = Intent.GetBooleanExtra("newLine", false);
            // The line variable below refers to the same nested object, so its edits show up in
            // _selectedItem.
            _selectedItem = JsonConvert.DeserializeObject<ProductStockTakeJournalLineModel>(productJournalLine);
            var stockTake = _selectedItem.productStockTakeJournalLine;

            // Få produkten
            _product = await FiguratorController.GetProductsAsync(_selectedItem.productStockTakeJournalLine.ProductId);

            // Produktinformation
            _productJournalLineProductId.Text = _selectedItem.productStockTakeJournalLine.ProductId;
            _productJournalLinesText.Text = _selectedItem.productStockTakeJournalLine.Text;
            // Formats Counted with the decimal count that UnitHelper derives for the product's
            // stock unit.
            _productJournalLinesCounted.Text = SVCultureInvaraint.ToString_With_Predefinied_Decimals(stockTake.Counted, UnitHelper.NrOfDecimalsFromArticle(_product, TypeOfUnit.Stock));
            _productJournalLinesLocationId.Text = _selectedItem.productStockTakeJournalLine.LocationId;
            _productJournalLinesWarehouseId.Text = _selectedItem.productStockTakeJournalLine.WarehouseId;

            // Uses the stock setup unit when it has non-blank text, otherwise the base unit. Save
            // applies the same rule to OrderLine.FK_UnitId.
            ProductJournalLinesUnitText.Text = !string.IsNullOrWhiteSpace(_product.StockSetup?.FK_UnitId)
            ? _product.StockSetup?.FK_UnitId
            : _product.BaseUnit;
            // The fragment must exist before the branch below, because both the listener
            // assignment and SetAvailableProductLocation dereference batchAndSerialfragment.
            SetBatchAndSerialFragment(_product, _selectedItem.productStockTakeJournalLine.BatchId, _selectedItem.productStockTakeJournalLine.SerialNumber, _selectedItem.productStockTakeJournalLine.LocationId); // uppdaterar fragment med korrekt productledger för rätt produkt     
           // A new line gets an editable location dropdown. An existing line shows its stored
           // location as read-only text instead.
           if (_newLine)
            {
                batchAndSerialfragment.quantityChangeListener = this;
                tableProductJournalLinesLocationText.Visibility = Android.Views.ViewStates.Gone;

                // Passing null means only the single-location case can preselect a location.
                SetAvailableProductLocation(_product, null);
            }
            else
            {
                tableProductJournalLinesLocationSelector.Visibility = Android.Views.ViewStates.Gone;
            }
            _saveButton.Click += SaveButton_Click;
            pickableWorkOrderAC.Click += PickableWorkOrderAC_Click;
            pickableWorkOrderAC.FocusChange += PickableWorkOrderAC_FocusChange;
            pickableWorkOrderAC.ItemClick += PickableWorkOrderAC_ItemClick;
            OnBarcode += ProductJournalItemEdit_OnBarcode;

            // Hämtar pickable work orders för att fylla listan med work orders
            _pickableWorkOrders = await FiguratorController.GetPickableWorkOrders();
            // When no pickable work orders exist, the row is hidden and save does not ask for one.
            if (!_pickableWorkOrders.Any())
            {
                tableRowPickableWorkOrder.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                // Only distinct ids are offered, so several entries with the same WorkOrderId
                // appear once.
                var arrayAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
                                                            _pickableWorkOrders.Select(x => x.WorkOrderId.ToString()).Distinct().ToArray());
                pickableWorkOrderAC.Adapter = arrayAdapter;
            }
            // The line's own WorkOrderID takes priority. Otherwise the server's
            // FinancialPostForStockTake is preselected, but only if it equals one of the loaded
            // WorkOrderIds.
            var defaultPickableWorkOrder = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).FinancialPostForStockTake;
            if (!string.IsNullOrWhiteSpace(_selectedItem.productStockTakeJournalLine.WorkOrderID))
            {
                _selectedPickableWorkOrders = _selectedItem.productStockTakeJournalLine.WorkOrderID;
                pickableWorkOrderAC.Text = _selectedItem.productStockTakeJournalLine.WorkOrderID;
            }
             else if (!string.IsNullOrWhiteSpace(defaultPickableWorkOrder) && _pickableWorkOrders.Any(x => x.WorkOrderId == defaultPickableWorkOrder))
            {
                _selectedPickableWorkOrders = defaultPickableWorkOrder;
                pickableWorkOrderAC.Text = defaultPickableWorkOrder;
            }
        }

        /// <summary>
        /// Waits synchronously on the async location fetch. The list covers the active server's
        /// whole warehouse; the product argument is only checked for null. Empty ids and duplicates
        /// are dropped. Any exception, including a failed fetch, shows its message in a short toast
        /// and leaves the adapter unset.
        /// </summary>
        private void SetAvailableProductLocation(DpabProduct _product, string locationId)
        {
            try
            {
                if (_product != null)
                {
                    var active = SQLiteController.GetActiveServerByServerType(ServerType.Figurator);
                    string warehouseId = active.WarehouseId;

                    // Hämta och filtrera platser
                    string[] validLocations = Task.Run(async () => await FiguratorController.GetProductLocationsAsync(warehouseId))
                        .GetAwaiter().GetResult()
                        .Where(x => x.LocationId != "")
                        .Select(x => x.LocationId)
                        .Distinct()
                        .ToArray();

                    // Skapa adapter
                    var arrayAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, validLocations);
                    availableProductLocationsAC.Adapter = arrayAdapter;

                    // Logik för förvalda värden
                    if (!string.IsNullOrEmpty(locationId))
                    {
                        // FALL 1: Vi redigerar befintlig rad som redan har plats
                        // Sätt texten så användaren ser direkt
                        availableProductLocationsAC.SetText(locationId, false);
                        // Passing false to SetText skips filtering, so setting the text from code
                        // does not open a filtered dropdown.
                        _selectedProductLocation = locationId;
                        batchAndSerialfragment.SetLocation(locationId, "", "");
                    }
                    else if (validLocations.Length == 1)
                    {
                        // FALL 2: Ny rad, eller plats saknas, och det bara finns EN möjlig plats -> Välj den automatiskt
                        availableProductLocationsAC.SetText(validLocations[0], false);
                        // Example: if the fetch returns "A1", "A1" and "", filtering leaves
                        // ["A1"], so A1 is selected and passed to the fragment. With two or more
                        // locations, nothing is preselected.
                        _selectedProductLocation = validLocations[0];
                        batchAndSerialfragment.SetLocation(validLocations[0], "", "");
                    }
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() => { Toast.MakeText(this, ex.Message, ToastLength.Short).Show(); });
            }
        }
        /// <summary>
        /// Takes the picked string from the adapter by position, records it as the new line's
        /// location and sends it to the fragment.
        /// </summary>
        private void ListView_Location_Source_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            int position = e.Position;
            string item = (availableProductLocationsAC.Adapter as ArrayAdapter<string>).GetItem(position);

            _selectedProductLocation = item;

            batchAndSerialfragment.SetLocation(item, "", "");
        }
        /// <summary>
        /// Opens the full suggestion list on a tap, without waiting for typed characters.
        /// </summary>
        private void AutoCompleteShowDropdownOnClick(object e, EventArgs args)
        {
            (e as AutoCompleteTextView).ShowDropDown();
        }

        /// <summary>
        /// Opens the list only when the field gains focus, not when it loses focus.
        /// </summary>
        private void AutoCompleteShowDropdownOnFocus(object e, Android.Views.View.FocusChangeEventArgs args)
        {
            if (args.HasFocus)
            {
                (e as AutoCompleteTextView).ShowDropDown();
            }
        }

        /// <summary>
        /// Only a dropdown pick updates the field. Typed text is not copied here.
        /// </summary>
        private void PickableWorkOrderAC_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            int position = e.Position;
            string item = (pickableWorkOrderAC.Adapter as ArrayAdapter<string>).GetItem(position);

            _selectedPickableWorkOrders = item;
        }

        /// <summary>
        /// Unlike the location field's focus handler, this one opens the dropdown whenever focus
        /// changes, including when focus is lost.
        /// </summary>
        private void PickableWorkOrderAC_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            (sender as AutoCompleteTextView).ShowDropDown();
        }

        private void PickableWorkOrderAC_Click(object sender, EventArgs e)
        {
            (sender as AutoCompleteTextView).ShowDropDown();
        }

        /// <summary>
        /// Fetches the product again on every scan instead of reusing _product. A scan that differs
        /// from the product barcode and matches a LocationId in ProductStock only changes the
        /// displayed location text; _selectedProductLocation is not touched. A scan equal to the
        /// product barcode adds one to the count.
        /// </summary>
        private async void ProductJournalItemEdit_OnBarcode(object sender, BarcodeEventArgs e)
        {
            var activeProduct = await FiguratorController.GetProductsAsync(_selectedItem.productStockTakeJournalLine.ProductId);

            if (activeProduct != null)
            {
                //Det inskannade ska inte vara samma som produktens basstreckkod
                if (activeProduct?.Barcode != e.Barcode && activeProduct.ProductStock.Count > 0)
                {
                    // Produkten i den inskannade raden har platser
                    var productStock = activeProduct.ProductStock.FirstOrDefault(x => x.LocationId == e.Barcode);
                    if (productStock != null)
                    {
                        _productJournalLinesLocationId.Text = productStock.LocationId;
                    }
                }
            }

            // Produktens basstreckkod i raden, räkna upp
            if (activeProduct != null && activeProduct.Barcode == e.Barcode)
            {
                // Empty text counts as 0. The text is parsed with the current culture, unlike in
                // save, and the sum is written with two decimals whatever precision OnCreate used.
                // For example, 3 becomes 4.00.
                _productJournalLinesCounted.Text = (decimal.Parse(string.IsNullOrEmpty(_productJournalLinesCounted.Text) ? "0" : _productJournalLinesCounted.Text) + decimal.One).ToString("0.00");
            }
        }

        /// <summary>
        /// Builds a new fragment and adds it to the fragmentBatchAndSerial container. Note that
        /// newInstance takes the serial before the batch, the reverse of this method's parameters.
        /// Each call adds another fragment and replaces the field.
        /// </summary>
        private void SetBatchAndSerialFragment(DpabProduct product, string batch = "", string serail = "", string locationId = "")
        {
            var trans = SupportFragmentManager.BeginTransaction();
            batchAndSerialfragment = BatchAndSerialNumberFragment.newInstance(product, serail, batch, locationId);
            trans.Add(Resource.Id.fragmentBatchAndSerial, batchAndSerialfragment, "BatchAndSerialNumberFragment");
            trans.Commit();
        }

        /// <summary>
        /// Returns true for every item, including unhandled ones. Home goes through OnBackPressed,
        /// so it reports Canceled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {
                case (Android.Resource.Id.Home):
                {
                    OnBackPressed();
                    break;
                }
                case (Resource.Id.remove):
                {
                    remove();
                    break;
                }
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Awaits the server deletion before building the result. The caller then receives
        /// remove=true along with the id and the model JSON. Counted is sent as raw text, without
        /// the comma replacement that save applies.
        /// </summary>
        private async void remove()
        {
            await FiguratorController.RemoveStockTakeJournalLineProviderAsync(_selectedItem.productStockTakeJournalLine.JournalId, _selectedItem.productStockTakeJournalLine.Id.ToString());

            var intent = new Intent();
            intent.PutExtra("Id", _selectedItem.productStockTakeJournalLine.Id.ToString());
            intent.PutExtra("Counted", _productJournalLinesCounted.Text);
            intent.PutExtra("WorkOrderID", pickableWorkOrderAC?.Text ?? string.Empty);
            intent.PutExtra("model", "ProductStockTakeJournalLine");
            intent.PutExtra("remove", true);

            intent.PutExtra("ProductStockTakeJournalLine", JsonConvert.SerializeObject(_selectedItem));
            SetResult(Result.Ok, intent);

            Finish();
        }

        /// <summary>
        /// Edits to _selectedItem are not returned on this path; the caller receives the original
        /// Intent marked Canceled.
        /// </summary>
        public override void OnBackPressed()
        {
            SetResult(Result.Canceled, prevIntent);
            base.OnBackPressed();
        }

        /// <summary>
        /// menu_pj supplies the remove item that OnOptionsItemSelected handles.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.menu_pj, menu);
            return true;
        }

        /// <summary>
        /// Checks run in this order: empty count, missing work order while the list is non-empty,
        /// then a negative count. Each failure shows a toast and returns before _selectedItem is
        /// changed.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_productJournalLinesCounted.Text)) // text finns ej
            {
                RunOnUiThread(() => { Toast.MakeText(this, GetString(Resource.String.textquantitiesmustbegreaterthanzero), ToastLength.Long).Show(); });
                return;
            }

            // Om pickable work orders finns på designe, kontrollera
            if (_pickableWorkOrders.Any() && string.IsNullOrEmpty(pickableWorkOrderAC?.Text))
            {
                Toast.MakeText(this, this.Resources.GetString(Resource.String.Error_PleaseSelectWorkorder), ToastLength.Short).Show();
                return;
            }
            ProductStockTakeJournalLine stockTakeJournalLine = _selectedItem.productStockTakeJournalLine;
            // Replacing the comma and parsing with the invariant culture means "2,5" and "2.5"
            // both give 2.5. Zero is accepted.
            if (decimal.Parse(_productJournalLinesCounted.Text.Replace(",", "."), CultureInfo.InvariantCulture) < 0)
            {
                Toast.MakeText(this, GetString(Resource.String.textquantitiesmustbegreaterorequalthanzero), ToastLength.Short).Show();
                return;
            }


            // Updatera rader
            _selectedItem.productStockTakeJournalLine.Counted = decimal.Parse(_productJournalLinesCounted.Text.Replace(",", "."), CultureInfo.InvariantCulture);
            // From here on, the shared model is changed before validation. If validation fails,
            // those changes remain while the screen stays open.
            _selectedItem.Changed = true;
            // Batch and serial numbers are taken from the text in the fragment's autocomplete
            // fields.
            _selectedItem.productStockTakeJournalLine.SerialNumber = batchAndSerialfragment.serialNumberAC.Text;
            _selectedItem.productStockTakeJournalLine.BatchId = batchAndSerialfragment.batchNumberAC.Text;
            _selectedItem.productStockTakeJournalLine.WorkOrderID = pickableWorkOrderAC?.Text;
            _selectedItem.productStockTakeJournalLine.Counted = stockTakeJournalLine.Counted;
            
            // Creates an OrderLine when it is missing so that a unit can be set. An existing
            // FK_UnitId is kept.
            if (_selectedItem.productStockTakeJournalLine.OrderLine == null)
            {
                _selectedItem.productStockTakeJournalLine.OrderLine = new Dpab.Figurator.Libs.Shared.Features.Journal.Common.OrderLine.DpabOrderLine();
            }

            if (string.IsNullOrEmpty(_selectedItem.productStockTakeJournalLine.OrderLine.FK_UnitId))
            {
                _selectedItem.productStockTakeJournalLine.OrderLine.FK_UnitId = !string.IsNullOrWhiteSpace(_product.StockSetup?.FK_UnitId)
                    ? _product.StockSetup?.FK_UnitId
                    : _product.BaseUnit;
            }

            // Only a new line takes its location and warehouse from this screen. The location may
            // be null if none was chosen, and the warehouse comes from the active Figurator
            // server.
            if (_newLine)
            {
                var active = SQLiteController.GetActiveServerByServerType(ServerType.Figurator);
                string warehouseId = active.WarehouseId;

                _selectedItem.productStockTakeJournalLine.LocationId = _selectedProductLocation;
                _selectedItem.productStockTakeJournalLine.WarehouseId = warehouseId;
            }

            try
            {
                // On ValidationFailedException, its message is shown and the activity stays open.
                JournalValidator.ValidateAndThrow(_selectedItem.productStockTakeJournalLine);
            }
            catch (ValidationFailedException v)
            {
                Toast.MakeText(this, v.Message, ToastLength.Short).Show();
                return;
            }
            // The result carries Counted with commas turned into dots, LocationId only for new
            // lines, WorkOrderID as an empty string when the text is null, and the full model
            // JSON.
            Intent intentNew = new Intent();
            intentNew.PutExtra("Id", _selectedItem.productStockTakeJournalLine.Id.ToString());
            intentNew.PutExtra("Counted", _productJournalLinesCounted.Text.Replace(",", "."));
            if (_newLine)
            {
                intentNew.PutExtra("LocationId", _selectedProductLocation);
            }
            intentNew.PutExtra("WorkOrderID", pickableWorkOrderAC?.Text ?? string.Empty);
            intentNew.PutExtra("model", "ProductStockTakeJournalLine");
            intentNew.PutExtra("ProductStockTakeJournalLine", JsonConvert.SerializeObject(_selectedItem));
            SetResult(Result.Ok, intentNew);
            Finish();
        }

        public void OnQuantityChange(decimal quantity)
        {
        }
    }
}

/*
 * Lets the user move a quantity of one product from a source stock location to a destination
 * location in the active warehouse, and hands the result back to the calling screen as a transfer
 * journal line. OnCreate seeds the screen from intent extras (an existing journal line or an
 * article) and loads the product through FiguratorController. It then fills the source list from
 * the product's stock rows and the destination list from the warehouse's locations, and embeds a
 * batch-and-serial fragment that reports available quantity back through OnQuantityChange. Barcode
 * scans either raise the quantity or alternate between picking source and destination. SaveAsync
 * validates and returns the line as JSON, and the delete menu item removes it on the server and
 * returns it flagged for removal.
 */
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Android.Preferences;
using Android.Text;
using Android.Views;
using Android.Widget;
using Logistik.Barcode;
using Logistik.Common.Enums;
using Logistik.Controllers;
using Logistik.Erp.Figurator.Exceptions;
using Logistik.Erp.Figurator.Fragments;
using Logistik.Extensions;
using Logistik.Helpers;
using Logistik.Validator;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Dpab.Figurator.Libs.Shared.Features.Journal.Common.OrderLine;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductLocation;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Flurl.Http;

namespace Logistik.Erp.Figurator.Modules.Transfer;

[Activity(Label = "Flytt av artikel till ny lagerplats")]
public class TransferProductToOtherLocationActivity : BarcodeActivity, QuantityChangeListener
{
    /// <summary>
    /// Warehouse of the active Figurator server. It is reread on resume and used as both
    /// WarehouseId and ToWarehouseId of the saved line, so a transfer never leaves this warehouse.
    /// It also scopes the destination location fetch.
    /// </summary>
    private string _warehouseId;
    private EditText stockTxt;
    private EditText artBarcode;
    private EditText productQuantity;
    private TextView _productId;
    private TextView artName;
    /// <summary>
    /// Shows the available quantity as invariant "0.00" text, for example 12.5 as "12.50".
    /// SaveAsync parses this text back with the invariant culture, so every writer must keep that
    /// format.
    /// </summary>
    private TextView AvailableQuantity;
    private TextView artUnitText;

    /// <summary>
    /// Destination choices: every location of the warehouse, loaded by SetAllProductLocation.
    /// </summary>
    private AutoCompleteTextView allProductLocationsAC;
    /// <summary>
    /// Source choices: the distinct locations where the product has stock rows, loaded by
    /// SetAvailableProductLocation.
    /// </summary>
    private AutoCompleteTextView availableProductLocationsAC;

    /// <summary>
    /// SaveAsync writes these fields, not the autocomplete text, into the saved line. Only item
    /// clicks, barcode matches and the presets in OnCreate update them, so typing a location
    /// without picking it from the list leaves them unchanged.
    /// </summary>
    private string _selectedProductLocationTarget;
    private string _selectedProductLocationSource;

    private Dialog _dialog;

    private ActionBar actionBar;

    private LinearLayout linearLayoutInfo, frameLayout;
    private SearchView searchView;
    private Button _saveButton;
    private ProgressDialog _progressDialog;
    /// <summary>
    /// Replaced on every SetAvailableProductLocation call. Supplies the unit, the product barcode
    /// that scans are compared with, and the id used for serial and batch posts.
    /// </summary>
    private DpabProduct _product;
    private BatchAndSerialNumberFragment batchAndSerialfragment;
    private ISharedPreferences _prefs;
    private ISharedPreferencesEditor _editor;
    /// <summary>
    /// The line being edited or created. SaveAsync copies its Id, and remove uses its JournalId and
    /// Id.
    /// </summary>
    private ProductTransferJournalLine productTransferJournalLine;
    /// <summary>
    /// Barcode mode toggle. While true, a scanned location code selects the source; a match sets it
    /// to false, so the next scan selects the destination, which sets it back to true.
    /// </summary>
    private bool _setFromLocationFirst = true;

    /// <summary>
    /// Seeding runs in a fixed order: fragment first, then the source list (which needs the
    /// fragment for SetLocation), then the listener and available quantity, and finally the
    /// destination list.
    /// </summary>
    protected override async void OnCreate(Bundle savedInstanceState)
    {
        // GlobalSettings changes the timeout for every Flurl call in the process, not only this
        // screen's.
        FlurlHttp.GlobalSettings.Timeout = TimeSpan.FromSeconds(10);
        base.OnCreate(savedInstanceState);

        ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
        ActionBar.SetHomeButtonEnabled(true);
        ActionBar.SetDisplayHomeAsUpEnabled(true);
        SetContentView(Resource.Layout.activity_transferproducttoanotherlocation);
        _productId = FindViewById<TextView>(Resource.Id.artId);
        AvailableQuantity = FindViewById<TextView>(Resource.Id.available_quantity);
        artName = FindViewById<TextView>(Resource.Id.introName);
        artUnitText = FindViewById<TextView>(Resource.Id.artUnitText);
        artBarcode = FindViewById<EditText>(Resource.Id.barcodeText);
        stockTxt = FindViewById<EditText>(Resource.Id.artStockTxt);
        linearLayoutInfo = FindViewById<LinearLayout>(Resource.Id.linearLayout_information);
        frameLayout = FindViewById<LinearLayout>(Resource.Id.linearLayout_FrameLayout_main);
        productQuantity = FindViewById<EditText>(Resource.Id.artNumber);
        availableProductLocationsAC = FindViewById<AutoCompleteTextView>(Resource.Id.selectAcceptanceAC);
        allProductLocationsAC = FindViewById<AutoCompleteTextView>(Resource.Id.findAcceptance);
        _saveButton = FindViewById<Button>(Resource.Id.saveButton);

        _prefs = PreferenceManager.GetDefaultSharedPreferences(this);

        // Detached again in Finish.
        OnBarcode += Helper_OnBarcode;

        availableProductLocationsAC.Click += AutoCompleteShowDropdownOnClick;
        availableProductLocationsAC.FocusChange += AutoCompleteShowDropdownOnFocus;
        availableProductLocationsAC.ItemClick += ListView_Location_Source_ItemClick;

        allProductLocationsAC.Click += AutoCompleteShowDropdownOnClick;
        allProductLocationsAC.FocusChange += AutoCompleteShowDropdownOnFocus;
        allProductLocationsAC.ItemClick += ListView_Location_Target_ItemClick;

        // Must be read before SetAllProductLocation at the end of OnCreate, which fetches
        // locations for this warehouse.
        _warehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;

        _saveButton.Click += async (e, args) => await SaveAsync();

        // "model" selects the seeding path: "ProductTransferJournalLine" edits an existing line
        // and "Article" starts a new one. In both cases "modelData" carries the JSON.
        var model = Intent.GetStringExtra("model");
        if (model == "ProductTransferJournalLine")
        {
            productTransferJournalLine = JsonConvert.DeserializeObject<ProductTransferJournalLine>(Intent.GetStringExtra("modelData"));

            _productId.Text = productTransferJournalLine.ProductId;
            DpabProduct product = await FiguratorController.GetProductsAsync(productTransferJournalLine.ProductId);

            artName.Text = product.Name;

            var dpabProduct = await FiguratorController.GetProductsAsync(productTransferJournalLine.ProductId);

            _product = dpabProduct;

            artUnitText.Text = FiguratorUnitHelper.GetUnit(_product, TypeOfUnit.Stock);
            productQuantity.Text = FiguratorUnitHelper.GetDecimalAsString(productTransferJournalLine.Quantity, _product, TypeOfUnit.Stock);

            SetBatchAndSerialFragment(_product, productTransferJournalLine.BatchId, productTransferJournalLine.SerialNumber,
                productTransferJournalLine.LocationId);

            // Refetches _product and preselects the line's stored LocationId as the source.
            await SetAvailableProductLocation(productTransferJournalLine.ProductId, productTransferJournalLine.LocationId);

            // Passing false to SetText keeps the dropdown from filtering and opening. The target
            // field is set by hand because SetText raises no ItemClick.
            allProductLocationsAC.SetText(productTransferJournalLine.ToLocationId, false);
            _selectedProductLocationTarget = productTransferJournalLine.ToLocationId;
        }
        else if (model == "Article")
        {
            var article = JsonConvert.DeserializeObject<Logistik.Models.OrderEntry.View.Article>(Intent.GetStringExtra("modelData"));
            productTransferJournalLine = article.ConvetToProductTransferJournalLine("");
            _productId.Text = productTransferJournalLine.ProductId;
            artName.Text = article.Description;

            var dpabProduct = await FiguratorController.GetProductsAsync(productTransferJournalLine.ProductId);

            _product = dpabProduct;

            artUnitText.Text = FiguratorUnitHelper.GetUnit(_product, TypeOfUnit.Stock);
            productQuantity.Text = FiguratorUnitHelper.GetDecimalAsString(productTransferJournalLine.Quantity, _product, TypeOfUnit.Stock);

            _warehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;

            // The product's standard location for this warehouse, if any, is the candidate source
            // for a new line.
            var standardLocation =
                _product.ProductStandardLocations.FirstOrDefault(x => x.WarehouseId == _warehouseId);

            if (standardLocation != null)
            {

                // The standard location becomes the source only when the product also has a stock
                // row there.
                var productStock = _product.ProductStock.FirstOrDefault(x => x.LocationId == standardLocation.LocationId);

                if (productStock != null)
                {
                    productTransferJournalLine.LocationId = productStock.LocationId;
                    SetBatchAndSerialFragment(_product, productTransferJournalLine.BatchId, productTransferJournalLine.SerialNumber,
                        productTransferJournalLine.LocationId);
                    await SetAvailableProductLocation(productTransferJournalLine.ProductId, productTransferJournalLine.LocationId);

                }

                // Runs whether or not a stock row matched. With a null locationId, a source
                // already preset stays shown, and otherwise one is picked only when the product
                // has exactly one stock location.
                SetBatchAndSerialFragment(_product, productTransferJournalLine.BatchId, productTransferJournalLine.SerialNumber,
                    productTransferJournalLine.LocationId);
                await SetAvailableProductLocation(productTransferJournalLine.ProductId, null);
            }
            else
            {
                // No standard location in this warehouse, so a source is auto-picked only if the
                // product has stock at exactly one location.
                SetBatchAndSerialFragment(_product, productTransferJournalLine.BatchId, productTransferJournalLine.SerialNumber,
                    productTransferJournalLine.LocationId);
                await SetAvailableProductLocation(productTransferJournalLine.ProductId, null);
            }
        }

        // From here on, the fragment pushes available-quantity changes into OnQuantityChange.
        batchAndSerialfragment.quantityChangeListener = this;

        // Initial value read straight from the fragment, for example 4 shown as "4.00".
        AvailableQuantity.Text = batchAndSerialfragment
            .GetAvailableQuantity()
            .ToString("0.00", CultureInfo.InvariantCulture);

        await SetAllProductLocation();
    }

    /// <summary>
    /// Builds a new fragment for the product and adds it to the container, and the field then
    /// refers to the newest instance. newInstance receives the serial before the batch, the reverse
    /// of this method's parameter order.
    /// </summary>
    private void SetBatchAndSerialFragment(DpabProduct product, string batch = "", string serail = "",
        string locationId = "")
    {
        var transaction = SupportFragmentManager.BeginTransaction();
        batchAndSerialfragment = BatchAndSerialNumberFragment.newInstance(product, serail, batch, locationId);
        transaction.Add(Resource.Id.linearLayout_FrameLayout, batchAndSerialfragment,
            "BatchAndSerialNumberFragment");
        // Commit schedules the transaction and does not run it immediately.
        transaction.Commit();
    }

    /// <summary>
    /// Refetches the product, then lists the distinct non-empty LocationIds of its stock rows as
    /// source choices. Stock rows at "A1", "A1", "B2" and "" give ["A1", "B2"]. An explicit
    /// locationId always wins. Otherwise a sole location is auto-selected, so rows at "A1" and ""
    /// select "A1". With no product or no stock rows the adapter is left as it was. Failures only
    /// show a toast.
    /// </summary>
    private async Task SetAvailableProductLocation(string productId, string locationId)
    {
        try
        {
            _product = await FiguratorController.GetProductsAsync(productId);

            if (_product != null && _product.ProductStock.Count > 0)
            {
                var availableProductLocations = _product.ProductStock
                    .Where(x => x.LocationId != "")
                    .Select(x => x.LocationId)
                    .Distinct()
                    .ToArray();
                var dataAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
                    availableProductLocations);
                availableProductLocationsAC.Adapter = dataAdapter;

                if (!string.IsNullOrEmpty(locationId))
                {
                    availableProductLocationsAC.SetText(locationId, false);
                    _selectedProductLocationSource = locationId;
                    // Hands the chosen source location to the fragment, with empty batch and
                    // serial strings.
                    batchAndSerialfragment.SetLocation(locationId, "", "");
                }
                else if (availableProductLocations.Length == 1)
                {
                    availableProductLocationsAC.SetText(availableProductLocations[0], false);
                    _selectedProductLocationSource = availableProductLocations[0];
                    batchAndSerialfragment.SetLocation(availableProductLocations[0], "", "");

                    // Only this branch pushes the fragment's available quantity at once. The
                    // explicit-location path gets its value from OnCreate's read after the
                    // fragment listener is attached.
                    OnQuantityChange(batchAndSerialfragment.GetAvailableQuantity());
                }
            }
        }
        catch (Exception e)
        {
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, e.Message, ToastLength.Short).Show();
            });
        }
    }

    /// <summary>
    /// ArrayAdapter.GetItem returns the item from the currently filtered list, so the clicked
    /// position maps to the location shown.
    /// </summary>
    void ListView_Location_Source_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        var index = e.Position;
        var adapter = availableProductLocationsAC.Adapter as ArrayAdapter<string>;
        var productLocationString = adapter.GetItem(e.Position);
        _selectedProductLocationSource = productLocationString;
        batchAndSerialfragment.SetLocation(productLocationString, "", "");
    }

    /// <summary>
    /// Opens the whole list on tap, so a location can be chosen without typing.
    /// </summary>
    void AutoCompleteShowDropdownOnClick(object e, EventArgs args)
    {
        (e as AutoCompleteTextView).ShowDropDown();
    }

    /// <summary>
    /// Also opens the list when the field gains focus, for example when the user moves into it from
    /// another field.
    /// </summary>
    void AutoCompleteShowDropdownOnFocus(object e, View.FocusChangeEventArgs args)
    {
        if (args.HasFocus)
            (e as AutoCompleteTextView).ShowDropDown();
    }

    /// <summary>
    /// Only the target field changes. The fragment stays tied to the source location.
    /// </summary>
    void ListView_Location_Target_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        var index = e.Position;
        var adapter = allProductLocationsAC.Adapter as ArrayAdapter<string>;
        var productLocationString = adapter.GetItem(e.Position);
        _selectedProductLocationTarget = productLocationString;
    }

    /// <summary>
    /// Detaching the barcode handler here stops scans from reaching a finishing activity.
    /// </summary>
    public override void Finish()
    {
        OnBarcode -= Helper_OnBarcode;
        base.Finish();
    }

    /// <summary>
    /// Picks up a warehouse change made while the screen was paused, for later fetches and the
    /// saved line.
    /// </summary>
    protected override void OnResume()
    {
        base.OnResume();
        _warehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;
    }

    /// <summary>
    /// Reads quantity and product, checks the quantity against the displayed availability, builds
    /// the line from the selected fields, and returns it only if ValidateData passes. Any
    /// exception, such as unparsable quantity text, ends in a generic error dialog.
    /// </summary>
    private async Task SaveAsync()
    {
        try
        {
            var productId = _productId.Text;
            // Invariant parse: "3.50" is accepted, while "3,50" throws and reaches the catch.
            var quantity = decimal.Parse(productQuantity.Text, CultureInfo.InvariantCulture);

            var product = await FiguratorController.GetProductsAsync(productId);
            // Fresh stock row for the selected source location, if the product has one.
            var availableProductStock = product.ProductStock.FirstOrDefault(x => x.LocationId == _selectedProductLocationSource);


            var availableQuantity = decimal.Parse(AvailableQuantity.Text, CultureInfo.InvariantCulture);

            // The limit is the displayed AvailableQuantity, while the toast quotes the stock row's
            // Available. With no stock row at the source (for example no source chosen) the cap is
            // skipped. Entering 5 against a shown "3.00" stops here.
            if (availableProductStock != null && (quantity > availableQuantity))
            {
                Toast.MakeText(this, $"Quantity need to be less or equal to {availableProductStock.Available}",
                    ToastLength.Short).Show();
                return;
            }

            // Zero passes this check and is rejected later in ValidateData.
            if (quantity < decimal.Zero)
            {
                Toast.MakeText(this, GetString(Resource.String.please_select_quantity), ToastLength.Short).Show();
                return;
            }

            // Batch and serial are taken from the text of the fragment's autocompletes.
            ProductTransferJournalLine line = new ProductTransferJournalLine()
            {
                Id = productTransferJournalLine.Id,
                ProductId = productId,
                Quantity = quantity,
                ToLocationId = _selectedProductLocationTarget,
                LocationId = _selectedProductLocationSource,
                WarehouseId = _warehouseId,
                ToWarehouseId = _warehouseId,
                Text = artName.Text,
                BatchId = batchAndSerialfragment.batchNumberAC.Text,
                SerialNumber = batchAndSerialfragment.serialNumberAC.Text,
                OrderLine = new DpabOrderLine()
                {
                    FK_UnitId = !string.IsNullOrWhiteSpace(_product.StockSetup?.FK_UnitId)
                        ? _product.StockSetup?.FK_UnitId
                        : _product.BaseUnit,
                }
            };

            // On success the caller receives the line under "ProductTransferJournalLine" with
            // model "ProductTransferJournalLine", the same keys remove uses, so the "remove" extra
            // is what tells the two apart.
            if (ValidateData(_selectedProductLocationSource, _selectedProductLocationTarget, line))
            {
                Intent returnIntent = new Intent();
                returnIntent.PutExtra("ProductTransferJournalLine", JsonConvert.SerializeObject(line));
                returnIntent.PutExtra("model", "ProductTransferJournalLine");
                SetResult(Result.Ok, returnIntent);
                Finish();
            }
        }
        catch
        {
            RunOnUiThread(() =>
            {
                DisplayDialogQuestions("Något gick fel", " Kunde inte spara till Figurator");
            });
        }
    }

    /// <summary>
    /// Posts the typed serial as a new product serial only when it is not already in the fragment's
    /// adapter (GetPosition returns -1). Empty text posts nothing, and errors only show a toast.
    /// </summary>
    private async Task SaveSerialNumber()
    {
        try
        {
            var serial = batchAndSerialfragment.serialNumberAC.Text;

            if (!string.IsNullOrEmpty(serial))
            {
                var list = batchAndSerialfragment.serialNumberAC.Adapter as ArrayAdapter<string>;

                var index = list.GetPosition(serial);

                if (index < 0)
                {
                    await FiguratorController.PostProductSerialAsync(_product.Id, new CreateProductSerial()
                    {
                        Serial = serial
                    });
                }
            }
        }
        catch (Exception e)
        {
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, e.Message, ToastLength.Short).Show();
            });
        }
    }

    /// <summary>
    /// Same rule as SaveSerialNumber, for batch ids.
    /// </summary>
    private async Task SaveBatchNumber()
    {
        try
        {
            var batch = batchAndSerialfragment.batchNumberAC.Text;

            if (!string.IsNullOrEmpty(batch))
            {
                var list = batchAndSerialfragment.batchNumberAC.Adapter as ArrayAdapter<string>;

                var index = list.GetPosition(batch);

                if (index < 0)
                {
                    await FiguratorController.PostProductBatchAsync(_product.Id, new CreateProductBatch()
                    {
                        BatchId = batch
                    });
                }
            }
        }
        catch (Exception e)
        {
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, e.Message, ToastLength.Short).Show();
            });
        }
    }

    /// <summary>
    /// Checks run in order, and the first failure shows a toast and returns false. The order is:
    /// quantity above zero, a destination given, source differs from destination, then
    /// JournalValidator. Source "A1" with destination "A1" stops at the third check. A null source
    /// with a destination set passes that check and goes on to JournalValidator.
    /// </summary>
    private bool ValidateData(string locationId, string toLocationId, ProductTransferJournalLine line)
    {
        if (line.Quantity <= decimal.Zero)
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

        try
        {
            // Only ValidationFailedException is handled here. Any other exception propagates to
            // SaveAsync's catch.
            JournalValidator.ValidateAndThrow(line);
        }
        catch (ValidationFailedException e)
        {
            Toast.MakeText(this, e.Message, ToastLength.Short).Show();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shows an alert with an 18dip custom title and an OK button, then returns true.
    /// </summary>
    private bool DisplayDialogQuestions(string title, string message)
    {
        var dialog = new AlertDialog.Builder(this);

        var titleTextView = new TextView(this);
        titleTextView.Text = title;
        titleTextView.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);

        dialog.SetCustomTitle(titleTextView);
        dialog.SetMessage(message);

        dialog.SetPositiveButton("OK", closeDialogBox);

        // Stored so closeDialogBox can dismiss it. A later call replaces the reference.
        _dialog = dialog.Create();
        _dialog.Show();

        return true;
    }

    /// <summary>
    /// A scan of the product's own barcode adds one to the quantity, for example "2.00" becomes
    /// "3.00". Any other code is treated as a location, and _setFromLocationFirst decides whether
    /// it sets the source or the destination. Unlike SaveAsync, the parse and format here use the
    /// device's current culture.
    /// </summary>
    protected async void Helper_OnBarcode(object sender, BarcodeEventArgs e)
    {
        StopScannerAfterButtonClick();
        if (!string.IsNullOrWhiteSpace(e.Barcode))
        {
            if (_product.Barcode == e.Barcode)
            {
                var quantity = decimal.Parse(productQuantity.Text);
                productQuantity.Text = (quantity + 1).ToString("0.00");
                return;
            }

            if (_setFromLocationFirst)
            {
                // Source mode only accepts locations where the product has stock rows. With no
                // match the mode stays unchanged, so the next scan again targets the source.
                var availableProductLocations = _product.ProductStock.Select(x => x.LocationId).Distinct();

                var productLocation = availableProductLocations.FirstOrDefault(x => x == e.Barcode);

                if (productLocation != null)
                {
                    availableProductLocationsAC.SetText(productLocation, false);
                    _selectedProductLocationSource = productLocation;
                    batchAndSerialfragment.SetLocation(productLocation, "", "");
                    _setFromLocationFirst = false;
                }
            }
            else
            {
                // Destination mode checks the scan against every location in the warehouse. With
                // no match, FirstOrDefault gives null, so the target text and field are cleared
                // and the mode still switches back to source.
                var allAvailableLocations = await FiguratorController.GetProductLocationsAsync(_warehouseId);
                if (allAvailableLocations != null && allAvailableLocations.Count > 0)
                {
                    var allAvailableProductLocations = allAvailableLocations.Select(x => x.LocationId).Distinct();

                    var allProductLocation = allAvailableProductLocations.FirstOrDefault(x => x == e.Barcode);

                    allProductLocationsAC.SetText(allProductLocation, false);
                    _selectedProductLocationTarget = allProductLocation;
                    _setFromLocationFirst = true;
                }
            }
        }
    }

    private void closeDialogBox(object sender, DialogClickEventArgs e)
    {
        _dialog.Dismiss();
    }

    /// <summary>
    /// Runs three fetches one after another: the product, its available locations and the
    /// warehouse's locations. Exceptions propagate to the caller.
    /// </summary>
    private async Task<(DpabProduct Data,
            List<ProductLocationListResponse> availableLocations, List<ProductLocationListResponse>
            otherAvailableLocations)>
        SearchArticlesAsync(string productId)
    {
        var product = await FiguratorController.GetProductsAsync(productId);
        var availableProductLocations = await FiguratorController.GetProductAvailableLocationsAsync(productId);
        var allAvailableLocations = await FiguratorController.GetProductLocationsAsync(_warehouseId);

        return (product, availableProductLocations, allAvailableLocations);
    }

    /// <summary>
    /// The destination list holds every warehouse location id as returned, without de-duplication
    /// and including the source. ValidateData is what rejects picking the source as the
    /// destination.
    /// </summary>
    private async Task SetAllProductLocation()
    {
        try
        {
            List<ProductLocationListResponse> allAvailableLocations =
                await FiguratorController.GetProductLocationsAsync(_warehouseId);

            var allProductLocationsAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,

                allAvailableLocations.Select(x => x.LocationId).ToArray()
            );

            allProductLocationsAC.Adapter = allProductLocationsAdapter;
        }
        catch (Exception e)
        {
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, e.Message, ToastLength.Short).Show();
            });
        }
    }


    /// <summary>
    /// Sets the destination adapter and product id text, hides the information panel and shows the
    /// frame panel.
    /// </summary>
    private void PopulateView(DpabProduct product, List<ProductLocationListResponse> availableProductLocations,
        List<ProductLocationListResponse> availableLocations)
    {
        var allProductLocationsAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
            availableLocations.Select(x => x.LocationId).ToArray()
        );

        allProductLocationsAC.Adapter = allProductLocationsAdapter;

        _productId.Text = product.Id.ToString();

        linearLayoutInfo.Visibility = ViewStates.Gone;
        RunOnUiThread(() =>
        {
            frameLayout.Visibility = ViewStates.Visible;
        });
    }

    /// <summary>
    /// ProgressDialog.Show creates and shows an indeterminate dialog, replacing the instance built
    /// just before it. The Back-key handler is attached to the shown dialog.
    /// </summary>
    private void StartProgressDialog(string message)
    {
        if (_progressDialog != null)
        {
            _progressDialog = null;
        }

        _progressDialog = new ProgressDialog(this, 1);
        _progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.loading), message, true);

        _progressDialog.KeyPress += ProgressDialog_KeyPress;
    }

    /// <summary>
    /// Dismisses on the UI thread, and only if a dialog exists and is still showing.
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
    /// Back dismisses the progress dialog and clears the field. Marking the key handled keeps it
    /// from reaching the activity.
    /// </summary>
    private void ProgressDialog_KeyPress(object sender, DialogKeyEventArgs e)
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

    /// <summary>
    /// Adds the delete menu, whose item is handled by remove.
    /// </summary>
    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        base.OnCreateOptionsMenu(menu);

        MenuInflater.Inflate(Resource.Menu.main_menu_delete, menu);

        return true;
    }

    /// <summary>
    /// Home behaves like Back, and the delete item calls remove. Both cases still fall through to
    /// the base handler at the end.
    /// </summary>
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        switch (item.ItemId)
        {
            case Android.Resource.Id.Home:
                OnBackPressed();
                break;
            case Resource.Id.main_menu_remove:
                remove();
                break;
            default:
                return base.OnOptionsItemSelected(item);
        }

        return base.OnOptionsItemSelected(item);
    }

    /// <summary>
    /// Deletes the line on the server by JournalId and Id, then returns it to the caller with
    /// "remove" set to true.
    /// </summary>
    private async void remove()
    {
        await FiguratorController.RemoveProductTransferJournalLineAsync(productTransferJournalLine.JournalId, productTransferJournalLine.Id.ToString());

        Intent returnIntent = new Intent();
        returnIntent.PutExtra("ProductTransferJournalLine", JsonConvert.SerializeObject(productTransferJournalLine));
        returnIntent.PutExtra("model", "ProductTransferJournalLine");
        returnIntent.PutExtra("remove", true);

        SetResult(Result.Ok, returnIntent);
        Finish();
    }

    /// <summary>
    /// Maps the action bar's navigation index to a search field, then loads the product and
    /// location lists for the query. A failed fetch returns silently. On success the view is filled
    /// on the UI thread between showing and dismissing a progress dialog, the navigation index is
    /// saved, and the search view is enabled again.
    /// </summary>
    private async void PerformSearch(string query)
    {
        int selectedIndex = actionBar.SelectedNavigationIndex;
        var searchValue = new SearchQueryProducts { SearchName = query };

        switch (selectedIndex)
        {
            case (int)SearchBy.NumberOfArtikle:
                searchValue.SearchField = TLogArtikelsokFalt.artnr_fuzzy;
                break;
            case (int)SearchBy.NameOfArtikle:
                searchValue.SearchField = TLogArtikelsokFalt.ben;
                break;
            case (int)SearchBy.BarcodeOfArtikle:
                searchValue.SearchField = TLogArtikelsokFalt.streckkod;
                break;
            default:
                break;
        }

        searchValue.buffer = ScannerBuffer.newInstance(BCType.NONE, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
        searchValue.buffer.OriginalParsedBarcode = query;

        var message = $"Hämtar artikeln från Figurator...";

        DpabProduct product;
        List<ProductLocationListResponse> availableProductLocations;
        List<ProductLocationListResponse> allAvailableLocations;

        try
        {
            (product, availableProductLocations, allAvailableLocations) =
                await SearchArticlesAsync(query);
        }
        catch
        {
            return;
        }

        RunOnUiThread(() =>
        {
            StartProgressDialog(message);
            PopulateView(product, availableProductLocations, allAvailableLocations);
            DismissProgressDialog();
        });

        //Save spinner selection
        SaveSpinnerSelection();

        //Enable search view again
        searchView.Enabled = true;
    }

    /// <summary>
    /// Stores the navigation index as a string under "searcharticleStockPlace". Commit writes it
    /// synchronously.
    /// </summary>
    private void SaveSpinnerSelection()
    {
        _editor = _prefs.Edit();
        _editor.PutString("searcharticleStockPlace", ActionBar.SelectedNavigationIndex.ToString());
        _editor.Commit();
    }

    /// <summary>
    /// Fragment callback. For example, 7 becomes "7.00" in the invariant format that SaveAsync
    /// parses back.
    /// </summary>
    public void OnQuantityChange(decimal quantity)
    {
        AvailableQuantity.Text = quantity.ToString("0.00", CultureInfo.InvariantCulture);
    }
}

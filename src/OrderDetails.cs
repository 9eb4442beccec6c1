/*
 * Runs the picking screen as an Android activity. It loads one or more orders, puts back pick
 * quantities saved in SQLite, lets the user pick lines by tapping or scanning, and then reports
 * the orders and clears them from the device. OnCreate wires the views, preferences and scanner,
 * and then LoadOrdersAsync fills orders and lines. ShowLines rebuilds the shown list after every
 * change. SelectLine opens the three picking pages for one line, and PickSelectedLine commits the
 * quantity, the batch and serial record and possibly a kolli. Reporting, releasing and code
 * changes loop over orders, stop at the first failure, and branch on ErpHelper.IsFiguratorActive.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Logistik.Activities;
using Logistik.Barcode;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Models;
using Dpab.Figurator.Libs.Shared.Features.Sales.OrderShippingInfo.Models;
using Dpab.Figurator.Libs.Shared.Features.Printing.Models;
using Logistik.Fragments;
using Logistik.Helpers;
using Logistik.Helpers.Print;
using Logistik.Models;
using Logistik.WS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static Logistik.OOApplication;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Logistik
{
    /// <summary>
    /// The pick list of one order (or, with MultipleOrderPicking, of several orders of one
    /// customer): the user picks the lines by tapping or scanning them, with batch, serial,
    /// best-before and SSCC through the picking pages (ArticlePickingFragmentsAdapter), packs kolli
    /// as the picklist settings say, and reports the pick. Picked quantities are kept in SQLite
    /// until the report, so the pick survives leaving the screen.
    /// </summary>
    [Activity(Label = "@string/Picklist")]
    public class OrderDetails : BarcodeActivity
    {
        /// <summary>
        /// orders and lines are the state every action works on. lines holds the rows of all loaded
        /// orders together, each tagged with its OrderNo, so any per-order work filters lines by
        /// OrderNo.
        /// </summary>
        private List<OrderModel> orders = new List<OrderModel>();
        private List<OrderLineModel> lines = new List<OrderLineModel>();
        /// <summary>
        /// The sorted copy of lines that the ListView shows. List positions index into this list,
        /// not into lines, so it must be rebuilt through ShowLines whenever lines changes.
        /// </summary>
        private List<OrderLineModel> shownLines = new List<OrderLineModel>();
        /// <summary>
        /// A reference to an item of lines, so adding to its PickedItems also changes the line held
        /// in lines and shownLines.
        /// </summary>
        private OrderLineModel selectedLine;
        private ArticlePickingFragmentsAdapter pickingAdapter;
        /// <summary>
        /// Null until the first SelectLine adds the pages. After that it holds those fragment
        /// instances, so each later adapter reuses them.
        /// </summary>
        private Dictionary<int, Fragment> pickingFragments;
        private TextView headerTxt;
        private TextView kolliInfoTxt;
        private ListView linesView;
        private LinearLayout pickPanel;
        private Button newKolliBtn;
        private ISharedPreferences prefs;
        private ProgressDialog progressDialog;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OrderDetailsLayout);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            headerTxt = FindViewById<TextView>(Resource.Id.orderHeaderTxt);
            kolliInfoTxt = FindViewById<TextView>(Resource.Id.kolliInfoTxt);
            linesView = FindViewById<ListView>(Resource.Id.orderLinesListView);
            pickPanel = FindViewById<LinearLayout>(Resource.Id.pickPanel);
            newKolliBtn = FindViewById<Button>(Resource.Id.newKolliBtn);
            // e.Position indexes shownLines, the sorted order on screen, and not lines.
            linesView.ItemClick += (s, e) => SelectLine(shownLines[e.Position], null);
            FindViewById<Button>(Resource.Id.pickLineBtn).Click += (s, e) => PickSelectedLine();
            FindViewById<Button>(Resource.Id.reportOrderBtn).Click += (s, e) => AskReport();
            newKolliBtn.Click += (s, e) => CreateManualKolli();
            // Kolli are packed by hand (or from scanned SSCC codes) only in that kolli mode; the
            // automatic mode packs everything in one kolli when reporting.
            newKolliBtn.Visibility = Globals.Instance.Picklist_Kolli_SSCCMode == Defs.PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually && !ErpHelper.IsFiguratorActive ? ViewStates.Visible : ViewStates.Gone;

            prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // A stored preference overrides the controller's current value. A missing key returns
            // the controller's own value as the default, so nothing changes.
            OrderController.Instance.SortOrderBy = prefs.GetInt(Defs.SharedPrefs.OrderItemsSort, OrderController.Instance.SortOrderBy);
            OrderController.Instance.SortingMode = prefs.GetInt(Defs.SharedPrefs.SortMode, OrderController.Instance.SortingMode);
            // An empty or unknown stored string fails TryParse and leaves OrderRowsReturnToMode as
            // it was.
            if (Enum.TryParse(prefs.GetString(Defs.OrderRowListReturnMode, string.Empty), out OrderListReturnMode returnMode))
                OrderController.Instance.OrderRowsReturnToMode = returnMode;

            // The handler is attached before loading finishes. A scan that arrives while lines is
            // still empty matches nothing and shows the no-such-article toast.
            OnBarcode += Helper_OnBarcode;
            // Loading ends in ShowLines; a failure while loading closes the activity.
            await LoadOrdersAsync();
        }

        /// <summary>
        /// Also runs right after OnCreate, while the load is still awaited and lines is empty. The
        /// check skips ShowLines then, because LoadOrdersAsync calls it itself.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // The sorting may have been changed in SortPicklistSettings.
            if (lines.Any())
                ShowLines();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_orderdetails, menu);
            // The Figurator API prints on its own printers and sends no e-mail.
            menu.FindItem(Resource.Id.menu_email_picklist).SetVisible(!ErpHelper.IsFiguratorActive);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                case Resource.Id.menu_search:
                    var search = new Intent(this, typeof(SearchArticleLogistik));
                    search.PutExtra("requestCode", (int)Defs.ActivitiesIntentRequest.Picklist_NewItem);
                    search.PutExtra("parentActivity", "OrderDetails");
                    // With several orders, only the first order's number goes to the search
                    // screen; it is null if no order has loaded.
                    search.PutExtra("orderNumber", orders.FirstOrDefault()?.OrderNo);
                    StartActivityForResult(search, (int)Defs.ActivitiesIntentRequest.Picklist_NewItem);
                    return true;
                case Resource.Id.menu_sort_settings:
                    StartActivity(new Intent(this, typeof(SortPicklistSettings)));
                    return true;
                case Resource.Id.menu_release_order:
                    // These tasks run on without being awaited, so the menu handler returns true
                    // at once.
                    _ = ReleaseOrdersAsync();
                    return true;
                case Resource.Id.menu_change_dispatcher:
                    _ = ChangeOrderCodeAsync(true);
                    return true;
                case Resource.Id.menu_change_way_of_delivery:
                    _ = ChangeOrderCodeAsync(false);
                    return true;
                case Resource.Id.menu_print_picklist:
                    // On Figurator the printer is chosen in a dialog; otherwise the pick list goes
                    // to the user's shipment printer (email false).
                    _ = ErpHelper.IsFiguratorActive ? PrintFiguratorPicklistAsync() : PrintPicklistAsync(false);
                    return true;
                case Resource.Id.menu_email_picklist:
                    _ = PrintPicklistAsync(true);
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// An article added through SearchArticleLogistik comes back as articleInfo (one article or
        /// a list) and is picked as a new line of the order.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled result, no data, or an empty articleInfo leaves the list unchanged.
            if (resultCode != Result.Ok || data == null || string.IsNullOrEmpty(data.GetStringExtra("articleInfo")))
                return;
            var json = data.GetStringExtra("articleInfo").Trim();
            // A leading "[" marks a JSON array, so "[{…},{…}]" gives two articles; any other text
            // is read as one article object.
            var articles = json.StartsWith("[")
                ? JsonConvert.DeserializeObject<List<Models.OrderEntry.View.Article>>(json)
                : new List<Models.OrderEntry.View.Article> { JsonConvert.DeserializeObject<Models.OrderEntry.View.Article>(json) };
            foreach (var article in articles)
            {
                // Every article from one result gets the same ExternalId and OrderLineNo from the
                // orderLineId extra. A missing or non-numeric extra gives OrderLineNo 0. Each new
                // line starts with its whole quantity already counted as picked.
                var line = new OrderLineModel
                {
                    OrderNo = orders.First().OrderNo,
                    ExternalId = data.GetStringExtra("orderLineId"),
                    OrderLineNo = int.TryParse(data.GetStringExtra("orderLineId"), out var no) ? no : 0,
                    ProductNo = article.ArtNr,
                    ProductName = article.Description,
                    BarCode = article.Barcode,
                    StockPlace = article.StockPlace,
                    Unit = article.Unit,
                    QuantityOrdered = Convert.ToDouble(article.Quantity),
                    PickedItems = article.Quantity,
                    ChangesMade = true
                };
                // Written to SQLite first, so the added line comes back through GetOrderSqlite on
                // the next load, as a saved row with no server counterpart.
                SQLiteController.AddNewOrderLineSqlite(line);
                lines.Add(line);
            }
            ShowLines();
        }

        /// <summary>
        /// Loads the order(s) from the server (which locks them for the user) and puts back the
        /// quantities picked earlier on this device.
        /// </summary>
        private async Task LoadOrdersAsync()
        {
            // The JSON list in orderNumbers is used when present; otherwise the single orderNumber
            // extra forms a one-item list.
            var json = Intent.GetStringExtra("orderNumbers");
            var numbers = string.IsNullOrEmpty(json) ? new List<string> { Intent.GetStringExtra("orderNumber") } : JsonConvert.DeserializeObject<List<string>>(json);
            try
            {
                StartProgress(Resources.GetString(Resource.String.loadingitemdata));
                // This path uses only numbers[0]; any further numbers are ignored.
                if (ErpHelper.IsFiguratorActive)
                {
                    orders = new List<OrderModel> { await GetFiguratorOrderAsync(numbers[0]) };
                }
                else if (numbers.Count > 1)
                {
                    // GetMultipleOrdersSync is synchronous, so it runs on a pool thread to keep
                    // the UI thread responsive during the call.
                    orders = await Task.Run(() => ApplicationController.GetMultipleOrdersSync(numbers, this));
                    Globals.Instance.CurrentPickedOrdersGalbemex = orders;
                }
                else
                {
                    orders = new List<OrderModel> { await ApplicationController.GetOrder(numbers[0], this) };
                }
            }
            catch (Exception ex)
            {
                // Any load failure shows its message and closes the activity, leaving lines empty.
                DismissProgress();
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                Finish();
                return;
            }
            DismissProgress();

            // Rebuilt from scratch, so a repeated load does not double the lines.
            lines = new List<OrderLineModel>();
            foreach (var order in orders)
            {
                // Whether this order has saved rows decides between restoring earlier picks and
                // seeding SQLite.
                var saved = new SQLiteController().GetOrderSqlite(order);
                if (saved.Any())
                {
                    // A server row matching a saved row on both OrderLineNo and ProductNo takes
                    // the saved PickedItems; its other fields stay as the server sent them. For
                    // example, server row 3/A100 with 2 saved as picked shows 2 picked.
                    foreach (var row in order.OrderRows)
                    {
                        var s = saved.FirstOrDefault(x => x.OrderLineNo == row.OrderLineNo && x.ProductNo == row.ProductNo);
                        if (s != null)
                            row.PickedItems = s.PickedItems;
                    }
                    // Saved rows that match no server row are lines added on the device (see
                    // OnActivityResult). They are kept as lines of their own.
                    lines.AddRange(saved.Where(x => !order.OrderRows.Any(r => r.OrderLineNo == x.OrderLineNo && r.ProductNo == x.ProductNo)));
                }
                else
                {
                    // On the first load every server row is written to SQLite, so later picks have
                    // a row to update.
                    SQLiteController.SaveOrderLineItemsSQLite(order.OrderRows);
                }
                // Server rows come after any device-only rows of the same order.
                lines.AddRange(order.OrderRows);
            }

            // Each order's header strings become lines of one text; an order with a null
            // OrderHeader adds nothing.
            headerTxt.Text = string.Join("\n", orders.SelectMany(o => o.OrderHeader ?? new string[] { }));
            ShowLines();
        }

        /// <summary>
        /// Figurator: locks the sales order for the user and reads its lines; what is left to
        /// deliver on a line is what is to pick.
        /// </summary>
        private static async Task<OrderModel> GetFiguratorOrderAsync(string orderNo)
        {
            // The lock comes first. If it fails, the lines are never read, and the exception
            // reaches LoadOrdersAsync's catch, which shows the message and closes the screen.
            var status = await FiguratorController.LockSalesOrderAsync(orderNo);
            if (!status.LockAttemptSuccessful)
                throw new Exception(Application.Context.Resources.GetString(Resource.String.Journal_Is_Locked));
            var salesLines = await FiguratorController.GetSalesOrderLines(orderNo);
            // The lines name only the product; its barcode, which a scan matches, comes with the product.
            var barcodes = new Dictionary<string, string>();
            // One product lookup per distinct product, not per line. A lookup that returns null
            // leaves a null barcode, so scans can then reach those lines through ProductNo.
            foreach (var productId in salesLines.Select(l => l.OrderLine.FK_ProductId).Distinct())
                barcodes[productId] = (await FiguratorController.GetProductsAsync(productId))?.Barcode;
            // Here the header is just the order number. QuantityOrdered is what is still to
            // deliver: 10 ordered with 4 delivered gives 6 to pick, while the original figures are
            // kept beside it.
            return new OrderModel
            {
                OrderNo = orderNo,
                OrderHeader = new[] { orderNo },
                OrderRows = salesLines.Select(l => new OrderLineModel
                {
                    OrderNo = orderNo,
                    ExternalId = l.Id,
                    OrderLineNo = int.TryParse(l.Id, out var n) ? n : 0,
                    ProductNo = l.OrderLine.FK_ProductId,
                    ProductName = l.OrderLine.LineText,
                    BarCode = barcodes[l.OrderLine.FK_ProductId],
                    Unit = l.OrderLine.FK_UnitId,
                    StockPlace = l.OrderLine.DpabProductDimension?.DpabStorage?.LocationId ?? string.Empty,
                    QuantityOrdered = (double)(l.Quantity - l.DeliveredQuantity),
                    QtyOrderedOriginal = l.Quantity,
                    QtyDeliveredOriginal = l.DeliveredQuantity
                }).ToList()
            };
        }

        /// <summary>
        /// Over-picking also counts as picked. QuantityOrdered is a double converted to decimal for
        /// the comparison, so 5 of 5 is true and 4.5 of 5 is false.
        /// </summary>
        private static bool IsPicked(OrderLineModel line) => line.PickedItems >= (decimal)line.QuantityOrdered;

        /// <summary>
        /// Shows the lines in the order SortPicklistSettings chose (OrderController.SortOrderBy as
        /// OrderSorting, SortingMode as OrderSortingMode).
        /// </summary>
        private void ShowLines()
        {
            // With OrderSorting.None or a value no case handles, lines keep the order they were
            // loaded in.
            IEnumerable<OrderLineModel> sorted = lines;
            switch ((OrderSorting)OrderController.Instance.SortOrderBy)
            {
                case OrderSorting.ProductNo: sorted = lines.OrderBy(l => l.ProductNo); break;
                case OrderSorting.StockPlace: sorted = lines.OrderBy(l => l.StockPlace); break;
                // OrderBy on a bool puts false before true, so lines not yet fully picked come
                // first.
                case OrderSorting.PickedItems: sorted = lines.OrderBy(IsPicked); break;
                case OrderSorting.ProductNoDesc: sorted = lines.OrderByDescending(l => l.ProductNo); break;
                case OrderSorting.PickedItemsStockPlace: sorted = lines.OrderBy(IsPicked).ThenBy(l => l.StockPlace); break;
                case OrderSorting.PickedItemsArticleNo: sorted = lines.OrderBy(IsPicked).ThenBy(l => l.ProductNo); break;
            }
            shownLines = sorted.ToList();
            // Descending reverses the sorted list unless the sorting is None. For
            // PickedItemsStockPlace descending, the reversal first puts picked lines on top. The
            // stable OrderBy(IsPicked) below then moves them back to the end, keeping the reversed
            // stock-place order inside each group.
            if (OrderController.Instance.SortingMode == (int)OrderSortingMode.Desc && (OrderSorting)OrderController.Instance.SortOrderBy != OrderSorting.None)
                shownLines.Reverse();
            // Descending turns the rest of the list around; picked lines stay last.
            if ((OrderSorting)OrderController.Instance.SortOrderBy is OrderSorting.PickedItems or OrderSorting.PickedItemsStockPlace or OrderSorting.PickedItemsArticleNo)
                shownLines = shownLines.OrderBy(IsPicked).ToList();

            // A new adapter is built on every call. Each row reads as a check mark when picked,
            // then number, name, picked/ordered to two decimals in invariant culture, unit and
            // stock place, e.g. "✓ A100 Bolt  5/5 pcs  B-12".
            linesView.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, shownLines.Select(l =>
                $"{(IsPicked(l) ? "✓" : " ")} {l.ProductNo} {l.ProductName}  {l.PickedItems.ToString("0.##", CultureInfo.InvariantCulture)}/{l.QuantityOrdered.ToString("0.##", CultureInfo.InvariantCulture)} {l.Unit}  {l.StockPlace}").ToList());

            // Counts the kolli stored in SQLite over all loaded orders; a null result counts as
            // zero.
            var kolliCount = orders.Sum(o => (SQLiteController.GetKolliByOrderNo(o.OrderNo) ?? new List<KolliModel>()).Count);
            kolliInfoTxt.Text = $"{Resources.GetString(Resource.String.lbl_kolli)} {kolliCount}";
        }

        /// <summary>
        /// Opens the picking pages for a line. The pages are added once; later lines reuse them
        /// through the adapter's fragment dictionary.
        /// </summary>
        private void SelectLine(OrderLineModel line, ScannerBuffer buffer)
        {
            // Set before the pages are built, so a later scan or PickSelectedLine refers to this
            // line.
            selectedLine = line;
            var bundle = new Bundle();
            // The pages receive the line serialized, so they work on a copy. PickSelectedLine
            // updates selectedLine itself.
            bundle.PutString("OrderLine", JsonConvert.SerializeObject(line));
            // Batch and serial records saved earlier for this line, found by order, line number
            // and product; an empty list when there are none.
            bundle.PutString("SubModule", JsonConvert.SerializeObject(SQLiteController.GetOrderSubModule(line.OrderNo, line.OrderLineNo.ToString(), line.ProductNo) ?? new List<OrderSubModule>()));
            // A scan passes its full barcode; a tap passes the line's own barcode.
            bundle.PutString("OriginalBarcode", buffer?.FullScannedBarcode ?? line.BarCode);
            // A tap gets an empty buffer of type NONE, so the pages see no scanned data.
            bundle.PutString("ScannerBuffer", JsonConvert.SerializeObject(buffer ?? ScannerBuffer.newInstance(BCType.NONE, Defs.Activity_Request_ScannerBuffer_Settings.Logistik)));
            // A new adapter carries each new bundle, while the fragments themselves are created
            // only once.
            pickingAdapter = new ArticlePickingFragmentsAdapter(SupportFragmentManager, bundle, this);
            if (pickingFragments == null)
            {
                // The three pages go into fixed containers in index order 0, 1, 2. GetFragment
                // later relies on that same order when casting to the main, batch/serial and
                // overview page types.
                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.pickMainContainer, pickingAdapter.GetItem(0), "main");
                transaction.Add(Resource.Id.pickBatchSerialContainer, pickingAdapter.GetItem(1), "batchserial");
                transaction.Add(Resource.Id.pickOverviewContainer, pickingAdapter.GetItem(2), "overview");
                transaction.Commit();
                pickingFragments = pickingAdapter.GetFragmentList();
            }
            else
            {
                // Later selections hand the stored fragments to the new adapter before refreshing,
                // so each Refresh reads the new bundle.
                pickingAdapter.SetFragmentDictionary(pickingFragments);
                ((ArticlePickingMainFragment)pickingAdapter.GetFragment(0)).Refresh();
                ((ArticlePickingBatchAndSerialFragment)pickingAdapter.GetFragment(1)).Refresh();
                ((ArticlePickingOverviewFragment)pickingAdapter.GetFragment(2)).Refresh();
            }
            pickPanel.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// A scan picks the line of the scanned article: the first one not yet fully picked, else
        /// the first one. Scanning the open line again adds to its quantity.
        /// </summary>
        private void Helper_OnBarcode(object sender, BarcodeEventArgs e)
        {
            // The barcode event may arrive off the UI thread, so all matching and view work is
            // posted to it.
            RunOnUiThread(() =>
            {
                // Starts as a plain buffer holding the raw scan; GS1 parsing below may replace it.
                var buffer = ScannerBuffer.newInstance(BCType.NONE, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                buffer.FullScannedBarcode = buffer.OriginalParsedBarcode = e.Barcode;
                if (BarcodeHelper.AiParserVerifyBarcode(e, out var ai))
                {
                    // If the GS1 query builder returns null, the raw buffer is kept.
                    buffer = BarcodeHelper.GS1_Read_Create_SearchQuery(e, ai, Defs.Activity_Request_ScannerBuffer_Settings.Logistik)?.buffer ?? buffer;
                    // The count of contained items (AI 37, else AI 30) is the quantity; an SSCC (AI 00)
                    // names the kolli the quantity is packed in, in the kolli mode that packs by SSCC.
                    var aicodes = ai.GetAiCode();
                    buffer.Items[DataType.QUANTITY].Value = aicodes.ContentQuantity ?? aicodes.Quantity;
                    if (Globals.Instance.Picklist_Kolli_SSCCMode == Defs.PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually)
                        buffer.Items[DataType.SSCC].Value = aicodes.SSCC;
                }
                // Leading zeros are ignored on both sides, so a scan of "0012345" matches barcode
                // "12345". A scan equal to the product number, ignoring case and keeping its
                // zeros, matches too.
                var code = (buffer.OriginalParsedBarcode ?? string.Empty).TrimStart('0');
                var matching = lines.Where(l => (l.BarCode ?? string.Empty).TrimStart('0') == code || string.Equals(l.ProductNo, buffer.OriginalParsedBarcode, StringComparison.OrdinalIgnoreCase)).ToList();
                if (!matching.Any())
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.ID_NO_SUCH_ARTICLE) + " " + e.Barcode, ToastLength.Short).Show();
                    return;
                }
                // With two lines of one article, the first 5/5 and the second 0/3, the second is
                // chosen; once both are done, the first one is reopened.
                var line = matching.FirstOrDefault(l => !IsPicked(l)) ?? matching.First();
                // Only a plain rescan of the open line adds one. A GS1 scan carries its own
                // quantity, so it reopens the line through SelectLine instead.
                if (line == selectedLine && pickPanel.Visibility == ViewStates.Visible && buffer.BCType != BCType.GS1)
                {
                    ((ArticlePickingMainFragment)pickingAdapter.GetFragment(0)).AddQuantity(1);
                    return;
                }
                // The scanned quantity is used when it is a positive whole number: "12" gives 12,
                // while "2.5" or an empty value gives 1.
                buffer.ArticlesScanned = int.TryParse(buffer.Items[DataType.QUANTITY].Value, out var count) && count > 0 ? count : 1;
                SelectLine(line, buffer);
            });
        }

        /// <summary>
        /// Saves the quantity entered on the open line. As in the other pick screens, a quantity
        /// must be above zero and may not exceed what is left to pick on the line.
        /// </summary>
        private void PickSelectedLine()
        {
            // Does nothing until a line has been opened through SelectLine.
            if (selectedLine == null || pickingAdapter == null)
                return;
            // Null means the main page holds no usable quantity.
            var quantity = ((ArticlePickingMainFragment)pickingAdapter.GetFragment(0)).GetQuantity();
            if (quantity == null || quantity <= 0)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.ValueGreaterThanZero), ToastLength.Short).Show();
                return;
            }
            // With 10 ordered and 7 picked, at most 3 more may be added; entering 4 is refused and
            // the message shows 3.
            var rest = (decimal)selectedLine.QuantityOrdered - selectedLine.PickedItems;
            if (quantity > rest)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.ValueLessThanExpected) + " " + rest.ToString("0.##", CultureInfo.InvariantCulture) + " ", ToastLength.Short).Show();
                return;
            }

            // The increment is added to the total, and the new total, not the increment, is
            // written to SQLite.
            selectedLine.PickedItems += quantity.Value;
            SQLiteController.Update_OrderLine_Quantity(selectedLine.PickedItems, selectedLine, true);
            // The batch/serial page builds the record for this quantity, or returns null when
            // there is nothing to record.
            var subModule = ((ArticlePickingBatchAndSerialFragment)pickingAdapter.GetFragment(1)).GetSubModule(quantity.Value);
            if (subModule != null)
            {
                SQLiteController.SaveOrderSubModule(new List<OrderSubModule> { subModule });
                // An SSCC on the record becomes a kolli of its own only in the SSCC kolli mode and
                // outside Figurator.
                if (!string.IsNullOrEmpty(subModule.SSCC) && !ErpHelper.IsFiguratorActive && Globals.Instance.Picklist_Kolli_SSCCMode == Defs.PicklistKolliMode_SSCC.CreateFrom_Aicodes_SSCC_Or_Manually)
                    SaveKolli(KolliModel.CreateKolliFromSubModule(subModule));
            }

            // Closing the panel means the next pick needs a new tap or scan.
            pickPanel.Visibility = ViewStates.Gone;
            ShowLines();
            // Positions refer to shownLines after the re-sort. ToLastPickedLine scrolls to
            // wherever selectedLine now sits, which may have moved to the end once it is fully
            // picked.
            if (OrderController.Instance.OrderRowsReturnToMode == OrderListReturnMode.ToTopOfList)
                linesView.SetSelection(0);
            else if (OrderController.Instance.OrderRowsReturnToMode == OrderListReturnMode.ToLastPickedLine)
                linesView.SetSelection(shownLines.IndexOf(selectedLine));
        }

        #region Kolli

        /// <summary>
        /// Stores a kolli of the order with the next kolli number, its rows tied to it by that
        /// number and the order number.
        /// </summary>
        private void SaveKolli(KolliModel kolli)
        {
            var defaults = Globals.Instance.ServerGeneralSettings.KolliDefaultSettings?.Defaults;
            // Kolli numbers start at 1 and follow the stored count: with two kolli stored for the
            // order, the new one is 3.
            kolli.KolliNr = (SQLiteController.GetKolliByOrderNo(kolli.OrderNo) ?? new List<KolliModel>()).Count + 1;
            // The order number must be numeric; Convert.ToInt32 throws on any other text.
            kolli.OrderId = Convert.ToInt32(kolli.OrderNo);
            kolli.NrOfPackages = "1";
            kolli.SendingDate = DateTime.Now;
            // Takes the text of the server package whose code equals the default package code;
            // empty when there are no defaults or no package matches.
            kolli.PackageType = Globals.Instance.ServerGeneralSettings.PackagesGalbemex.FirstOrDefault(p => p.code == defaults?.PackageCode)?.text ?? string.Empty;
            // The kolli is stored first, and each row is then tied to it by KolliNr and OrderId
            // before being saved.
            SQLiteController.SaveKolliInSQLite(kolli);
            foreach (var row in kolli.KolliRows)
            {
                row.KolliNr = kolli.KolliNr;
                row.OrderId = kolli.OrderId;
                SQLiteController.SaveUpdateKolliRowInSqlite(row);
            }
        }

        /// <summary>
        /// Joins the stored kolli of an order with their stored rows by KolliNr. Rows whose number
        /// has no stored kolli are left out.
        /// </summary>
        private static List<KolliModel> LoadKolli(string orderNo)
        {
            var kolli = SQLiteController.GetKolliByOrderNo(orderNo) ?? new List<KolliModel>();
            var rows = SQLiteController.GetKolliRowsByOrderNo(Convert.ToInt32(orderNo)) ?? new List<KolliRowModel>();
            foreach (var k in kolli)
                k.KolliRows = rows.Where(r => r.KolliNr == k.KolliNr).ToList();
            return kolli;
        }

        /// <summary>
        /// A kolli of what is picked on the order's lines and not yet packed in another kolli.
        /// </summary>
        private static KolliModel KolliOfUnpacked(OrderModel order, List<OrderLineModel> orderLines, List<KolliModel> packed)
        {
            // KolliNr and PackageType stay unset here; SaveKolli or KolliForReport fills them in.
            var kolli = new KolliModel { OrderNo = order.OrderNo, NrOfPackages = "1", SendingDate = DateTime.Now };
            foreach (var line in orderLines)
            {
                // What is left to pack is the picked quantity minus the quantity already in kolli
                // rows of this line, matched by line number and article. For example, 8 picked
                // with 5 packed gives 3 here, and the weight is scaled by those 3.
                var rest = line.PickedItems - packed.SelectMany(k => k.KolliRows).Where(r => r.GalbemexRowNumber == line.OrderLineNo && r.Articlenr == line.ProductNo).Sum(r => r.Quantity);
                if (rest > 0)
                    kolli.KolliRows.Add(new KolliRowModel
                    {
                        OrderNo = Convert.ToInt32(order.OrderNo),
                        GalbemexRowNumber = line.OrderLineNo,
                        Articlenr = line.ProductNo,
                        Articlename = line.ProductName,
                        Quantity = rest,
                        Unit = line.Unit,
                        Weight = line.Weight * rest
                    });
            }
            return kolli;
        }

        /// <summary>
        /// Makes at most one kolli per order, holding what is picked but not yet packed. Orders
        /// with nothing new get no kolli, and the toast appears only when no order got one.
        /// </summary>
        private void CreateManualKolli()
        {
            var created = 0;
            foreach (var order in orders)
            {
                var kolli = KolliOfUnpacked(order, lines.Where(l => l.OrderNo == order.OrderNo).ToList(), LoadKolli(order.OrderNo));
                if (kolli.KolliRows.Any())
                {
                    SaveKolli(kolli);
                    created++;
                }
            }
            if (created == 0)
                Toast.MakeText(this, Resources.GetString(Resource.String.NothingToPack), ToastLength.Short).Show();
            ShowLines();
        }

        /// <summary>
        /// The kolli sent with the report: in the automatic mode one kolli holding everything
        /// picked; otherwise the kolli packed on the device, and when the pick is written to kolli
        /// rows, one more kolli for what was picked but not packed.
        /// </summary>
        private List<KolliModel> KolliForReport(OrderModel order, List<OrderLineModel> orderLines)
        {
            // Stored kolli are ignored in this mode, so the same pick always yields one kolli
            // numbered 1 holding every picked quantity.
            if (Globals.Instance.Picklist_Kolli_SSCCMode == Defs.PicklistKolliMode_SSCC.CreateAutomatically_IgnoreSSCC)
            {
                var all = KolliOfUnpacked(order, orderLines, new List<KolliModel>());
                all.KolliNr = 1;
                var defaults = Globals.Instance.ServerGeneralSettings.KolliDefaultSettings?.Defaults;
                all.PackageType = Globals.Instance.ServerGeneralSettings.PackagesGalbemex.FirstOrDefault(p => p.code == defaults?.PackageCode)?.text ?? string.Empty;
                // Nothing picked means no kolli are sent at all.
                return all.KolliRows.Any() ? new List<KolliModel> { all } : new List<KolliModel>();
            }
            var kolli = LoadKolli(order.OrderNo);
            // Stored kolli go as they are. Only in kolli-row write mode is the unpacked rest added
            // after them: with two stored kolli, the rest becomes kolli 3.
            if (Globals.Instance.PicklistSettingsWriteOrderRowMode == Defs.PickListSettingsWritMode.WriteToKolliRows)
            {
                var rest = KolliOfUnpacked(order, orderLines, kolli);
                rest.KolliNr = kolli.Count + 1;
                if (rest.KolliRows.Any())
                    kolli.Add(rest);
            }
            return kolli;
        }

        #endregion

        #region Report

        private void AskReport()
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(Resources.GetString(Resource.String.btn_report));
            builder.SetMessage(Resources.GetString(Resource.String.AskReportPicklist));
            // Reporting starts only after the user confirms.
            builder.SetPositiveButton(Resources.GetString(Resource.String.Yes), async (s, e) => await ReportAsync());
            builder.SetNegativeButton(Resources.GetString(Resource.String.No), (s, e) => { });
            builder.Create().Show();
        }

        /// <summary>
        /// Reports each order: the rows one by one (ReportOrderToGalbemex), or when the pick is
        /// written to kolli rows only the kolli (ReportPicklist, the first order as master). A
        /// reported order is removed from the device.
        /// </summary>
        private async Task ReportAsync()
        {
            StartProgress(Resources.GetString(Resource.String.OrderReporting));
            var controller = new ApplicationController();
            // True only for the first order sent; it turns false after each successful report.
            var isMaster = true;
            foreach (var order in orders)
            {
                var orderLines = lines.Where(l => l.OrderNo == order.OrderNo).ToList();
                bool reported;
                try
                {
                    if (ErpHelper.IsFiguratorActive)
                    {
                        await ReportFiguratorOrderAsync(order, orderLines);
                        reported = true;
                    }
                    else if (Globals.Instance.PicklistSettingsWriteOrderRowMode == Defs.PickListSettingsWritMode.WriteToKolliRows)
                    {
                        // Success means State equals OK; any other state shows the server's error
                        // message.
                        var response = await controller.ReportPicklist(orderLines, order, KolliForReport(order, orderLines), this, isMaster);
                        reported = response.State == (int)ResponseOK.OK;
                        if (!reported)
                            Toast.MakeText(this, response.ErrorMessage, ToastLength.Long).Show();
                    }
                    else
                    {
                        // This call returns only a bool, so no message is shown here on failure.
                        reported = await controller.ReportOrderToGalbemex(orderLines, order, KolliForReport(order, orderLines), this);
                    }
                }
                catch (Exception ex)
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                    reported = false;
                }
                // The loop stops at the first failed order. Orders reported before it are already
                // removed from the device, while the failed and later orders keep their picks in
                // SQLite.
                if (!reported)
                {
                    DismissProgress();
                    return;
                }
                RemoveOrderFromDevice(order.OrderNo);
                isMaster = false;
            }
            DismissProgress();
            // Flags the order list to reload, since reported orders should no longer appear there.
            OOApplicationData.Instance.OrderPickData.AutoUpdateOrderList = true;
            Toast.MakeText(this, Resources.GetString(Resource.String.PicklistReported), ToastLength.Long).Show();
            if (Globals.Instance.OpenDeliveryModuleAfterPicking)
                StartActivity(new Intent(this, typeof(DeliverySignatureSearchOrdersList)));
            Finish();
        }

        /// <summary>
        /// Figurator: the picked quantity (and location) of each line goes to the sales order,
        /// then the order is posted with a delivery note, which is printed; with freight export
        /// on, it is exported too.
        /// </summary>
        private static async Task ReportFiguratorOrderAsync(OrderModel order, List<OrderLineModel> orderLines)
        {
            // Lines without an ExternalId are skipped, because there is no sales order line to
            // address for them.
            foreach (var line in orderLines.Where(l => !string.IsNullOrEmpty(l.ExternalId)))
            {
                var salesLine = await FiguratorController.GetSalesOrderLine(order.OrderNo, line.ExternalId);
                salesLine.PickedQuantity = line.PickedItems;
                // Only the latest batch/serial record of the line is sent. It is written only when
                // the product dimension carries tracking.
                var subModule = (SQLiteController.GetOrderSubModule(line.OrderNo, line.OrderLineNo.ToString(), line.ProductNo) ?? new List<OrderSubModule>()).LastOrDefault();
                if (subModule != null && salesLine.OrderLine.DpabProductDimension?.DpabTracking != null)
                {
                    salesLine.OrderLine.DpabProductDimension.DpabTracking.BatchId = subModule.BatchNumber;
                    salesLine.OrderLine.DpabProductDimension.DpabTracking.SerialId = subModule.SerialNumber;
                }
                await FiguratorController.UpdateSalesOrderLine(order.OrderNo, line.ExternalId, salesLine);
            }
            // Posting follows the line updates. An exception in any step reaches ReportAsync's
            // catch, leaving later steps undone.
            await FiguratorController.PostingSalesOrder(new DpabSalesOrderPosting { DeliveryNote = true }, order.OrderNo);
            await FiguratorController.PrintDeliveryNote(order.OrderNo);
            if (ErpHelper.UsingFraktExport())
                await FiguratorController.SalesFraktExport(order.OrderNo);
        }

        private static void RemoveOrderFromDevice(string orderNo)
        {
            // Order rows are always deleted; kolli are cleared only outside Figurator.
            SQLiteController.DeleteOrdersSQLiteByOrderNo(orderNo);
            if (ErpHelper.IsFiguratorActive)
                return;
            SQLiteController.DeleteKolliForOrder(orderNo);
            // Kolli rows are keyed by the numeric order number.
            SQLiteController.DeleteAllKolliRowsByOrderNo(Convert.ToInt32(orderNo));
        }

        /// <summary>
        /// Sends the order(s) back unpicked: the server drops the lock, the device its picks.
        /// </summary>
        private async Task ReleaseOrdersAsync()
        {
            // On the non-Figurator path a failed release stops the loop; orders released before it
            // have already been removed from the device.
            foreach (var order in orders)
            {
                if (ErpHelper.IsFiguratorActive)
                    await FiguratorController.UnlockSalesOrderAsync(order.OrderNo);
                else if (!await ApplicationController.ReleaseOrder(order.OrderNo, this))
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.ReleaseOrderFailed) + " " + order.OrderNo, ToastLength.Long).Show();
                    return;
                }
                RemoveOrderFromDevice(order.OrderNo);
            }
            OOApplicationData.Instance.OrderPickData.AutoUpdateOrderList = true;
            Finish();
        }

        /// <summary>
        /// Sets another dispatcher or way of delivery on the order(s): on Galbemex chosen from the
        /// server's register; on Figurator from the lists loaded at login, as the order's shipping info.
        /// </summary>
        private async Task ChangeOrderCodeAsync(bool dispatcher)
        {
            var settings = Globals.Instance.ServerGeneralSettings;
            // Both registers are reduced to (Code, Name) pairs so one dialog serves either choice.
            // On Figurator they come from the settings loaded at login, otherwise from the server.
            var items = dispatcher
                ? (ErpHelper.IsFiguratorActive ? settings.Dispatchers.ToArray() : await ApplicationController.GetDispatchers(this)).Select(d => (Code: d.code, Name: d.name)).ToList()
                : (ErpHelper.IsFiguratorActive ? settings.WayOfDeliveryItems.ToArray() : await ApplicationController.GetWayOfDelivery(this)).Select(w => (Code: w.Code, Name: w.Name)).ToList();
            ShowChoiceDialog(Resources.GetString(dispatcher ? Resource.String.mnu_change_dispatcher : Resource.String.mnu_change_way_of_delivery),
                items.Select(i => $"{i.Code} {i.Name}").ToList(), Resources.GetString(Resource.String.btn_save), async position =>
            {
                foreach (var order in orders)
                {
                    // The same chosen code goes to every order. The first error stops the loop, so
                    // orders changed before it keep the new code.
                    var code = items[position].Code;
                    string error = null;
                    if (ErpHelper.IsFiguratorActive)
                    {
                        try
                        {
                            var info = dispatcher ? new DpabOrderShippingInfo { FreightForwarderID = code } : new DpabOrderShippingInfo { DeliveryMethodId = code };
                            await FiguratorController.PostOrderShippingInfo(await FiguratorController.GetSalesOrder(order.OrderNo), info);
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                        }
                    }
                    else if (dispatcher)
                    {
                        var response = await OrderHelper2.SetOrderDispatcher(Convert.ToInt64(order.OrderNo), code);
                        if (response.State != (int)ResponseOK.OK)
                            error = response.ErrorMessage;
                    }
                    else
                    {
                        var response = await OrderHelper2.SetOrderWayOfDelivery(Convert.ToInt64(order.OrderNo), code);
                        if (response.State != (int)ResponseOK.OK)
                            error = response.ErrorMessage;
                    }
                    if (error != null)
                    {
                        Toast.MakeText(this, error, ToastLength.Long).Show();
                        return;
                    }
                    // The local order changes only after the server has accepted the code.
                    if (dispatcher)
                        order.Dispatcher = code;
                    else
                        order.WayOfDelivery = code;
                }
                Toast.MakeText(this, Resources.GetString(Resource.String.OrderStatusUpdated), ToastLength.Short).Show();
            });
        }

        /// <summary>
        /// A dialog (layout OrderCodeDialog) whose spinner offers the items; the positive button
        /// hands on the position chosen.
        /// </summary>
        private void ShowChoiceDialog(string title, List<string> items, string positive, Func<int, Task> chosen)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.OrderCodeDialog, null);
            var spinner = view.FindViewById<Spinner>(Resource.Id.orderCodeSpinner);
            spinner.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, items);
            // Starts at the first item; the spinner's ItemSelected event keeps it current.
            var position = 0;
            spinner.ItemSelected += (s, e) => position = e.Position;

            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(title);
            builder.SetView(view);
            // The chosen position is read when the button is tapped, not when the dialog is built.
            builder.SetPositiveButton(positive, async (s, e) => await chosen(position));
            builder.SetNegativeButton(Resources.GetString(Resource.String.Cancel), (s, e) => { });
            builder.Create().Show();
        }

        /// <summary>
        /// Prints the pick list on the user's shipment printer, or e-mails it to the user.
        /// </summary>
        private async Task PrintPicklistAsync(bool email)
        {
            foreach (var order in orders)
            {
                // One request per order; a non-numeric order number makes Convert.ToInt64 throw.
                var model = new PrintingModel
                {
                    AccessKey = ServiceHelper.GetActiveOO4Server()?.AccessKey,
                    DocumentNo = Convert.ToInt64(order.OrderNo),
                    PickListPrintDocument = !email,
                    PickListPrinterName = ApplicationController.CurrentUser.ShipmentStandardPrinter,
                    PickListMailTo = ApplicationController.CurrentUser.Email,
                    PickListBcc = string.Empty
                };
                // One result per order; a failure does not stop the loop.
                var ok = email ? await ApplicationController.EmailPickList(model) : await ApplicationController.PrintPickList(model);
                Toast.MakeText(this, Resources.GetString(ok ? (email ? Resource.String.EmailSent : Resource.String.OrderStatePrinted) : Resource.String.ErrorOccur) + " " + order.OrderNo, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Figurator: the pick list goes as a print job (PostLabelAsync) to the printer the user
        /// chooses among the server's printers (GetPrintListAsync).
        /// </summary>
        private async Task PrintFiguratorPicklistAsync()
        {
            try
            {
                // A failure to fetch printers lands in the outer catch. A failure while posting
                // lands in the inner catch, because the dialog callback runs after this method has
                // returned.
                var printers = await FiguratorController.GetPrintListAsync();
                ShowChoiceDialog(Resources.GetString(Resource.String.lbl_printer), printers, Resources.GetString(Resource.String.mnu_print_picklist), async position =>
                {
                    try
                    {
                        // Only the first order's pick list is printed on this path.
                        await FiguratorController.PostLabelAsync(new PrintLabel { PrinterName = printers[position], SalesOrderId = orders.First().OrderNo });
                        Toast.MakeText(this, Resources.GetString(Resource.String.PicklistPrinted) + " " + printers[position], ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                    }
                });
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        #endregion

        private void StartProgress(string message)
        {
            // Each call makes a new dialog and overwrites the field, so every StartProgress needs
            // a matching DismissProgress.
            progressDialog = new ProgressDialog(this);
            progressDialog.SetMessage(message);
            progressDialog.Show();
        }

        private void DismissProgress()
        {
            // Does nothing when no dialog is open, and clears the field afterwards.
            progressDialog?.Dismiss();
            progressDialog = null;
        }

        public override void Finish()
        {
            // Detaching here stops scans from reaching a closing activity.
            OnBarcode -= Helper_OnBarcode;
            base.Finish();
        }
    }
}

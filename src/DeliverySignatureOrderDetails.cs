/*
 * Drives the delivery screen for one order: the order arrives as JSON in the starting intent, its
 * lines are listed, and a working copy of the lines is kept in SQLite so an interrupted delivery
 * can be resumed or restarted. The user can tap a line to change its quantity, scan a barcode or
 * use the menu to add articles, capture a signature and change email and print options. Most of
 * these open another screen whose answer comes back through OnActivityResult, keyed by request
 * codes 1 to 4. Confirming the delivery uploads the signature when the server settings require
 * one, reports the order, asks the server to email or print, optionally prints a receipt locally,
 * and gathers every outcome into one closing message. The order, the last tapped line, the search
 * results and the shared dialog field carry state between these callbacks, and OnCreate must set
 * the order before the email defaults and the SQLite check read it.
 */
using Android.Content.PM;
using Newtonsoft.Json;
using Android.Widget;
using LogistikService;
using OO4Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.App;
using Android.Runtime;
using Android.Views;
using Logistik.Controllers;
using Logistik.Adapters;
using Logistik.Models;
using Logistik.Helpers;
using Logistik.Models.OrderEntry.View;
using Logistik.Barcode;
using System.Text;
using Logistik.Services;
using Logistik.Common.Helpers;
using Logistik.Feature.Printer;

namespace Logistik;
[Activity(Label = "@string/Delivery", ScreenOrientation = ScreenOrientation.Portrait)]
public class DeliverySignatureOrderDetails : BarcodeActivity
{
    private ListView listView, staticListView;
    private TextView textview3;
    private TextView orderNoTxt, custnameTxt, custnoTxt;
    private LinearLayout listLayout, orderDataLayout;
    /// <summary>
    /// Customer address taken from the starting intent; it is passed to the email settings screen
    /// and used when the default recipient is resolved.
    /// </summary>
    private string customerEmail;
    private List<Adapters.ProductsListAdapterModel> headerstaticItems { get; set; }
    /// <summary>
    /// One adapter row per order line, in list order, so a ListView click position indexes straight
    /// into this list; it is rebuilt on every refresh of the lines.
    /// </summary>
    private List<Adapters.ProductsListAdapterModel> orderLinesItems { get; set; }
    /// <summary>
    /// The order being delivered. Lines added by scanning or by the menu search are appended to its
    /// OrderRows, and that list is what gets reported.
    /// </summary>
    private OrderModel order { get; set; }
    /// <summary>
    /// Email and server-print request sent after a successful report. It stays null when no server
    /// default matches and the settings screen has not returned OK.
    /// </summary>
    private PrintDeliveryClaimRequest EmailRequest;
    /// <summary>
    /// Null means no default printer was found; only an explicit true triggers a local receipt
    /// print after delivery.
    /// </summary>
    private bool? printReceiptAfterDelivery;
    private bool? printServerPrinterDelivery;
    /// <summary>
    /// Static reference to the activity, set in OnCreate.
    /// </summary>
    private static Context context;
    private Controllers.SQLiteController sqlite_controller = new Controllers.SQLiteController();
    public List<OrderLineModel> orderitemsGalbemex { get; set; }
    private ArticleService _articleService;
    /// <summary>
    /// Snapshot of the tapped line, built in ListView_ItemClick and read when request code 4
    /// returns, to find the same line again by product number and line number.
    /// </summary>
    private OrderLineModel lastRowClicked;
    /// <summary>
    /// Results of the last article search; the multi-match chooser looks up the picked row in this
    /// list by product number.
    /// </summary>
    private List<ProductInfoModel> _products;
    private ProgressDialog _progressDialog;
    /// <summary>
    /// Rows of the multi-match chooser (product number, name, stock place); ItemClicked indexes
    /// into it by click position.
    /// </summary>
    private List<Tuple<string, string, string>> items;
    public Dialog dialog;
    /// <summary>
    /// Shared by the finish question, the signature retry dialog and the back-button dialog, so
    /// only the most recently created one can be dismissed through it.
    /// </summary>
    private Dialog myDialog;


    /// <summary>
    /// The article service is taken from the service locator at construction, so it is ready before
    /// the first barcode event arrives.
    /// </summary>
    public DeliverySignatureOrderDetails()
    {
        _articleService = ServiceLocator.GetService<ArticleService>();
    }

    /// <summary>
    /// Sets up the screen in a fixed order: views, then the order from the intent, then handlers,
    /// then defaults that read the order, then the signature cleanup and the SQLite check. Any
    /// exception ends up as a short toast, and the activity stays open.
    /// </summary>
    protected override void OnCreate(Bundle savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
            context = this;
            SetContentView(Resource.Layout.activity_delivery_sign_order_details);

            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // May be null if the caller did not supply it; the email default logic receives it as
            // is.
            customerEmail = Intent.GetStringExtra("DeliveryCustomerEmail");
            orderNoTxt = FindViewById<TextView>(Resource.Id.orderNo);
            custnameTxt = FindViewById<TextView>(Resource.Id.custname);
            custnoTxt = FindViewById<TextView>(Resource.Id.custno);
            var delivered = FindViewById<Button>(Resource.Id.orderDelivered);
            var signBtn = FindViewById<Button>(Resource.Id.signBtn);
            var emailSettingsBtn = FindViewById<Button>(Resource.Id.email_settingsBtn);
            textview3 = FindViewById<TextView>(Resource.Id.textview3);
            listView = FindViewById<ListView>(Resource.Id.list);
            staticListView = FindViewById<ListView>(Resource.Id.staticList);
            listLayout = FindViewById<LinearLayout>(Resource.Id.listViewLayout);
            orderDataLayout = FindViewById<LinearLayout>(Resource.Id.orderDataLayout);

            // The order comes in as JSON under the "orderToDeliver" extra; it is accepted only
            // when it deserializes and carries an order number.
            var DeliveryOrder = Intent.GetStringExtra("orderToDeliver");
            order = JsonConvert.DeserializeObject<OrderModel>(DeliveryOrder);
            if (order != null && !string.IsNullOrEmpty(order.OrderNo))
            {
                orderNoTxt.Text = order.OrderNo;
                custnoTxt.Text = order.CustomerNo;
                custnameTxt.Text = order.CustomerName;
                // Also kept in the global holder so OnResume can restore the order if the field is
                // lost.
                Globals.Instance.OrderToDeliverSaved = order;
            }
            else
            {
                Toast.MakeText(this, "Kunde inte ladda ner order, försök igen", ToastLength.Long).Show();
                Finish();
            }
            // Tapping "delivered" only asks for confirmation; the actual report starts from that
            // dialog's positive button.
            delivered.Click += delegate
            {
                DisplayDialogQuestions("Info", "Vill du slutföra leverans?");
            };

            emailSettingsBtn.Click += EmailSettingsBtn_Click;

            // Request code 1: OnActivityResult only shows a toast for the signature result,
            // because the signature itself is read from storage when the delivery is reported.
            signBtn.Click += delegate
            {
                var intent = new Intent(this, typeof(Signature));
                StartActivityForResult(intent, 1);
            };
            // Both defaults must be in place before the user can open the settings screen, which
            // shows and edits these values.
            PopulateEmailRequestFromDefault();
            PopulatePrintRequestFromDefault();
            // Unhooked again in Finish, so scans stop reaching this screen once it closes.
            OnBarcode += DeliverySignatureOrderDetails_OnBarcode;
            listView.ItemClick += ListView_ItemClick;
            // Clears any signature file left at the shared path, so the upload step, which only
            // checks whether that file exists, cannot send a signature captured before this screen
            // opened.
            DeleteExistingBitmapSignature();
            // The header row sits in its own list view; the order lines are filled later by the
            // SQLite check.
            PopulateListViewWithStaticValues();
            // Decides whether the lines come from the server order or from an earlier unfinished
            // session stored in SQLite.
            CheckForChangesBeforeInSqlite();
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Short).Show());
        }
    }

    /// <summary>
    /// If the order field is null, it is restored from the global copy set in OnCreate or by the
    /// SQLite check.
    /// </summary>
    protected override void OnResume()
    {
        if (order == null)
        {
            order = Globals.Instance.OrderToDeliverSaved;
        }
        base.OnResume();
    }

    /// <summary>
    /// Back never closes the screen directly; it asks first, and leaving sends an unlock report.
    /// </summary>
    public override void OnBackPressed()
    {
            CreateInfoDialog();
        
    }
    /// <summary>
    /// Removing the barcode handler can throw if it was never added, so the exception is swallowed
    /// and the activity still finishes.
    /// </summary>
    public override void Finish()
    {
        try
        {
            OnBarcode -= DeliverySignatureOrderDetails_OnBarcode;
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

    /// <summary>
    /// Opens the quantity screen for the tapped line with request code 4, starting from the
    /// quantity currently shown on that line.
    /// </summary>
    private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        try
        {
            lastRowClicked = new OrderLineModel();
            // The position maps directly onto orderLinesItems because PopulateListViewWithItems
            // builds that list in the same order as the adapter rows.
            ProductsListAdapterModel itemdr = orderLinesItems[e.Position];
            if (!string.IsNullOrEmpty(itemdr.ArtNo))
            {
                lastRowClicked.ProductNo = itemdr.ArtNo;
                lastRowClicked.OrderLineNo = itemdr.OrderLineNo;
                lastRowClicked.ProductName = itemdr.Name;
                lastRowClicked.BarCode = itemdr.Barcode;
                lastRowClicked.OrderNo = itemdr.OrderNo;
                // The Ordered column holds the formatted QtyDeliveredOriginal, so parsing it back
                // gives the line's current delivered quantity; for example, a line shown as 5
                // opens the popup at 5.
                lastRowClicked.QtyDeliveredOriginal = SVCultureInvaraint.ConvertToDecimalCultureInfo(itemdr.Ordered); //set the last delivered amount as ordered
                lastRowClicked.QuantityOrdered = SVCultureInvaraint.ConvertToDouble(itemdr.Ordered);
                ScannerBuffer sb = ScannerBuffer.newInstance(BCType.NONE, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                Intent intent = new Intent(this, typeof(Logistik.Activities.SearchArticleInfoQuantityLogistik));
                var json = JsonConvert.SerializeObject(ConvertOrderLineToArticleModel(lastRowClicked).FirstOrDefault());
                intent.PutExtra("articleInfo", json);
                intent.PutExtra("ScannerBuffer", JsonConvert.SerializeObject(sb));
                // Rows without an article number are skipped, so tapping such a row does nothing.
                StartActivityForResult(intent, 4);
            }
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, "Fel: " + ex.Message, ToastLength.Short).Show());
        }
    }

    /// <summary>
    /// Wraps the tapped line as a one-item article list; a null delivered quantity becomes 0.
    /// </summary>
    private List<Logistik.Models.OrderEntry.View.Article> ConvertOrderLineToArticleModel(OrderLineModel lastRowClicked)
    {
        return new List<Logistik.Models.OrderEntry.View.Article>()
            {
                new Logistik.Models.OrderEntry.View.Article()
                {
                    ArtNr = lastRowClicked.ProductNo,
                    Description = lastRowClicked.ProductName,
                    Barcode = lastRowClicked.BarCode,
                    Quantity = lastRowClicked.QtyDeliveredOriginal ?? 0
                }
            };
    }

    /// <summary>
    /// Chooses how to parse the scan and then searches for matching articles when the device is
    /// online. The branch order is: known GS1 symbology, known EAN symbology, then content that
    /// parses as AI, then content that parses as EAN, then a plain barcode. Server settings can
    /// switch AI or EAN handling off, which turns the scan into a plain search.
    /// </summary>
    private async void DeliverySignatureOrderDetails_OnBarcode(object sender, BarcodeEventArgs e)
    {
        try
        {
            AiParser ai_parser;
            EANParser EAN_Parser;
            SearchQueryProducts search_query = new SearchQueryProducts();

            List<OrderLineModel> myItems = new List<OrderLineModel>();
            
            // Example: a GS1 scan with AI codes enabled that also parses builds a GS1 query. If
            // the parse fails, the default empty query made above is kept.
            if (Defs.GS1_Symbology.Contains(e.Symbology)) //CaribieDW/RS38/Honeywell Lib
            {
                if (Globals.Instance.ServerGeneralSettings.ServerSettings != null)
                {
                    if (Globals.Instance.ServerGeneralSettings.ServerSettings.delivery_settings.BarcodeTypesAllowed.AiCodeEnabled)                    //Check for Ai (AIST/parcel)
                    { 
                        // The parse result is only used when it succeeds; the out parser feeds the
                        // query builder.
                        if (BarcodeHelper.AiParserVerifyBarcode(e, out ai_parser)) 
                        { 
                            search_query = BarcodeHelper.GS1_Read_Create_SearchQuery(e, ai_parser, Defs.Activity_Request_ScannerBuffer_Settings.Logistik); 
                        }
                    }
                    else
                    {
                        search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik); 
                    }
                }
                else
                {
                     search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                }
            }
            else if (Defs.EANSymbology.Contains(e.Symbology, StringComparer.OrdinalIgnoreCase) ) //Check for EAN symbology
            {
                // EAN8 skips EAN parsing and is searched as a plain barcode, even though its
                // symbology is in the EAN list.
                if (!e.Symbology.Equals("EAN8")) // EAN8 to be handled as simple barcode
                {
                    if (Globals.Instance.ServerGeneralSettings.ServerSettings != null)
                    {
                        if (Globals.Instance.ServerGeneralSettings.ServerSettings.delivery_settings.BarcodeTypesAllowed.EANEnabled) //check if the EAN is allowed to be searched
                        { 
                            if (BarcodeHelper.EANParserVerifyBarcode(e.Barcode, out EAN_Parser))
                            { 
                                search_query = BarcodeHelper.EAN_Read_Create_SearchQuery(EAN_Parser, e.Barcode, Defs.Activity_Request_ScannerBuffer_Settings.Logistik); 
                            } 
                        }
                        else
                        {
                            search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                        }
                    }
                    else
                    {
                        search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                    }
                }
                else
                {
                    search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                }
            }

            else if (BarcodeHelper.AiParserVerifyBarcode(e, out ai_parser))
            {
                if (Globals.Instance.ServerGeneralSettings.ServerSettings != null)
                {
                    if (Globals.Instance.ServerGeneralSettings.ServerSettings.delivery_settings.BarcodeTypesAllowed.AiCodeEnabled)                    //Check for Ai (AIST/parcel)
                    {
                        search_query = BarcodeHelper.GS1_Read_Create_SearchQuery(e, ai_parser, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                    }
                    else
                    {
                        search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                    }
                }
                else
                {
                    search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                }
            } 
            else if (BarcodeHelper.EANParserVerifyBarcode(e.Barcode, out EAN_Parser))
            {
                if (Globals.Instance.ServerGeneralSettings.ServerSettings != null)
                {
                    if (Globals.Instance.ServerGeneralSettings.ServerSettings.delivery_settings.BarcodeTypesAllowed.EANEnabled) //check if the EAN is allowed to be searched
                    {
                        search_query = BarcodeHelper.EAN_Read_Create_SearchQuery(EAN_Parser, e.Barcode, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                    }
                    else
                    {
                        search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                    }
                }
                else
                {
                    search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
                }
            }
            else
            {
                // Any scan that matches none of the above is searched by its raw value.
                search_query = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            }

            // Without a connection no search is made and only a toast is shown.
            if (WifiHelper.VerifyConnectionState(this))
            {
                await SearchArticlesAsync(search_query);
            }
            else
            {
                this.RunOnUiThread(() => Toast.MakeText(this, "Ingen nätverksanslutning", ToastLength.Short).Show());
            }
        }
        catch (Exception ex)
        {
            this.RunOnUiThread(() => Toast.MakeText(this, "OnBarcode error: " + ex.Message, ToastLength.Short).Show());
        }
    }

    /// <summary>
    /// Dismissal is posted to the UI thread, so this can be called from continuations that resume
    /// off that thread.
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
    /// Any earlier progress dialog is closed first, so only one is on screen and _progressDialog
    /// always points to the visible one.
    /// </summary>
    private void StartProgressDialog(string message)
    {
        if (_progressDialog != null)
        {
            _progressDialog.Dismiss();
            _progressDialog = null;
        }

        _progressDialog = new ProgressDialog(this, AlertDialog.ThemeTraditional);
        // ProgressDialog.Show creates and shows a new dialog; its return value replaces the
        // instance made on the line above.
        _progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.ProgressDialogTitle), message, indeterminate: true);
        _progressDialog.KeyPress += ProgressDialog_KeyPress;
    }

    /// <summary>
    /// Lets the back key close the progress dialog while a long call is running; the call itself
    /// keeps going.
    /// </summary>
    private void ProgressDialog_KeyPress(object sender, DialogKeyEventArgs e)
    {
        if (e.KeyCode == Keycode.Back && _progressDialog != null)
        {
            // The new thread only posts the dismissal back to the UI thread.
            var thread = new Thread(new ThreadStart(() =>
            {
                RunOnUiThread(() =>
                {
                    _progressDialog.Dismiss();
                });
            }));

            thread.Start();
        }
    }
    /// <summary>
    /// Maps search results to the article model that the quantity screen expects; stock quantities
    /// are parsed from text. If a conversion throws, the articles built so far are still returned.
    /// </summary>
    private List<Article> ConvertProductInfoToArticleModel(List<ProductInfoModel> products)
    {
        var articles = new List<Article>();
        try
        {
            foreach (ProductInfoModel product in products)
            {
                articles.Add(new Article()
                {
                    ArtNr = product.ProdNo,
                    Description = product.ProdName,
                    Barcode = product.Barcode,
                    Unit = product.Unit,
                    ExtraDescription = product.ExtraDescription,
                    QuantityInStock = SVCultureInvaraint.ConvertToDecimalCultureInfo(product.QuantityInStock),
                    QuantityAvailable = SVCultureInvaraint.ConvertToDecimalCultureInfo(product.AvailableInStock),
                    StockPlace = product.StockPlace
                });
            }
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, "Fel: " + ex.Message, ToastLength.Short).Show());
        }
        return articles;
    }

    /// <summary>
    /// Runs the article search and routes by result count: none found gives a toast, one match
    /// opens the quantity screen with request code 3, and several matches open a chooser. Errors
    /// are only logged.
    /// </summary>
    private async Task SearchArticlesAsync(SearchQueryProducts search)
    {
        SearchBarcodeResults res = null;
        try
        {
            try
            {
                // The search text and the field to search come from the query that the barcode
                // handler built.
                _products = await _articleService.GetArticleFromProductInfoModel(search.SearchName, this, search.SearchField);

                // res stays null when the service throws or returns null; the branch below treats
                // both cases as no answer.
                if (_products != null)
                {
                    res = new SearchBarcodeResults()
                    {
                        items = _products.Cast<object>().ToList(),
                        buffer = search.buffer,
                    };
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("BackgroundWorkerProducts exception", ex.Message);
            }

            try
            {
                // _products is cleared here and refilled only when the search returned something,
                // so the chooser never sees stale results.
                _products = new List<ProductInfoModel>();

                Intent intent = new Intent(this, typeof(Logistik.Activities.SearchArticleInfoQuantityLogistik));
                var ArticleInfoModel = new ProductInfoModel();

                // With no answer from the service, the quantity screen still opens with empty
                // article info and the scan buffer, under request code 3.
                if (res == null)
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Fick ingen svar från tjänsten", ToastLength.Short).Show();
                    });
                    intent.PutExtra("ArticleInformation", string.Empty);
                    intent.PutExtra("ScannerBuffer", JsonConvert.SerializeObject(search.buffer));
                    StartActivityForResult(intent, 3);
                    DismissProgressDialog();
                }
                else if (res.items.Cast<ProductInfoModel>().ToList().Count == 0)
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, $"Ingen artikel med streckkod {res.buffer.OriginalParsedBarcode} hittades i Galbemex ", ToastLength.Short).Show();
                    });
                    DismissProgressDialog();
                }
                else
                {
                    _products = res.items.Cast<ProductInfoModel>().ToList();

                    // An empty result list is handled in the branch above, so the count here is 1
                    // or more.
                    if (_products.Count == 1)
                    {
                        // For a GS1 scan, the quantity inside the barcode is written into the
                        // buffer, so the quantity screen opens with it pre-filled.
                        if (res.buffer.BCType == BCType.GS1)
                        {
                            
                            AiParser ai_parser;
                            // The barcode is parsed again, using the full scanned barcode when it
                            // is present and the parsed one otherwise.
                            if (BarcodeHelper.AiParserVerifyBarcode(new BarcodeEventArgs() { Barcode = string.IsNullOrEmpty(res.buffer.FullScannedBarcode) ? res.buffer.OriginalParsedBarcode : res.buffer.FullScannedBarcode }, out ai_parser))
                            {
                                AiCode code = ai_parser.GetAiCode();
                                // The GS1 quantity is adjusted according to the settings and
                                // formatted to the article's number of decimals.
                                res.buffer.Items[DataType.QUANTITY].Value = SVCultureInvaraint.ToString_With_Predefinied_Decimals(OrderHelper.Set_GS1_Quantity_By_Settings(code, _products.FirstOrDefault()), UnitHelper.NrOfDecimalsFromArticle(_products.FirstOrDefault()));
                            }
                            
                        }
                        var json = JsonConvert.SerializeObject(ConvertProductInfoToArticleModel(_products).FirstOrDefault());
                        intent.PutExtra("articleInfo", json);
                        intent.PutExtra("ScannerBuffer", JsonConvert.SerializeObject(res.buffer));
                        StartActivityForResult(intent, 3);
                        DismissProgressDialog();
                    }
                    else if (_products.Count > 1)
                    {
                        // The progress dialog is closed before the chooser is shown, so both do
                        // not overlap.
                        DismissProgressDialog();
                        PopulateView(_products);
                    }
                }
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Error("BackgroundWorkerProductsEX", ex.Message);
                }
        }
        catch (Exception ex)
        {
            Android.Util.Log.Error("StartBackgroundWorkerEx", ex.Message);
        }
    }

    /// <summary>
    /// Opens the email and print settings screen with request code 2, passing the current request
    /// as JSON and both print flags; a null flag is sent as false.
    /// </summary>
    private void EmailSettingsBtn_Click(object sender, EventArgs e)
    {
        try
        {
            Intent intent = new Intent(this, typeof(Logistik.Activities.DeliveryEmailSettings));
            intent.PutExtra("DeliveryCustomerEmail", customerEmail);
            var orderItems = JsonConvert.SerializeObject(EmailRequest);
            intent.PutExtra("DeliverySettings", orderItems);
            intent.PutExtra("PrintReceipt", printReceiptAfterDelivery ?? false);
            intent.PutExtra("PrintOnServer", printServerPrinterDelivery ?? false);
            StartActivityForResult(intent, 2);
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Long).Show());
        }
    }

    /// <summary>
    /// Request code 1 is the signature, 2 the email settings, 3 a new article (from a scan, from
    /// the chooser or from the menu search) and 4 a quantity change on an existing line. Results
    /// other than OK are ignored, apart from the toasts for the signature.
    /// </summary>
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        try
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The signature image is stored by the signature screen, so only a status toast is
            // needed here.
            if (requestCode == 1) //Signature
            {
                switch (resultCode)
                {
                    case Result.Ok:
                        Toast.MakeText(this, "Signaturen har sparats", ToastLength.Long).Show();
                        break;
                    case Result.Canceled:
                        Toast.MakeText(this, "Signaturen sparades inte, försöka igen", ToastLength.Long).Show();
                        break;
                }
            }
            else if (requestCode == 2) //EMAILSETTINGS
            {
                // On OK the request is replaced entirely by the one returned from the settings
                // screen, and the document number is set again from the order.
                switch (resultCode)
                {
                    case Result.Ok:
                        EmailRequest = new PrintDeliveryClaimRequest();
                        EmailRequest = JsonConvert.DeserializeObject<PrintDeliveryClaimRequest>(data.GetStringExtra("DeliveryClaimRequest"));
                        // Convert.ToInt64 throws if the order number is not numeric; the outer
                        // catch turns that into a toast.
                        EmailRequest.DocumentNo = Convert.ToInt64(order.OrderNo);
                        printReceiptAfterDelivery = data.GetBooleanExtra("PrintReceipt", false);
                        printServerPrinterDelivery = data.GetBooleanExtra("PrintOnServer", false);
                        break;
                    case Result.Canceled:
                        break;
                }
            }
            else if (requestCode == 3)//Search item
            {
                // Each returned article becomes a new order line whose ordered, delivered and
                // picked quantities all equal the chosen quantity.
                if (resultCode == Result.Ok)
                {
                    string articleInfo = data.GetStringExtra("articleInfo");
                    if (!string.IsNullOrEmpty(articleInfo))
                    {
                        List<Logistik.Models.OrderEntry.View.Article> deserialized = JsonConvert.DeserializeObject<List<Logistik.Models.OrderEntry.View.Article>>(articleInfo);
                        if (deserialized.Any())
                        {
                            foreach (var article in deserialized)
                            {
                                // ChangesMade true together with ActivityCall 2 is what the SQLite
                                // check looks for, so an added line makes the next opening of this
                                // order offer to continue.
                                OrderLineModel orderline = new OrderLineModel()
                                {
                                    ProductName = article.Description,
                                    ProductNo = article.ArtNr,
                                    BarCode = article.Barcode,
                                    ChangesMade = true,
                                    ActivityCall = 2,
                                    OrderNo = order.OrderNo,
                                    PickedItems = article.Quantity,
                                    QtyDeliveredOriginal = article.Quantity,
                                    QtyOrderedOriginal = article.Quantity
                                };
                                // Added to the in-memory order, which is what gets reported, and
                                // to SQLite, so the line survives if the screen closes.
                                order.OrderRows.Add(orderline);
                                SQLiteController.AddNewOrderLineSqlite(orderline);
                            }
                            // Refreshes the list so the new lines show and the click positions
                            // match orderLinesItems again.
                            PopulateListViewWithItems(order.OrderRows);
                        }
                    }
                }
            }
            else if (requestCode == 4) //picking info popup
            {
                // Only the first returned article's quantity is used, applied to the line tapped
                // before the popup opened.
                if (resultCode == Result.Ok)
                {
                    string articleInfo = data.GetStringExtra("articleInfo");
                    if (!string.IsNullOrEmpty(articleInfo))
                    {
                        List<Logistik.Models.OrderEntry.View.Article> deserialized = JsonConvert.DeserializeObject<List<Logistik.Models.OrderEntry.View.Article>>(articleInfo);
                        if (deserialized.Any() && lastRowClicked != null)
                        {
                            // A line is identified by both product number and line number, because
                            // one product can appear on several lines.
                            OrderLineModel item = order.OrderRows.Where(x => x.ProductNo == lastRowClicked.ProductNo && x.OrderLineNo == lastRowClicked.OrderLineNo).FirstOrDefault();
                            if (item != null)
                            {
                                // The popup quantity replaces the line's current quantity, since
                                // the popup starts from the quantity already on the line.
                                item.QtyDeliveredOriginal = deserialized.FirstOrDefault().Quantity;
                                // The changed line is marked, the list is redrawn, and the new
                                // quantity is written to the SQLite copy; a null quantity is
                                // stored as 0.
                                item.ChangesMade = true;
                                PopulateListViewWithItems(order.OrderRows);
                                var reloaded_qty = item.QtyDeliveredOriginal;
                                SQLiteController.Update_OrderLine_Quantity_QtyDeliveredOriginal(reloaded_qty ?? 0, item, true);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, " OnActivityResult error: " + ex.Message, ToastLength.Short).Show());
        }
    }
    /// <summary>
    /// Builds a single header row from string resources and shows it with the same adapter as the
    /// order lines.
    /// </summary>
    private void PopulateListViewWithStaticValues()
    {
        try
        {
            headerstaticItems = new List<Adapters.ProductsListAdapterModel>();
            headerstaticItems.Add(new Adapters.ProductsListAdapterModel
            {
                ArtNo = Resources.GetString(Resource.String.ArtNoHeaderTxt),
                StockPlace = string.Empty,
                Picked = string.Empty,
                Ordered = Resources.GetString(Resource.String.OrderedHeaderTxt),
                Name = Resources.GetString(Resource.String.nameHeaderTxt),
                TextRows = string.Empty
            });


            // The adapter is set only once; later calls leave the existing header in place.
            if (staticListView.Adapter == null)
            {
                staticListView.Adapter = new DeliverySignature_OrderLines_Adapter(this, headerstaticItems);
            }
        }
        catch (Exception ex)
        {
            Android.Util.Log.Error("PopulateListViewWithStaticValues", ex.Message);
        }
    }
    /// <summary>
    /// Converts order lines into adapter rows and swaps them into the list on the UI thread. The
    /// Ordered column shows the current delivered quantity (QtyDeliveredOriginal) formatted to the
    /// line's decimal count, not the originally ordered amount.
    /// </summary>
    private void PopulateListViewWithItems(List<OrderLineModel> orderItems)
    {
        try
        {
            // A new list is built on each call, which keeps positions aligned with the order
            // passed in.
            orderLinesItems = new List<Logistik.Adapters.ProductsListAdapterModel>();
            foreach (var item in orderItems)
            {
                orderLinesItems.Add(new Adapters.ProductsListAdapterModel
                {
                    ArtNo = item.ProductNo,
                    Ordered = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.QtyDeliveredOriginal, UnitHelper.NrOfDecimalsFromArticle(item)),
                    Name = item.ProductName,
                    Barcode = item.BarCode,
                    TextRows = item.MyTexts,
                    OrderNo = item.OrderNo,
                    OrderLineNo = item.OrderLineNo
                });
            }

            // The first call creates the adapter; later calls replace its data source instead of
            // creating a new adapter.
            if (listView.Adapter == null)
            {
                RunOnUiThread(() =>
                {
                    listView.Adapter = new DeliverySignature_OrderLines_Adapter(this, orderLinesItems);
                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    (listView.Adapter as DeliverySignature_OrderLines_Adapter).DataSource = orderLinesItems;
                });
            }
        }
        catch (Exception ex)
        {
            Android.Util.Log.Error("PopulateListViewWithItems", ex.Message);
        }
    }

    /// <summary>
    /// Asks whether to finish the delivery. The positive button reports it; the negative button
    /// only closes the dialog. The return value is always true.
    /// </summary>
    private bool DisplayDialogQuestions(string title, string message)
    {
        AlertDialog.Builder AlertError = new AlertDialog.Builder(this);
        TextView title1 = new TextView(this);
        title1.Text = title;
        title1.SetTextSize(Android.Util.ComplexUnitType.Sp, 18f);
        AlertError.SetCustomTitle(title1);
        AlertError.SetMessage(message);
        AlertError.SetPositiveButton("Slutför", ReportOrderDelivered);
        AlertError.SetNegativeButton(Resources.GetString(Resource.String.happy_false), CloseDialogBox);

        // The old reference is dropped without dismissing it, and the new dialog takes over the
        // shared field.
        if (myDialog != null)
        {
            myDialog = null;
        }

        myDialog = AlertError.Create();
        myDialog.Show();
        return true;
    }
    /// <summary>
    /// Shown when the signature upload fails. The three choices are: retry the full report, report
    /// without a signature, or close the dialog.
    /// </summary>
    private void DisplaySendSignatureAgain(string title, string message)
    {
        AlertDialog.Builder AlertError = new AlertDialog.Builder(this);
        TextView title1 = new TextView(this);
        title1.Text = title;
        title1.SetTextSize(Android.Util.ComplexUnitType.Sp, 18f);
        AlertError.SetCustomTitle(title1);
        AlertError.SetMessage(message);
        // Retrying runs the whole signed report again, including reading the signature file from
        // storage.
        AlertError.SetPositiveButton("Försök igen", (a, c) =>
        {
            ReportDeliveryToGalbemex();
        });
        // Goes through the separate path that never uploads a signature.
        AlertError.SetNegativeButton("Slutför utan signature", (a, c) =>
        {
            ReportOrderDeliveredWithouthSignature();
        });
        AlertError.SetNeutralButton(Resources.GetString(Resource.String.happy_false), (a, c) =>
        {
            myDialog.Dismiss();
        });

        if (myDialog != null)
        {
            myDialog = null;
        }

        myDialog = AlertError.Create();
        myDialog.Show();
    }

    /// <summary>
    /// Reports the order without uploading a signature, then sends the email or server print
    /// request if enabled, prints a local receipt if enabled, and shows all outcomes in one dialog
    /// whose OK closes the screen. On failure it shows the error in a dialog that keeps the screen
    /// open.
    /// </summary>
    private async void ReportOrderDeliveredWithouthSignature()
    {
        try
        {
            var sb = new StringBuilder();

            StartProgressDialog("Spara order utan signatur");
            // StartProgressDialog runs first, so _progressDialog is set before the message updates
            // below.
            var repportReported = await ReportOrderDeliveredOnly();
            if (repportReported != null && repportReported.Success == true)
            {
                _progressDialog.SetMessage(Resources.GetString(Resource.String.OrderStatusUpdated));
                sb.AppendLine(Resources.GetString(Resource.String.OrderStatusUpdated));
                // Example: SendEmail false and server printing true still sends the request, with
                // PrintDocument set to true. This path then reads only the email fields of the
                // response.
                if (EmailRequest.SendEmail || (printServerPrinterDelivery ?? false))
                {
                    var outputMessage = new StringBuilder();

                    if (printServerPrinterDelivery ?? false)
                    {
                        EmailRequest.PrintDocument = true;
                        outputMessage.Append(Resources.GetString(Resource.String.PrintDocument));
                    }
                    if (EmailRequest.SendEmail)
                    {
                        outputMessage.AppendLine(Resources.GetString(Resource.String.email_order_confirmation));
                    }

                    _progressDialog.SetMessage(outputMessage.ToString());

                    // The document number is set again right before sending, because the
                    // "recipient has email" default does not set it.
                    EmailRequest.DocumentNo = Convert.ToInt64(order.OrderNo);
                    var emailStatus = await ApplicationController.SendEmailAfterDeliveryDone(EmailRequest);

                    if (emailStatus != null && emailStatus.EmailSuccess == true)
                    {
                        _progressDialog.SetMessage(Resources.GetString(Resource.String.EmailSent)); //Mail skickat!
                        sb.AppendLine(Resources.GetString(Resource.String.EmailSent));
                    }
                    else if (emailStatus != null && emailStatus.EmailSuccess == false)
                    {
                        if (!string.IsNullOrWhiteSpace(emailStatus.EmailError))
                        {
                            _progressDialog.SetMessage("Epost: " + emailStatus.EmailError);
                            sb.AppendLine("Epost: " + emailStatus.EmailError);
                        }
                        else if (!string.IsNullOrWhiteSpace(emailStatus.ErrorMessage))
                        {
                            _progressDialog.SetMessage("Epost: " + emailStatus.ErrorMessage);
                            sb.AppendLine("Epost: " + emailStatus.ErrorMessage);
                        }
                        else
                        {
                            _progressDialog.SetMessage("Epost misslyckades utan att ange orsak\r\nKontrollera serverloggen.");
                            sb.AppendLine("Epost misslyckades utan att ange orsak\r\nKontrollera serverloggen.");
                        }
                    }
                    else if (emailStatus != null && emailStatus.State != State.None) //something went wrongs
                    {
                        _progressDialog.SetMessage("Något gick fel: " + emailStatus.ErrorMessage);
                        sb.AppendLine("Något gick fel: " + emailStatus.ErrorMessage);
                    }
                }

                // The receipt is printed locally whether or not the email step succeeded; a print
                // exception becomes a line in the summary and does not stop the flow.
                if (printReceiptAfterDelivery.HasValue && printReceiptAfterDelivery.Value == true)
                {
                    try
                    {
                        PrinterController.PrintReceipt(order, this);
                        _progressDialog.SetMessage("Orderkvitto skrevs ut ");
                        sb.AppendLine("Orderkvitto skrevs ut ");
                    }
                    catch (Exception ex)
                    {
                        _progressDialog.SetMessage("Det gick inte skriva ut orderkvitto:  " + ex.Message);
                        sb.AppendLine("Det gick inte skriva ut orderkvitto:  " + ex.Message);
                    }
                }
                // Both dialog steps are posted to the UI thread in this order, so the progress
                // dialog is gone before the summary appears.
                RunOnUiThread(() =>DismissProgressDialog());
                RunOnUiThread(() => InfoDialog(sb.ToString()));
            }
            else
            {
                RunOnUiThread(() =>DismissProgressDialog());
                sb.AppendLine($"Misslyckades att leverera order, fel: {repportReported.ErrorMessage}");
                RunOnUiThread(() => InfoDialogFailed(sb.ToString()));
            }
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, "Fel: " + ex.Message, ToastLength.Short).Show());
        }
    }

    /// <summary>
    /// Used by the finish question's negative button.
    /// </summary>
    private void CloseDialogBox(object sender, DialogClickEventArgs e)
    {
        myDialog.Dismiss();
    }
    /// <summary>
    /// The finish question is closed only when the report method returns true.
    /// </summary>
    private async void ReportOrderDelivered(object sender, DialogClickEventArgs e)
    {
        // Returns false only when the required signature is missing or its upload failed; in the
        // upload case the retry dialog has already replaced the shared dialog.
        bool delivered = await ReportDeliveryToGalbemex();
        if (delivered)
        {
            if (myDialog != null)
            {
                if (myDialog.IsShowing)
                {
                    RunOnUiThread(() =>
                    {
                        myDialog.Dismiss();
                    });
                }
            }
        }
    }

    /// <summary>
    /// Sends the normal delivery report with the customer number temporarily replaced by a marker
    /// string, and restores the real number after the call returns. Used when leaving without
    /// delivering.
    /// </summary>
    private async Task<ReportBackDeliveryResponse> JustUnlockOrderFromDelivery()
    {
        ReportBackDeliveryResponse response = null;

        try
        {
            string original_custno = order.CustomerNo;
            // The order object is changed in place, so any code reading CustomerNo while the call
            // is pending sees the marker.
            order.CustomerNo = "***UnlockWithoutTrace***";
            response = await ApplicationController.ReportOrderDelivery(order);
            order.CustomerNo = original_custno;

            return response;
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Long).Show());
        }
        return response;
    }

    /// <summary>
    /// Sends the whole order, including any added or changed lines, as the delivery report. An
    /// exception becomes a toast and the method returns null.
    /// </summary>
    private async Task<ReportBackDeliveryResponse> ReportOrderDeliveredOnly()
    {
        ReportBackDeliveryResponse response = null;

        try
        {
            order.OrderRows.RemoveAll(x=>x.ProductNo == string.Empty); //Remove DeliverySignature/Claim for posible older version DELIVERY-settings
            // Callers check the response for null and for Success before continuing.
            response = await ApplicationController.ReportOrderDelivery(order);

            return response;
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Long).Show());
        }
        return response;
    }

    /// <summary>
    /// Full delivery flow: optional signature upload, order report, server email and print, local
    /// receipt, then a summary dialog. In the finally block the progress dialog is closed, and the
    /// SQLite copy of the order is removed once the report has succeeded.
    /// </summary>
    private async Task<bool> ReportDeliveryToGalbemex()
    {
        ReportBackDeliveryResponse repportReported = null;
        try
        {
            // The signature is required only when the server setting is exactly Enabled; this
            // reads the server settings without a null check, so missing settings end in the
            // catch.
            bool signatureRequired = TGenericFeatureMode.Enabled == Globals.Instance.ServerGeneralSettings.ServerSettings.orderdelivery_requiresignature;
            var sb = new StringBuilder();

            if (signatureRequired)
            {
                // The same path that the signature screen and DeleteExistingBitmapSignature use.
                string file = ShellHelper.GetExternalStorageImagePath(Defs.deliveryImageName, this);
                if (!System.IO.File.Exists(file))
                {
                    RunOnUiThread(() => Toast.MakeText(this, "Det finns ingen signatur sparad på enheten...", ToastLength.Short).Show());
                    return false;
                }

                // The whole image file is read into memory and sent with the order number taken
                // from the global original order, not from the order field.
                byte[] res = System.IO.File.ReadAllBytes(file);
                RunOnUiThread(() =>StartProgressDialog("Sparar signaturen..."));
                // On upload failure the user is offered a retry or delivery without a signature,
                // and the order is not reported.
                if (!await ApplicationController.ReportSignature(Globals.Instance.OrderToDeliveryOriginal.Orderhuvud.ordernr.ToString(), res, this))
                {
                    DisplaySendSignatureAgain("Fel", "Kunde inte skicka signaturen!");
                    RunOnUiThread(() => DismissProgressDialog());
                    return false;
                }

                _progressDialog.SetMessage(Resources.GetString(Resource.String.OrderReporting)); //Rapporterar order
            }

            // Reached either right after a successful signature upload or directly when no
            // signature is required.
            repportReported = await ReportOrderDeliveredOnly();
            if (repportReported != null && repportReported.Success == true)
            {
                // A new progress dialog replaces the current one, so the messages below go to a
                // visible dialog.
                StartProgressDialog(Resources.GetString(Resource.String.OrderStatusUpdated));
                sb.AppendLine(Resources.GetString(Resource.String.OrderStatusUpdated));

                // Unlike the unsigned path, this checks EmailRequest for null, because it stays
                // null when no email default applied and settings were never opened.
                if (EmailRequest != null && (EmailRequest.SendEmail || (printServerPrinterDelivery ?? false)))
                {
                    var outputMessage = new StringBuilder();

                    // Server printing is requested by setting PrintDocument on the same request
                    // that carries the email flag, so one call covers both.
                    if (printServerPrinterDelivery ?? false)
                    {
                        EmailRequest.PrintDocument = true;
                        outputMessage.Append(Resources.GetString(Resource.String.PrintDocument));
                    }
                    if (EmailRequest.SendEmail)
                    {
                        outputMessage.AppendLine(Resources.GetString(Resource.String.email_order_confirmation));
                    }
                    _progressDialog.SetMessage(outputMessage.ToString());

                    EmailRequest.DocumentNo = Convert.ToInt64(order.OrderNo);
                    // One response carries separate success and error fields for email and for
                    // print, and each is read below only if that action was requested.
                    var emailStatus = await ApplicationController.SendEmailAfterDeliveryDone(EmailRequest);
                    
                    // For each action the message uses, in order of preference: the specific
                    // error, the general error message, then a fixed note pointing to the server
                    // log.
                    if (EmailRequest.SendEmail)
                    {
                        if (emailStatus != null && emailStatus.EmailSuccess == true)
                        {
                            _progressDialog.SetMessage(Resources.GetString(Resource.String.EmailSent)); //Mail skickat!
                            sb.AppendLine(Resources.GetString(Resource.String.EmailSent));
                        }
                        else if (emailStatus != null && emailStatus.EmailSuccess == false)
                        {
                            if (!string.IsNullOrWhiteSpace(emailStatus.EmailError))
                            {
                                _progressDialog.SetMessage("Epost: " + emailStatus.EmailError);
                                sb.AppendLine("Epost: " + emailStatus.EmailError);
                            }
                            else if (!string.IsNullOrWhiteSpace(emailStatus.ErrorMessage))
                            {
                                _progressDialog.SetMessage("Epost: " + emailStatus.ErrorMessage);
                                sb.AppendLine("Epost: " + emailStatus.ErrorMessage);
                            }
                            else
                            {
                                _progressDialog.SetMessage("Epost misslyckades utan att ange orsak\r\nKontrollera serverloggen.");
                                sb.AppendLine("Epost misslyckades utan att ange orsak\r\nKontrollera serverloggen.");
                            }
                        }
                        else if (emailStatus != null && emailStatus.State != State.None) //something went wrongs
                        {
                            _progressDialog.SetMessage("Något gick fel: " + emailStatus.ErrorMessage);
                            sb.AppendLine("Något gick fel: " + emailStatus.ErrorMessage);
                        }
                    }

                    // PrintDocument is true only if it was set above or came back true from the
                    // settings screen.
                    if (EmailRequest.PrintDocument)
                    {
                        if (emailStatus != null && emailStatus.PrintSuccess == true)
                        {
                            _progressDialog.SetMessage(Resources.GetString(Resource.String.OrderStatePrinted)); //Följesedeln skrevs ut!
                            sb.AppendLine(Resources.GetString(Resource.String.OrderStatePrinted)); //Följesedeln skrevs ut!
                        }
                        else if (emailStatus != null && emailStatus.PrintSuccess == false)
                        {
                            if (!string.IsNullOrWhiteSpace(emailStatus.PrintError))
                            {
                                _progressDialog.SetMessage("Följesedeln: " + emailStatus.PrintError);
                                sb.AppendLine("Följesedeln: " + emailStatus.PrintError);
                            }
                            else if (!string.IsNullOrWhiteSpace(emailStatus.ErrorMessage))
                            {
                                _progressDialog.SetMessage("Följesedeln: " + emailStatus.ErrorMessage);
                                sb.AppendLine("Följesedeln: " + emailStatus.ErrorMessage);
                            }
                            else
                            {
                                _progressDialog.SetMessage("Följesedeln misslyckades utan att ange orsak\r\nKontrollera serverloggen.");
                                sb.AppendLine("Följesedeln misslyckades utan att ange orsak\r\nKontrollera serverloggen.");
                            }
                        }
                        else if (emailStatus != null && emailStatus.State != State.None) //something went wrongs
                        {
                            _progressDialog.SetMessage("Något gick fel: " + emailStatus.ErrorMessage);
                            sb.AppendLine("Något gick fel: " + emailStatus.ErrorMessage);
                        }
                    }
                }

                // The local receipt uses the device printer and does not depend on the server
                // response; an exception is recorded in the summary.
                if (printReceiptAfterDelivery.HasValue && printReceiptAfterDelivery.Value == true)
                {
                    try
                    {
                        PrinterController.PrintReceipt(order, this);
                        _progressDialog.SetMessage("Orderkvitto skrevs ut ");
                        sb.AppendLine("Orderkvitto skrevs ut ");
                    }
                    catch (Exception ex)
                    {
                        _progressDialog.SetMessage("Det gick inte skriva ut orderkvitto:  " + ex.Message);
                        sb.AppendLine("Det gick inte skriva ut orderkvitto:  " + ex.Message);
                    }
                }
                // The summary's OK button finishes the activity, so a successful delivery always
                // leaves this screen after the user confirms.
                RunOnUiThread(() => DismissProgressDialog());
                RunOnUiThread(() => InfoDialog(sb.ToString()));
            }
            else
            {
                // A failed report shows the server error in a dialog that keeps the screen open,
                // so the user can try again.
                sb.AppendLine($"Misslyckades att leverera order, fel: {repportReported.ErrorMessage}");
                RunOnUiThread(() => InfoDialogFailed(sb.ToString()));
            }
            // True is returned here whether or not the server accepted the report; the caller then
            // closes the finish question.
            return true;
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Long).Show());
        }
        finally
        {
            // Runs on every exit, including the early returns for a missing signature or a failed
            // upload.
            RunOnUiThread(() => DismissProgressDialog());
            // The SQLite working copy is deleted only after a confirmed report, so an unfinished
            // delivery can still be resumed later.
            if (repportReported != null && repportReported.Success)
            {
                SQLiteController.DeleteOrderFromSqlite(order);
            }
        }
        return true;
    }

    /// <summary>
    /// Summary dialog after a successful report; OK disposes the builder and finishes the activity.
    /// </summary>
    private void InfoDialog(string message)
    {
        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
        alert.SetMessage(message);
        alert.SetNeutralButton("Ok", (a, c) =>
        {
            alert.Dispose();
            this.Finish();
        });
        alert.Create().Show();
    }
    /// <summary>
    /// Same dialog, but OK only closes it and leaves the screen open for another attempt.
    /// </summary>
    private void InfoDialogFailed(string message)
    {
        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
        alert.SetMessage(message);
        alert.SetNeutralButton("Ok", (a, c) =>
        {
            alert.Dispose();
        });
        alert.Create().Show();
    }
    /// <summary>
    /// Inflates the shared top menu; returning true makes it visible.
    /// </summary>
    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        MenuInflater.Inflate(Resource.Menu.topmenu, menu);
        base.OnCreateOptionsMenu(menu);
        return true;
    }

    /// <summary>
    /// Handles the shared menu items. The app's own home item opens the main screen, while the
    /// platform Home id (the action bar up arrow) goes through OnBackPressed and so through the
    /// leave dialog.
    /// </summary>
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        base.OnOptionsItemSelected(item);
        Intent _refToIntent = null;

        switch (item.ItemId)
        {
            // Opens the main screen without finishing this one and without unlocking the order.
            case Resource.Id.home:
                Intent _intent = new Intent(this, typeof(MainActivity));
                this.StartActivity(_intent);
                break;
            case Resource.Id.usersettings:
                Intent _userSettings = new Intent(this, typeof(UserSettings));
                this.StartActivity(_userSettings);
                break;
            // The menu search uses request code 3, so its result is added as new order lines, the
            // same as a scanned article.
            case Resource.Id.create_new_order:
                _refToIntent = new Intent(this, typeof(Logistik.Activities.SearchArticleLogistik));
                _refToIntent.PutExtra("requestCode", 3);
                this.StartActivityForResult(_refToIntent, 3); //Artikel uppslag för hantering av retur
                break;
            case Android.Resource.Id.Home:
                OnBackPressed();
                break;
        }
        return true;

    }

    /// <summary>
    /// Sets the starting email request from the server delivery settings. With the default mode,
    /// email is always sent to the resolved address. With the "recipient has email" mode, a request
    /// exists only if an address resolves. With the disabled mode, a request exists with email off.
    /// Any other value leaves EmailRequest null.
    /// </summary>
    private void PopulateEmailRequestFromDefault()
    {
        try
        {
            // Nothing is set when the server settings or the delivery module settings are missing.
            if (Globals.Instance.ServerGeneralSettings != null && Globals.Instance.ServerGeneralSettings.DeliveryModuleSettings != null)
            {
                if (Globals.Instance.ServerGeneralSettings.DeliveryModuleSettings.SendEmailAfterRepporting == (int)EmailRepport.Email_Default)
                {
                    EmailRequest = new PrintDeliveryClaimRequest();
                    EmailRequest.DocumentNo = Convert.ToInt64(order.OrderNo);
                    EmailRequest.SendEmail = true;
                    // The address comes from OrderHelper, using the configured default recipient
                    // and the customer address from the intent; BCC comes straight from the
                    // settings.
                    EmailRequest.MailTo = OrderHelper.GetDefaultEmailAddress(Globals.Instance.ServerGeneralSettings.DeliveryModuleSettings.DefaultEmailRecepient, customerEmail);
                    EmailRequest.Bcc = Globals.Instance.ServerGeneralSettings.DeliveryModuleSettings.Email_BCC;
                }
                else if (Globals.Instance.ServerGeneralSettings != null &&
                         Globals.Instance.ServerGeneralSettings.DeliveryModuleSettings.SendEmailAfterRepporting == (int)EmailRepport.Email_RecepientHasEmail)
                {
                    // The address is resolved once for the check and again for the assignment,
                    // with the same inputs.
                    if (!string.IsNullOrEmpty(OrderHelper.GetDefaultEmailAddress(Globals.Instance.ServerGeneralSettings.DeliveryModuleSettings.DefaultEmailRecepient, customerEmail)))
                    {
                        EmailRequest = new PrintDeliveryClaimRequest();
                        EmailRequest.MailTo = OrderHelper.GetDefaultEmailAddress(Globals.Instance.ServerGeneralSettings.DeliveryModuleSettings.DefaultEmailRecepient, customerEmail);
                        EmailRequest.Bcc = Globals.Instance.ServerGeneralSettings.DeliveryModuleSettings.Email_BCC;
                        EmailRequest.SendEmail = true;
                    }
                }
                else if (Globals.Instance.ServerGeneralSettings != null &&
                         Globals.Instance.ServerGeneralSettings.DeliveryModuleSettings.SendEmailAfterRepporting == (int)EmailRepport.Email_Disabled)
                {
                    // A request with SendEmail false still lets the server print flag use it
                    // later.
                    EmailRequest = new PrintDeliveryClaimRequest();
                    EmailRequest.SendEmail = false;
                    EmailRequest.DocumentNo = Convert.ToInt64(order.OrderNo);
                }
            }
        }
        catch (Exception ex)
        {
            this.RunOnUiThread(() =>
            {
                Toast.MakeText(this, "PopulateEmailRequestFromDefault fel: " + ex.Message, ToastLength.Short).Show();
            });
        }
    }

    /// <summary>
    /// The receipt flag comes from the default printer saved in SQLite, and stays null if there is
    /// none; the server print flag comes from the global settings.
    /// </summary>
    private void PopulatePrintRequestFromDefault()
    {
        var printer = SQLiteController.GetDefaultPrinter();
        if (printer != null)
        {
            printReceiptAfterDelivery = printer.PrintInDeliveryModule;
        }
        printServerPrinterDelivery = Globals.Instance.PrintWithServersPrinter_DeliveryModule;
    }

    #region inventory
    /// <summary>
    /// Shows a chooser dialog listing product number, name and stock place when a search returns
    /// more than one article; picking a row continues in ItemClicked.
    /// </summary>
    private void PopulateView(List<ProductInfoModel> products)
    {
        try
        {
            items = new List<Tuple<string, string, string>>();
            // A new list view is created on every call, so the adapter is always null here and the
            // else branch below is not reached.
            ListView modeList = new ListView(this);

            if (products.Count > 1)
            {
                foreach (var item in products)
                {
                    items.Add(new Tuple<string, string, string>(item.ProdNo, item.ProdName, item.StockPlace));
                }

                if (modeList.Adapter == null)
                {
                    modeList.Adapter = new Adapters.InventoryAdapter(this, items);
                }
                else
                {
                    (modeList.Adapter as Adapters.InventoryAdapter).DataSource = items;
                }
                CreateDialog(modeList);
                dialog.Show();
                // The click handler is attached after the dialog is shown; the list view is new
                // each time, so handlers do not pile up.
                modeList.ItemClick += ItemClicked;
            }
        }
        catch (Exception ex)
        {
            this.RunOnUiThread(() =>
            {
                Toast.MakeText(this, " PopulateView fel: " + ex.Message, ToastLength.Short).Show();
            });
        }
    }

    /// <summary>
    /// Turns the picked chooser row into an article and opens the quantity screen with request code
    /// 3, like a single search match, then closes the chooser.
    /// </summary>
    private void ItemClicked(object sender, AdapterView.ItemClickEventArgs e)
    {
        try
        {
            Tuple<string, string, string> itemdr = items[e.Position];
            ProductInfoModel singleProduct = new ProductInfoModel();
            // Looks up the first product with the picked number in _products; a null result throws
            // on the next lines and shows an error toast.
            singleProduct = _products.Where(x => x.ProdNo == itemdr.Item1).FirstOrDefault();
            ScannerBuffer sb = ScannerBuffer.newInstance(BCType.NONE, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            // A fresh buffer carrying only the product's barcode is sent, so no quantity from the
            // scan is pre-filled.
            sb.OriginalParsedBarcode = singleProduct.Barcode;
            var json = JsonConvert.SerializeObject(new Logistik.Models.OrderEntry.View.Article()
            {
                ArtNr = singleProduct.ProdNo,
                Description = singleProduct.ProdName,
                Barcode = singleProduct.Barcode,
                Unit = singleProduct.Unit,
                ExtraDescription = singleProduct.ExtraDescription,
                QuantityInStock = SVCultureInvaraint.ConvertToDecimalCultureInfo(singleProduct.QuantityInStock),
                QuantityAvailable = SVCultureInvaraint.ConvertToDecimalCultureInfo(singleProduct.AvailableInStock),
                StockPlace = singleProduct.StockPlace
            });
            Intent intent = new Intent(this, typeof(Logistik.Activities.SearchArticleInfoQuantityLogistik));
            intent.PutExtra("articleInfo", json);
            intent.PutExtra("ScannerBuffer", JsonConvert.SerializeObject(sb));
            StartActivityForResult(intent, 3);
            dialog.Dismiss();
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, "Fel: " + ex.Message, ToastLength.Short).Show());
        }
    }

    /// <summary>
    /// Builds the chooser dialog around the given list view and stores it in the public dialog
    /// field that PopulateView shows and ItemClicked dismisses.
    /// </summary>
    private void CreateDialog(ListView modeList)
    {
        if (dialog != null)
        {
            dialog = null;
        }

        dialog = new Dialog(this);
        AlertDialog.Builder builder = new AlertDialog.Builder(this);
        builder.SetTitle("Välj artikel");
        builder.SetView(modeList);
        dialog = builder.Create();
    }
    #endregion

    #region signature
    /// <summary>
    /// Deletes the signature image at the shared storage path if one exists; a failure shows a
    /// toast and OnCreate goes on.
    /// </summary>
    private void DeleteExistingBitmapSignature()
    {
        try
        {
            string file = ShellHelper.GetExternalStorageImagePath(Defs.deliveryImageName, this); //Path where image is stored
            if (System.IO.File.Exists(file))
            {
                System.IO.File.Delete(file);
            }
        }
        catch (Exception ex)
        {
            RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Short).Show());
        }
    }

    #endregion

    /// <summary>
    /// Back-button question: the positive button (string happy_false) stays on the screen, and the
    /// negative button (string happy_true) unlocks the order and leaves.
    /// </summary>
    private void CreateInfoDialog()
    {
        myDialog = new Dialog(this);
        AlertDialog.Builder builder = new AlertDialog.Builder(this);
        builder.SetTitle(Resources.GetString(Resource.String.info));
        builder.SetMessage(Resources.GetString(Resource.String.deliverySignatureOptionCancel));
        builder.SetPositiveButton(Resources.GetString(Resource.String.happy_false), StayOnThisActivity);
        builder.SetNegativeButton(Resources.GetString(Resource.String.happy_true), async (sender, e) => await LeaveThisActivity(sender, e));
        myDialog = builder.Create();
        myDialog.Show();


    }
    private void StayOnThisActivity(object sender, DialogClickEventArgs e)
    {
        myDialog.Dismiss();
    }
    /// <summary>
    /// Closes the question, sends the unlock report and then finishes, whatever the report returns.
    /// If myDialog is null, it finishes without sending the report.
    /// </summary>
    private async Task LeaveThisActivity(object sender, DialogClickEventArgs e)
    {
        if (myDialog != null)
        {
            myDialog.Dismiss();
            // The response is not checked; an exception inside becomes a toast and leaving
            // continues.
            var unlocked = await JustUnlockOrderFromDelivery();
        }
        Finish();
    }

    /// <summary>
    /// Compares the order with the local SQLite copy. If saved lines show changes made on this
    /// screen, the user chooses to continue or restart. Otherwise the lines from the server are
    /// shown and become the new SQLite copy.
    /// </summary>
    private void CheckForChangesBeforeInSqlite()
    {
        try
        {
            // The global copy keeps the order header but takes its lines from SQLite, so the
            // "continue" choice can reuse them.
            Globals.Instance.OrderToDeliverSaved = new OrderModel()
            {
                CustomerEmail = order.CustomerEmail,
                CustomerName = order.CustomerName,
                CustomerNo = order.CustomerNo,
                DeliveryDate = order.DeliveryDate,
                Dispatcher = order.Dispatcher,
                Info = order.Info,
                Info2 = order.Info2,
                OrderNo = order.OrderNo,
                WayOfDelivery = order.WayOfDelivery,
                OrderRows = sqlite_controller.GetOrderSqlite(order)
            };

            // Only lines with ChangesMade true and ActivityCall 2 count, which covers lines added
            // or edited on this screen. A saved session with no such lines is overwritten without
            // asking.
            List<OrderLineModel> checkForChanges = Globals.Instance.OrderToDeliverSaved.OrderRows.Where(x => x.ChangesMade == true && x.ActivityCall == 2).ToList();
            if (checkForChanges != null && checkForChanges.Any())
            {
                ShowInfoDialog();
            }
            else
            {
                if (order.OrderRows != null && order.OrderRows.Count() > 0)
                {
                    PopulateListViewWithItems(order.OrderRows);
                }

                // The old copy is removed before saving, so lines are not stored twice.
                SQLiteController.DeleteOrderFromSqlite(order);

                // Every line is marked with ActivityCall 2 before saving, the value the change
                // check above and the added lines both use.
                order.OrderRows.ForEach(x => { x.ActivityCall = 2; });

                SQLiteController.SaveOrderLineItemsSQLite(order.OrderRows);
            }
        }
        catch (Exception ex)
        {
            this.RunOnUiThread(() =>
            {
                Toast.MakeText(this, "CheckForChangesBeforeInSqlite fel: " + ex.Message, ToastLength.Short).Show();
            });
        }
    }

    /// <summary>
    /// Non-cancelable, so the user has to pick continue or restart before using the screen.
    /// </summary>
    private void ShowInfoDialog()
    {
        try
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Bekräfta");
            alert.SetCancelable(false);
            alert.SetMessage("Order har redan behandlats tidigare av handdator. Fortsätt eller börja om?");
            alert.SetPositiveButton("Fortsätt", PositiveButtonClicked);
            alert.SetNegativeButton("Börja om", NegativeButtonClicked);
            alert.Create().Show();
        }
        catch (Exception ex)
        {
            this.RunOnUiThread(() =>
            {
                Toast.MakeText(this, "ShowInfoDialog fel: " + ex.Message, ToastLength.Short).Show();
            });
        }
    }

    /// <summary>
    /// Restart: drops the saved copy, shows the lines from the server order, saves them as the new
    /// copy and deletes the order's sub-module data in SQLite. Nothing is saved when the order has
    /// no lines.
    /// </summary>
    private void NegativeButtonClicked(object sender, DialogClickEventArgs e)
    {
        try
        {
            SQLiteController.DeleteOrderFromSqlite(order);
            if (order.OrderRows != null && order.OrderRows.Count() > 0)
            {
                PopulateListViewWithItems(order.OrderRows);
                SQLiteController.SaveOrderLineItemsSQLite(order.OrderRows);
                // Sub-module data is cleared only when the order has lines, together with the new
                // save.
                SQLiteController.DeleteOrderSubModules(order.OrderNo);
            }
        }
        catch (Exception ex)
        {
            this.RunOnUiThread(() =>
            {
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
            });
        }
    }

    /// <summary>
    /// Continue: shows the lines stored in SQLite and makes them the order's lines, so edits from
    /// the earlier session are included in the report.
    /// </summary>
    private void PositiveButtonClicked(object sender, EventArgs e)
    {
        try
        {
            PopulateListViewWithItems(Globals.Instance.OrderToDeliverSaved.OrderRows);
            order.OrderRows = new List<OrderLineModel>();
            // The order now shares the same list object as the global copy, so later additions to
            // the order also show up there.
            order.OrderRows = Globals.Instance.OrderToDeliverSaved.OrderRows;
        }
        catch (Exception ex)
        {
            this.RunOnUiThread(() =>
            {
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
            });
        }
    }

}

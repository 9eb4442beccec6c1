/*
 * Connects the app's screens to its remote services. Each method sends one or more requests
 * through the WS helpers, OO4Helper, the article service or FiguratorController. It then maps the
 * responses into the app's order, package, purchase, inventory, customer and article models, or
 * the reverse when reporting work back to the server. Reference data such as package types,
 * dispatchers, kolli defaults, units and ways of delivery is cached in the shared Globals.Instance
 * and OOApplicationData.Instance singletons, and several methods read those caches instead of
 * fetching again. The static CurrentUser is replaced by LogIn and later supplies the user id and
 * the seller and reference fallbacks for printing, delivery notes and order saving, while settings
 * stored by UpdateSettingsOO4 steer how an order from SQLite is sent. Failure handling differs per
 * method: some return null, false or an empty collection after logging or showing a toast, and
 * others rethrow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Util;
using Android.Views.Accessibility;
using Android.Widget;
using AuthService;
using Dpab.Figurator.Libs.Shared.Features.Shipping.Models;
using Logistik.Activities;
using Logistik.Barcode;
using Logistik.Common.Helpers;
using Logistik.Erp.Figurator;
using Logistik.Feature.Account.Models;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using Logistik.Helpers.Print;
using Logistik.Models;
using Logistik.Models.OrderEntry;
using Logistik.Models.OrderEntry.View;
using Logistik.Services;
using Logistik.WS;
using LogistikService;
using MainService;
using Newtonsoft.Json;
using OO4Service;
using static Logistik.OOApplication;
using AV = Android.Views;
using View = Logistik.Models.OrderEntry.View;
using LogOrd = Logistik.Models.OrderEntry.Order;

namespace Logistik.Controllers
{
    /// <summary>
    /// Most members are static and work only on shared state and the services. The instance members
    /// rely on the article service resolved in the constructor, and disposing an instance runs an
    /// empty hook, so disposal releases nothing.
    /// </summary>
    public class ApplicationController : IDisposable
    {
        public static string LastMd5 { get; internal set; }
        public delegate void OnProductsReceive(object sender, EventArgs e);
        public event OnProductsReceive OnProdsReceive;

        /// <summary>
        /// Shared by the whole process, not per instance. LogIn swaps in a new object at the start
        /// of every attempt, and GetCurrentUsersId and GetSalesManAndOurReferens read it
        /// afterwards. Until LogIn fills it, it holds a default UserData with whatever defaults
        /// that type gives.
        /// </summary>
        internal static UserData CurrentUser { get; private set; } = new UserData();


        /// <summary>
        /// Resolved once per controller instance. Only the instance methods
        /// GetarticleFromGalbemexInventoryModel and GetAllProductsForOfflineInventory use it, so
        /// static callers never touch it.
        /// </summary>
        private ArticleService _articleService;
        public ApplicationController()
        {
            _articleService = ServiceLocator.GetService<ArticleService>();
        }

        /// <summary>
        /// A UserId of 0 in the in-memory user is taken to mean that no user is held, so the id of
        /// the user stored in SQLite is used instead. Any non-zero id, for example 17 after a
        /// successful LogIn, is returned directly without reading the database.
        /// </summary>
        internal static int GetCurrentUsersId() => CurrentUser.UserId == 0 ? SQLiteController.GetCurrentUser().UserId : CurrentUser.UserId;


        /// <summary>
        /// Asks the given base url for its version, not the configured active server, so a
        /// candidate address can be checked before it is stored. The request is waited on
        /// synchronously, which blocks the caller until it completes. Release from the response
        /// goes into revision. On any exception only the message is logged and null is returned, so
        /// callers must treat null as an unreachable or failing server.
        /// </summary>
        public TVersionInfo ConnectToServerTestingURL(Context context, string url)
        {
            try
            {

                // GetMethodUrl combines the server-version method with the supplied url.
                // GetAwaiter().GetResult() rethrows the first inner exception rather than an
                // AggregateException, so the catch below logs the real error message.
                GetServerVersionResponse version = ServiceHelper.GetRequestAsync<GetServerVersionResponse>(ServiceHelper.GetMethodUrl(MainSvc.GetServerVersion, url)).GetAwaiter().GetResult();


                TVersionInfo ret = new TVersionInfo()
                {
                    build = version.Build,
                    major = version.Major,
                    minor = version.Minor,
                    revision = version.Release
                };

                return ret;

            }
            catch (Exception e)
            {

                Log.Error("Getting Server Info ", e.Message);

            }
            return null;
        }

        /// <summary>
        /// Fills three reference caches in ServerGeneralSettings one after another: package types,
        /// default kolli settings and dispatchers. Each cache is fetched only while it is empty or
        /// null, so repeated calls cost little once the caches are filled. Nothing here catches
        /// exceptions, so a failing request stops the remaining steps and reaches the caller;
        /// GetOrdersGalbemexWithSearchField calls this inside its own try block.
        /// </summary>
        public static async Task UpdateOrderRegistries()
        {
            var settings = ServiceHelper.GetActiveLogistikServer();
            var accessKey = settings.AccessKey ?? string.Empty;

            // Package types are refetched only while the cached list has zero entries, and that
            // list must already exist because Count is read on it. A fetch that yields nothing
            // leaves the list empty, so the next call tries again.
            if (Globals.Instance.ServerGeneralSettings.PackagesGalbemex.Count == 0 && settings != null)
            {
                var pkgs = await Logistik.WS.SettingsHelper.GetPackageTypes();
                if (pkgs != null && pkgs.Items != null)
                {
                    // Each service item becomes a TPackageType with code, descr and text.
                    // ReportOrderToGalbemex later finds a package code by matching a package's
                    // PackageType against text.
                    var lst = pkgs.Items
                        .Select(q => new TPackageType
                        {
                            code = q.Code,
                            descr = q.Description,
                            text = q.Text
                        })
                        .ToArray();

                    Globals.Instance.ServerGeneralSettings.PackagesGalbemex = lst.ToList();
                }

            }

            // Kolli defaults are fetched only while the cache is null; once any value is stored,
            // this method does not refresh it.
            if (Globals.Instance.ServerGeneralSettings.KolliDefaultSettings == null)
            {
                var settingResponse = await Logistik.WS.SettingsHelper.GetLogistikSettings();

                Globals.Instance.ServerGeneralSettings.KolliDefaultSettings = settingResponse.Kolli;
            }

            // Dispatchers are fetched when the list is missing or empty. A null response leaves
            // the cache as it was, so a later call retries.
            if (Globals.Instance.ServerGeneralSettings.Dispatchers == null || Globals.Instance.ServerGeneralSettings.Dispatchers.Count == 0)
            {
                var dispResponse = await Logistik.WS.DispatcherHelper.GetDispatchers();
                if (dispResponse != null)
                {
                    Globals.Instance.ServerGeneralSettings.Dispatchers = dispResponse.Items.Select(q => new TDispatcher { code = q.Code, name = q.Name }).ToList();
                }
            }
        }



        /// <summary>
        /// Parallel variant of UpdateOrderRegistries: the three loaders start together and are
        /// awaited with Task.WhenAll. Each loader catches its own exceptions and yields 1 or -1.
        /// Only the first array element, the kolli settings result, is returned; the dispatcher and
        /// package results are discarded. 0 comes back only if an ArgumentException reaches the
        /// catch here.
        /// </summary>
        public static async Task<int> UpdateOrderRegistries1()
        {

            try
            {
                // The async methods start running as soon as they are called, so the three
                // requests overlap. Each one writes a different field of ServerGeneralSettings, so
                // their caches do not overwrite one another.
                var jobs = new Task<int>[] { GetLogistik_KolliSettings(), GetLogistik_Dispatchers(), GetLogistik_PackageType() };

                int[] results = await Task.WhenAll(jobs);
                return results.FirstOrDefault();
            }
            catch (ArgumentException ex)
            {
                Log.Error("UpdateOrderRegistries", ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Returns 1 both when it fetched the kolli defaults and when they were already cached, and
        /// -1 when any exception occurs. The exception is swallowed without logging, so -1 is the
        /// only trace of a failure. Elapsed time since entry is written to the console on both
        /// success paths.
        /// </summary>
        public static async Task<int> GetLogistik_KolliSettings()
        {
            DateTime dt = DateTime.Now;
            try
            {
                // A null cache triggers the request, and the response's Kolli member is stored as
                // it comes.
                if (Globals.Instance.ServerGeneralSettings.KolliDefaultSettings == null)
                {
                    var settingResponse = await Logistik.WS.SettingsHelper.GetLogistikSettings();

                    Globals.Instance.ServerGeneralSettings.KolliDefaultSettings = settingResponse.Kolli;
                    Console.WriteLine($"Get Kolli settings took :{(DateTime.Now - dt).TotalMilliseconds} ms.");
                    return 1;
                }

                Console.WriteLine($"Get Kolli settings took :{(DateTime.Now - dt).TotalMilliseconds} ms.");
                return 1;
            }
            catch (Exception ex)
            {
            }

            return -1;
        }

        /// <summary>
        /// Same contract as GetLogistik_KolliSettings: 1 after a fetch or when dispatchers are
        /// already cached, and -1 on a swallowed exception. A null response still returns 1 but
        /// leaves the cache empty, so a later call fetches again.
        /// </summary>
        public static async Task<int> GetLogistik_Dispatchers()
        {
            DateTime dt = DateTime.Now;

            try
            {
                if (Globals.Instance.ServerGeneralSettings.Dispatchers == null || Globals.Instance.ServerGeneralSettings.Dispatchers.Count == 0)
                {
                    var dispResponse = await Logistik.WS.DispatcherHelper.GetDispatchers();
                    if (dispResponse != null)
                    {
                        Globals.Instance.ServerGeneralSettings.Dispatchers = dispResponse.Items.Select(q => new TDispatcher { code = q.Code, name = q.Name }).ToList();
                    }


                    Console.WriteLine($"Get dispatcher settings took :{(DateTime.Now - dt).TotalMilliseconds} ms.");
                    return 1;
                }
                Console.WriteLine($"Get dispatcher settings took :{(DateTime.Now - dt).TotalMilliseconds} ms.");
                return 1;
            }
            catch (Exception ex)
            {
            }
            return -1;
        }


        /// <summary>
        /// Same contract for package types: 1 whether or not a fetch was needed, and -1 on a
        /// swallowed exception. A response without items returns 1 and keeps the cache empty, so
        /// the list is requested again on the next call.
        /// </summary>
        public static async Task<int> GetLogistik_PackageType()
        {
            DateTime dt = DateTime.Now;
            try
            {
                if (Globals.Instance.ServerGeneralSettings.PackagesGalbemex.Count == 0)
                {
                    var pkgs = await Logistik.WS.SettingsHelper.GetPackageTypes();
                    if (pkgs != null && pkgs.Items != null)
                    {
                        var lst = pkgs.Items
                            .Select(q => new TPackageType
                            {
                                code = q.Code,
                                descr = q.Description,
                                text = q.Text
                            })
                            .ToArray();

                        Globals.Instance.ServerGeneralSettings.PackagesGalbemex = lst.ToList();
                    }


                    Console.WriteLine($"Get packages settings took :{(DateTime.Now - dt).TotalMilliseconds} ms.");
                    return 1;
                }

                Console.WriteLine($"Get packages settings took :{(DateTime.Now - dt).TotalMilliseconds} ms.");
                return 1;
            }
            catch (Exception ex)
            {

            }
            return -1;
        }


        /// <summary>
        /// Searches pick-list orders by one field and maps each hit into an OrderModel. There are
        /// three outcomes: an empty list when the server returns no items, the mapped list on
        /// success, and null after any exception, when a toast is shown and the error is logged.
        /// The error path casts the context to OrderList, so the context must be that activity.
        /// </summary>
        public async Task<List<OrderModel>> GetOrdersGalbemexWithSearchField(Context context, string searchvalue, TSearchOrderForPick searchField)
        {
            var myorders = new List<OrderModel>();
            try
            {
                // The search field enum is sent as its integer value.
                var data = await Logistik.WS.OrderHelper2.GetOrdersForPick(searchvalue, (int)searchField);
                // With no hits the method returns before the registry refresh, so the cached
                // package types, kolli defaults and dispatchers are loaded only when there is
                // something to show.
                if (data.Items == null || data.Items.Count() == 0)
                    return myorders;
                // A failure in this refresh reaches the catch below, so the whole search then
                // returns null even though orders were found.
                await UpdateOrderRegistries();

                if (data.Items.Count() > 0)
                {
                    foreach (var m in data.Items)
                    {
                        // OrderNo is stored as text, ContractNo goes to Info and CommentField to
                        // Info2. A missing DeliveryDate becomes DateTime.MinValue, which callers
                        // can test for instead of null.
                        myorders.Add(new OrderModel
                        {
                            OrderNo = m.OrderNo.ToString(),
                            CustomerName = m.CustomerName,
                            CustomerNo = m.CustomerNo,
                            Dispatcher = m.Dispatcher,
                            Info = m.ContractNo,
                            Info2 = m.CommentField,
                            DeliveryDate = m.DeliveryDate ?? DateTime.MinValue,
                            WayOfDelivery = m.WayOfDeliveryCode,
                            PickedBy = m.PickedBy,
                            DeliveredBy = m.DeliveredBy,
                            LockedBy = m.LockedBy,

                        });

                    }
                }

                return myorders;
            }
            catch (Exception e)
            {
                ((OrderList)context).RunOnUiThread(() =>
                {
                    // The toast is posted through RunOnUiThread because, after an await, the catch
                    // can run on a thread other than the UI thread.
                    Toast.MakeText(context, $"Hämta order error: {e.Message}", ToastLength.Short).Show();
                });
                Log.Error("Misslyckades att hämta alla order från Galbemex ", e.Message);
            }

            return null;

        }


        /// <summary>
        /// Searches suppliers by one field and copies each hit, with its address, into a Suppliers
        /// model. A non-OK state is turned into an exception that carries the server's message; the
        /// catch shows it as a toast through the SearchSupliers activity that the context must be.
        /// A list is returned only when at least one supplier matched, so no match and failure both
        /// give null and callers cannot tell them apart from the return value.
        /// </summary>
        internal async Task<List<Suppliers>> GetSuppliers(Context context, string searchName, TLevSokFalt searchField)
        {
            var suppliers = new List<Suppliers>();
            try
            {
                var resource = await Logistik.WS.SupplierHelper.SearchSupplier(searchName, (int)searchField);

                if (resource.State != (int)ResponseOK.OK)
                    throw new Exception(resource.ErrorMessage);

                if (resource != null && resource.Items != null && resource.Items.Count() > 0)
                {
                    foreach (var q in resource.Items)
                    {
                        // GS1Loc from the service address is stored as GLN. Every item must carry
                        // an Address, since its fields are read without a null check.
                        suppliers.Add(
                            new Suppliers
                            {
                                SupplierName = q.SupplierName,
                                SupplierNr = q.SupplierNo,
                                SuppliersAddress = new Address
                                {
                                    Name = q.Address.Name,
                                    Adress = q.Address.Address1,
                                    Adress2 = q.Address.Address2,
                                    ZipCode = q.Address.ZipCode,
                                    City = q.Address.City,
                                    CountryCode = q.Address.CountryCode,
                                    Country = q.Address.Country,
                                    GLN = q.Address.GS1Loc
                                }

                            }

                            );
                    }

                    return suppliers;
                }




            }
            catch (Exception e)
            {
                ((SearchSupliers)context).RunOnUiThread(() =>
                {
                    Toast.MakeText(context, $"Hämta leverantör fel: {e.Message}", ToastLength.Short).Show();
                });
                Log.Error("Misslyckades att hämta alla levereantör från Galbemex ", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Synchronous batch load: one GetSinglePicklistSync request per order number, in list
        /// order, each mapped into an OrderModel with its pick rows. Any non-OK state throws with
        /// the server message, and the rethrow aborts the whole batch, so no partial list is
        /// returned. Timing for each order and for the whole batch is written to the debug log.
        /// </summary>
        internal static List<Models.OrderModel> GetMultipleOrdersSync(List<string> orders, Context context)
        {
            OrderModel or = new OrderModel();
            List<OrderModel> myorders = new List<OrderModel>();
            List<OrderLineModel> orderitemsGalbemex = new List<OrderLineModel>();

            try
            {

                var dt = DateTime.Now;
                foreach (var orderNo in orders)
                {
                    var sdt = DateTime.Now;
                    // Convert.ToInt64 throws FormatException for text that is not a number, and
                    // that aborts the batch the same way a server error does.
                    var task = Logistik.WS.OrderHelper2.GetSinglePicklistSync(Convert.ToInt64(orderNo));
                    Android.Util.Log.Debug(nameof(ApplicationController), $"GetMultipleOrdersSync took för ordernr:{orderNo} {(DateTime.Now - sdt).Milliseconds}");
                    if (task.State != (int)ResponseOK.OK)
                        throw new Exception(task.ErrorMessage);
                    if (task != null)
                    {
                        // A fresh row list and model are created per order, so rows never carry
                        // over from one order to the next.
                        orderitemsGalbemex = new List<OrderLineModel>();
                        or = new OrderModel();
                        or.OrderNo = orderNo;
                        or.CustomerNo = task.CustomerNo;
                        or.CustomerName = task.CustomerName;
                        or.OrderHeader = task.Header.ToArray();
                        or.OrderFooter = task.Footer.ToArray();
                        or.WayOfDelivery = task.WayOfDeliveryCode;
                        or.Dispatcher = task.Dispatcher;

                        foreach (var m in task.Items)
                        {
                            if (m != null)
                            {

                                // Rows are filtered by the server's package pick mode. NoPackages
                                // drops both package heads and package rows, ShowRowsOnly drops
                                // heads, ShowHeadOnly drops rows, and any other mode keeps both.
                                // Text rows are then left out entirely, and null items are
                                // skipped.
                                if (m.RowType == (int)TArtikelRadTyp.PackageHead && (Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.NoPackages ||
                                    Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.ShowRowsOnly))
                                    continue;

                                if (m.RowType == (int)TArtikelRadTyp.PackageRow && (Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.NoPackages ||
                                    Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.ShowHeadOnly))
                                    continue;

                                if (m.IsTextRow == false)
                                {
                                    string textLines = string.Empty;
                                    // Connected text lines arrive joined by ###. They are split
                                    // and rejoined with newlines, so A###B becomes the two lines A
                                    // and B. Empty parts are kept, so A######B gives an empty line
                                    // between A and B.
                                    if (!string.IsNullOrWhiteSpace(m.ConnectedTextLines))
                                    {
                                        var disSplit = new string[] { "###" };
                                        var litems = m.ConnectedTextLines.Split(disSplit, StringSplitOptions.None);
                                        textLines = string.Join("\n", litems);
                                    }

                                    // QuantityOrdered comes from
                                    // OrderHelper.GetCorrectQuantityFromSettings, while the raw
                                    // ordered and delivered quantities are kept in
                                    // QtyOrderedOriginal and QtyDeliveredOriginal. PickedItems
                                    // starts at 0 for every row, and a missing article weight
                                    // becomes 0.
                                    orderitemsGalbemex.Add(new OrderLineModel
                                    {
                                        OrderNo = orderNo,
                                        OrderLineNo = m.RowNo,
                                        ProductNo = m.ArticleNo,
                                        ProductName = m.ArticleName,
                                        ProductName_X = m.ArticleName2,
                                        BarCode = m.Barcode,
                                        QuantityOrdered = OrderHelper.GetCorrectQuantityFromSettings(m),
                                        PickedItems = 0,
                                        StockPlace = m.StockPlace,
                                        QtyOrderedOriginal = m.QuantityOrdered,
                                        QtyDeliveredOriginal = m.QuantityDelivered,
                                        MyTexts = textLines,
                                        Unit = m.UnitCode,
                                        Weight = m.ArticleWeight.GetValueOrDefault()
                                    });

                                    // OrderRows is pointed at the same list after every added row.
                                    // An order whose rows are all filtered out keeps whatever
                                    // OrderRows a new OrderModel starts with.
                                    or.OrderRows = orderitemsGalbemex;
                                }
                            }
                        }
                    }
                    // The order is added to the result even when none of its rows passed the
                    // filter.
                    myorders.Add(or);
                }

                Log.Debug(nameof(ApplicationController), $"GetMultipleOrdersSync for total {myorders.Count} orders,  took {(DateTime.Now - dt).Milliseconds}");
                return myorders;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the company information through OO4Helper. Any exception is logged under this
        /// method's name and turned into null, so callers check for null instead of catching.
        /// </summary>
        internal static async Task<GetCompanyInfoResponse> GetCompanyInfo()
        {
            try
            {
                GetCompanyInfoResponse task = new GetCompanyInfoResponse();

                task = await Logistik.WS.OO4Helper.GetCompanyInfo();
                return task;
            }
            catch (Exception ex)
            {
                Log.Error(nameof(GetCompanyInfo), ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Async single-order load that first converts the response with ToROOrder into the
        /// TLogOrder shape. It then maps rows using the TLogOrder fields paketartikel, textrad,
        /// textlines, befintligtradnr and vikt. Package filtering, text-row exclusion and ###
        /// joining follow the same rules as GetOrderSync. Any exception, including a non-OK state
        /// turned into one, is rethrown to the caller.
        /// </summary>
        public static async Task<OrderModel> GetOrder(string orderNo, Context context)
        {
            OrderModel myOrder = new OrderModel();
            List<OrderLineModel> orderitemsGalbemex = new List<OrderLineModel>();

            var settings = ServiceHelper.GetActiveLogistikServer();
            var accessKey = settings.AccessKey ?? string.Empty;
            try
            {

                // The order number must parse as Int64, and the order is fetched as a single pick
                // list.
                var task = await Logistik.WS.OrderHelper2.GetSinglePicklist(Convert.ToInt64(orderNo));

                if (task.State != (int)ResponseOK.OK)
                    throw new Exception(task.ErrorMessage);
                // ToROOrder reads the invoice address, delivery address, header, footer and items
                // without null checks, so a response missing any of them throws here and reaches
                // the caller.
                TLogOrder orderSave = ToROOrder(task);
                if (orderSave != null)
                {
                    var orderRows = orderSave.Orderrader;
                    myOrder.OrderNo = orderNo;
                    myOrder.CustomerNo = orderSave.Orderhuvud.kundnr;
                    myOrder.CustomerName = orderSave.Orderhuvud.namn;
                    myOrder.OrderHeader = orderSave.Header;
                    myOrder.OrderFooter = orderSave.Footer;
                    myOrder.Dispatcher = orderSave.Orderhuvud.speditor;
                    myOrder.WayOfDelivery = orderSave.Orderhuvud.levsatt;



                    foreach (var item in orderRows)
                    {
                        if (item != null)
                        {
                            if (item.paketartikel == TArtikelRadTyp.PackageHead && (Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.NoPackages ||
                                Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.ShowRowsOnly))
                                continue;

                            if (item.paketartikel == TArtikelRadTyp.PackageRow && (Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.NoPackages ||
                                Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.ShowHeadOnly))
                                continue;

                            if (item.textrad == false)
                            {
                                string textLines = string.Empty;
                                if (!string.IsNullOrWhiteSpace(item.textlines))
                                {
                                    var disSplit = new string[] { "###" };
                                    var litems = item.textlines.Split(disSplit, StringSplitOptions.None);
                                    textLines = string.Join("\n", litems);
                                }

                                // This path sets no ProductName_X and takes the weight straight
                                // from vikt, which ToROOrder has already turned from missing into
                                // 0.
                                orderitemsGalbemex.Add(new OrderLineModel
                                {
                                    OrderNo = orderNo,
                                    OrderLineNo = item.befintligtradnr,
                                    ProductNo = item.artnr,
                                    ProductName = item.text,
                                    BarCode = item.streckkod,
                                    QuantityOrdered = OrderHelper.GetCorrectQuantityFromSettings(item),
                                    PickedItems = 0,
                                    StockPlace = item.lagerplats,
                                    QtyOrderedOriginal = item.qtyordered,
                                    QtyDeliveredOriginal = item.qtydelivered,
                                    MyTexts = textLines,
                                    Unit = item.enhet,
                                    Weight = item.vikt
                                });

                                myOrder.OrderRows = orderitemsGalbemex;
                            }
                        }
                    }
                }




                return myOrder;
            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// Synchronous twin of GetOrder that maps straight from the service response, the same way
        /// GetMultipleOrdersSync maps each order of its batch. It uses the same package filter,
        /// text-row exclusion and ### joining. Errors, including a non-OK state turned into an
        /// exception, are rethrown.
        /// </summary>
        public static OrderModel GetOrderSync(string orderNo, Context context)
        {
            OrderModel myOrder = new OrderModel();
            List<OrderLineModel> orderitemsLogistik = new List<OrderLineModel>();

            var settings = ServiceHelper.GetActiveLogistikServer();
            var accessKey = settings.AccessKey ?? string.Empty;
            try
            {

                var task = Logistik.WS.OrderHelper2.GetSinglePicklistSync(Convert.ToInt64(orderNo));

                if (task.State != (int)ResponseOK.OK)
                    throw new Exception(task.ErrorMessage);

                if (task != null)
                {
                    myOrder.OrderNo = orderNo;
                    myOrder.CustomerNo = task.CustomerNo;
                    myOrder.CustomerName = task.CustomerName;
                    myOrder.OrderHeader = task.Header.ToArray();
                    myOrder.OrderFooter = task.Footer.ToArray();
                    myOrder.Dispatcher = task.Dispatcher;
                    myOrder.WayOfDelivery = task.WayOfDeliveryCode;



                    foreach (var item in task.Items)
                    {
                        if (item != null)
                        {

                            if (item.RowType == (int)TArtikelRadTyp.PackageHead && (Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.NoPackages ||
                                Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.ShowRowsOnly))
                                continue;

                            if (item.RowType == (int)TArtikelRadTyp.PackageRow && (Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.NoPackages ||
                                Globals.Instance.ServerGeneralSettings.ServerSettings.orderpackagespickmode == TOrderPackagesPickMethod.ShowHeadOnly))
                                continue;

                            if (item.IsTextRow == false)
                            {
                                string textLines = string.Empty;
                                if (!string.IsNullOrWhiteSpace(item.ConnectedTextLines))
                                {
                                    var disSplit = new string[] { "###" };
                                    var litems = item.ConnectedTextLines.Split(disSplit, StringSplitOptions.None);
                                    textLines = string.Join("\n", litems);
                                }

                                orderitemsLogistik.Add(new OrderLineModel
                                {
                                    OrderNo = orderNo,
                                    OrderLineNo = item.RowNo,
                                    ProductNo = item.ArticleNo,
                                    ProductName = item.ArticleName,
                                    ProductName_X = item.ArticleName2,
                                    BarCode = item.Barcode,
                                    QuantityOrdered = OrderHelper.GetCorrectQuantityFromSettings(item),
                                    PickedItems = 0,
                                    StockPlace = item.StockPlace,
                                    QtyOrderedOriginal = item.QuantityOrdered,
                                    QtyDeliveredOriginal = item.QuantityDelivered,
                                    MyTexts = textLines,
                                    Unit = item.UnitCode,
                                    Weight = item.ArticleWeight.GetValueOrDefault()
                                });

                                // As in the batch version, an order with no remaining rows keeps
                                // the default OrderRows of the new model.
                                myOrder.OrderRows = orderitemsLogistik;
                            }
                        }
                    }
                }

                return myOrder;
            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// Builds the account plan from one AccountPlanHelper.GetAccounts response: years are set
        /// first, then accounts, and Init runs only after both are set. Any failure, including a
        /// response without AccountYears or Accounts, is logged and gives null.
        /// </summary>
        internal static async Task<AccountPlanModel> InitAccountingModelAsync()
        {
            try
            {
                var response = await AccountPlanHelper.GetAccounts();
                var gl = new AccountPlanModel();
                // Each account year keeps its start and end date, its id and its locked flag.
                gl.SetYears(response.AccountYears.Select(q => new AccountYearModel
                {
                    StartDate = q.StartDate,
                    EndDate = q.EndDate,
                    YearId = q.YearId,
                    Locked = q.Locked
                }));

                // An account's Id becomes Code and its Text becomes Name, and YearId ties the
                // account to one of the years set above.
                gl.SetAccounts(response.Accounts.Select(q => new AccountModel
                {
                    Code = q.Id,
                    IsActive = q.Active,
                    Name = q.Text,
                    YearId = q.YearId
                }));
                gl.Init();
                return gl;
            }
            catch (Exception ex)
            {
                Log.Error("ACCOUNTING", $"GetAccounts Failed: {ex.Message}");
            }
            return null;

        }

        /// <summary>
        /// Loads one order for the delivery flow and stores the full TLogOrder in
        /// Globals.Instance.OrderToDeliveryOriginal, replacing any order stored by an earlier call.
        /// It returns a lighter OrderModel for the screen. Failures, including a null or ERROR
        /// response, are rethrown as a plain Exception with only the message, so the original
        /// exception type and stack trace are not passed on.
        /// </summary>
        public static async Task<OrderModel> GetSingleOrderForDelivery(string orderno)
        {
            OrderModel order = new OrderModel();
            try
            {
                var task = WS.OrderHelper2.GetOrderForDelivery(Convert.ToInt64(orderno));
                var response = await task;

                // Only the ERROR state counts as a failure here; any other state goes on to the
                // mapping.
                if (response == null || response.State == (int)ResponseOK.ERROR)
                    throw new Exception(response.ErrorMessage);



                // A missing delivery date becomes a fixed fallback date, RowType 1 sets textrad,
                // StructureArticleMode is cast to TArtikelRadTyp, and missing volume and weight
                // become 0. OrderNo goes through Convert.ToInt32, so a number above Int32.MaxValue
                // throws OverflowException.
                TLogOrder tmporder = new TLogOrder()
                {
                    Footer = response.Footer.ToArray(),
                    Header = response.Header.ToArray(),
                    Orderhuvud = new TLogOrderhuvud
                    {
                        erref = response.YourRef,
                        kundnr = response.CustomerNo,
                        levdatum = response.DeliveryDate.GetValueOrDefault(new DateTime(1899, 12, 31)),
                        speditor = response.Dispatcher,
                        namn = response.Name,
                        ordernr = Convert.ToInt32(response.OrderNo),
                        ordertotal = response.TotalAmount,
                        levsatt = response.WayOfDelivery,
                        epost = response.SuggestedEmail
                    },
                    Orderrader = response.Items.Select(w => new TLogOrderrad
                    {
                        artnr = w.ArticleNo,
                        streckkod = w.Barcode,
                        textlines = w.ConnectedTextLines,
                        antal = w.QuantityDelivered,
                        qtydelivered = Convert.ToDecimal(w.QuantityDelivered),
                        qtyordered = Convert.ToDecimal(w.QuantityOrdered),
                        anm1 = w.Remark1,
                        anm2 = w.Remark2,
                        befintligtradnr = w.RowNo,
                        textrad = w.RowType == 1,
                        lagerplats = w.StockPlace,
                        paketartikel = (TArtikelRadTyp)w.StructureArticleMode,
                        text = w.Text,
                        enhet = w.Unit,
                        volym = Convert.ToDecimal(w.Volume.GetValueOrDefault(0d)),
                        vikt = Convert.ToDecimal(w.Weight.GetValueOrDefault(0d))

                    }).ToArray()
                };



                TLogOrder orderSave = tmporder;

                // Kept as shared state for later steps of the delivery flow, so the full server
                // order stays available after this method returns only the trimmed model.
                Globals.Instance.OrderToDeliveryOriginal = orderSave;

                order.OrderNo = orderSave.Orderhuvud.ordernr.ToString();

                order.CustomerName = orderSave.Orderhuvud.namn;
                order.CustomerNo = orderSave.Orderhuvud.kundnr;
                order.Dispatcher = orderSave.Orderhuvud.speditor;
                order.OrderRows = new List<OrderLineModel>();
                order.DeliveryDate = orderSave.Orderhuvud.levdatum;
                order.WayOfDelivery = orderSave.Orderhuvud.levsatt;
                order.CustomerEmail = orderSave.Orderhuvud.epost;

                // ordertextrowsmode is read as an integer. Any value above 0 lets text rows into
                // the list; 0 or less drops them.
                var textrows = (int)Globals.Instance.ServerGeneralSettings.ServerSettings.ordertextrowsmode;

                foreach (var item in orderSave.Orderrader)
                {
                    if (item.textrad == false)
                    {



                        // Article rows take QuantityOrdered straight from qtyordered, without the
                        // settings-based quantity used by the pick-list methods.
                        order.OrderRows.Add(new OrderLineModel
                        {
                            OrderLineNo = item.befintligtradnr,
                            OrderNo = orderSave.Orderhuvud.ordernr.ToString(),
                            QuantityOrdered = Convert.ToDouble(item.qtyordered),
                            QtyDeliveredOriginal = item.qtydelivered,
                            QtyOrderedOriginal = item.qtyordered,
                            ProductNo = item.artnr,
                            ProductName = item.text,
                            BarCode = item.streckkod,
                            Unit = item.enhet
                        });
                    }
                    else if (textrows > 0)
                    {
                        // A text row carries only its row number, order number and text, so
                        // quantities and article fields keep their defaults.
                        order.OrderRows.Add(new OrderLineModel
                        {
                            OrderLineNo = item.befintligtradnr,
                            OrderNo = orderSave.Orderhuvud.ordernr.ToString(),

                            ProductName = item.text
                        });
                    }

                }



                return order;
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Stores a signature image for an order. Only an OK state returns true. Any other state
        /// throws the server message, which the catch shows in a long toast on the given context
        /// before false is returned.
        /// </summary>
        public static async Task<bool> ReportSignature(string orderno, byte[] image, Context context)
        {
            try
            {
                var task = WS.SignatureHelper.StoreOrderSignature(Convert.ToInt64(orderno), image);
                var response = await task;

                if (response.State == (int)ResponseOK.OK)
                    return true;

                throw new Exception(response.ErrorMessage);

            }
            catch (Exception ex)
            {

                Toast.MakeText(context, $"Misslyckades att återrapportera signatur\r\n" + ex.Message, ToastLength.Long).Show();
            }

            return false;
        }

        /// <summary>
        /// Sends the delivery-claim print request with the access key of the stored OO4Svc server
        /// record, overwriting any key already set in req. Any exception gives null without
        /// logging.
        /// </summary>
        public static async Task<PrintDeliveryClaimResponse> SendEmailAfterDeliveryDone(PrintDeliveryClaimRequest req)
        {
            try
            {
                var settings = SQLiteController.GetActiveServer(ServerStaticPrefix.OO4Svc);
                req.AccessKey = settings.AccessKey;

                var response = await WS.OO4Helper.PrintDeliveryClaim(req);
                return response;
            }
            catch (Exception e)
            {

                return null;
            }
        }

        /// <summary>
        /// Synchronous twin of GetOrdersGalbemexWithSearchField. It has the same empty-list,
        /// mapped-list and null outcomes and the same OrderList cast in the error path. It does not
        /// refresh the registry caches, and the result is typed as object, so callers cast it back
        /// to List&lt;OrderModel&gt;.
        /// </summary>
        internal object GetOrdersGalbemexWithSearchFieldSync(Context context, string searchValue, TSearchOrderForPick searchField)
        {
            var myorders = new List<OrderModel>();
            try
            {
                var data = WS.OrderHelper2.GetOrdersForPickSync(searchValue, (int)searchField);
                if (data.Items == null || data.Items.Count() == 0)
                    return myorders;

                if (data.Items.Count() > 0)
                {
                    foreach (var m in data.Items)
                    {
                        myorders.Add(new OrderModel
                        {
                            OrderNo = m.OrderNo.ToString(),
                            CustomerName = m.CustomerName,
                            CustomerNo = m.CustomerNo,
                            Dispatcher = m.Dispatcher,
                            Info = m.ContractNo,
                            Info2 = m.CommentField,
                            DeliveryDate = m.DeliveryDate?? DateTime.MinValue.Date,
                            WayOfDelivery = m.WayOfDeliveryCode,
                            LockedBy = m.LockedBy,
                            DeliveredBy = m.DeliveredBy,
                            PickedBy = m.PickedBy,

                        }) ;

                    }
                }

                return myorders;
            }
            catch (Exception e)
            {
                ((OrderList)context).RunOnUiThread(() =>
                {
                    Toast.MakeText(context, $"Hämta order error: {e.Message}", ToastLength.Short).Show();
                });
                Log.Error("Misslyckades att hämta alla order från Galbemex ", e.Message);
            }

            return null;

        }

        /// <summary>
        /// Passes the delivered order straight to OrderHelper2.ReportOrderDelivery; a failure is
        /// logged and rethrown.
        /// </summary>
        public static async Task<ReportBackDeliveryResponse> ReportOrderDelivery(OrderModel order)
        {
            try
            {
                var response = await OrderHelper2.ReportOrderDelivery(order);

                return response;
            }
            catch (Exception e)
            {
                Log.Error("ApplicationController.SearchCustomersByNr", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Synchronous search for orders ready for delivery. A missing delivery date becomes
        /// today's date here, while the pick-list searches use DateTime.MinValue. Exceptions are
        /// logged and rethrown with throw, which keeps their stack trace.
        /// </summary>
        [Obsolete("This method might be duplicated.")]
        public static List<OrderModel> GetOrdersForDelivery_WCF(Context context, string searchValue, GetOrdersForDeliverySearchField searchfield)
        {

            try
            {
                List<OrderModel> myorders = new List<OrderModel>();
                var task = OrderHelper2.GetOrdersForDeliverySync(searchValue, (int)searchfield);
                var resp = task;



                // Items must be non-null. An empty item list yields an empty result.
                foreach (var w in resp.Items)
                {
                    myorders.Add(new OrderModel
                    {
                        OrderNo = w.OrderNo.ToString(),
                        CustomerName = w.CustomerName,
                        CustomerNo = w.CustomerNo,
                        Dispatcher = w.Dispatcher,
                        Info = w.Info1,
                        DeliveryDate = w.DeliveryDate.GetValueOrDefault(DateTime.Today),
                        WayOfDelivery = w.WayOfDeliveryCode,
                        PickedBy = w.PickedBy,
                        LockedBy = w.LockedBy,
                        DeliveredBy = w.DeliveredBy
                    });
                }
                return myorders;
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.SearchCustomersByNr", ex.Message);
                throw;
            }

        }



        #region Article info

        /// <summary>
        /// Searches articles through the article service and keeps only stock goods, mapped to
        /// InventoryModel. There are three outcomes: the mapped list, which may be empty; an empty
        /// list when the exception message starts with one specific server text; and null for any
        /// other failure. Callers can therefore read null as an error and an empty list as no
        /// usable article.
        /// </summary>
        public async Task<List<InventoryModel>> GetarticleFromGalbemexInventoryModel(string fieldname, Context context, TLogArtikelsokFalt searchField)
        {


            List<InventoryModel> products = new List<InventoryModel>();

            try
            {
                var result = await _articleService.SearchArticle(fieldname, searchField);

                if (result is not null)
                {
                    if (result.Items is not null)
                    {
                        var articles = result.Items.Where(q => q.IsStockGoods == true);
                        if (articles.Count() > 0)
                        {
                            foreach (var w in result.Items.Where(q => q.IsStockGoods == true))
                            {
                                // QuantityInventoried is stored as text. LastInventoryDate takes
                                // InvDat only when InvFlg is true and is null otherwise, while
                                // InventoryDateOld is copied as given.
                                products.Add(new InventoryModel
                                {
                                    ProdNo = w.ArticleNo,
                                    ProdName = w.ArticleName,
                                    Barcode = w.Barcode,
                                    QuantityAlreadyReported = w.QuantityInventoried.ToString(),
                                    StockPlace = w.StockPlace,
                                    IsStockGoods = w.IsStockGoods,
                                    LastInventoryDate = w.InvFlg == true ? w.InvDat : null,
                                    InventoryDateOld = w.InvDatOld,
                                    Unit = w.UnitCode
                                });
                            }
                        }
                    }
                }

                return products;

            }
            catch (Exception ex)
            {
                Log.Error("Misslyckades att hämta artikel med streckkod från Galbemex ", ex.Message);

                // This one server message is treated as no match rather than a failure, so the
                // caller gets an empty list instead of null.
                if (ex.Message.StartsWith("An exception occurred on the server: Hittade inte artikeln i SPCS Administration"))
                {
                    products = new List<InventoryModel>();
                    return products;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Reports a counted quantity for one article. The quantity text is parsed with
        /// SVCultureInvaraint first, so a parse failure skips the service call and goes straight to
        /// the outer catch. In every failure case the message is shown as a long toast and logged,
        /// and false is returned; otherwise the service's Success flag is the result.
        /// </summary>
        public async Task<bool> ReportProductInventoryToGalbemex(InventoryModel product, Context context)
        {
            try
            {
                double qty = SVCultureInvaraint.ConvertToDouble(product.QuantityToReport);

                try
                {
                    var response = await InventoryController.InventoryArticle(product.ProdNo, qty);

                    return response.Success;
                }
                catch (Exception e)
                {
                    // Service errors are wrapped so that the toast shows a fixed prefix followed
                    // by the inner message, with the original kept as inner exception.
                    throw new Exception($"Misslyckades skriva inventering till Administration:{e.Message}", e);
                }
            }
            catch (Exception ex)
            {

                Toast.MakeText(context, ex.Message, ToastLength.Long).Show();
                Log.Error("ReportInventoryEx", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Converts one package model into the TKolli sent with a pick-list report; kod is the
        /// package type code resolved by the caller. In the weight, volume and flakmeter texts
        /// every dot is replaced by a comma and null becomes empty, so 12.5 is sent as 12,5.
        /// Convert.ToInt32 turns a null NrOfPackages into 0. Length, width and height are parsed
        /// separately below.
        /// </summary>
        public static TKolli ToKolliItem(KolliModel item, string kod)
        {
            var result = new TKolli()
            {
                antal = Convert.ToInt32(item.NrOfPackages),
                nettovikt = (item.NettoWeight ?? string.Empty).Replace(".", ","),
                nettovolym = (item.NettoVolume ?? string.Empty).Replace(".", ","),
                batchnr = item.BatchNumber,
                bastfore = item.BestBefore,
                bruttovikt = (item.BruttoWeight ?? string.Empty).Replace(".", ","),
                bruttovolym = (item.BruttoVolume ?? string.Empty).Replace(".", ","),
                flakmeter = (item.flakmeter ?? string.Empty).Replace(".", ","),
                forpfulltext = item.PackageType,
                forpkod = kod,
                kolliidentitet = string.IsNullOrEmpty(item.PackageIdentity) ? string.Empty : item.PackageIdentity,
                rader = CreateFromKolliRow(item.KolliRows),
            };

            try
            {
                // Blank or null length text becomes 0; otherwise it is parsed with
                // SVCultureInvaraint. Any parse error is rethrown as a FormatException naming the
                // dimension, with the original as inner exception, so the caller can report which
                // field was wrong.
                result.length = string.IsNullOrWhiteSpace(item.Length) ? 0 : SVCultureInvaraint.ConvertToDouble(item.Length);
            }
            catch (Exception e)
            {

                throw new FormatException("Length has invalid characters", e);
            }


            try
            {
                // Width follows the same rule: blank gives 0, and unreadable text gives a
                // FormatException naming Width.
                result.width = string.IsNullOrWhiteSpace(item.Width) ? 0 : SVCultureInvaraint.ConvertToDouble(item.Width);

            }
            catch (Exception e)
            {

                throw new FormatException("Width has invalid characters", e);
            }



            try
            {
                // Height follows the same rule, and its FormatException names Height.
                result.height = string.IsNullOrWhiteSpace(item.Height) ? 0 : SVCultureInvaraint.ConvertToDouble(item.Height);
            }
            catch (Exception e)
            {

                throw new FormatException("Height has invalid characters", e);
            }



            return result;
        }

        /// <summary>
        /// Copies package rows into TKolliRad entries. Row number and quantity are taken over,
        /// serial, batch and due date are sent empty, and a null or empty article number or name
        /// becomes an empty string. A null or empty list gives an empty array, never null.
        /// </summary>
        private static TKolliRad[] CreateFromKolliRow(List<KolliRowModel> kolliRows)
        {
            var result = new List<TKolliRad>();
            if (kolliRows is not null && kolliRows.Any())
            {
                foreach (var item in kolliRows)
                {
                    var nt = new TKolliRad();
                    nt.GalbemexRowNumber = item.GalbemexRowNumber;
                    nt.Quantity = Convert.ToDouble(item.Quantity);
                    nt.Serial = string.Empty;
                    nt.Batchnr = string.Empty;
                    nt.DueDate = string.Empty;
                    nt.Artnr = string.IsNullOrEmpty(item.Articlenr) ? string.Empty : item.Articlenr;
                    nt.Name = string.IsNullOrEmpty(item.Articlename) ? string.Empty : item.Articlename;
                    result.Add(nt);
                }

                return result.ToArray();
            }
            return new TKolliRad[] { };
        }
        /// <summary>
        /// Reports a picked order back to the server in two stages: first each order line as one or
        /// more pick-list rows, then the whole order with its packages through ReportPicklist. A
        /// failing line shows a toast naming that line and returns false at once, leaving the lines
        /// already reported in place. Any other failure, such as an unreadable package dimension or
        /// a non-OK final report, shows a toast, deletes the locally stored packages for the order
        /// and returns false. True comes only from an OK final report.
        /// </summary>
        public async Task<bool> ReportOrderToGalbemex(List<OrderLineModel> orderItems, OrderModel order, List<KolliModel> listKolli, Context context)
        {
            try
            {
                List<TKolli> kolli = new List<TKolli>();
                foreach (var item in listKolli)
                {
                    // The package code is found by matching the package's PackageType against the
                    // text of the cached package types. When no entry matches, the code is null;
                    // the cache is filled by the registry loaders above.
                    var PkgType = Globals.Instance.ServerGeneralSettings.PackagesGalbemex.Where(x => x.text == item.PackageType).Select(q => q.code).FirstOrDefault();
                    var k = ToKolliItem(item, PkgType);
                    kolli.Add(k);
                }

                DateTime sendingDelivery;
                // The send date of the report is the latest SendingDate among the packages, or the
                // current time when there are none.
                if (listKolli.Count > 0)
                {
                    sendingDelivery = listKolli.Max(x => x.SendingDate);
                }
                else
                {
                    sendingDelivery = DateTime.Now;
                }

                var settings = ServiceHelper.GetActiveLogistikServer();
                var accessKey = settings.AccessKey ?? string.Empty;

                foreach (var item in orderItems)
                {
                    try
                    {
                        var orderSubmodule = new List<OrderSubModule>();
                        // Locally stored sub-rows for this line are looked up by order number,
                        // line number and article number; they carry the batch number, serial
                        // number and best-before values reported below.
                        orderSubmodule = SQLiteController.GetOrderSubModule(item.OrderNo, item.OrderLineNo.ToString(), item.ProductNo);

                        // Sub-rows are reported separately only when there are any and the write
                        // mode is not WriteToKolliRows. In that mode, or without sub-rows, the
                        // line goes out as a single row with empty batch, serial and best-before
                        // values.
                        if (orderSubmodule != null && orderSubmodule.Count() > 0 && Globals.Instance.PicklistSettingsWriteOrderRowMode != Defs.PickListSettingsWritMode.WriteToKolliRows)
                        {

                            OrderHelper.PopulateFromSettings(orderSubmodule);

                            // Sub-rows are reduced to unique combinations before reporting. The
                            // first combination is sent with 1 as the leading argument and each
                            // further one with 0, so three combinations give the calls 1, 0, 0, in
                            // that order.
                            var items = OrderHelper.GetUniqueCombinationsForOrderLine(orderSubmodule);

                            var firtItem = items.FirstOrDefault();
                            // Best-before text is normalised with
                            // OrderSubModule.GetCorrectDateFormat before each row is sent.
                            firtItem.BestBefore = OrderSubModule.GetCorrectDateFormat(firtItem.BestBefore);

                            var firstrowresp = await WS.OrderHelper2.ReportPicklistRow(1, firtItem.ArtNr, Convert.ToDouble(firtItem.PickedItems), Convert.ToInt32(firtItem.Ordernr),
                                Convert.ToInt32(firtItem.OrderLineNr),
                                firtItem.BatchNumber,
                                firtItem.SerialNumber,
                                firtItem.BestBefore);

                            if (firstrowresp.State != (int)ResponseOK.OK)
                                throw new Exception(firstrowresp.ErrorMessage);
                            // The first combination is removed so that the loop below does not
                            // report it a second time.
                            items.Remove(firtItem);

                            foreach (var d in items)
                            {
                                d.BestBefore = OrderSubModule.GetCorrectDateFormat(d.BestBefore);
                                var respob = await WS.OrderHelper2.ReportPicklistRow(0, d.ArtNr, Convert.ToDouble(d.PickedItems), Convert.ToInt32(d.Ordernr), Convert.ToInt32(d.OrderLineNr), d.BatchNumber,
                                    d.SerialNumber,
                                    d.BestBefore);

                                if (respob.State != (int)ResponseOK.OK)
                                    throw new Exception(respob.ErrorMessage);
                            }
                        }
                        else
                        {
                            // A line without sub-rows is sent once with 1, the line's picked
                            // quantity and no batch, serial or best-before value.
                            var task = await WS.OrderHelper2.ReportPicklistRow(1, item.ProductNo, Convert.ToDouble(item.PickedItems), Convert.ToInt32(item.OrderNo), item.OrderLineNo, string.Empty, string.Empty, string.Empty);

                            if (task.State != (int)ResponseOK.OK)
                                throw new Exception(task.ErrorMessage);
                        }


                    }
                    catch (Exception ec)
                    {
                        // Returning here skips the final ReportPicklist and the package deletion
                        // in the outer catch; lines before this one have already been reported.
                        Toast.MakeText(context, "Misslyckades återrapportera rad " + item.OrderLineNo + "\n" + ec.Message, ToastLength.Long).Show();
                        return false;

                    }



                    // Cleared after each line that was reported without error.
                    Globals.Instance.Current_Picklist_OrderLine_Logistik = new OrderLineModel();
                }

                // Final report with the mapped packages, an empty text argument and the send date
                // chosen above.
                var response = await WS.OrderHelper2.ReportPicklist(order.OrderNo, kolli.ToArray(), string.Empty, sendingDelivery);



                if (response.State == (int)ResponseOK.OK)
                    return true;

                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {

                Toast.MakeText(context, "Ett fel uppstod:" + ex.Message, ToastLength.Long).Show();
                // The outer catch shows its toast first and then deletes the packages stored
                // locally for this order.
                SQLiteController.DeleteKolliForOrder(order.OrderNo);

                Log.Error("ErrorReportingOrder", ex?.ToString() + ex.Message); //print custom log

            }
            return false;
        }

        /// <summary>
        /// Parses best-before text by its length alone: 6 characters as yyMMdd, 8 as yyyyMMdd with
        /// a fallback to yy-MM-dd, and 10 as yyyy-MM-dd. Null, blank or any other length gives
        /// null. A 6 or 10 character value that does not fit its format throws FormatException, as
        /// does an 8 character value that fits neither of its formats, so callers must expect an
        /// exception as well as null.
        /// </summary>
        public static DateTime? ConvertBestBefore(string BastBefore)
        {
            if (string.IsNullOrWhiteSpace(BastBefore))
                return null;

            if (BastBefore.Length == 6)
            {
                return (DateTime.ParseExact(BastBefore, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture));
            }

            if (BastBefore.Length == 8)
            {
                try
                {
                    return (DateTime.ParseExact(BastBefore, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));
                }
                catch
                {
                    // yy-MM-dd is also 8 characters long, so a value in that form fails the first
                    // format and is parsed here.
                    return (DateTime.ParseExact(BastBefore, "yy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            if (BastBefore.Length == 10)
            {
                return (DateTime.ParseExact(BastBefore, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            }

            return null;
        }

        /// <summary>
        /// Books a manual delivery out of stock for one article, taking account, profit centre,
        /// project, batch, serial number and best-before from the model. A DateDelivery that
        /// Convert.ToDateTime cannot convert throws before any request is sent. That error and a
        /// non-OK state both end in a long toast, a log entry and false.
        /// </summary>
        public async Task<bool> ReportDeliveryOut(ProductDeliveryModel productToReport, Context context)
        {
            try
            {


                var deliveryDate = Convert.ToDateTime(productToReport.DateDelivery);
                var task = await WS.InOutHelper.ManuellUtleverans(new CreateManualDeliveryOutRequest
                {
                    Account = productToReport.Account,
                    ArticleNo = productToReport.ProdNo,
                    Comment = productToReport.Comment,
                    Date = Convert.ToDateTime(productToReport.DateDelivery),
                    ProfitCentre = productToReport.Resenh,
                    Project = productToReport.Project,
                    Quantity = productToReport.Quantity,
                    BatchNo = productToReport.BatchNr,
                    SerialNo = productToReport.SerialNr,
                    BestBefore = productToReport.BestBefore
                });

                if (task.State == (int)ResponseOK.OK)
                    return true;

                throw new Exception(task.ErrorMessage);
            }
            catch (Exception ex)
            {
                Toast.MakeText(context, ex.Message, ToastLength.Long).Show();
                Log.Error("ReportDeliveryOUTEx", ex.Message);
            }
            return false;
        }


        #region Purchases

        /// <summary>
        /// Package types here always come from FiguratorController.GetUnits, whatever
        /// ErpHelper.IsFiguratorActive says. Each unit's UnitId becomes code, and its Description
        /// fills both descr and text. On any error the message is logged and an empty array is
        /// returned.
        /// </summary>
        public static async Task<TPackageType[]> GetPackageTypes(Context context = null)
        {

            try
            {

                return (await Erp.Figurator.FiguratorController.GetUnits())
                    .Select(q => new TPackageType
                    {
                        code = q.Value.UnitId,
                        descr = q.Value.Description,
                        text = q.Value.Description,
                    })
                    .ToArray();
            }
            catch (Exception e)
            {
                Log.Error("Registry", "Failed to get Dispatchers " + e.Message);
            }

            return [];

        }

        /// <summary>
        /// Reads dispatchers from FiguratorController when ErpHelper.IsFiguratorActive is true, and
        /// from the dispatcher web service otherwise. A non-OK service state and any exception both
        /// give an empty array, so callers never get null.
        /// </summary>
        public static async Task<TDispatcher[]> GetDispatchers(Context context = null)
        {

            try
            {
                if (ErpHelper.IsFiguratorActive == true)
                {
                    var f = await Erp.Figurator.FiguratorController.GetDispatchers();
                    var result = f.Select(q => new TDispatcher
                    {
                        code = q.FreightForwarderID,
                        name = q.Description
                    })
                        .ToArray();

                    return result;
                }
                else
                {
                    var resource = await Logistik.WS.DispatcherHelper.GetDispatchers();
                    if (resource.State == (int)ResponseOK.OK)
                        return resource.Items.Select(q => new TDispatcher { code = q.Code, name = q.Name }).ToArray();
                }

            }
            catch (Exception e)
            {
                Log.Error("Registry", "Failed to get Dispatchers " + e.Message);
            }

            return new TDispatcher[] { };

        }

        /// <summary>
        /// Uses the same source switch for ways of delivery: Figurator delivery methods map
        /// DeliveryMethodId to Code, and service items map Code and Name directly. A non-OK state
        /// or any exception gives an empty array, and only a fixed message is logged, not the
        /// exception.
        /// </summary>
        public static async Task<TWayOfDeliveryItem[]> GetWayOfDelivery(Context context = null)
        {
            try
            {
                if (ErpHelper.IsFiguratorActive == true)
                {
                    var f = await Erp.Figurator.FiguratorController.GetWaysOfDelivery();
                    return f
                        .Select(q => new TWayOfDeliveryItem
                        {
                            Code = q.DeliveryMethodId,
                            Name = q.Name
                        })
                        .ToArray();
                }
                else
                {
                    var resource = await Logistik.WS.WayOfDeliveryHelper.GetWaysOfDeliveries();
                    if (resource.State == (int)ResponseOK.OK)
                        return resource.Items.Select(q => new TWayOfDeliveryItem { Code = q.Code, Name = q.Name }).ToArray();
                }
            }
            catch
            {
                Log.Error("Registry", "Failed to get way of delivery");
            }

            return new TWayOfDeliveryItem[] { };

        }

        /// <summary>
        /// Sends CancelPicklistOrder for the order. The result is true only for an OK state, and
        /// false for any other state or any exception, which is logged.
        /// </summary>
        internal static async Task<bool> ReleaseOrder(string order, Context context)
        {
            try
            {
                var resp = await Logistik.WS.OrderHelper2.CancelPicklistOrder(Convert.ToInt64(order));


                return resp.State == (int)ResponseOK.OK;
            }
            catch (Exception ex)
            {
                Log.Error("ReleaseOrder", ex.Message);
            }
            return false;
        }


        /// <summary>
        /// Downloads articles for offline inventory as InventoryOfflineModel entries, each stamped
        /// with the current time as text. After each page the BackgroundWorker gets a progress
        /// report whose OnReceiveProductsEventArgs holds that page's article count, so the worker
        /// must have WorkerReportsProgress enabled or ReportProgress throws. A null first response
        /// gives an empty list, and any exception is logged and gives null.
        /// </summary>
        public async Task<List<InventoryOfflineModel>> GetAllProductsForOfflineInventory(System.ComponentModel.BackgroundWorker sender, Context context)
        {
            List<InventoryOfflineModel> list = new List<InventoryOfflineModel>();
            List<InventoryOfflineModel> finalList = new List<InventoryOfflineModel>();
            var request = new LogistikService.GetOfflineArticlesRequest { Quantity = 0, StartFromArticle = string.Empty };

            try
            {
                var resp = await _articleService.GetOfflineArticles(request);

                if (resp is not null)
                {
                    if (resp.Items.Count() > 0)
                    {
                        foreach (var item in resp.Items)
                        {
                            list.Add(new InventoryOfflineModel
                            {
                                ProdNo = item.ArticleNo,
                                ProdName = item.Name1,
                                Barcode = item.Barcode,
                                UnitCode = item.UnitCode,
                                SyncDate = DateTime.Now.ToString(),
                                IsStockGoods = true,
                            });

                        }
                    }

                    finalList.AddRange(list);
                    sender.ReportProgress(0, new OnReceiveProductsEventArgs
                    {
                        NrOfarticles = list.Count()
                    });

                    // A further page is requested only while the last page was non-empty and held
                    // exactly request.Quantity items.
                    while (resp.Items.Count() > 0 && resp.Items.Count() == request.Quantity)
                    {
                        // The next page starts from the last article number of the previous page.
                        request.StartFromArticle = resp.Items.Select(x => x.ArticleNo).LastOrDefault();
                        list = new List<InventoryOfflineModel>();

                        resp = await _articleService.GetOfflineArticles(request);
                        if (resp is not null)
                        {
                            if (resp.Items.Count() > 0)
                            {
                                foreach (var item in resp.Items)
                                {
                                    list.Add(new InventoryOfflineModel
                                    {
                                        ProdNo = item.ArticleNo,
                                        ProdName = item.Name1,
                                        Barcode = item.Barcode,
                                        UnitCode = item.UnitCode,
                                        SyncDate = DateTime.Now.ToString()
                                    });

                                }
                            }
                            finalList.AddRange(list);
                            sender.ReportProgress(0, new OnReceiveProductsEventArgs
                            {
                                NrOfarticles = list.Count()
                            });
                        }

                    }
                }

                return finalList;


            }
            catch (Exception ex)
            {

                Log.Error("OfflineInventoryGetProducts", ex.Message);
            }


            return null;
        }

        /// <summary>
        /// Creates purchase bookings from the chosen rows. The head carries the supplier from head,
        /// the current date and empty references and addresses. A negative state with a message
        /// throws; otherwise each returned booking becomes a TCreatedBest with its number as text.
        /// On failure a toast is posted through the Activity that the context must be, and null is
        /// returned.
        /// </summary>
        public async Task<List<TCreatedBest>> CreateNewPurchase_RO(Context context, PurchaseModel head, List<PurchaseLineModel> rows, TCreateBestMode mode)
        {
            TBest bestserver = new TBest();
            var myreturn = new List<TCreatedBest>();
            try
            {
                List<TBestRad> bestrowsearver = new List<TBestRad>();

                var bestHead = new TBestHuvud
                {
                    bestdatum = DateTime.Now,
                    levnr = head.SupplierNr,
                    levnamn = head.SupplierName,
                    bestnr = string.Empty,
                    erref = string.Empty,
                    levdatum = DateTime.Now,
                    kontraktsnr = string.Empty,
                    levorder = string.Empty,
                    varref = string.Empty,
                    leveransadress = new TLogAdress
                    {
                        adress = string.Empty,
                        adress2 = string.Empty,
                        eanlok = string.Empty,
                        land = string.Empty,
                        landskod = string.Empty,
                        namn = string.Empty,
                        ort = string.Empty,
                        postnr = string.Empty
                    },
                    fakturaadress = new TLogAdress
                    {
                        adress = string.Empty,
                        adress2 = string.Empty,
                        eanlok = string.Empty,
                        land = string.Empty,
                        landskod = string.Empty,
                        namn = string.Empty,
                        ort = string.Empty,
                        postnr = string.Empty
                    }
                };
                bestserver.BestHuvud = bestHead;

                // In BySupplier mode every row is booked on head's supplier, in BySupplierPerItem
                // each row is booked on its own MainSupplierNr, and any other mode adds no rows.
                if (mode == TCreateBestMode.BySupplier)
                {
                    foreach (var q in rows)
                    {
                        bestrowsearver.Add(
                          new TBestRad
                          {
                              artnr = q.ProductNo,
                              bestallt = q.QuantityPicked,
                              enhet = string.Empty,
                              annanbenamning = string.Empty,
                              leveransdatum = DateTime.Now,
                              leverantor = head.SupplierNr,
                              streckkod = q.Barcode,
                              levartnr = string.Empty,
                              kortnamn = string.Empty,
                              text = string.Empty,
                              textrad = false

                          });
                    }

                }
                else if (mode == TCreateBestMode.BySupplierPerItem)
                {
                    foreach (var q in rows)
                    {
                        bestrowsearver.Add(
                          new TBestRad
                          {
                              artnr = q.ProductNo,
                              bestallt = q.QuantityPicked,
                              enhet = string.Empty,
                              annanbenamning = string.Empty,
                              leveransdatum = DateTime.Now,
                              leverantor = q.MainSupplierNr,
                              streckkod = q.Barcode,
                              levartnr = string.Empty,
                              kortnamn = string.Empty,
                              text = string.Empty,
                              textrad = false
                          });

                    }
                }

                bestserver.BestRader = bestrowsearver.ToArray();

                // The TBest is translated into the CreateBookingRequest: the mode is sent as an
                // integer, the empty addresses become GenericAddress values, and rows become items
                // of type art because textrad is false for every row built above.
                var request = new CreateBookingRequest
                {
                    CreateMode = (int)mode,
                    SupplierNo = bestserver.BestHuvud.levnr,
                    SupplierOrderNo = bestserver.BestHuvud.levorder,
                    BookingDate = bestserver.BestHuvud.bestdatum,
                    OurReference = bestserver.BestHuvud.varref,
                    YourReference = bestserver.BestHuvud.erref,
                    InvoiceAddress = bestserver.BestHuvud.fakturaadress != null ?
                        new GenericAddress
                        {
                            Name = bestserver.BestHuvud.fakturaadress.namn,
                            Address1 = bestserver.BestHuvud.fakturaadress.adress,
                            Address2 = bestserver.BestHuvud.fakturaadress.adress2,
                            City = bestserver.BestHuvud.fakturaadress.ort,
                            ZipCode = bestserver.BestHuvud.fakturaadress.postnr,
                            Country = bestserver.BestHuvud.fakturaadress.land,
                            CountryCode = bestserver.BestHuvud.fakturaadress.landskod

                        } : new GenericAddress(),
                    DeliveryAddressModified = bestserver.BestHuvud.levadress_andrad,
                    DeliveryAddress = bestserver.BestHuvud.leveransadress != null ?
                    new GenericAddress
                    {
                        Name = bestserver.BestHuvud.leveransadress.namn,
                        Address1 = bestserver.BestHuvud.leveransadress.adress,
                        Address2 = bestserver.BestHuvud.leveransadress.adress2,
                        City = bestserver.BestHuvud.leveransadress.ort,
                        ZipCode = bestserver.BestHuvud.leveransadress.postnr,
                        Country = bestserver.BestHuvud.leveransadress.land,
                        CountryCode = bestserver.BestHuvud.leveransadress.landskod,
                    } : new GenericAddress(),
                    Items = bestserver.BestRader
                            .Select(w => new CreateBookingRequestItem
                            {
                                ArticleNo = w.artnr,
                                RowType = w.textrad ? (int)Defs.TypeOfRow.Text : (int)Defs.TypeOfRow.art,
                                Text = w.text,
                                QuantityOrdered = w.bestallt,
                                UnitCode = w.enhet
                            })
                            .ToArray()
                };

                var resp = await WS.PurchaseHelper2.CreateBooking(request, (int)mode);
                // A negative state without a message does not throw and falls through to mapping
                // the items.
                if (resp.State < 0 && !string.IsNullOrWhiteSpace(resp.ErrorMessage))
                    throw new Exception(resp.ErrorMessage);




                // BookingNo is stored as text in bestnr, and SupplierNo in lev.
                return resp.Items.Select(q => new TCreatedBest() { bestnr = q.BookingNo.ToString(), lev = q.SupplierNo }).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("CreateNewPurchase", ex.Message);
                // The toast is posted through RunOnUiThread; if even that fails, null is returned
                // from here, which is the same result as below.
                try
                {
                    ((Activity)context).RunOnUiThread(() =>
                        Toast.MakeText(context, $"Misslyckades: {ex.Message}", ToastLength.Long).Show());


                }
                catch
                {
                    return null;
                }
            }

            return null;
        }


        /// <summary>
        /// Fetches the bookings matching the request as PurchaseModel entries, none of them
        /// selected, with dates formatted as yyyy-MM-dd. A non-OK state throws and is logged. A
        /// list is returned only when at least one booking came back, otherwise null; a booking
        /// without BookingDate throws on Value, so the whole call then returns null.
        /// </summary>
        public async Task<List<PurchaseModel>> GetPurchaseGalbemexNew_RO(Context context, GetBookingsRequest request)
        {

            List<PurchaseModel> bestallning = new List<PurchaseModel>();
            try
            {
                var task = await Logistik.WS.BookingHelper.GetBookings(request);

                if (task.State != (int)ResponseOK.OK)
                    throw new Exception(task.ErrorMessage);
                if (task.Items.Count() > 0)
                {
                    foreach (var q in task.Items)
                    {
                        bestallning.Add(new PurchaseModel
                        {
                            Bestnr = q.BookingNo.ToString(),
                            SupplierNr = q.SupplierNo,
                            SupplierName = q.SupplierName,
                            Bestdate = q.BookingDate.Value.ToString("yyyy-MM-dd"),
                            IsSelected = false
                        });
                    }

                    return bestallning;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetPurchase", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Loads the rows of each chosen booking in turn. A failure for one booking number, such as
        /// text that is not a number or a non-OK state, is logged and skipped, so the result holds
        /// the rows of the bookings that did load. The booking number is parsed to a double for
        /// PurchaseNo.
        /// </summary>
        public async Task<List<PurchaseLineModel>> GetPurchaseRowsGalbemex_RO(Context context, List<string> bestnr)
        {
            List<PurchaseLineModel> bestrows = new List<PurchaseLineModel>();


            try
            {
                var myreturn = new List<TBestRad>();
                foreach (var b in bestnr)
                {
                    try
                    {
                        var task = await Logistik.WS.BookingHelper.GetSingleBooking(Convert.ToInt64(b));


                        if (task.State != (int)ResponseOK.OK)
                            throw new Exception(task.ErrorMessage);

                        TBest result = ToTBest(task);

                        if (result != null)
                        {
                            // Text rows are not filtered out: every booking row becomes a
                            // PurchaseLineModel, with vantas as ExpectedNo, annanbenamning as
                            // ExtraName and the delivery date as yyyy-MM-dd text.
                            foreach (var q in result.BestRader.ToList())
                            {
                                bestrows.Add(new PurchaseLineModel
                                {
                                    PurchaseNo = Convert.ToDouble(b),
                                    ProductNo = q.artnr,
                                    ProductName = q.text,
                                    Barcode = q.streckkod,
                                    ExpectedNo = q.vantas,
                                    ExtraName = q.annanbenamning,
                                    RowNr = q.radnr,
                                    PurchaseDate = q.leveransdatum.ToString("yyyy-MM-dd"),
                                    Unit = q.enhet

                                });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("GetPurchaseRowsGalbemex", e.Message);
                    }
                }

                return bestrows;
            }
            catch (Exception ex)
            {
                Log.Error("PurchaserowsEx", ex.Message);
            }


            return null;
        }


        /// <summary>
        /// Maps a single-booking response into the TBest shape. Invoice and delivery address must
        /// be present, since their fields are read without checks, and each row keeps IsTextRow as
        /// textrad and QuantityExpected as vantas.
        /// </summary>
        private TBest ToTBest(GetSingleBookingResponse res)
            => new TBest
            {
                BestHuvud = new TBestHuvud
                {
                    bestdatum = res.BookingDate,
                    bestnr = res.BookingNo.ToString(),
                    erref = res.YourReference,
                    kontraktsnr = res.ContractNo,
                    levadress_andrad = res.IsDeliveryAddressChanged,
                    levdatum = res.DeliveryDate,
                    levnamn = res.SupplierName,
                    levnr = res.SupplierNo,
                    levorder = res.SupplierOrderNo,
                    varref = res.OurReference,
                    fakturaadress = new TLogAdress
                    {
                        adress = res.InvoiceAddress.Address1,
                        adress2 = res.InvoiceAddress.Address2,
                        eanlok = res.InvoiceAddress.GS1Loc,
                        land = res.InvoiceAddress.Country,
                        landskod = res.InvoiceAddress.CountryCode,
                        namn = res.InvoiceAddress.Name,
                        ort = res.InvoiceAddress.City,
                        postnr = res.InvoiceAddress.ZipCode

                    },
                    leveransadress = new TLogAdress
                    {
                        adress = res.DeliveryAddress.Address1,
                        adress2 = res.DeliveryAddress.Address2,
                        eanlok = res.DeliveryAddress.GS1Loc,
                        land = res.DeliveryAddress.Country,
                        landskod = res.DeliveryAddress.CountryCode,
                        namn = res.DeliveryAddress.Name,
                        ort = res.DeliveryAddress.City,
                        postnr = res.DeliveryAddress.ZipCode

                    }
                },

                BestRader = res.Items.Select(w => new TBestRad
                {
                    artnr = w.ArticleNo,
                    annanbenamning = w.ArticleName2,
                    bestallt = w.QuantityOrdered,
                    enhet = w.UnitCode,
                    kortnamn = w.Shortname,
                    levartnr = w.SupplierArticleNo,
                    leveransdatum = w.DeliveryDate,
                    leverantor = w.SupplierNo,
                    radnr = w.RowNo,
                    streckkod = w.BarCode,
                    text = w.Text,
                    textrad = w.IsTextRow,
                    vantas = w.QuantityExpected,

                }).ToArray()
            };

        /// <summary>
        /// Reports received goods as an incoming dispatch note. Supplier and delivery note number
        /// come from the first entry of purchmodel, which must not be empty. The result is the
        /// created DocumentNo as a long on OK; a non-OK state with a message throws, and a non-OK
        /// state without one gives 0. Every error is logged and rethrown with a prefix.
        /// </summary>
        public async Task<long> ReportPurchase_RO(PurchaseLineModel[] purchases, PurchaseModel[] purchmodel, Context context)
        {

            try
            {
                var purController = new PurchaseController();
                // Rows with PurchaseNo -1 are ad hoc and rows with 0 or more are guided. A row
                // with any other negative number, such as -2, falls into neither group and is not
                // sent.
                var adhocrows = purchases.Where(x => x.PurchaseNo == -1).ToList();
                var guidedrows = purchases.Where(x => x.PurchaseNo >= 0).ToList();
                var request = new TInkommandeFS();

                request.huvud = new TInkommandeFSHuvud();
                request.huvud.ankomstdatum = System.DateTime.Now;
                request.huvud.levnr = purchmodel.Select(x => x.SupplierNr).FirstOrDefault();
                request.huvud.foljesedeldatum = System.DateTime.Now;
                request.huvud.anm1 = string.Empty;
                request.huvud.anm2 = string.Empty;
                request.huvud.anm3 = string.Empty;
                request.huvud.projekt = string.Empty;
                request.huvud.resenh = string.Empty;
                request.huvud.foljesedelsnr = purchmodel.FirstOrDefault().DeliveryNoteNr;

                List<TInkommandeFSRad> rows = new List<TInkommandeFSRad>();

                // Guided rows keep their original row number in ursprradnr. PurchaseNo 0 is sent
                // as an empty bestnr, while for example 1042 is sent as 1042.
                foreach (var item in guidedrows)
                {
                    rows.Add(new TInkommandeFSRad
                    {
                        artnr = item.ProductNo,
                        text = item.ProductName,
                        bestnr = item.PurchaseNo == 0 ? string.Empty : item.PurchaseNo.ToString(),
                        streckkod = item.Barcode,
                        lev = item.QuantityPicked,
                        rest = item.Rest,
                        projekt = string.Empty,
                        resenh = string.Empty,
                        levartnr = string.Empty,
                        ursprradnr = item.RowNr
                    });
                }

                if (adhocrows.Any())
                {
                    // Ad hoc rows always get an empty bestnr, because each of them has PurchaseNo
                    // -1, and they carry no original row number.
                    foreach (var item in adhocrows)
                    {
                        rows.Add(new TInkommandeFSRad
                        {
                            artnr = item.ProductNo,
                            text = item.ProductName,
                            bestnr = item.PurchaseNo == -1 ? string.Empty : item.PurchaseNo.ToString(),
                            streckkod = item.Barcode,
                            lev = item.QuantityPicked,
                            rest = item.Rest,
                            projekt = string.Empty,
                            resenh = string.Empty,
                            levartnr = string.Empty
                        });
                    }
                }
                request.rader = rows.ToArray();

                var resp = await WS.PurchaseHelper2.CreateDispatchNote(request);
                if (resp.State == (int)ResponseOK.OK)
                    return Convert.ToInt64(resp.DocumentNo);
                if (!string.IsNullOrEmpty(resp.ErrorMessage))
                    throw new Exception(resp.ErrorMessage);

                // A non-OK state without a message is not treated as an error here; 0 tells the
                // caller that no document number came back.
                return 0;

            }
            catch (Exception ex)
            {
                Log.Error("ReportPurchaseEx", ex.Message);
                throw new Exception($"Misslyckades skapa inkommande följesedel: {ex.Message}", ex);
            }
        }
        /// <summary>
        /// Creates an incoming delivery note through CreateDeliveryNoteWCF from the received rows,
        /// with the user id from GetCurrentUsersId and the access key of the stored Logistik server
        /// record. NeedsSQLUpdate is set when any row carries a batch number, a serial number or a
        /// best-before value. Every error is rethrown wrapped with a prefix, so a service message
        /// ends up inside two prefixes.
        /// </summary>
        public async Task<CreateDeliveryNoteResponse> CreateDeliveryNote_From_Purchases(PurchaseLineModel[] purchases, PurchaseModel[] purchmodel)
        {
            try
            {
                bool NeedsSqlUpdate = false;

                List<PurchaseLineModel> rowstoreportwithspecialcharacteristics = purchases.Where(x => !string.IsNullOrEmpty(x.BatchNr) || !string.IsNullOrEmpty(x.SerialNr) || x.BestBefore != null).ToList();

                if (rowstoreportwithspecialcharacteristics != null && rowstoreportwithspecialcharacteristics.Count() > 0)
                    NeedsSqlUpdate = true;

                var settings = SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik);
                // PurchaseNo 0 or below, which covers ad hoc rows at -1, gives a null BookingNo; a
                // positive PurchaseNo such as 1042 is converted to the long 1042.
                var request = new CreateDeliveryNoteRequest
                {
                    AccessKey = settings.AccessKey,
                    UserId = GetCurrentUsersId(),
                    ArrivalDate = System.DateTime.Now,
                    Remark1 = string.Empty,
                    Remark2 = string.Empty,
                    Remark3 = string.Empty,
                    DispatchNoteDate = System.DateTime.Now,
                    DeliveryNumber = purchmodel.FirstOrDefault().DeliveryNoteNr,
                    SupplierNo = purchmodel.FirstOrDefault().SupplierNr,
                    Project = string.Empty,
                    ProfitCentre = string.Empty,
                    NeedsSQLUpdate = NeedsSqlUpdate,
                    Items = purchases
                        .Select(w => new CreateDeliveryNoteRequestItem
                        {
                            ArticleNo = w.ProductNo,
                            BookingNo = w.PurchaseNo <= 0 ? null : (long?)Convert.ToInt64(w.PurchaseNo),
                            QuantityDelivered = w.QuantityPicked,
                            Project = string.Empty,
                            ProfitCentre = string.Empty,
                            QuantityBackOrder = w.Rest,
                            Barcode = w.Barcode,
                            Text = w.ProductName,
                            IsTextRow = w.IsTextRow,
                            OriginalRowNo = w.RowNr,
                            BatchNo = w.BatchNr,
                            SerialNo = w.SerialNr,
                            BestBefore = w.BestBefore,

                        })
                        .ToArray()
                };

                var resp = await WS.PurchaseHelper2.CreateDeliveryNoteWCF(request);
                // The response is returned on OK and also on a non-OK state without a message;
                // only a message makes the method throw.
                if (resp.State == (int)ResponseOK.OK)
                    return resp;
                if (!string.IsNullOrEmpty(resp.ErrorMessage))
                    throw new Exception("Tjänsten svarar med fel: " + resp.ErrorMessage);

                return resp;

            }
            catch (Exception ex)
            {
                throw new Exception($"Misslyckades skapa inkommande följesedel: {ex.Message}", ex);
            }
        }
        #endregion

        /// <summary>
        /// Asks ServiceHelper for the version of the given base url and copies it into the
        /// order-entry Version model, with Revision going to Release. Exceptions are not caught
        /// here.
        /// </summary>
        public async Task<Models.OrderEntry.Version> GetServerVersion(string baseUrl)
        {
            var version = await ServiceHelper.GetServerVersion(baseUrl);

            return new Models.OrderEntry.Version
            {
                Build = version.Build,
                Major = version.Major,
                Minor = version.Minor,
                Release = version.Revision
            };
        }

        #region OrderEntryModule

        //*** Customers ***//

        // Get
        public static async Task<View.Customer> GetCustomer(string custNr)
        {
            try
            {
                // Loads a customer and its contacts in two requests, then stores the result as the
                // current customer in both OrderData and LoadedGalbemexOrderData, so both hold the
                // same object. Any failure is logged and rethrown, and in that case neither shared
                // slot is changed.
                var customerResponse = await OO4Helper.GetCustomer(custNr);

                View.Customer cust = View.Customer.CreateFromGetCustomerRequest(customerResponse);

                var contactResponse = await OO4Helper.GetContactsForCustomer(custNr);

                cust.ContactsModels = ContactsModel.ConvertToContactModel(contactResponse);

                OOApplicationData.Instance.OrderData.CurrentOOCustomer = cust;
                OOApplicationData.Instance.LoadedGalbemexOrderData.CurrentOOCustomer = cust;

                return cust;
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.SearchCustomersByNr", ex.Message);
                throw ex;
            }
        }


        // Create
        public static async Task<CreateCustomerResponse> CreateCustomer(View.Customer customer)
        {
            try
            {
                // The request is built by OrderHelper.CreateCustomerRequestFromObject, replacing
                // the empty instance created first. Errors are logged and rethrown.
                CreateCustomerRequest request = new CreateCustomerRequest();
                request = OrderHelper.CreateCustomerRequestFromObject(customer);
                var resp = await OO4Helper.CreateCustomer(request);
                return resp;
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.CreateCustomer", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Updates a customer from an order head, using kundnr as the customer number. Contact
        /// data, invoice address, delivery address and organisation number are copied over. Errors
        /// are logged and rethrown.
        /// </summary>
        public static async Task<UpdateCustomerResponse> UpdateCustomer(View.OrderHead orderHead)
        {
            try
            {
                return await OO4Helper.UpdateCustomer(new UpdateCustomerRequest
                {
                    Nr = orderHead.kundnr,

                    EmailAddress = orderHead.epost,
                    Telephone = orderHead.telefon1,
                    Telephone2 = orderHead.telefon2,
                    MobileTelephone = orderHead.mobil,
                    Fax = orderHead.fax,

                    Address = orderHead.adress,
                    Address2 = orderHead.adress2,
                    ZipCode = orderHead.postnr,
                    City = orderHead.ort,
                    CountryCode = orderHead.landkod,
                    Country = orderHead.land,

                    DeliveryAddress = orderHead.levadress,
                    DeliveryAddress2 = orderHead.levadress2,
                    DeliveryZipCode = orderHead.levpostnr,
                    DeliveryCity = orderHead.levort,
                    DeliveryCountry = orderHead.levland,
                    DeliveryCountryCode = orderHead.levlandkod,
                    DeliveryName = orderHead.levnamn,

                    OrganisationNo = orderHead.orgNr
                });
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.SearchCustomersByName", ex.Message);
                throw ex;
            }
        }

        //Search
        public async Task<View.Customer[]> SearchCustomersInAsync(string val, SearchCustomerField OO4SearchType)
        {
            try
            {
                List<View.Customer> customers = new List<View.Customer>();
                // The access key comes from OOApplicationData.Instance.OO4Server, and Limit is
                // sent as 1 together with the search field as an integer. Each item becomes a
                // View.Customer; errors are logged and rethrown.
                var request = new SearchCustomerRequest
                {
                    AccessKey = OOApplicationData.Instance.OO4Server.AccessKey,
                    Limit = 1,
                    SearchField = (int)OO4SearchType,
                    SearchValue = val
                };

                var resp = await OO4Helper.SearchCustomer(request);
                var respItems = resp.Items;
                foreach (var item in respItems)
                {
                    View.Customer c = View.Customer.CreateFromSearchCustomerRequest(item);
                    customers.Add(c);
                }

                return customers.ToArray();
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.SearchCustomersByName", ex.Message);
                throw ex;
            }
        }

        //*** Articles ***//

        // Search
        public async Task<View.Article[]> SearchArticlesAsync(string val, SearchArticleFields searchFields)
        {
            try
            {
                // Here the access key is read from the active OO4 server record. Each response
                // item is cast to SearchArticleResponseItem before conversion, so an item of
                // another type throws InvalidCastException, which is logged and rethrown.
                var retriveSettings = ServiceHelper.GetActiveOO4Server();
                var accessKey = retriveSettings.AccessKey;


                var request = new SearchArticleRequestOO
                {
                    AccessKey = accessKey,
                    SearchField = (int)searchFields,

                    SearchValue = val
                };
                var response = await OO4Helper.SearchArticles(request);
                List<View.Article> articles = new List<View.Article>();
                foreach (var item in response.Items)
                {
                    View.Article o = View.Article.CreateFrom((SearchArticleResponseItem)item);
                    articles.Add(o);
                }

                return articles.ToArray();
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.SearcharticlesAsync", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Requests one article with IncludePrice set to 1. A null response returns an empty
        /// View.Article instead of null; errors are logged and rethrown.
        /// </summary>
        public static async Task<View.Article> GetArticle(string artnr)
        {
            View.Article article = new View.Article();
            try
            {
                var resp = await OO4Helper.GetArticle(new GetArticleRequest
                {
                    Nr = artnr,
                    IncludePrice = 1
                });

                if (resp is not null)
                {
                    article = View.Article.CreateFromGetArticleResponse(resp);
                }



                return article;
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.GetarticleSync", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Searches articles and maps them into ProductInfoModel entries. Available and in-stock
        /// quantities are formatted as text with the number of decimals that UnitHelper derives
        /// from the article's unit. Errors are logged and rethrown.
        /// </summary>
        public static async Task<List<ProductInfoModel>> GetarticlesInfo(string val, SearchArticleFields searchFields)
        {

            try
            {
                var request = new SearchArticleRequestOO
                {
                    SearchField = (int)searchFields,
                    SearchValue = val,
                };
                var response = await OO4Helper.SearchArticles(request);
                List<ProductInfoModel> products = new List<ProductInfoModel>();
                foreach (var item in response.Items)
                {
                    products.Add(new ProductInfoModel
                    {
                        ProdName = item.Name,
                        ProdNo = item.Nr,
                        Unit = item.Unit,
                        Barcode = item.Barcode,
                        ExtraDescription = item.ExtraName,
                        Note1 = item.Remark1,
                        Note2 = item.Remark2,
                        StockPlace = item.StockPlace,
                        AvailableInStock = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.Available, UnitHelper.NrOfDecimalsFromArticle(item)),
                        QuantityInStock = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.QuantityInStock, UnitHelper.NrOfDecimalsFromArticle(item))
                    });
                }

                return products;
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.SearcharticlesAsync", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Flattens the article groups into one article list: each article carries its group's
        /// description and code and the current order template from Globals.Instance. The mode is
        /// passed through as ArticleModes. Any failure is logged and gives null.
        /// </summary>
        public static async Task<View.Article[]> GetArticlesAndGroupsFromServer(int mode)
        {

            try
            {
                var resp = await OO4Helper.GetArticlesAndGroups(new GetArticlesAndArticleGroupsRequest { ArticleModes = mode });

                List<View.Article> articles = new List<View.Article>();
                foreach (var item in resp.ArticleGroups)
                {
                    foreach (var article in item.Articles)
                    {
                        var o = new View.Article();
                        o.GroupName = item.Description;
                        o.GroupNr = item.Code;
                        o.Description = article.Description;
                        o.ArtNr = article.ArticleNo;
                        o.Template = (int)Globals.Instance.CurrentOrderTemplate;
                        articles.Add(o);
                    }
                }

                return articles.ToArray();
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.SearcharticlesandGroupes", ex.Message);
            }

            return null;
        }


        /// <summary>
        /// Searches orders by one field and keeps only those whose Delivered value equals
        /// searchOrderData.levererad. When the response has no items or an ERROR state, the service
        /// message is shown as a toast and null is returned; an exception does the same with its
        /// own message. The context must be an OrderEntrySearchOrders activity because of the casts
        /// used for RunOnUiThread.
        /// </summary>
        public async Task<List<SearchOrderModelResponse>> SearchOrder(Context context, string value, SearchOrderFields searchField, SearchOrderData searchOrderData) //Delivered, Cancelled, NotDone
        {
            try
            {

                var request = new SearchOrderRequest
                {
                    UserId = string.Empty,
                    SearchField = (int)searchField,
                    SearchValue = value,
                    SearchData = searchOrderData,


                };

                var resp = await OO4Helper.SearchOrder(request);
                var respObj = resp;


                if (respObj.Items is not null && respObj.State != (int)ResponseOK.ERROR)
                {
                    List<SearchOrderModelResponse> orders = new List<SearchOrderModelResponse>();
                    var listOfOrders = respObj.Items.ToList();
                    var convertedList = OrderHelper.ConvertOrdersResponse(listOfOrders);

                    // ConvertOrdersResponse maps the raw items first, and the delivered filter
                    // then runs on the mapped list.
                    return convertedList.Where(x => x.Delivered == searchOrderData.levererad).ToList();
                }

                ((OrderEntrySearchOrders)context).RunOnUiThread(() =>
                {
                    Toast.MakeText(context, $"Fel: {respObj.ErrorMessage}", ToastLength.Short).Show();
                });
            }
            catch (Exception ex)
            {
                ((OrderEntrySearchOrders)context).RunOnUiThread(() =>
                {
                    Toast.MakeText(context, $"Fel: {ex.Message}", ToastLength.Short).Show();
                });
                Log.Error("ApplicationController.SearchOrder", ex.Message);
            }

            return null;
        }


        /// <summary>
        /// Reads the packages of an order and returns one OrderLine per package row, each tagged
        /// with its package number parsed from KolliNr as Int32. Errors are logged and rethrown.
        /// </summary>
        public static async Task<List<View.Order.OrderLine>> GetKolliForOrder(string ordernr)
        {
            List<View.Order.OrderLine> result = new List<View.Order.OrderLine>();
            try
            {
                var resp = await OO4Helper.GetPackagesForOrder(new GetPackageForOrderRequest { Ordernr = ordernr });

                foreach (var item in resp.Packages)
                {

                    foreach (var row in item.PackageRows)
                    {
                        var o = View.Order.OrderLine.CreateOrderLinesForKolli(row, Convert.ToInt32(item.KolliNr));
                        result.Add(o);
                    }

                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.GetkolliForOrder", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the packages of an order as KolliModel entries. Numeric values become formatted
        /// text, BestBefore becomes yyyy-MM-dd text, and each package's rows become KolliRowModel
        /// entries tagged with the package number. KolliNr must parse as Int32; errors are logged
        /// and rethrown.
        /// </summary>
        public static async Task<List<KolliModel>> GetKolliForOrderGalbemex(string orderno)
        {
            List<KolliModel> kolli = new List<KolliModel>();
            try
            {
                var resp = await OO4Helper.GetPackagesForOrder(new GetPackageForOrderRequest { Ordernr = orderno });

                foreach (var item in resp.Packages)
                {
                    kolli.Add(new KolliModel
                    {
                        Id = Convert.ToInt32(item.KolliNr),
                        NrOfPackages = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.NrOfPackages),
                        BruttoWeight = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.BruttoWeight),
                        BruttoVolume = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.BruttoVolume),
                        NettoWeight = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.NettoWeight),
                        NettoVolume = SVCultureInvaraint.ToString_With_Predefinied_Decimals(item.NettoVolume),
                        BatchNumber = item.BatchNumber,
                        PackageIdentity = item.PackageIdentity_SSCC,
                        BestBefore = item.BestBefore.ToString("yyyy-MM-dd"),
                        flakmeter = item.flakmeter,
                        Height = item.Height,
                        Width = item.Width,
                        Length = item.Length,
                        OrderNo = item.OrderNo,
                        PackageType = item.PackageType,
                        KolliRows = KolliRowModel.CreateKolliRowsFromGalbemexResponse(
                            item.PackageRows.ToList(),
                            Convert.ToInt32(item.KolliNr))
                    });


                }

                return kolli;


            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.GetkolliForOrder", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// True gives TypeOfRow.Text and false gives TypeOfRow.art.
        /// </summary>
        public static Defs.TypeOfRow getRowType(bool textrow)
        {

            if (textrow)
            {
                return Defs.TypeOfRow.Text;
            }
            else
            {
                return Defs.TypeOfRow.art;
            }
        }

        /// <summary>
        /// Checks that the order with this id can be loaded locally and copies its lines into
        /// Globals.Instance.CurrentOrderLines_OOrderEntry. It then sends the order through
        /// SaveOrderToGalbemex, which reads it again from SQLite by the same id. A missing order
        /// throws before anything is sent; all errors are logged and rethrown.
        /// </summary>
        public async Task<CreateOrderResponse> CreateNewOrderGalbemex(int orderId)
        {
            try
            {
                var orderController = new OrderEntryController();
                var o = orderController.Get_Loaded_Order_FromDatabase(orderId);

                if (o == null)
                    throw new Exception("No order was loaded for id" + orderId.ToString());


                var rows = o.OrderLines;
                if (rows != null)
                {
                    Globals.Instance.CurrentOrderLines_OOrderEntry = rows.ToList();
                }


                return await ApplicationController.SaveOrderToGalbemex(orderId);
            }
            catch (Exception ex)
            {
                Log.Error("ApplicationController.CreateNewOrderToGalbemex", ex.Message);
                throw ex;
            }

        }

        /// <summary>
        /// Builds a CreateOrderRequest from the order stored in SQLite and sends it through
        /// OO4Helper.CreateOrder. Head fields, invoice and delivery address, document flags,
        /// project and profit centre are copied, and seller and our reference come from
        /// GetSalesManAndOurReferens. Only lines whose save state is JustSave or DecideForMe become
        /// request rows. The service call sits outside the try, so its errors reach the caller
        /// without being logged here.
        /// </summary>
        public static async Task<CreateOrderResponse> SaveOrderToGalbemex(int orderId)
        {
            CreateOrderRequest request = new OO4Service.CreateOrderRequest();

            var settings = ServiceHelper.GetActiveOO4Server();
            try
            {
                var db = SQLiteController.Get_Loaded_Order(orderId);




                GetSalesManAndOurReferens(db, out var seller, out var ourReference);

                request.AccessKey = settings.AccessKey;
                request.CustomerNr = db.orderHead.kundnr;
                request.DeliveryDate = db.DeliveryDate;
                // Optional text fields are sent as empty strings instead of null: your order
                // number, your reference, our reference, seller and way of delivery.
                request.YourOrderNr = string.IsNullOrEmpty(db.orderHead.ertordernr) ? string.Empty : db.orderHead.ertordernr;
                request.YourReferens = string.IsNullOrEmpty(db.orderHead.erref) ? string.Empty : db.orderHead.erref;
                request.OurReferens = string.IsNullOrEmpty(ourReference) ? string.Empty : ourReference;
                request.Seller = string.IsNullOrEmpty(seller) ? string.Empty : seller;
                request.DeliveryWay = string.IsNullOrEmpty(db.orderHead.levsatt) ? string.Empty : db.orderHead.levsatt;
                request.Delivered = db.orderHead.levererad;
                request.Cancelled = db.orderHead.makulerad;
                request.Not_Done = db.orderHead.ej_klar;
                request.DeliveryNote = db.orderHead.foljesedel;
                request.Picklist = db.orderHead.plocklista;
                request.OrderAck = db.orderHead.ordererkannande;
                request.ExtraDocument = db.orderHead.extradokument;

                request.Address = db.orderHead.adress;
                request.Address2 = db.orderHead.adress2;
                request.City = db.orderHead.ort;
                request.ZipCode = db.orderHead.postnr;
                request.CountryCode = db.orderHead.landkod;
                request.Country = db.orderHead.land;

                request.DeliveryName = db.orderHead.levnamn;
                request.DeliveryAddress = db.orderHead.levadress;
                request.DeliveryAddress2 = db.orderHead.levadress2;
                request.DeliveryZipCode = db.orderHead.levpostnr;
                request.DeliveryCity = db.orderHead.levort;
                request.DeliveryCountryCode = db.orderHead.levlandkod;
                request.DeliveryCountry = db.orderHead.levland;

                request.Project = db.orderHead.projekt;
                request.ProfitCentre = db.orderHead.resultatenhet;

                List<CreateOrderRequestRows> theOrderRows = new List<CreateOrderRequestRows>();
                foreach (var item in db.OrderLines)
                {
                    if (item.LineSaveState == Defs.LineSaveStates.JustSave || item.LineSaveState == Defs.LineSaveStates.DecideForMe)
                    {
                        var article = new CreateOrderRequestRowPriceData();

                        // Currency sends the amount as DiscountCurrency and Percent sends it as
                        // DiscountPercent, both with no price; NewPrice sends the line price as
                        // Price, and None sends no price. A 10 percent line therefore sends
                        // DiscountPercent 10 and Price null. Any other discount type leaves the
                        // price data as constructed.
                        switch (item.DiscountType)
                        {
                            case OrderHelper.DiscountModel.DiscountType.Currency:
                                article.DiscountCurrency = item.Discount;
                                article.Price = null;
                                break;
                            case OrderHelper.DiscountModel.DiscountType.Percent:
                                article.DiscountPercent = item.Discount;
                                article.Price = null;
                                break;
                            case OrderHelper.DiscountModel.DiscountType.NewPrice:
                                article.Price = item.Price;
                                break;
                            case OrderHelper.DiscountModel.DiscountType.None:
                                article.Price = null;
                                break;
                        }

                        // Delivered quantity stays null unless the OO4 settings are loaded and
                        // FORCE_DELIVERED_QTY equals SetAsDelivered; then it equals the ordered
                        // quantity, so 5 ordered is sent as 5 delivered.
                        decimal? qtyDelivered = null;
                        if (OOApplicationData.Instance.SettingsOO4 != null)
                        {
                            if (OOApplicationData.Instance.SettingsOO4.FORCE_DELIVERED_QTY is not null)
                            {
                                if (OOApplicationData.Instance.SettingsOO4.FORCE_DELIVERED_QTY == (int)Defs.ForceOrderDeliveryMode.SetAsDelivered)
                                    qtyDelivered = item.QuantityOrdered;
                            }

                        }

                        // Article rows send article number, quantities, price data and extra
                        // texts, and text rows send only the description; lines of any other row
                        // type are left out.
                        if (item.RowType == Defs.TypeOfRow.art)
                        {
                            CreateOrderRequestRows article1 = new CreateOrderRequestRows
                            {
                                ArticleNr = item.ArtNr,
                                QtyOrdered = item.QuantityOrdered,
                                QtyDelivered = qtyDelivered,
                                Price = article,
                                ExtraTexts = item.TextRow
                            };
                            theOrderRows.Add(article1);
                        }
                        else if (item.RowType == Defs.TypeOfRow.Text)
                        {
                            CreateOrderRequestRows text = new CreateOrderRequestRows
                            {
                                Text = item.Description
                            };
                            theOrderRows.Add(text);
                        }


                    }



                }

                request.Rows = theOrderRows;
            }
            catch (Exception ex)
            {
                // An error while building the request is logged and passed on, so no request is
                // sent.
                Log.Error("GetOrderById", ex.Message);
                throw;
            }

            var resp = await OO4Helper.CreateOrder(request);

            return resp;
        }

        /// <summary>
        /// Picks the seller and our reference for a saved order, and the order's own values win. If
        /// saljare_kod is empty and the user has a Salesman_User, that value is used only when
        /// USERS_MAP_TO_SALESMAN is true. The default USERS_MAP_TO_SALESMAN_DEF is used only when
        /// the user has no salesman at all. So with an empty order seller, user salesman S1 and the
        /// mapping off, the seller stays empty. SettingsOO4 must be loaded whenever a fallback is
        /// reached.
        /// </summary>
        private static void GetSalesManAndOurReferens(LogOrd o, out string seller, out string ourReference)
        {
            seller = o.orderHead.saljare_kod;
            if (string.IsNullOrEmpty(seller) && !string.IsNullOrEmpty(CurrentUser.Salesman_User))
            {
                if (OOApplicationData.Instance.SettingsOO4.USERS_MAP_TO_SALESMAN != null)
                {
                    if (OOApplicationData.Instance.SettingsOO4.USERS_MAP_TO_SALESMAN == true)
                        seller = CurrentUser.Salesman_User;
                }
            }

            else if (string.IsNullOrEmpty(seller) && !string.IsNullOrEmpty(OOApplicationData.Instance.SettingsOO4.USERS_MAP_TO_SALESMAN_DEF))
            {
                seller = OOApplicationData.Instance.SettingsOO4.USERS_MAP_TO_SALESMAN_DEF;
            }

            // Our reference follows the same rules with varref, Ourreference_User and the
            // reference settings. With an empty varref, user reference R1 and
            // USERS_MAP_TO_OUR_REFERENCE null or false, the reference stays empty, because the
            // default is used only when the user has no Ourreference_User.
            ourReference = o.orderHead.varref;
            if (string.IsNullOrEmpty(ourReference) && !string.IsNullOrEmpty(CurrentUser.Ourreference_User))
            {
                if (OOApplicationData.Instance.SettingsOO4.USERS_MAP_TO_OUR_REFERENCE != null)
                {
                    if (OOApplicationData.Instance.SettingsOO4.USERS_MAP_TO_OUR_REFERENCE == true)
                    {
                        ourReference = CurrentUser.Ourreference_User;
                        return;
                    }

                }

            }
            else if (string.IsNullOrEmpty(ourReference) && !string.IsNullOrEmpty(OOApplicationData.Instance.SettingsOO4.USERS_MAP_TO_OUR_REFERENCE_DEF))
            {
                ourReference = OOApplicationData.Instance.SettingsOO4.USERS_MAP_TO_OUR_REFERENCE_DEF;
                return;
            }


        }


        /// <summary>
        /// Adds packages to an order built in order entry. The pick list is fetched first, and a
        /// non-OK state throws to the caller, since nothing here is caught. The packages are then
        /// reported with the current time, and the result is true only for an OK state.
        /// </summary>
        public static async Task<bool> SaveKolliToNewOrder_OrderEntry_Via_Logistik_RO(List<View.Order.OrderLine> listOfKolli, Context context, string ordernr)
        {
            var settings = ServiceHelper.GetActiveLogistikServer();
            var accessKey = settings.AccessKey ?? string.Empty;

            var task = await Logistik.WS.OrderHelper2.GetSinglePicklist(Convert.ToInt64(ordernr));
            if (task.State != (int)ResponseOK.OK)
                throw new Exception(task.ErrorMessage);

            var orderSave = ToROOrder(task);
            var orderRows = orderSave.Orderrader.ToList();

            foreach (var item in listOfKolli)
            {
                // Each package line gets the row number of the first order row with the same
                // article number, so two order rows with one article both map to the first. A line
                // without a match keeps its GalbemexRowNumber.
                var orderrow = orderRows.Where(x => x.artnr == item.ArtNr).FirstOrDefault();
                if (orderrow != null)
                    item.GalbemexRowNumber = orderrow.befintligtradnr;
            }

            TKolli[] kolli = OrderHelper.CreateKolliFromOrderLines(listOfKolli);
            var response = await Logistik.WS.OrderHelper2.ReportPicklist(ordernr, kolli, string.Empty, DateTime.Now);

            return response.State == (int)ResponseOK.OK;
        }

        /// <summary>
        /// KolliRowModel variant of the method above, with the same first-match rule on article
        /// numbers. Exceptions are not caught here.
        /// </summary>
        public static async Task<bool> SaveKolliToNewOrder_KolliRows_via_logistik_RO(List<KolliRowModel> listofKolli, Context context, string ordernr)
        {

            var task = await Logistik.WS.OrderHelper2.GetSinglePicklist(Convert.ToInt64(ordernr));
            var orderRows = ToROOrder(task).Orderrader.ToList();
            foreach (var item in listofKolli)
            {
                var orderrow = orderRows.Where(x => x.artnr == item.Articlenr).FirstOrDefault();
                if (orderrow != null)
                    item.GalbemexRowNumber = orderrow.befintligtradnr;
            }




            TKolli[] kolli = OrderHelper.ConvertKolliToKolliRequest(listofKolli);
            var response = await WS.OrderHelper2.ReportPicklist(ordernr, kolli, string.Empty, DateTime.Now);

            return response.State == (int)ResponseOK.OK;

        }

        /// <summary>
        /// Maps a pick-list response into the TLogOrder shape used by GetOrder and the package
        /// methods. Missing dates become a fixed fallback date, missing numbers become 0, and
        /// RowType is cast to TArtikelRadTyp. InvoiceAddress, DeliveryAddress, Header, Footer and
        /// Items must be present. OrderNo goes through Convert.ToInt32, so a number above
        /// Int32.MaxValue throws OverflowException.
        /// </summary>
        private static TLogOrder ToROOrder(GetSinglePicklistResponse res)
        {

            return new TLogOrder
            {
                Orderhuvud = new TLogOrderhuvud
                {

                    adress = res.InvoiceAddress.Address1,
                    adress2 = res.InvoiceAddress.Address2,
                    ort = res.InvoiceAddress.City,
                    postnr = res.InvoiceAddress.ZipCode,
                    rating = res.Rating,
                    speditor = res.Dispatcher,
                    epost = res.Email,

                    erref = res.YourReference,
                    ertordernr = res.YourOrderNo,
                    fax = res.FaxNo,
                    kundnr = res.CustomerNo,
                    land = res.InvoiceAddress.Country,
                    levadress = res.DeliveryAddress.Address1,
                    levadress2 = res.DeliveryAddress.Address2,
                    levdatum = res.DeliveryDate.GetValueOrDefault(new DateTime(1899, 1, 1)),
                    levland = res.DeliveryAddress.Country,
                    levnamn = res.DeliveryAddress.Name,
                    levort = res.DeliveryAddress.City,
                    levpostnr = res.DeliveryAddress.ZipCode,
                    levsatt = res.WayOfDeliveryCode,
                    namn = res.CustomerName,
                    ordernr = Convert.ToInt32(res.OrderNo),
                    ordertotal = res.Total
                },

                Header = res.Header.ToArray(),


                Footer = res.Footer.ToArray(),

                Orderrader = res.Items.Select(w => new TLogOrderrad
                {
                    anm1 = w.Remark1,
                    anm2 = w.Remark2,
                    antal = w.Quantity,
                    artnr = w.ArticleNo,
                    befintligtradnr = w.RowNo,
                    egetpris = w.OwnPrice,
                    enhet = w.UnitCode,
                    kopplad_rad = w.ConnectedRowNo,
                    lagerplats = w.StockPlace,
                    levdag = w.DeliveryDate.GetValueOrDefault(new DateTime(1899, 1, 1)),
                    paketartikel = (TArtikelRadTyp)w.RowType,
                    pris = w.PriceEach.GetValueOrDefault(0d),
                    qtydelivered = w.QuantityDelivered.GetValueOrDefault(0),
                    qtyordered = w.QuantityOrdered.GetValueOrDefault(0),
                    rabatt = w.Discount.GetValueOrDefault(0d),
                    streckkod = w.Barcode,
                    text = w.Text,
                    textlines = w.ConnectedTextLines,
                    textrad = w.IsTextRow,
                    vikt = w.ArticleWeight.GetValueOrDefault(0),
                    volym = w.ArticleVolume.GetValueOrDefault(0)

                }).ToArray()
            };
        }


        #endregion

        /// <summary>
        /// Uploads the favourites of the current order template from SQLite, each with article
        /// number, description and sort id. The result is the server's FileSavedSuccesfully flag;
        /// errors are logged and give false.
        /// </summary>
        public static async Task<bool> SaveFavoritesToServer()
        {

            try
            {
                var localList = SQLiteController.GetTemplatearticles((int)Globals.Instance.CurrentOrderTemplate).ToList();
                var retriveSettings = ServiceHelper.GetActiveOO4Server();
                var accessKey = retriveSettings.AccessKey;

                var request = new SaveFavoritesRequest
                {
                    AccessKey = accessKey,
                    favoritesTemplate = (int)Globals.Instance.CurrentOrderTemplate,
                };
                List<FavoritesItem> items = new List<FavoritesItem>();
                // With an empty local list nothing is sent and false is returned, so an empty
                // template cannot be uploaded this way.
                if (localList != null && localList.Count > 0)
                {
                    foreach (var item in localList)
                    {
                        items.Add(new FavoritesItem
                        {
                            ArtNr = item.artNr,
                            ArtName = item.Description,
                            SortId = item.SortId
                        });
                    }

                    request.FavoritesItems = items.ToList();
                    var response = await OO4Helper.SaveFavorites(request);

                    return response.FileSavedSuccesfully;
                }
            }
            catch (Exception ex)
            {
                Log.Error(nameof(ApplicationController.SaveFavoritesToServer), ex.Message);
            }



            return false;
        }

        /// <summary>
        /// Fetches the favourites of one template; any error is logged and gives null.
        /// </summary>
        public static async Task<GetFavoritesResponse> GetFavoritesFromServer(int favoriteTemplate)
        {

            try
            {
                return await OO4Helper.GetFavorites(new GetFavoritesRequest { favoritesTemplate = favoriteTemplate });

            }
            catch (Exception ex)
            {
                Log.Error(nameof(ApplicationController.GetFavoritesFromServer), ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Appends the server favourites to the caller's list, which is changed in place, then
        /// rewrites the local favourites of resp.templateNr from that combined list. Articles
        /// already in the list before the call are written as well. When the server returns no
        /// favourites, nothing is deleted or written. resp must not be null.
        /// </summary>
        public static void SaveNewFavoritesFromServerDeleteOldOnes(List<View.Article> myarticles, GetFavoritesResponse resp)
        {
            if (resp.FavoriteItems != null && resp.FavoriteItems.Count() > 0)
            {

                foreach (var item in resp.FavoriteItems)
                {
                    myarticles.Add(new View.Article()
                    {
                        ArtNr = item.ArtNr,
                        Description = item.ArtName,
                        SortId = item.SortId
                    });
                }

                // The local favourites of the template are deleted before the combined list is
                // written back, so entries missing from the list are gone afterwards.
                SQLiteController.DeleteAllFavoritesByTemplateId(resp.templateNr);
                var oc = new OrderEntryController();
                foreach (var item in myarticles)
                {

                    oc.AddorUpdateFavoriteToSqlite(item);
                }
            }

        }


        #region ORDERS

        /// <summary>
        /// Builds the update request from the SQLite order with this id, using the OrderHelper
        /// builders for head and rows. Any error is logged and gives null.
        /// </summary>
        public static OO4Service.CreateOrderRequest GetOrderToUpdate(int orderId)
        {
            OO4Service.CreateOrderRequest request = new OO4Service.CreateOrderRequest();


            try
            {
                var db = SQLiteController.Get_Loaded_Order(orderId);




                request = OrderHelper.CreateOrderHeadForRequest(db.orderHead);
                request.Rows = OrderHelper.CreateOrderRowsForSendingRequest(db.OrderLines).ToList();
                return request;
            }
            catch (Exception ex)
            {
                Log.Error(nameof(ApplicationController.GetOrderToUpdate), ex.Message);
            }


            return null;
        }

        /// <summary>
        /// Sends the rebuilt order to OO4Helper.UpdateOrder and returns its response, or null when
        /// the response is null. Errors are logged and rethrown.
        /// </summary>
        public static async Task<CreateOrderResponse> UpdateOrder(int orderId)
        {
            try
            {
                var modl = GetOrderToUpdate(orderId);

                var resp = await OO4Helper.UpdateOrder(modl);

                if (resp is not null)
                    return resp;
                return null;

            }
            catch (Exception ex)
            {
                Log.Error(nameof(ApplicationController.UpdateOrder), ex.Message);
                throw ex;
            }


        }


        /// <summary>
        /// Prints the order acknowledgement on the printer named in the model, with the e-mail
        /// fields turned off and empty. Returns the PrintSuccess flag, or false after logging any
        /// error.
        /// </summary>
        public static async Task<bool> PrintOrderAck(PrintingModel model)
        {
            try
            {
                var request = new PrintOrderAckRequest
                {
                    AccessKey = model.AccessKey,
                    DocumentNo = model.DocumentNo,
                    UserId = GetCurrentUsersId(),
                    PrintDocument = model.OrderAckPrintDocument,
                    PrinterName = model.OrderAckPrinterName,
                    SendEmail = false,
                    MailTo = string.Empty,
                    Bcc = string.Empty
                };
                return (await OO4Helper.PrintOrderAck(request)).PrintSuccess;
            }
            catch (Exception e)
            {
                Log.Error(nameof(PrintOrderAck), e.Message);
            }

            return false;
        }

        /// <summary>
        /// E-mail variant: sends to the model's order acknowledgement MailTo and Bcc with printing
        /// off and no printer, and returns EmailSuccess, or false after logging any error.
        /// </summary>
        public static async Task<bool> EmailOrderAck(PrintingModel model)
        {
            try
            {
                var request = new PrintOrderAckRequest
                {
                    AccessKey = model.AccessKey,
                    UserId = GetCurrentUsersId(),
                    SendEmail = true,
                    MailTo = model.OrderAckMailTo,
                    Bcc = model.OrderAckBcc,
                    DocumentNo = model.DocumentNo,
                    PrintDocument = false,
                    PrinterName = string.Empty

                };
                return (await OO4Helper.PrintOrderAck(request)).EmailSuccess;
            }
            catch (Exception e)
            {
                Log.Error(nameof(EmailOrderAck), e.Message);
            }

            return false;
        }

        /// <summary>
        /// Delivery-note counterpart of PrintOrderAck, using the model's delivery-note print
        /// document flag and printer name.
        /// </summary>
        public static async Task<bool> PrintDeliveryNote(PrintingModel model)
        {
            try
            {
                var request = new PrintDeliveryNoteRequest
                {
                    AccessKey = model.AccessKey,
                    DocumentNo = model.DocumentNo,
                    UserId = GetCurrentUsersId(),
                    PrintDocument = model.DeliveryNotePrintDocument,
                    PrinterName = model.DeliveryNotePrinterName,
                    SendEmail = false,
                    MailTo = string.Empty,
                    Bcc = string.Empty
                };
                return (await OO4Helper.PrintDeliveryNote(request)).PrintSuccess;
            }
            catch (Exception e)
            {
                Log.Error(nameof(PrintDeliveryNote), e.Message);
            }

            return false;
        }

        /// <summary>
        /// E-mail variant for the delivery note, using the model's delivery-note MailTo and Bcc and
        /// returning EmailSuccess.
        /// </summary>
        public static async Task<bool> EmailDeliveryNote(PrintingModel model)
        {
            try
            {
                var request = new PrintDeliveryNoteRequest
                {
                    AccessKey = model.AccessKey,
                    UserId = GetCurrentUsersId(),
                    SendEmail = true,
                    MailTo = model.DeliveryNoteMailTo,
                    Bcc = model.DeliveryNoteBcc,
                    DocumentNo = model.DocumentNo,
                    PrintDocument = false,
                    PrinterName = string.Empty
                };
                return (await OO4Helper.PrintDeliveryNote(request)).EmailSuccess;
            }
            catch (Exception e)
            {
                Log.Error(nameof(EmailDeliveryNote), e.Message);
            }

            return false;
        }

        /// <summary>
        /// Pick-list counterpart of the print methods, using the model's pick-list print document
        /// flag and printer name.
        /// </summary>
        public static async Task<bool> PrintPickList(PrintingModel model)
        {
            try
            {
                var request = new PrintPicklistRequest
                {
                    AccessKey = model.AccessKey,
                    DocumentNo = model.DocumentNo,
                    UserId = GetCurrentUsersId(),
                    PrintDocument = model.PickListPrintDocument,
                    PrinterName = model.PickListPrinterName,
                    SendEmail = false,
                    MailTo = string.Empty,
                    Bcc = string.Empty
                };
                return (await OO4Helper.PrintPickList(request)).PrintSuccess;
            }
            catch (Exception e)
            {
                Log.Error(nameof(PrintPickList), e.Message);
            }

            return false;
        }

        /// <summary>
        /// E-mail variant for the pick list; returns EmailSuccess, or false after logging any
        /// error.
        /// </summary>
        public static async Task<bool> EmailPickList(PrintingModel model)
        {
            try
            {
                var request = new PrintPicklistRequest
                {
                    AccessKey = model.AccessKey,
                    UserId = GetCurrentUsersId(),
                    SendEmail = true,
                    MailTo = model.PickListMailTo,
                    Bcc = model.PickListBcc,
                    DocumentNo = model.DocumentNo,
                    PrintDocument = false,
                    PrinterName = string.Empty

                };
                return (await OO4Helper.PrintPickList(request)).EmailSuccess;
            }
            catch (Exception e)
            {
                Log.Error("ShareFavoritesToServer", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Builds a ReportPicklist request from the lines, the order and the packages with
        /// OrderHelper, sets IsMaster, which defaults to true, and sends it. Any error is rethrown
        /// as a new exception whose message names the order number, without the original attached
        /// as inner exception.
        /// </summary>
        public async Task<LogistikService.ReportPicklistResponse> ReportPicklist(List<OrderLineModel> orderItems, OrderModel order, List<KolliModel> listKolli, Context context, bool isMaster = true)
        {
            try
            {
                var request = OrderHelper.ReportPicklistCreateFrom(orderItems, order, listKolli);
                request.IsMaster = isMaster;

                return await OrderHelper2.ReportPicklist(request);
            }
            catch (Exception ex)
            {
                throw new Exception($"Misslyckades att återrapportera order:{order.OrderNo},fel:{ex.Message}");
            }

        }

        /// <summary>
        /// Loads the OO4 settings for an access key into OOApplicationData.Instance.SettingsOO4. A
        /// null response is stored as an empty SettingsModel, and on error an empty model is stored
        /// before the exception is rethrown, so after this call SettingsOO4 is never null.
        /// GetSalesManAndOurReferens and SaveOrderToGalbemex read these settings.
        /// </summary>
        public static async Task<SettingsModel> UpdateSettingsOO4(string accessKey)
        {

            try
            {
                var resp = await OO4Helper.GetSettingsOO4(accessKey);

                if (resp == null)
                {
                    resp = new SettingsModel();
                }

                OOApplicationData.Instance.SettingsOO4 = resp;

                return resp;
            }
            catch (Exception)
            {
                OOApplicationData.Instance.SettingsOO4 = new SettingsModel();
                throw;
            }


        }

        /// <summary>
        /// Reads register 11 and returns it as RegisterWayOfDelivery entries. An ERROR state,
        /// missing items or any exception gives null.
        /// </summary>
        public static async Task<List<OOApplicationData.RegisterWayOfDelivery>> PopulateOORegisters()
        {
            try
            {
                var resp = await OO4Helper.GetRegisterAsync(new OO4Service.GetRegisterRequest { Register = 11 });

                if (resp.State != (int)ResponseOK.ERROR && resp.Items != null)
                {
                    List<OOApplicationData.RegisterWayOfDelivery> lst = new List<OOApplicationData.RegisterWayOfDelivery>();
                    // The list starts with one blank entry, and each later entry's DisplayText
                    // joins code and name, so code A1 and name Truck show as A1 | Truck.
                    lst.Add(new OOApplicationData.RegisterWayOfDelivery { Name = string.Empty, Code = string.Empty, DisplayText = string.Empty });
                    foreach (var item in resp.Items)
                    {
                        lst.Add(new OOApplicationData.RegisterWayOfDelivery
                        {
                            Name = item.Name,
                            Code = item.Code,
                            DisplayText = item.Code + " | " + item.Name

                        });

                    }
                    return lst;
                }
            }
            catch (Exception ex)
            {

                Log.Error(nameof(PopulateOORegisters), ex.Message);
            }

            return null;

        }

        /// <summary>
        /// Loads sellers with the active OO4 server's access key. A list is returned only when the
        /// state is not ERROR and at least one seller came back; otherwise, and on any exception,
        /// which is swallowed, the result is null.
        /// </summary>
        public static async Task<List<SellerModel>> GetSellers()
        {
            List<SellerModel> sellers = new List<SellerModel>();
            try
            {
                var request = new GetSellersRequest();
                request.AccessKey = ServiceHelper.GetActiveOO4Server().AccessKey;
                var resp = await OO4Helper.GetSellersList(request);

                if (resp.State != (int)ResponseOK.ERROR && resp.Sellers != null && resp.Sellers.Count > 0)
                {
                    foreach (var item in resp.Sellers)
                    {
                        sellers.Add(new SellerModel
                        {
                            Name = item.Name,
                            Code = item.Code,
                            IsReference = item.IsReference,
                            IsSeller = item.IsSeller,
                        });


                    }
                    return sellers;
                }
            }
            catch (Exception)
            {
            }

            return null;

        }

        /// <summary>
        /// Performs the same register read as PopulateOORegisters, but stores the list, with its
        /// leading blank entry, in OOApplicationData.Instance.OOWayOfDelivery instead of returning
        /// it. The result is 0 in every case, and on failure the stored list is left as it was.
        /// </summary>
        public static async Task<int> PopulateRegisters()
        {

            try
            {
                var resp = await OO4Helper.GetRegisterAsync(new OO4Service.GetRegisterRequest { Register = 11 });

                if (resp.State != (int)ResponseOK.ERROR && resp.Items != null)
                {
                    List<OOApplicationData.RegisterWayOfDelivery> lst = new List<OOApplicationData.RegisterWayOfDelivery>();
                    lst.Add(new OOApplicationData.RegisterWayOfDelivery { Name = string.Empty, Code = string.Empty, DisplayText = string.Empty });
                    foreach (var item in resp.Items)
                    {
                        lst.Add(new OOApplicationData.RegisterWayOfDelivery
                        {
                            Name = item.Name,
                            Code = item.Code,
                            DisplayText = item.Code + " | " + item.Name

                        });

                    }
                    OOApplicationData.Instance.OOWayOfDelivery = lst;
                }
            }
            catch (Exception ex)
            {

                Log.Error("OO4.Settings", ex.Message);
            }

            return 0;

        }

        /// <summary>
        /// Loads units with name, code and number of decimals and stores them in
        /// OOApplicationData.Instance.UnitTabel when the state is not ERROR. Errors are logged; the
        /// returned array is then empty or holds the units read before the error, and the stored
        /// table keeps its old value.
        /// </summary>
        public static async Task<OOApplicationData.UnitRegister[]> PopulateUnitRegister()
        {
            List<OOApplicationData.UnitRegister> units = new List<OOApplicationData.UnitRegister>();
            try
            {
                try
                {
                    var resp = await OO4Helper.GetUnitsAsync(new OO4Service.GetUnitRequest());

                    if (resp.State != (int)ResponseOK.ERROR && resp != null)
                    {
                        foreach (var item in resp.UnitTable)
                        {
                            units.Add(new OOApplicationData.UnitRegister
                            {
                                Name = item.Name,
                                Code = item.Code,
                                NrOfDecimals = item.NrOfDecimals
                            });
                        }
                        OOApplicationData.Instance.UnitTabel = units;
                    }
                }
                catch (Exception ex)
                {

                    Log.Error("UnitRegister", ex.Message);
                }
            }
            catch (Exception ex)
            {

                Log.Error("UnitRegister", ex.Message);
            }


            return units.ToArray();
        }

        #endregion



        /// <summary>
        /// Logs in through the auth service with this device's id. A state below OK returns a user
        /// that holds only that state. Otherwise name, e-mail, salesman, our reference, id, print
        /// template and shipment printer are filled, and the user is marked as current. Errors are
        /// logged and rethrown with only their message.
        /// </summary>
        public static async Task<UserData> LogIn(string accesskey, string username, string password)
        {
            try
            {


                AuthorizeRequest req = new AuthorizeRequest
                {
                    Username = username,
                    Password = password,
                    HandheldId = Login.DeviceID
                };

                var authSvr = SQLiteController.GetActiveServer(ServerStaticPrefix.AuthService);
                AuthorizeResponse resp = null;

                // CurrentUser is replaced before the request, so a failed or thrown attempt leaves
                // no earlier user in memory and GetCurrentUsersId then falls back to SQLite.
                CurrentUser = new UserData();

                resp = await WS.AuthHelper.Login(req);

                // Any state below OK counts as a refused login, and the caller reads the reason
                // from LogInState.
                if (resp.State < (int)ResponseOK.OK)
                {
                    CurrentUser.LogInState = resp.State;
                    return CurrentUser;
                }


                CurrentUser.Username = username;
                CurrentUser.Email = resp.Email;
                CurrentUser.Salesman_User = resp.Salesman;
                CurrentUser.Ourreference_User = resp.Ourref;
                CurrentUser.LogInState = resp.State;
                CurrentUser.UserId = resp.Id;
                CurrentUser.PrintServiceStandardTemplate = resp.PrintServiceStandardTemplate;
                CurrentUser.ShipmentStandardPrinter = resp.ShipmentStandardPrinter;
                CurrentUser.IsCurrentUser = true;

                return CurrentUser;



            }

            catch (Exception ex)
            {

                Log.Error("Login to server", ex.Message);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Explicit interface implementation: it is reached only through an IDisposable reference,
        /// such as a using statement, and runs Dispose(true).
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Override point for subclasses; the base implementation has an empty body.
        /// </summary>
        protected virtual void Dispose(bool nested)
        {
        }

        #region Sound/barcode

        /// <summary>
        /// Speaks text through Android accessibility by sending an Announcement event carrying the
        /// text to the accessibility manager.
        /// </summary>
        public static void Announce(string text)
        {
            var manager = Application.Context
                .GetSystemService(Context.AccessibilityService)
                as AccessibilityManager;

            var e = AccessibilityEvent.Obtain();

            // Nothing is sent when the manager or the event is missing, or when accessibility and
            // touch exploration are both off. && binds tighter than ||, so either service being on
            // is enough to send.
            if (manager is null || e is null || manager.IsEnabled == false && manager.IsTouchExplorationEnabled == false)
            {
                return;
            }
            e.EventType = EventTypes.Announcement;
            e.Text?.Add(new Java.Lang.String(text));
            manager.SendAccessibilityEvent(e);
        }

        #endregion

        public enum SearchCustomerFieldType
        {
            NameStartsWith = 0,
            NrExact = 1,
            NrStartsWith = 2,
        }
    }
}

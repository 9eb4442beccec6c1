/*
 * Runs the app's goods-receipt, supplier-search and purchase-creation screens end to end through a
 * scripted Phone against a local Server. Each test checks the outcome twice: on the screen text
 * the phone returns, and on the server's own data. Call posts JSON to the server's Logistik
 * endpoints, and Stock and Row read article stock and booking rows back through it. That lets a
 * test capture a value before acting and compare it afterwards. Each test creates and disposes its
 * own Server, except the quantity-and-rest test, which calls the controller directly with no
 * server.
 */
using System.Text;
using Dpab.Figurator.Libs.Sdk.Features.Application.Context;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Interfaces;
using Logistik.Controllers;
using Logistik.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logistik.Tests
{
    /// <summary>Goods receipt against purchase orders (Purchase → PurchaseDetails → PurchaseProduct),
    /// supplier search, new purchase orders and dispatch notes (SearchSupliers → PurchaseCreateNew), on Galbemex and Figurator.</summary>
    public class PurchaseTests
    {
        /// <summary>
        /// Posts the JSON to the named method under the server's Logistik/ path and parses the
        /// reply as an object. It blocks on .Result, so a failed request surfaces here as an
        /// exception. A reply that is not a JSON object makes Parse throw.
        /// </summary>
        static JObject Call(Server server, string method, string json)
        {
            using var http = new HttpClient();
            var body = new StringContent(json, Encoding.UTF8, "application/json");
            return JObject.Parse(http.PostAsync(server.Url + "Logistik/" + method, body).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Stock is the QuantityInStock of the first item SearchArticle returns; tests read it
        /// before and after a receipt and compare, e.g. the starting stock plus 201 received. An
        /// empty Items list makes the [0] indexer throw rather than give zero.
        /// </summary>
        static double Stock(Server server, string articleNo) =>
            (double)Call(server, "SearchArticle", "{\"SearchField\":3,\"SearchValue\":\"" + articleNo + "\"}")["Items"][0]["QuantityInStock"];

        /// <summary>
        /// Fetches the whole booking and picks the row by its RowNo, not by its position; First
        /// throws when the booking has no such row.
        /// </summary>
        static JToken Row(Server server, long bookingNo, int rowNo) =>
            Call(server, "GetSingleBooking", "{\"BookingNo\":" + bookingNo + "}")["Items"].First(r => (int)r["RowNo"] == rowNo);

        /// <summary>
        /// Every test on the default back end starts from a phone configured against the given
        /// server and then logged in.
        /// </summary>
        static Phone LoggedIn(Server server)
        {
            var phone = new Phone("FOXCONN");
            phone.Configure(server);
            phone.LogIn("maria", "Inlev!77");
            return phone;
        }

        /// <summary>Searches order 7101, chooses it and opens its lines.</summary>
        static string Open7101(Phone phone) =>
            phone.Do("start Purchase", "type purchaseSearchTxt 7101", "click purchaseSearchBtn", "item purchaseList 0", "click purchaseShowBtn");

        [Fact]
        public void ReceiveOneLineInFullByScanAndOneInPartWithRest_StockAndOrderChange()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            double screws = Stock(server, "10010"), sealant = Stock(server, "40300");

            var screen = Open7101(phone);
            Assert.Contains("[0] \"7101 10010 Träskruv 4,0x40 förzinkad 0/200\"", screen);
            Assert.Contains("[1] \"7101 40300 Fogmassa akryl vit 300 ml 0/48\"", screen);
            // After two scans of the same EAN the quantity field is expected to read 1; the typed
            // 201 then replaces it, one more than the 200 ordered.
            Assert.Contains("purchQty EditText \"1\"", phone.Do("scan 7312345001011", "scan 7312345001011"));
            // List item 1 is the sealant line: 20 of 48 received, with the rest typed by hand as
            // 28 (48 - 20), which becomes what stays open on the order.
            phone.Do("type purchQty 201", "click purchbtn", "item purchaseLinesList 1", "type purchQty 20", "type purRestQuant 28");
            screen = phone.Do("click purchbtn");
            // Over-delivery is accepted, not refused: 201 against 200 marks the line klar.
            Assert.Contains("10010 Träskruv 4,0x40 förzinkad 201/200 (klar)", screen);
            Assert.Contains("40300 Fogmassa akryl vit 300 ml 20/48", screen);
            Assert.Contains("toast: Följesedel skapad: 90001", phone.Do("type purchaseDeliveryNoteTxt FS-1", "click purchaseReportBtn"));

            Assert.Equal(screws + 201, Stock(server, "10010"));
            Assert.Equal(sealant + 20, Stock(server, "40300"));
            Assert.Equal(201, (double)Row(server, 7101, 1)["QuantityDelivered"]);
            // The ordered quantity stays at 200; only the delivered quantity records the extra
            // unit.
            Assert.Equal(200, (double)Row(server, 7101, 1)["QuantityOrdered"]);
            Assert.Equal(20, (double)Row(server, 7101, 2)["QuantityDelivered"]);
            // Reopening shows only what is still open: the complete screw line is gone, and the
            // sealant line now expects its 28 remaining, counted from 0 again.
            screen = Open7101(phone);
            Assert.DoesNotContain("10010", screen);
            Assert.Contains("[0] \"7101 40300 Fogmassa akryl vit 300 ml 0/28\"", screen);
        }

        [Fact]
        public void ArticleNotOnTheOrder_IsReceivedAsAnAdHocLine()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            double bits = Stock(server, "20110");

            Open7101(phone);
            var screen = phone.Do("scan 7312345001059");
            // An EAN for an article that is not on the order fills the article number and leaves
            // the order number empty.
            Assert.Contains("purArtNrInput TextView \"20110\"", screen);
            Assert.Contains("purOrdnrInput TextView \"\"", screen);
            // The ad-hoc line is appended after the order's two lines, at index 2, with "-" as its
            // order and 0 expected, so any received quantity already counts as klar.
            Assert.Contains("[2] \"- 20110 Bitssats 32 delar 3/0 (klar)\"", phone.Do("type purchQty 3", "click purchbtn"));
            phone.Do("click purchaseReportBtn");

            Assert.Equal(bits + 3, Stock(server, "20110"));
            // The ad-hoc receipt leaves the order's own row 1 untouched.
            Assert.Equal(0, (double)Row(server, 7101, 1)["QuantityDelivered"]);
        }

        [Fact]
        public void ReceiveALineOnFigurator_StockRisesAndTheRemainderFalls()
        {
            using var server = new Server();
            var phone = new Phone("FOXCONN");
            phone.Configure(server, figurator: true);
            phone.LogIn("lager", "lager1");
            // Edits the saved server row, picks the first warehouse and saves both screens. Saving
            // the server settings restarts the app to the login screen, which is why the user logs
            // in a second time.
            phone.Do("start GalbemexServerSettings", "click openLogistikaddressesBtn", "longclick SavedServersAddresses 0", "dialog positive",
                "select WarehouseSpinner 0", "click SaveButton", "click btnSaveServerSettings");
            phone.LogIn("lager", "lager1");
            // Stock on this back end is kept per location, so the baseline is read for the same
            // article and location that the receipt will use.
            var before = FiguratorSdk.Stock(server, "20015", "A-01-01");

            var open = new[] { "start Purchase", "type purchaseSearchTxt L100", "click purchaseSearchBtn", "item purchaseList 0", "click purchaseShowBtn" };
            Assert.Contains("[0] \"PO-1001 20015 Träskruv 4,0x40 (200 st) 0/50\"", phone.Do(open));
            Assert.Contains("expectedTxt TextView \"50.00\"", phone.Do("item purchaseLinesList 0"));
            // The location is typed into the autocomplete field rather than scanned, and 20 of the
            // expected 50 is saved to the line before reporting.
            var screen = phone.Do("type availableProductLocationsAC A-01-01", "type selectedQuantityTxt 20", "click saveBtn");
            Assert.Contains("[0] \"PO-1001 20015 Träskruv 4,0x40 (200 st) 20/50\"", screen);
            Assert.Contains("toast: Inleveransen är bokförd", phone.Do("click purchaseReportBtn"));

            Assert.Equal(before + 20, FiguratorSdk.Stock(server, "20015", "A-01-01"));
            // The reopened order expects the remaining 30 (50 - 20), with nothing received yet.
            Assert.Contains("[0] \"PO-1001 20015 Träskruv 4,0x40 (200 st) 0/30\"", phone.Do(open));
        }

        [Fact]
        public void QuantityAndRestRules()
        {
            var original = new List<PurchaseLineModel>
            {
                new PurchaseLineModel { PurchaseNo = 7101, RowNr = 1, ExpectedNo = 200 },
                new PurchaseLineModel { PurchaseNo = 7101, RowNr = 2, ExpectedNo = 48 },
                new PurchaseLineModel { PurchaseNo = 7100, RowNr = 1, ExpectedNo = 5 },
            };
            var lines = new List<PurchaseLineModel>
            {
                new PurchaseLineModel { PurchaseNo = 7101, RowNr = 2, QuantityAlreadyPicked = 20 },
                new PurchaseLineModel { PurchaseNo = 7101, RowNr = 1, QuantityAlreadyPicked = 50, Rest = 0, RestSetByUser = true },
                new PurchaseLineModel { PurchaseNo = 7100, RowNr = 1 },
                new PurchaseLineModel { PurchaseNo = -1, ProductNo = "20110", QuantityAlreadyPicked = 3 },
            };

            // ExpectedNo is copied from the original line with the same PurchaseNo and RowNr, so
            // the ad-hoc line (PurchaseNo -1, no match) gets 0. The result is ordered by
            // PurchaseNo with -1 first, and by row within 7101, even though row 2 came first in
            // the input.
            var result = new PurchaseController().ApplyLogicalStuffForQuantityAndRest(PurchaseController.PurchaseSort.PurchaseNo, original, lines);

            Assert.Equal(new[] { -1d, 7100, 7101, 7101 }, result.Select(x => x.PurchaseNo));
            Assert.Equal(new[] { 0d, 5, 200, 48 }, result.Select(x => x.ExpectedNo));
            // Rest: none on the ad-hoc line, none before a pick, the typed 0 kept, 48 - 20 computed.
            Assert.Equal(new[] { 0d, 0, 0, 28 }, result.Select(x => x.Rest));
        }

        [Fact]
        public void SearchSuppliersByName_ListsTheMatchesAndOpensTheChosenOne()
        {
            using var server = new Server();
            var phone = LoggedIn(server);

            // Spinner index 1 searches by name, and the IME action key runs the search on the
            // typed "AB".
            var screen = phone.Do("start SearchSupliers CreateType=NewPurchase", "select spinnerSearchSuppliersView 1", "type searchSuppliersView AB", "key ime");
            Assert.Contains("[0] \"Wermlands Skruvfabrik AB - 2001\"", screen);
            Assert.Contains("[2] \"Elkraft Distribution AB - 2003\"", screen);
            // Choosing entry 1 opens PurchaseCreateNew with that supplier already filled in, as
            // name and number.
            screen = phone.Do("item listViewSearchSuppliers 1");
            Assert.Contains("PurchaseCreateNew", screen);
            Assert.Contains("purchaseCreateSupplierTxt TextView \"Verktygsgrossen Norden AB - 2002\"", screen);
        }

        [Fact]
        public void SearchSuppliersByNameOnFigurator_ListsTheMatchesAndOpensASingleHit()
        {
            using var server = new Server();
            var phone = new Phone("FOXCONN");
            phone.Configure(server, figurator: true);
            phone.LogIn("lager", "lager1");

            var screen = phone.Do("start SearchSupliers CreateType=NewPurchase", "select spinnerSearchSuppliersView 1", "type searchSuppliersView AB", "key ime");
            Assert.Contains("[0] \"Skogsbolaget Norr AB - L100\"", screen);
            Assert.Contains("[1] \"Beslag & Skruv Sverige AB - L200\"", screen);
            // A name search with a single match skips the list and opens the creation screen
            // directly.
            screen = phone.Do("type searchSuppliersView skogs", "key ime");
            Assert.Contains("purchaseCreateSupplierTxt TextView \"Skogsbolaget Norr AB - L100\"", screen);
            Assert.Contains("toast: Fann ingen leverantör L999", FindSupplier(phone, "NewPurchase", "L999"));
        }

        /// <summary>
        /// Searches by supplier number (spinner index 0). CreateType decides whether the creation
        /// screen makes a NewPurchase or a DispatchNote. Callers rely on a single hit opening that
        /// screen directly.
        /// </summary>
        static string FindSupplier(Phone phone, string createType, string supplierNo) =>
            phone.Do("start SearchSupliers CreateType=" + createType, "select spinnerSearchSuppliersView 0", "type searchSuppliersView " + supplierNo, "key ime");

        [Fact]
        public void CreateATwoLinePurchaseOrder_GoodsReceiptFindsIt()
        {
            using var server = new Server();
            var phone = LoggedIn(server);

            Assert.Contains("Verktygsgrossen Norden AB - 2002", FindSupplier(phone, "NewPurchase", "2002"));
            // The first line is found by typing the article number and pressing the IME key, then
            // given 5 units.
            phone.Do("click purchaseCreateAddBtn", "type orderEntrySearchResultLayout 20110", "key ime", "type quantityTxt 5", "click saveQuantityBtn");
            // The second line is found by scanning its EAN instead, and is listed at index 1 with
            // quantity 2.
            var screen = phone.Do("click purchaseCreateAddBtn", "scan 7312345001042", "type quantityTxt 2", "click saveQuantityBtn");
            Assert.Contains("[1] \"20100 Skruvdragare 18V inkl 2 batterier 2\"", screen);
            Assert.Contains("toast: Beställning skapad: 7104", phone.Do("click purchaseCreateSendBtn"));

            // The server agrees with the screen: supplier 2002, and rows 1 and 2 carry the ordered
            // quantities in the order the lines were added.
            Assert.Equal("2002", (string)Call(server, "GetSingleBooking", "{\"BookingNo\":7104}")["SupplierNo"]);
            Assert.Equal(5, (double)Row(server, 7104, 1)["QuantityOrdered"]);
            Assert.Equal(2, (double)Row(server, 7104, 2)["QuantityOrdered"]);
            screen = phone.Do("start Purchase", "type purchaseSearchTxt 7104", "click purchaseSearchBtn", "item purchaseList 0", "click purchaseShowBtn");
            Assert.Contains("7104 20110 Bitssats 32 delar 0/5", screen);
            Assert.Contains("7104 20100 Skruvdragare 18V inkl 2 batterier 0/2", screen);
        }

        [Fact]
        public async Task CreateAPurchaseOrderOnFigurator_ThenReceiveItInFull()
        {
            using var server = new Server();
            var phone = new Phone("FOXCONN");
            phone.ConfigureFigurator(server, "lager", "lager1", warehouse: 1);
            var before = FiguratorSdk.Stock(server, "10010", "U-01");

            FindSupplier(phone, "NewPurchase", "L100");
            // The same article is added twice, at two locations, with 12 and 3 units.
            foreach (var (location, quantity) in new[] { ("U-01", 12), ("U-02", 3) })
                phone.Do("click purchaseCreateAddBtn", "type orderEntrySearchResultLayout 10010", "key ime",
                    "type availableProductLocationsAC " + location, "type selectedQuantityTxt " + quantity, "click saveBtn");
            phone.Do("item purchaseCreateLinesList 1", "dialog positive");
            Assert.Contains("toast: Beställning skapad: PO-1002", phone.Do("click purchaseCreateSendBtn"));

            // The supplier search lists that supplier's orders; the new order is at index 1, and
            // choosing it marks it [x].
            var screen = phone.Do("start Purchase", "type purchaseSearchTxt L100", "click purchaseSearchBtn", "item purchaseList 1");
            Assert.Contains("[1] \"[x] PO-1002 L100 Skogsbolaget Norr AB", screen);
            screen = phone.Do("click purchaseShowBtn");
            Assert.Contains("[0] \"PO-1002 10010 Regel 45x95 furu 0/12\"", screen);
            Assert.DoesNotContain("[1]", screen);
            // Scanning the article fills the location with U-01, the location the order line was
            // created at.
            Assert.Contains("availableProductLocationsAC AutoCompleteTextView \"U-01\"", phone.Do("scan 7350012340011"));
            Assert.Contains("toast: Inleveransen är bokförd", phone.Do("type selectedQuantityTxt 12", "click saveBtn", "click purchaseReportBtn"));

            // One stock row at the location, with the received quantity added to it.
            FiguratorSdk.SignIn(server);
            // Signs in to the SDK before resolving the product provider, whose product carries the
            // per-location stock rows.
            var stock = (await CustomContext.Resolve<IProductProvider>().GetProductAsync("10010")).ProductStock;
            Assert.Equal(before + 12, stock.Single(s => s.LocationId == "U-01").Available);
            // A fully received order no longer appears in the search.
            Assert.DoesNotContain("PO-1002", phone.Do("start Purchase", "type purchaseSearchTxt L100", "click purchaseSearchBtn"));
        }

        [Fact]
        public void RegisterADispatchNote_StockRises()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            double sealant = Stock(server, "40300");

            // With CreateType DispatchNote the creation screen shows a delivery-note field.
            Assert.Contains("purchaseCreateDeliveryNoteTxt", FindSupplier(phone, "DispatchNote", "2001"));
            phone.Do("type purchaseCreateDeliveryNoteTxt FS-77", "click purchaseCreateAddBtn", "scan 7312345001097", "type quantityTxt 12", "click saveQuantityBtn");
            Assert.Contains("toast: Följesedel skapad: 90001", phone.Do("click purchaseCreateSendBtn"));

            // Stock rises by the 12 on the note with no purchase order and no goods-receipt step.
            Assert.Equal(sealant + 12, Stock(server, "40300"));
        }

        [Fact]
        public void SendingWithoutLines_IsRefused()
        {
            using var server = new Server();
            var phone = LoggedIn(server);

            FindSupplier(phone, "DispatchNote", "2001");
            var screen = phone.Do("click purchaseCreateSendBtn");
            // The server refuses an empty dispatch note and its error text is shown inside the
            // toast. The app stays on the creation screen so the user can add lines.
            Assert.Contains("toast: Misslyckades skapa inkommande följesedel: Tjänsten svarar med fel: Följesedeln har inga rader", screen);
            Assert.Contains("PurchaseCreateNew", screen);
            FindSupplier(phone, "NewPurchase", "2003");
            screen = phone.Do("click purchaseCreateSendBtn");
            // An empty purchase order is refused with a different message and also keeps the
            // creation screen.
            Assert.Contains("toast: Misslyckades: Beställningen har inga rader", screen);
            Assert.Contains("PurchaseCreateNew", screen);
            // GetBookings still returns three items, so neither refused send created a booking.
            Assert.Equal(3, ((JArray)Call(server, "GetBookings", "{}")["Items"]).Count);
        }
    }
}

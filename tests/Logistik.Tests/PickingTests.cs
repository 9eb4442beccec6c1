/*
 * Drives the picking screens of a simulated phone against a test server that serves both the order
 * service and the Figurator API. The tests then check picked and delivered quantities, packages,
 * stock levels and print jobs. OpenOrder logs in, finds the order's position in the order list and
 * opens its pick list, and Line finds a pick-list row by article number. Call, DeliveryOrder,
 * InStock and Delivered read the order-service side. Figurator fetches a token on every call, and
 * BookIn uses it to add stock through a committed adjustment journal. Each test owns its server,
 * so every stock figure is counted from the same seed data.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logistik.Tests
{
    /// <summary>Order picking (jobs 7 and 8): order list, pick list, kolli, report, sorting.</summary>
    public class PickingTests
    {
        /// <summary>A logged-in phone with a Honeywell (FOXCONN) scanner, on the pick list of an order.</summary>
        static Phone OpenOrder(Server server, string orderNo)
        {
            // The device name passed here sets the phone's scanner, which the scan commands depend
            // on.
            var phone = new Phone("FOXCONN");
            phone.Configure(server);
            phone.LogIn("erik", "Plock2026");
            var list = phone.Do("start Logistik.OrderList");
            // Only the rendered rows start with "[" once trimmed, so an index in this filtered
            // list is the recycler position that "item" expects.
            var rows = list.Split('\n').Where(l => l.TrimStart().StartsWith("[")).ToList();
            var index = rows.FindIndex(l => l.Contains($"lblOrderno=\"{orderNo}\""));
            // Passing the whole list as the message shows the screen when the order is not found.
            Assert.True(index >= 0, list);
            phone.Do($"item orderListRecyclerView {index}");
            return phone;
        }

        /// <summary>The server's answer to a Galbemex call, as the app would get it.</summary>
        static JObject Call(Server server, string method, object request)
        {
            using var http = new HttpClient();
            var body = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            // Unlike OrderEntryTests.Post, method carries its own service path after server.Url.
            // The status code is not checked here either.
            return JObject.Parse(http.PostAsync(server.Url + method, body).Result.Content.ReadAsStringAsync().Result);
        }

        static double InStock(Server server, string articleNo) =>
            (double)Call(server, "Logistik/SearchArticle", new { SearchField = 3, SearchValue = articleNo })["Items"][0]["QuantityInStock"];

        static JObject DeliveryOrder(Server server, long orderNo) => Call(server, "Logistik/GetDeliveryOrder", new { OrderNo = orderNo });

        static double Delivered(JObject order, int rowNo) =>
            (double)order["Items"].First(i => (int)i["RowNo"] == rowNo)["QuantityDelivered"];

        static string Line(string screen, string articleNo) =>
            screen.Split('\n').First(l => l.TrimStart().StartsWith("[") && l.Contains($" {articleNo} "));

        /// <summary>A call to the Figurator stand-in as user lager (a GET without a body): test set-up and checks.</summary>
        static JToken Figurator(Server server, string path, object body = null)
        {
            using var http = new HttpClient();
            StringContent Json(object o) => new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(o), Encoding.UTF8, "application/json");
            // A fresh token is fetched on every call, so the helper needs no shared state between
            // calls.
            var token = JObject.Parse(http.PostAsync(server.Url + "api/authenticate", Json(new { UserName = "lager", Password = "lager1" })).Result.Content.ReadAsStringAsync().Result)["Token"];
            http.DefaultRequestHeaders.Add("AuthorizationToken", (string)token);
            // A null body sends a GET; any body, even an empty object, sends a POST.
            var response = body == null ? http.GetAsync(server.Url + "api/" + path).Result : http.PostAsync(server.Url + "api/" + path, Json(body)).Result;
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Books the quantity in at the location of HUVUDLAGER (an adjustment journal, committed).</summary>
        static void BookIn(Server server, string productId, string locationId, int quantity)
        {
            // The journal id from the reply names the journal that the commit acts on.
            var journal = Figurator(server, "journals/adjustment", new { Lines = new[] { new { ProductId = productId, WarehouseId = "HUVUDLAGER", LocationId = locationId, Quantity = quantity } } });
            // new { } is passed rather than null so that the commit goes out as a POST.
            Figurator(server, $"journals/adjustment/{journal["JournalId"]}/commit", new { });
        }

        [Fact]
        public void PickTwoLineOrderWithOneLineByScan_ReportLeavesListAndTakesStock()
        {
            using var server = new Server();
            var phone = OpenOrder(server, "50234");
            // The first line is picked by hand, all 10 of it.
            phone.Do("item orderLinesListView 0", "type pickQuantityTxt 10");
            var screen = phone.Do("click pickLineBtn");
            Assert.Contains("10/10 L", Line(screen, "40310"));

            // Scanning the EAN of 40300 opens that line with 1 proposed as the quantity.
            screen = phone.Do("scan 7312345001097 EAN13");
            Assert.Contains("pickArtNoTxt TextView \"40300\"", screen);
            Assert.Contains("pickQuantityTxt EditText \"1\"", screen);
            // After a second scan the proposed quantity is typed over with the full 24.
            screen = phone.Do("scan 7312345001097 EAN13", "type pickQuantityTxt 24", "click pickLineBtn");
            Assert.Contains("24/24 ST", Line(screen, "40300"));

            // Confirming the report sends the picks, and the order leaves the order list.
            screen = phone.Do("click reportOrderBtn", "dialog positive");
            Assert.Contains("Plocket är rapporterat", screen);
            Assert.Contains("Logistik.OrderList", screen);
            Assert.DoesNotContain("\"50234\"", screen);

            var order = DeliveryOrder(server, 50234);
            Assert.Equal(0, (int)order["State"]);
            Assert.Equal(10, Delivered(order, 1));
            Assert.Equal(24, Delivered(order, 2));
            // Stock drops by the reported picks; 12 left of 40300 means 36 were there before the
            // 24 were taken.
            Assert.Equal(80, InStock(server, "40310"));
            Assert.Equal(12, InStock(server, "40300"));
        }

        [Fact]
        public void PartialPick_ReportsWhatWasPickedAndLeavesTheRest()
        {
            using var server = new Server();
            var phone = OpenOrder(server, "50233");
            var screen = phone.Do("item orderLinesListView 0");
            // 15 left to pick: 20 ordered less 5 delivered before.
            Assert.Contains("0 / 15 FRP", screen);
            // Spinner index 2 is SCH in the register order given below; the change is confirmed on
            // screen before the report.
            screen = phone.Do("type pickQuantityTxt 6", "click pickLineBtn", "menu menu_change_way_of_delivery", "select orderCodeSpinner 2", "dialog positive");
            Assert.Contains("Orderstatus uppdaterad", screen);
            phone.Do("click reportOrderBtn", "dialog positive");

            // The way of delivery is changed on the pick list (register order: DHL, PN, SCH, EGEN, HAM).
            var order = DeliveryOrder(server, 50233);
            Assert.Equal("SCH", (string)order["WayOfDelivery"]);
            // Row 1 delivers the 6 picked now; row 2 was never picked and stays at 0.
            Assert.Equal(6, Delivered(order, 1));
            Assert.Equal(0, Delivered(order, 2));
            Assert.Equal(69, InStock(server, "10011"));
            // The rest (20 ordered - 5 before - 6 now) stays reserved on the order.
            Assert.Equal(60, (double)Call(server, "Logistik/SearchArticle", new { SearchField = 3, SearchValue = "10011" })["Items"][0]["QuantityAvailable"]);
            Assert.Equal(60, InStock(server, "10020"));
        }

        [Fact]
        public void SortSettings_OrderThePickListLines()
        {
            using var server = new Server();
            var phone = OpenOrder(server, "50231");
            // Sorting by stock place, descending, puts 40300 first and 10010 last.
            phone.Do("menu menu_sort_settings", "check sortByStockPlace", "check sortDescending");
            var screen = phone.Do("click saveSortSettingsBtn");
            var lines = screen.Split('\n').Where(l => l.TrimStart().StartsWith("[")).ToList();
            Assert.Contains("40300", lines[0]);
            Assert.Contains("20100", lines[1]);
            Assert.Contains("10010", lines[2]);

            // Picked lines last: the picked line moves to the end.
            phone.Do("menu menu_sort_settings", "check sortByPickedProductNo", "check sortAscending", "click saveSortSettingsBtn");
            // Ascending by product number puts 10010 at index 0; once it has its 10 it moves
            // behind the two unpicked rows.
            screen = phone.Do("item orderLinesListView 0", "type pickQuantityTxt 10", "click pickLineBtn");
            lines = screen.Split('\n').Where(l => l.TrimStart().StartsWith("[")).ToList();
            Assert.Contains("20100", lines[0]);
            Assert.Contains("40300", lines[1]);
            Assert.Contains("10010", lines[2]);

            // Descending turns the unpicked lines around; the picked line stays last.
            screen = phone.Do("menu menu_sort_settings", "check sortDescending", "click saveSortSettingsBtn");
            lines = screen.Split('\n').Where(l => l.TrimStart().StartsWith("[")).ToList();
            Assert.Contains("40300", lines[0]);
            Assert.Contains("20100", lines[1]);
            Assert.Contains("10010", lines[2]);
        }

        [Fact]
        public void QuantityAboveWhatIsLeftToPick_IsRejected()
        {
            using var server = new Server();
            var phone = OpenOrder(server, "50231");
            // Row 2 is 40300 with 12 left, so 13 is refused and the row stays at 0/12.
            var screen = phone.Do("item orderLinesListView 2", "type pickQuantityTxt 13", "click pickLineBtn");
            Assert.Contains("Antalet får inte vara större än resterande antal: 12", screen);
            Assert.Contains("0/12 ST", Line(screen, "40300"));

            // 10 is accepted; then 3 is more than the 2 now left and is refused.
            screen = phone.Do("type pickQuantityTxt 10", "click pickLineBtn", "item orderLinesListView 2", "type pickQuantityTxt 3", "click pickLineBtn");
            Assert.Contains("resterande antal: 2", screen);
            // A quantity of 0 is not refused but changes nothing, so the row stays at 10/12.
            screen = phone.Do("type pickQuantityTxt 0", "click pickLineBtn");
            Assert.Contains("10/12 ST", Line(screen, "40300"));
        }

        [Fact]
        public void KolliMode_SsccMakesOneKolliPerCode_AutomaticPacksEverythingInOne()
        {
            using var server = new Server();
            var phone = OpenOrder(server, "50234");
            // The SSCC typed on the first line makes its own kolli, named by that code, holding
            // the 4 picked.
            phone.Do("item orderLinesListView 0", "type pickQuantityTxt 4", "type pickSSCCTxt 373123450000000011", "click pickLineBtn");
            // The second line, picked without an SSCC, goes into a new kolli; the button confirms
            // there are 2.
            var screen = phone.Do("item orderLinesListView 1", "type pickQuantityTxt 24", "click pickLineBtn", "click newKolliBtn");
            Assert.Contains("Kolli: 2", screen);
            phone.Do("click reportOrderBtn", "dialog positive");
            var packages = (JArray)Call(server, "OO4Svc/GetPackagesForOrder", new { Ordernr = "50234" })["Packages"];
            Assert.Equal(2, packages.Count);
            // The packages come back in kolli order: the SSCC kolli first, then the one holding
            // only 40300.
            Assert.Equal("373123450000000011", (string)packages[0]["PackageIdentity_SSCC"]);
            Assert.Equal(4, (double)packages[0]["PackageRows"].Single()["Quantity"]);
            Assert.Equal("40300", (string)packages[1]["PackageRows"].Single()["ArticleNr"]);

            // Writing kolli rows with automatic creation turns off the per-SSCC kolli, and 50231
            // is then opened by its position in the list.
            phone.Do("start Logistik.Activities.Settings.PicklistSettings", "check writeToKolliRows", "check createKolliRadioAutomaticaly", "click chooseControlItem", "back");
            var list = phone.Do("start Logistik.OrderList");
            var rows = list.Split('\n').Where(l => l.TrimStart().StartsWith("[")).ToList();
            phone.Do($"item orderListRecyclerView {rows.FindIndex(l => l.Contains("\"50231\""))}");
            screen = phone.Do("item orderLinesListView 0", "type pickQuantityTxt 10", "type pickSSCCTxt 373123450000000028", "click pickLineBtn",
                "item orderLinesListView 1", "type pickQuantityTxt 2", "click pickLineBtn");
            // In automatic mode no kolli is counted while picking, even though an SSCC was typed.
            Assert.Contains("Kolli: 0", screen);
            phone.Do("click reportOrderBtn", "dialog positive");
            packages = (JArray)Call(server, "OO4Svc/GetPackagesForOrder", new { Ordernr = "50231" })["Packages"];
            var package = packages.Single();
            // The automatic package holds both picked articles and carries an empty SSCC instead
            // of the typed one.
            Assert.Equal("", (string)package["PackageIdentity_SSCC"]);
            Assert.Equal(new[] { "10010", "20100" }, package["PackageRows"].Select(r => (string)r["ArticleNr"]));
            Assert.Equal(10, Delivered(DeliveryOrder(server, 50231), 1));
        }
        [Fact]
        public void FiguratorOrder_PickedAndPosted_LeavesListAndTakesStock()
        {
            using var server = new Server();
            var phone = new Phone("FOXCONN");
            // The Figurator flag makes the phone use the Figurator API for its orders and stock.
            phone.Configure(server, figurator: true);
            phone.LogIn("lager", "lager1");
            // A long press on the first saved address opens its settings, which are confirmed, and
            // the first company and warehouse are chosen before saving.
            phone.Do("menu menu_settings", "item UserSettingsListView 0", "click openLogistikaddressesBtn",
                "longclick SavedServersAddresses 0", "dialog positive", "select CompanySpinner 0", "select WarehouseSpinner 0",
                "click SaveButton", "click btnSaveServerSettings");
            // The login is repeated after the server settings are saved, before the order list is
            // opened.
            phone.LogIn("lager", "lager1");
            var screen = phone.Do("start Logistik.OrderList");
            Assert.Contains("lblOrderno=\"SO-2001\"", screen);
            // 11 is refused against the 10 left on the first line.
            screen = phone.Do("item orderListRecyclerView 0", "item orderLinesListView 0", "type pickQuantityTxt 11", "click pickLineBtn");
            Assert.Contains("resterande antal: 10", screen);
            screen = phone.Do("type pickQuantityTxt 10", "click pickLineBtn", "item orderLinesListView 1", "type pickQuantityTxt 4", "click pickLineBtn");
            Assert.Contains("4/4 st", Line(screen, "40050"));
            // 40050 has no stock: four are booked in at A-01-02 first, so the whole order can be delivered.
            BookIn(server, "40050", "A-01-02", 4);

            // A product that is not on the order, found by its name, picked on its location and serial number.
            screen = phone.Do("menu menu_search", "select spinnerSearchEntity 1", "type orderEntrySearchResultLayout Kapsåg", "key ime",
                "type availableProductLocationsAC A-02", "item availableProductLocationsAC 0", "type serialNumberAC KS", "item serialNumberAC 0",
                "type selectedQuantityTxt 1", "click saveBtn");
            // The added line shows its pick and the chosen location.
            Assert.Contains("30001 Kapsåg 305 mm  1/1 st  A-02-01", Line(screen, "30001"));
            // Left and opened again, the added line is listed once, with its pick.
            screen = phone.Do("back", "item orderListRecyclerView 0");
            // Assert.Single with a predicate fails if the added line shows up twice after
            // reopening, and returns it otherwise.
            Assert.Contains("1/1 st", Assert.Single(screen.Split('\n'), l => l.Contains(" 30001 ")));

            screen = phone.Do("click reportOrderBtn", "dialog positive");
            Assert.Contains("Plocket är rapporterat", screen);
            Assert.DoesNotContain("SO-2001", screen);
            // 85 at A-01-01 before the posting (see the next test) less the 10 picked leaves 75.
            Assert.Equal(75m, FiguratorSdk.Stock(server, "20015", "A-01-01"));
            Assert.Equal(1m, FiguratorSdk.Stock(server, "30001", "A-02-01"));
        }

        [Fact]
        public void FiguratorPickList_ScanByBarcode_PrintPickList_PostingTakesOnlyStockThatIsThere()
        {
            using var server = new Server();
            var phone = new Phone("FOXCONN");
            // ConfigureFigurator sets up and logs in with the given user in one step, replacing
            // the settings walk of the previous test.
            phone.ConfigureFigurator(server, "lager", "lager1");
            phone.Do("start Logistik.OrderList", "item orderListRecyclerView 0");
            var screen = phone.Do("scan 7350012340035 EAN13");
            Assert.Contains("pickArtNoTxt TextView \"20015\"", screen);
            // The e-mail pick-list menu is not offered in this mode.
            Assert.DoesNotContain("menu_email_picklist", screen);
            // Printer spinner index 0 is chosen, and the toast names it.
            screen = phone.Do("type pickQuantityTxt 10", "click pickLineBtn", "menu menu_print_picklist", "select orderCodeSpinner 0", "dialog positive");
            Assert.Contains("Plocklistan skickad till skrivaren PLOCK-ZEBRA", screen);

            // 40050 has no stock at A-01-02: the posting is refused.
            screen = phone.Do("item orderLinesListView 1", "type pickQuantityTxt 4", "click pickLineBtn", "click reportOrderBtn", "dialog positive");
            // The refusal message from the posting is shown on the phone, and none of the order is
            // posted: 20015 stays at 85.
            Assert.Contains("Only 0 of 40050 in stock at A-01-02", screen);
            Assert.Equal(85m, FiguratorSdk.Stock(server, "20015", "A-01-01"));
            // Released and opened again, 40050 shows nothing picked: a later posting delivers none of it.
            screen = phone.Do("menu menu_release_order", "item orderListRecyclerView 0");
            Assert.Contains("0/4 st", Line(screen, "40050"));
            BookIn(server, "40050", "A-01-02", 4);
            phone.Do("item orderLinesListView 0", "type pickQuantityTxt 10", "click pickLineBtn");
            Assert.Contains("Plocket är rapporterat", phone.Do("click reportOrderBtn", "dialog positive"));
            // 85 - 10 = 75. 40050 was not picked again, so the 4 booked in stay where they are.
            Assert.Equal(75m, FiguratorSdk.Stock(server, "20015", "A-01-01"));
            Assert.Equal(4m, FiguratorSdk.Stock(server, "40050", "A-01-02"));

            // The pick list on the chosen printer; the delivery note of the posting on the default one.
            var jobs = Figurator(server, "printing/jobs");
            // Jobs are listed in the order they were made: the pick list first, then the delivery
            // note produced by the posting.
            Assert.Equal(new[] { "PLOCK-ZEBRA Plocklista SO-2001", "KONTOR-HP Följesedel SO-2001" }, jobs.Select(j => $"{j["Printer"]} {j["Document"]} {j["SalesOrderId"]}"));
            // The delivery note lists only what was posted, 10 of 20015.
            Assert.Equal(new[] { "20015 10" }, jobs[1]["Lines"].Select(l => $"{l["ProductId"]} {(int)l["Quantity"]}"));
        }

        [Fact]
        public void Gs1ReadWithSsccAndCount_FillsTheQuantity_SsccNamesTheKolliInSsccMode()
        {
            using var server = new Server();
            var phone = OpenOrder(server, "50234");
            // (00) an SSCC, (02) the GTIN of the content (40300), (37) the count: 12.
            const string label = "scan 0037312345000000004602073123450010973712 GS1128";
            // One GS1 read fills both the quantity and the SSCC field.
            var screen = phone.Do(label);
            Assert.Contains("pickQuantityTxt EditText \"12\"", screen);
            Assert.Contains("pickSSCCTxt EditText \"373123450000000046\"", screen);
            // In SSCC mode the read code makes one kolli.
            Assert.Contains("Kolli: 1", phone.Do("click pickLineBtn"));
            phone.Do("click reportOrderBtn", "dialog positive");
            var package = ((JArray)Call(server, "OO4Svc/GetPackagesForOrder", new { Ordernr = "50234" })["Packages"]).Single();
            // The package is named by the read SSCC and holds the 12.
            Assert.Equal("373123450000000046", (string)package["PackageIdentity_SSCC"]);
            Assert.Equal(12, (double)package["PackageRows"].Single()["Quantity"]);

            // Kolli made automatically ignore the SSCC.
            phone.Do("start Logistik.Activities.Settings.PicklistSettings", "check writeToKolliRows", "check createKolliRadioAutomaticaly", "click chooseControlItem");
            screen = phone.Do("item orderListRecyclerView 1", label);
            Assert.Contains("pickQuantityTxt EditText \"12\"", screen);
            // With automatic kolli the count is still filled, but the SSCC field stays empty and
            // shows only its hint.
            Assert.Contains("pickSSCCTxt EditText  hint", screen);
        }

        [Fact]
        public void KolliRowMode_ArticleAddedWhilePicking_ReachesTheOrder()
        {
            using var server = new Server();
            var phone = OpenOrder(server, "50231");
            phone.Do("start Logistik.Activities.Settings.PicklistSettings", "check writeToKolliRows", "click chooseControlItem");
            // In kolli-row mode an article found by scanning from the search menu is added with
            // its quantity of 3.
            var screen = phone.Do("menu menu_search", "scan 7312345001059 EAN13", "type quantityTxt 3", "click saveQuantityBtn");
            Assert.Contains("3/3 ST", Line(screen, "20110"));
            phone.Do("click reportOrderBtn", "dialog positive");
            // The added article arrives on the server as an order row of its own with 3 delivered.
            Assert.Equal(3, (double)DeliveryOrder(server, 50231)["Items"].Single(i => (string)i["ArticleNo"] == "20110")["QuantityDelivered"]);
            Assert.Equal(22, InStock(server, "20110"));
        }

        [Fact]
        public void ArticleAddedWhilePicking_IsReportedAsANewRow()
        {
            using var server = new Server();
            var phone = OpenOrder(server, "50234");
            // The search menu is opened and 10010 is found by scanning its EAN.
            var screen = phone.Do("menu menu_search", "scan 7312345001011 EAN13");
            screen = phone.Do("type quantityTxt 3", "click saveQuantityBtn");
            Assert.Contains("3/3 FRP", Line(screen, "10010"));
            phone.Do("click reportOrderBtn", "dialog positive");
            var order = DeliveryOrder(server, 50234);
            // The two existing rows are numbered 1 and 2, so the added article becomes row 3.
            Assert.Equal(3, Delivered(order, 3));
            Assert.Equal(157, InStock(server, "10010"));
        }
    }
}

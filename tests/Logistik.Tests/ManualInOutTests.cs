/*
 * Reports manual deliveries out and in through the phone and checks the server's stock before and
 * after with Stock, which InventoryTests uses too. OpenOut and OpenIn each start their activity
 * and search one article, leaving the phone on the entry screen for the test's next commands. The
 * tests follow quantities through to the server, refusals from both screen and server, and fields
 * kept between entries. They also cover a delivery out from a chosen location when the phone is
 * configured with figurator set.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logistik.Tests
{
    /// <summary>Manual delivery out (DeliveryOut → DeliveryOutProduct) and in (DeliveryIn) on Galbemex.</summary>
    public class ManualInOutTests
    {
        /// <summary>The article's quantity in stock as the server has it.</summary>
        internal static double Stock(Server server, string articleNo)
        {
            // Searches with field 3 and reads the first item, so that search must return the given
            // article first. The request body is built as a JSON string with the article number
            // placed inside it.
            using var http = new HttpClient();
            var body = new StringContent("{\"SearchField\":3,\"SearchValue\":\"" + articleNo + "\"}", Encoding.UTF8, "application/json");
            // Unlike DeliveryTests.Call, this joins the method path to the server's URL without
            // DPServices/.
            var answer = JObject.Parse(http.PostAsync(server.Url + "Logistik/SearchArticle", body).Result.Content.ReadAsStringAsync().Result);
            return (double)answer["Items"][0]["QuantityInStock"];
        }

        /// <summary>
        /// The manufacturer defaults to unknown, and the scanning test passes its own.
        /// </summary>
        static Phone LoggedIn(Server server, string manufacturer = "unknown")
        {
            var phone = new Phone(manufacturer);
            phone.Configure(server);
            phone.LogIn("anna", "Lager123");
            return phone;
        }

        /// <summary>Searches the article on DeliveryOut and opens it in DeliveryOutProduct.</summary>
        static string OpenOut(Phone phone, string articleNo) =>
            phone.Do("start DeliveryOut", "type deliveryOutSearchTxt " + articleNo, "click deliveryOutSearchBtn");

        static string OpenIn(Phone phone, string articleNo) =>
            phone.Do("start DeliveryIn", "type deliveryInSearchTxt " + articleNo, "click deliveryInSearchBtn");

        [Fact]
        public void DeliverOutTwoToAProject_StockFallsAndHistoryShowsIt()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            var before = Stock(server, "20110");

            // The search by article number opens DeliveryOutProduct directly, showing the
            // article's name.
            var screen = OpenOut(phone, "20110");
            Assert.Contains("DeliveryOutProduct", screen);
            Assert.Contains("Bitssats 32 delar", screen);
            phone.Do("type vdDeliveryQty 2", "click projectsLookUpBtn");
            // The first project in the lookup dialog is P1001, which then shows on the screen.
            Assert.Contains("P1001 | Ombyggnad Lundbystrand", phone.Do("dialog item 0"));
            screen = phone.Do("click saveReportDeliveryOutBtn");

            // Delivering out 2 lowers the stock by 2, and the phone is back on DeliveryOut with
            // the entry in its history.
            Assert.Equal(before - 2, Stock(server, "20110"));
            Assert.Contains("Logistik.DeliveryOut", screen);
            Assert.Matches(@"deliveryOutHistoryList[\s\S]*20110  Bitssats 32 delar  2", screen);
        }

        [Fact]
        public void DeliverInFiveWithAPrice_StockRises()
        {
            using var server = new Server();
            var phone = LoggedIn(server, "FOXCONN");
            var before = Stock(server, "40300");

            // The article is scanned (its EAN) on a Honeywell handheld (make FOXCONN).
            Assert.Contains("Fogmassa akryl vit 300 ml", phone.Do("start DeliveryIn", "scan 7312345001097 EAN13"));
            // The price is typed with a decimal comma: 42,50.
            var screen = phone.Do("type deliveryInQty 5", "type deliveryInPrice 42,50", "click deliveryInReportBtn");

            Assert.Equal(before + 5, Stock(server, "40300"));
            Assert.Contains("Inleveransen är rapporterad", screen);
            Assert.Matches(@"deliveryInHistoryList[\s\S]*40300  Fogmassa akryl vit 300 ml  5", screen);
        }

        [Fact]
        public void EmptyOrZeroQuantity_IsRefusedAndStockStays()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            var outBefore = Stock(server, "10020");
            var inBefore = Stock(server, "30210");

            // Empty: refused by the screen before anything is sent.
            OpenOut(phone, "10020");
            Assert.Contains("Ange ett giltigt antal", phone.Do("click saveReportDeliveryOutBtn"));
            // Zero: sent, and refused by the server; the screen stays open.
            var screen = phone.Do("type vdDeliveryQty 0", "click saveReportDeliveryOutBtn");
            Assert.Contains("Antalet måste vara större än noll", screen);
            Assert.Contains("DeliveryOutProduct", screen);

            OpenIn(phone, "30210");
            Assert.Contains("Ange ett giltigt antal", phone.Do("click deliveryInReportBtn"));
            screen = phone.Do("type deliveryInQty 0", "click deliveryInReportBtn");
            Assert.Contains("Antalet måste vara större än noll", screen);
            // A refused entry is not added to the history list.
            Assert.DoesNotMatch(@"deliveryInHistoryList[\s\S]*30210", screen);

            Assert.Equal(outBefore, Stock(server, "10020"));
            // Neither refusal changed the server's stock.
            Assert.Equal(inBefore, Stock(server, "30210"));
        }

        [Fact]
        public void ARefusedReport_CorrectedAndSentAgainFromTheSameScreen()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            var outBefore = Stock(server, "10020");
            var inBefore = Stock(server, "30210");

            OpenOut(phone, "10020");
            Assert.Contains("Antalet måste vara större än noll", phone.Do("type vdDeliveryQty 0", "click saveReportDeliveryOutBtn"));
            // The same screen accepts the corrected quantity of 3 without being opened again, and
            // the stock falls by 3.
            Assert.Contains("Utleveransen är rapporterad", phone.Do("type vdDeliveryQty 3", "click saveReportDeliveryOutBtn"));
            Assert.Equal(outBefore - 3, Stock(server, "10020"));

            // A refusal keeps what was typed; after the report only the remembered project stays (comments are not remembered by default).
            OpenIn(phone, "30210");
            // Project and comment are typed along with the zero, so the refusal's effect on each
            // field can be seen.
            var screen = phone.Do("type deliveryInQty 0", "type deliveryInProject P1001", "type deliveryInComment pall 2", "click deliveryInReportBtn");
            Assert.Contains("deliveryInComment EditText \"pall 2\"", screen);
            screen = phone.Do("type deliveryInQty 3", "click deliveryInReportBtn");
            Assert.Equal(inBefore + 3, Stock(server, "30210"));
            Assert.Contains("deliveryInProject EditText \"P1001\"", screen);
            Assert.Contains("deliveryInComment EditText \"\"", screen);
        }

        [Fact]
        public void RememberedProjectAndProfitCentre_ComeBackOnTheNextEntry()
        {
            using var server = new Server();
            var phone = LoggedIn(server);

            OpenOut(phone, "10010");
            // Dialog item 1 picks the second project, P1002, and item 2 the third profit centre,
            // 30; both are checked on the next entry.
            phone.Do("type vdDeliveryQty 1", "click projectsLookUpBtn", "dialog item 1", "click dProfCenterBtn", "dialog item 2",
                "type vdDeliveryComment till bilen", "click saveReportDeliveryOutBtn");
            var screen = OpenOut(phone, "10011");
            Assert.Contains("P1002 | Service Kungälvs kommun", screen);
            Assert.Contains("30 | Serviceavdelning", screen);
            Assert.DoesNotContain("till bilen", screen); // comments are not remembered by default

            OpenIn(phone, "10011");
            phone.Do("type deliveryInQty 3", "type deliveryInProject P1001", "type deliveryInProfitCentre 20", "click deliveryInReportBtn");
            // Going back and starting DeliveryIn afresh still shows the project and profit centre
            // typed for the previous report.
            screen = phone.Do("back", "start DeliveryIn");
            Assert.Matches(@"deliveryInProject EditText ""P1001""", screen);
            Assert.Matches(@"deliveryInProfitCentre EditText ""20""", screen);
        }

        [Fact]
        public void Figurator_DeliverOutTwoFromALocation_ItsStockFallsByTwo()
        {
            using var server = new Server();
            var phone = new Phone();
            // With figurator set, this test signs in as a different user, and the article lookups
            // run against a chosen warehouse.
            phone.Configure(server, figurator: true);
            phone.LogIn("lager", "lager1");
            // The warehouse can be chosen once signed in: edit the server row.
            phone.Do("start GalbemexServerSettings", "click openLogistikaddressesBtn", "longclick SavedServersAddresses 0", "dialog positive",
                "select WarehouseSpinner 0", "click SaveButton", "click btnSaveServerSettings");
            // Signs in again after the server row has been saved with warehouse 0.
            phone.LogIn("lager", "lager1");

            Assert.Contains("toast: Ingen artikel hittades: 99999", OpenOut(phone, "99999"));
            OpenOut(phone, "20015");
            // Choosing the first location shows its current stock, 85.
            Assert.Contains("vdDeliveryCurrentStockText TextView \"85\"", phone.Do("click prodLocationsBtn", "dialog item 0"));
            var screen = phone.Do("type vdDeliveryQty 2", "click prodCausesBtn", "dialog item 0",
                "click vdPickableWorkOrder", "item vdPickableWorkOrder 0", "click saveReportDeliveryOutBtn");
            Assert.Matches(@"deliveryOutHistoryList[\s\S]*20015  Träskruv 4,0x40 \(200 st\)  2", screen);

            // Clicking search without typing again reopens 20015, and the same location now shows
            // 85 - 2 = 83.
            screen = phone.Do("click deliveryOutSearchBtn", "click prodLocationsBtn", "dialog item 0");
            Assert.Contains("vdDeliveryCurrentStockText TextView \"83\"", screen);
        }
    }
}

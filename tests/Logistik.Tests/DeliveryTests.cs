/*
 * Drives a delivery through the phone, then checks the result directly on the Server through its
 * JSON methods. Each test first runs PickOrder50231 to report the order as picked before the phone
 * looks for it. OpenOrder then signs in and opens that order. The tests cover a delivery with a
 * changed quantity, a signature, email and a printed receipt; a delivery refused for lack of a
 * signature; and a returned article booked as a negative line.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logistik.Tests
{
    /// <summary>Job 9: delivering a picked order with signature, email and receipt.</summary>
    public class DeliveryTests
    {
        /// <summary>A plain call to the server stand-in (test set-up and checks).</summary>
        static JObject Call(Server server, string method, object request)
        {
            // Each step blocks on Result, so the call finishes before the test goes on. The method
            // path is joined after DPServices/ on the server's URL, and the answer is parsed as
            // JSON.
            using var http = new HttpClient();
            var body = new StringContent(JObject.FromObject(request).ToString(), Encoding.UTF8, "application/json");
            return JObject.Parse(http.PostAsync(server.Url + "DPServices/" + method, body).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Order 50231 (customer 1001: 10 × 10010, 2 × 20100, 12 × 40300) picked in full.</summary>
        static void PickOrder50231(Server server)
        {
            var lines = new[] { new { RowNo = 1, ArticleNo = "10010", Quantity = 10 }, new { RowNo = 2, ArticleNo = "20100", Quantity = 2 }, new { RowNo = 3, ArticleNo = "40300", Quantity = 12 } };
            // The three lines go in one package, each at its full ordered quantity, and a State of
            // 0 is taken as success.
            Assert.Equal(0, (int)Call(server, "Logistik/ReportPicklist", new { DocumentNo = 50231, Username = "erik", KolliData = new[] { new { Lines = lines } } })["State"]);
        }

        /// <summary>
        /// Searches with field 0 and takes the item whose ArticleNo matches exactly, since the
        /// answer holds a list of items.
        /// </summary>
        static double InStock(Server server, string articleNo) =>
            (double)Call(server, "Logistik/SearchArticle", new { SearchField = 0, SearchValue = articleNo })["Items"].First(i => (string)i["ArticleNo"] == articleNo)["QuantityInStock"];

        /// <summary>Logged in on a Honeywell device, with the order open on the delivery screen.</summary>
        static Phone OpenOrder(Server server)
        {
            var phone = new Phone("FOXCONN");
            phone.Configure(server);
            phone.LogIn("anna", "Lager123");
            var list = phone.Do("start DeliverySignatureSearchOrdersList");
            Assert.Contains("orders_searchl_ordernr=\"50231\"", list);
            // Opens the first row of the list, which the assert above has shown to hold order
            // 50231.
            var details = phone.Do("item ordersList 0");
            Assert.Contains("DeliverySignatureOrderDetails", details);
            Assert.Contains("orderNo TextView \"50231\"", details);
            return phone;
        }

        [Fact]
        public void DeliverAnOrder_AdjustSignEmailReceipt_ServerHoldsDeliveryAndSignature()
        {
            using var server = new Server();
            PickOrder50231(server);
            var phone = new Phone("FOXCONN");
            phone.Configure(server);
            phone.LogIn("anna", "Lager123");
            // The Bluetooth receipt printer, used in the delivery module.
            phone.Do("start PrinterSettings", "click scanFornewBtn", "check usePrinterCheckbox", "click saveBtn");

            Assert.Contains("50231", phone.Do("start DeliverySignatureSearchOrdersList"));
            var details = phone.Do("item ordersList 0");
            Assert.Contains("t_articleNo=\"10010\"", details);
            Assert.Contains("t_ordered=\"10\"", details);

            // The customer takes only two of the first line: tap it, count them by scanning.
            Assert.Contains("SearchArticleInfoQuantityLogistik", phone.Do("item list 0"));
            Assert.Contains("quantityTxt EditText \"2\"", phone.Do("scan 7312345001011"));
            // Saving the scanned quantity changes the line's figure from 10 to 2, which the server
            // later reports as QtyDelivered.
            Assert.Contains("t_ordered=\"2\"", phone.Do("click saveQuantityBtn"));

            Assert.Contains("signaturePad", phone.Do("click signBtn"));
            // The pad draws each stroke as it is made: a line to every point.
            Assert.Contains("signaturePad SignatureView (drawn: 8 lines)", phone.Do("draw signaturePad 20,120 60,40 100,120 140,40", "draw signaturePad 180,80 260,80"));
            Assert.Contains("Signaturen har sparats", phone.Do("click saveSignatureBtn"));

            var email = phone.Do("click email_settingsBtn");
            Assert.Contains("mailToTxt EditText \"order@byggkarlsson.se\"", email);
            // The email screen comes with the customer's stored address and with receipt printing
            // already ticked, which is why the delivery below both mails and prints.
            Assert.Contains("printReceiptChk CheckBox [x]", email);
            phone.Do("type mailToTxt mottagning@byggkarlsson.se", "click saveEmailSettingsBtn");

            phone.Do("click orderDelivered");
            var done = phone.Do("dialog positive");
            Assert.Contains("E-post skickat!", done);
            Assert.Contains("Orderkvitto skrevs ut", done);
            // Closing the result dialog returns to the order list, which no longer holds the
            // delivered order.
            Assert.DoesNotContain("50231", phone.Do("dialog neutral"));

            // The server: delivered with the changed line, and the signature kept.
            var order = Call(server, "OO4Svc/GetOrder", new { OrderNr = 50231 });
            Assert.True((bool)order.SelectToken("$..Delivered"));
            Assert.Equal(2, (double)order.SelectToken("$..OrderRows")[0]["QtyDelivered"]);
            Assert.Empty(Call(server, "Logistik/GetOrdersForDelivery", new { SearchField = 0 })["Items"]);
            // The signature file the phone saved must be the only one under its data folder, and
            // its bytes must equal what the server returns in base64.
            var signed = File.ReadAllBytes(Directory.GetFiles(phone.Data, "signatureLogistikLeverans.bmp", SearchOption.AllDirectories).Single());
            Assert.Equal(signed, Convert.FromBase64String((string)Call(server, "Logistik/GetSignature", new { DocumentNo = 50231 })["B64Data"]));

            // The receipt's bytes reached the printer, signature picture included.
            var receipt = File.ReadAllBytes(Path.Combine(phone.Data, "printer", "document-001.bin"));
            // Latin1 maps every byte to exactly one character, so the signature's bytes can be
            // searched for as a substring of the receipt text.
            var text = Encoding.Latin1.GetString(receipt);
            Assert.Contains("50231", text);
            Assert.Contains("10010", text);
            Assert.Contains(Encoding.Latin1.GetString(signed), text);
        }

        [Fact]
        public void OrderRequiringSignature_IsNotReportedUnsigned()
        {
            using var server = new Server();
            PickOrder50231(server);
            var phone = OpenOrder(server);

            phone.Do("click orderDelivered");
            // Without a saved signature the delivery is refused. The order stays listed, and the
            // server has no signature, which it shows with State -1.
            Assert.Contains("Det finns ingen signatur sparad", phone.Do("dialog positive"));
            Assert.Single(Call(server, "Logistik/GetOrdersForDelivery", new { SearchField = 0 })["Items"]);
            Assert.Equal(-1, (int)Call(server, "Logistik/GetSignature", new { DocumentNo = 50231 })["State"]);

            // Leaving the screen releases the order, still undelivered.
            phone.Do("dialog negative", "back");
            Assert.Contains("orders_searchl_ordernr=\"50231\"", phone.Do("dialog negative"));
            // An empty LockedBy means no one holds the order once the screen has been left.
            Assert.Equal("", (string)Call(server, "Logistik/GetOrdersForDelivery", new { SearchField = 0 })["Items"][0]["LockedBy"]);
        }

        [Fact]
        public void ReturnedArticle_IsReportedAsNewLineAndGoesBackToStock()
        {
            using var server = new Server();
            PickOrder50231(server);
            var before = InStock(server, "10020");
            var phone = OpenOrder(server);

            // The customer hands back three 10020, which are not on the order.
            Assert.Contains("articleNoTxt TextView \"10020\"", phone.Do("scan 7312345001035"));
            var lines = phone.Do("type quantityTxt -3", "click saveQuantityBtn");
            Assert.Contains("t_articleNo=\"10020\"", lines);
            // Typing -3 gives a negative line, shown with the Unicode minus sign.
            Assert.Contains("t_ordered=\"\u22123\"", lines);
            phone.Do("click signBtn", "draw signaturePad 10,10 90,60", "click saveSignatureBtn", "click orderDelivered", "dialog positive", "dialog neutral");

            // The returned article is not on the order, so it is added as the last row. Its
            // delivered quantity of -3 puts three back in stock; for example, 50 in stock would
            // become 53.
            var added = Call(server, "OO4Svc/GetOrder", new { OrderNr = 50231 }).SelectToken("$..OrderRows").Last();
            Assert.Equal("10020", (string)added["ArticleNr"]);
            Assert.Equal(-3, (double)added["QtyDelivered"]);
            Assert.Equal(before + 3, InStock(server, "10020"));
        }
    }
}

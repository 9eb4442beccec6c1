/*
 * Drives the order-entry screens of a simulated phone against a test server using text commands,
 * then checks both the screen text and the server's records. The server records are read back by
 * posting JSON to the order service. OrderEntry configures the phone, logs in and opens the home
 * screen. AddLine walks through the article search, the quantity screen and an optional discount.
 * Plain turns the number group separators into ordinary spaces so amounts can be matched, and Post
 * and Packages fetch orders and packages. Each test opens its own Server in a using block, so no
 * state carries between tests; the last test calls OrderHelper directly, without a phone.
 */
using System.Net.Http;
using Logistik.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;
using DiscountType = Logistik.Helpers.OrderHelper.DiscountModel.DiscountType;
using Line = Logistik.Models.OrderEntry.Order.OrderLine;

namespace Logistik.Tests
{
    /// <summary>Order entry (jobs 20 and 21): orders entered on the device, sent to the server, saved locally.</summary>
    public class OrderEntryTests
    {
        /// <summary>Configured and logged in, on the order-entry home screen.</summary>
        static Phone OrderEntry(Server server)
        {
            var phone = new Phone();
            phone.Configure(server);
            phone.LogIn("anna", "Lager123");
            // Every caller's next commands name controls of the home screen, so this assert stops
            // a failed login or start here instead of as a confusing miss later.
            Assert.Contains("OrderEntryMainView", phone.Do("start OrderEntryMainView"));
            return phone;
        }

        /// <summary>The screen text with the Swedish number group separators as plain spaces.</summary>
        static string Plain(string screen) => screen.Replace('\u00A0', ' ').Replace('\u202F', ' ');

        /// <summary>Adds an article through the search and the quantity screen, with an optional discount.</summary>
        static string AddLine(Phone phone, string artNr, int quantity, int discountType = 0, string discount = null)
        {
            // The steps run in a fixed order: type the article, open the search, take the first
            // hit, type the quantity. discountType is a spinner index: 1 gives a percent ("rabatt
            // 10,00 %"), 2 an amount per unit and 3 a new price, as the tests below show.
            phone.Do("type etArticleOE " + artNr, "click btnAddArticleOE", "item lvSearchArticleOE 0", "type etQuantity " + quantity);
            // A null discount skips the price screen, so the line keeps the price the search gave
            // it.
            if (discount != null)
                phone.Do("click btnEditPrices", "select discount_type " + discountType, "type discount " + discount);
            // Only the screen after saving is returned, and it is already passed through Plain, so
            // callers can match amounts such as "4 491,00" with ordinary spaces.
            return Plain(phone.Do("click btnSaveArticleQuantity"));
        }

        /// <summary>
        /// If the confirmation is missing, the group's value is an empty string rather than an
        /// exception, which is why the first test asserts the number is not "".
        /// </summary>
        static string OrderNr(string screen) => System.Text.RegularExpressions.Regex.Match(screen, "Order (\\d+) skickad").Groups[1].Value;

        /// <summary>The packages of an order on the server, each as its rows "article:quantity".</summary>
        static IEnumerable<string> Packages(Server server, string orderNr) =>
            Post(server, "GetPackagesForOrder", new { Ordernr = orderNr })["Packages"].Select(p => string.Join(",", p["PackageRows"].Select(r => $"{r["ArticleNr"]}:{r["Quantity"]}")));

        /// <summary>
        /// Blocks on Result for both the request and its body, and parses the reply without
        /// checking the status code, so a reply that is not JSON throws in JObject.Parse. Property
        /// names of the anonymous body go out exactly as written, so OrderNr and Ordernr must each
        /// match their service method.
        /// </summary>
        static JObject Post(Server server, string method, object body)
        {
            using var http = new HttpClient();
            // server.Url is expected to end with a slash, because the service path is appended
            // directly to it.
            var resp = http.PostAsync(server.Url + "DPServices/OO4Svc/" + method, new StringContent(JObject.FromObject(body).ToString(), System.Text.Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(resp.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void EnteredOrderIsSentWithItsDiscountAndPackage_AndFoundOnTheServer()
        {
            using var server = new Server();
            var phone = OrderEntry(server);
            // One package created for the whole order is what the single package holding both
            // rows, checked at the end, depends on.
            phone.Do("click btnSettingsOE", "check useKolliCreateOne", "click chooseControlItem");

            Assert.Contains("1001 Byggfirma Karlsson AB", phone.Do("type etCustomerOE 1001", "click btnNewOrderOE"));
            AddLine(phone, "10010", 10);
            // The list price of 20100 is 2 495,00 (see the next test). Less 10 % that is 2 245,50
            // each, and 4 491,00 for two. The total of 5 381,00 leaves 890,00 for the ten 10010.
            var screen = AddLine(phone, "20100", 2, 1, "10");
            Assert.Contains("20100 Skruvdragare 18V inkl 2 batterier: 2,0 ST x 2 245,50 = 4 491,00 (rabatt 10,00 %)", screen);
            Assert.Contains("Totalt: 5 381,00", screen);

            // Sending removes the order from the saved list; the dialog that follows is declined
            // before anything else is done.
            screen = phone.Do("click btnSendOrderOE");
            var orderNr = System.Text.RegularExpressions.Regex.Match(screen, "Order (\\d+) skickad").Groups[1].Value;
            Assert.NotEqual("", orderNr);
            Assert.Contains("Det finns inga sparade order", phone.Do("dialog negative", "click btnSavedOrdersOE"));

            screen = Plain(phone.Do("back", "click btnSearchOrderOE", "type etSearchOrderOE " + orderNr, "click btnSearchOrderOE"));
            // The order search reads from the server, so the total here is the server's and
            // matches the device's 5 381,00.
            Assert.Contains(orderNr + " 1001 Byggfirma Karlsson AB 5 381,00", screen);

            var order = Post(server, "GetOrder", new { OrderNr = int.Parse(orderNr) });
            // Each row becomes article:ordered:discount percent; 10010 had no discount and shows
            // 0.
            Assert.Equal(new[] { "10010:10:0", "20100:2:10" }, order["OrderRows"].Select(r => $"{r["ArticleNr"]}:{r["QtyOrdered"]}:{r["DiscountPercent"]}"));
            // Assert.Single fails on zero or several packages and returns the one it found.
            var package = Assert.Single(Post(server, "GetPackagesForOrder", new { Ordernr = orderNr })["Packages"]);
            Assert.Equal(new[] { "10010:10", "20100:2" }, package["PackageRows"].Select(r => $"{r["ArticleNr"]}:{r["Quantity"]}"));
        }

        [Fact]
        public void KolliModes_ByHandOnlyThePackedLines_AutomaticallyOnePackagePerLine()
        {
            using var server = new Server();
            var phone = OrderEntry(server);
            // In manual mode only lines placed in a kolli through the menu are packed.
            phone.Do("click btnSettingsOE", "check useKolliManually", "click chooseControlItem", "type etCustomerOE 1001", "click btnNewOrderOE");
            AddLine(phone, "10010", 10);
            AddLine(phone, "20100", 2);
            // Dialog item 1 puts the second line, 20100, into kolli 1. With no discount its price
            // shows as 2 495,00.
            Assert.Contains("20100 Skruvdragare 18V inkl 2 batterier: 2,0 ST x 2 495,00 = 4 990,00 [kolli 1]", Plain(phone.Do("menu menuKolliOE", "dialog item 1", "dialog positive")));
            var orderNr = OrderNr(phone.Do("click btnSendOrderOE"));
            // 10010 was never packed, so the order's only package holds 20100 alone.
            Assert.Equal(new[] { "20100:2" }, Packages(server, orderNr));

            // Automatic kolli with spinner index 1 gives one package per line, so each Packages
            // string has a single row.
            phone.Do("dialog negative", "click btnSettingsOE", "check useKollicreateAutomatically", "select createKolliAutomaticallySpinner 1", "click chooseControlItem");
            phone.Do("type etCustomerOE 1001", "click btnNewOrderOE");
            AddLine(phone, "10010", 10);
            AddLine(phone, "20100", 2);
            orderNr = OrderNr(phone.Do("click btnSendOrderOE"));
            Assert.Equal(new[] { "10010:10", "20100:2" }, Packages(server, orderNr));
        }

        [Fact]
        public void SentOrderOffersTheDocumentsOfItsHead_PrintedOnAChosenPrinterOrEmailed()
        {
            using var server = new Server();
            var phone = OrderEntry(server);
            phone.Do("type etCustomerOE 1001", "click btnNewOrderOE");
            AddLine(phone, "10010", 5);
            // The settings: the acknowledgement printed and e-mailed to the customer, the pick list printed.
            var screen = phone.Do("click btnSendOrderOE");
            var orderNr = OrderNr(screen);
            // The dialog lists one entry per document of the order head with its action; a
            // delivery note is not among them, as it is not in the settings.
            Assert.Contains("[0] \"Orderbekräftelse: skriv ut\"", screen);
            Assert.Contains("[1] \"Orderbekräftelse: e-post till order@byggkarlsson.se\"", screen);
            Assert.Contains("[2] \"Plocklista: skriv ut\"", screen);
            Assert.DoesNotContain("Följesedel", screen);

            // Choosing to print opens the printer list; item 2 of that list is the office printer
            // named in the toast.
            Assert.Contains("KONTOR-HP", phone.Do("dialog item 0"));
            Assert.Contains("toast: Orderbekräftelse skrevs ut på KONTOR-HP", phone.Do("dialog item 2"));
            // E-mailing needs no printer choice and sends straight away.
            Assert.Contains("toast: Orderbekräftelse skickades till order@byggkarlsson.se", phone.Do("dialog item 1"));
            // For the pick list the first printer, item 0, is chosen.
            Assert.Contains("toast: Plocklista skrevs ut på LAGER-ZEBRA1", phone.Do("dialog item 2", "dialog item 0"));
            Assert.Contains("OrderEntryMainView", phone.Do("dialog negative"));

            // The server records print jobs in the order they were made, each with the order
            // number as its document number.
            Assert.Equal(new[] { $"KONTOR-HP:Orderbekräftelse:{orderNr}", $"LAGER-ZEBRA1:Plocklista:{orderNr}" }, server.List("printJobs").Select(j => $"{j["Printer"]}:{j["Document"]}:{j["DocumentNo"]}"));
            var mail = Assert.Single(server.List("sentEmails"));
            // Only the acknowledgement is e-mailed: the customer's address in To and a further
            // address in Bcc.
            Assert.Equal("order@byggkarlsson.se order@nordlager.se Orderbekräftelse " + orderNr, $"{mail["To"]} {mail["Bcc"]} {mail["Document"]} {mail["DocumentNo"]}");
        }

        [Fact]
        public void ServerOrderFoundBySearchIsChangedAndUpdated()
        {
            using var server = new Server();
            var phone = OrderEntry(server);
            // Order 50233 comes from the server's seed data with a total of 3 294,00.
            Assert.Contains("50233 1003 Fastighets AB Hisingshus 3 294,00", Plain(phone.Do("click btnSearchOrderOE", "type etSearchOrderOE 50233", "click btnSearchOrderOE")));
            // Opens the order, then its second line (index 1), and types 12.
            phone.Do("item lvSearchOrdersOE 0", "item lvOrderLinesOE 1", "type etQuantity 12");
            // The typed 12 is added to the line's existing 10, giving 22, and 22 x 64,00 = 1
            // 408,00. The order total rises by 12 x 64,00 = 768,00, from 3 294,00 to 4 062,00.
            Assert.Contains("10020 Expanderplugg 8 mm nylon: 22,0 FRP x 64,00 = 1 408,00", Plain(phone.Do("click btnSaveArticleQuantity")));
            // The confirmation carries the same number, so the server order is updated rather than
            // a new one created.
            Assert.Contains("Order 50233 skickad", phone.Do("click btnSendOrderOE"));
            Assert.Contains("50233 1003 Fastighets AB Hisingshus 4 062,00", Plain(phone.Do("dialog negative", "click btnSearchOrderOE")));
            // Row 1, not changed, keeps the 5 delivered before.
            Assert.Equal(5, (double)Post(server, "GetOrder", new { OrderNr = 50233 })["OrderRows"][0]["QtyDelivered"]);
        }

        [Fact]
        public void SavedOrderIsReopenedAndChanged_AnotherIsDeleted()
        {
            using var server = new Server();
            var phone = OrderEntry(server);
            // Leaving an unsent order with "back" keeps it as a saved order; the second customer
            // is found by a part of its name.
            phone.Do("type etCustomerOE 1002", "click btnNewOrderOE");
            AddLine(phone, "30210", 4);
            phone.Do("back", "type etCustomerOE Hisingshus", "click btnNewOrderOE");
            AddLine(phone, "40300", 1);

            var screen = phone.Do("back", "click btnSavedOrdersOE");
            Assert.Contains("1002 Elservice i Borås AB", screen);
            Assert.Contains("1003 Fastighets AB Hisingshus", screen);

            // Reopened, the line keeps its quantity; the typed quantity is added to it.
            Assert.Contains("Redan vald", phone.Do("item savedOrdersList 0", "item lvOrderLinesOE 0"));
            // 4 already on the line plus the typed 2 gives 6, and 6 x 39,00 = 234,00.
            Assert.Contains("30210 Kopplingsdosa IP44 grå: 6,0 ST x 39,00 = 234,00", Plain(phone.Do("type etQuantity 2", "click btnSaveArticleQuantity")));

            // The delete menu works on the opened order and asks for confirmation.
            phone.Do("back", "item savedOrdersList 1", "menu menuDeleteOrderOE");
            screen = phone.Do("dialog positive");
            Assert.Contains("SavedOrdersListOrderEntry", screen);
            Assert.DoesNotContain("Hisingshus", screen);
            // The saved order that is left still holds the changed line.
            Assert.Contains("= 234,00", Plain(phone.Do("item savedOrdersList 0")));

            // Delete all also asks for confirmation and leaves the list empty.
            Assert.Contains("Det finns inga sparade order", phone.Do("back", "click deleteallOrders", "dialog positive"));
        }

        [Fact]
        public void CurrencyDiscountAndNewPriceReachTheServerTotal()
        {
            using var server = new Server();
            var phone = OrderEntry(server);
            phone.Do("type etCustomerOE 1004", "click btnNewOrderOE");
            // An amount discount is taken per unit: 2 495,00 - 15 = 2 480,00, and x 2 = 4 960,00.
            Assert.Contains("x 2 480,00 = 4 960,00 (rabatt 15,00)", AddLine(phone, "20100", 2, 2, "15"));
            // A new price of 50 replaces the unit price: 10 x 50,00 = 500,00, so the total is 4
            // 960,00 + 500,00 = 5 460,00.
            var screen = AddLine(phone, "10010", 10, 3, "50");
            Assert.Contains("10010 Träskruv 4,0x40 förzinkad: 10,0 FRP x 50,00 = 500,00", screen);
            Assert.Contains("Totalt: 5 460,00", screen);

            var orderNr = System.Text.RegularExpressions.Regex.Match(phone.Do("click btnSendOrderOE"), "Order (\\d+) skickad").Groups[1].Value;
            // The server total equals the device's, so both the amount discount and the new price
            // reached the server as they were entered.
            Assert.Equal(5460.0, (double)Post(server, "GetOrder", new { OrderNr = int.Parse(orderNr) })["OrderHead"]["Total"]);
        }

        [Fact]
        public void GroupedModeListsLinesUnderTheirArticleGroup_SimpleModeDoesNot()
        {
            using var server = new Server();
            var phone = OrderEntry(server);
            // In grouped mode a new order opens on a screen that lists lines by article group.
            phone.Do("click btnSettingsOE", "check GroupedMode", "click chooseControlItem");

            var screen = phone.Do("type etCustomerOE 1003", "click btnNewOrderOE");
            Assert.Contains("OrderEntryCreateOrderGroupedArticles", screen);
            // The articles are offered from the server's article groups.
            Assert.Contains("[11] \"90001 Frakt\"", phone.Do("click btnAddArticleOE"));
            // "back" leaves the group list, and the article is added through the normal search
            // instead.
            phone.Do("back", "type etArticleOE 4031", "click btnAddArticleOE", "item lvSearchArticleOE 0", "type etQuantity 2");
            screen = phone.Do("click btnSaveArticleQuantity");
            // The line is listed under a header row naming its group, so the line itself is at
            // index 1.
            Assert.Contains("[0] \"== Kemteknik ==\"", screen);
            Assert.Contains("[1] \"40310 Avfettning 5 l: 2,0 L x 189,00 = 378,00\"", screen);

            phone.Do("back", "click btnSettingsOE", "check radioButton1", "click chooseControlItem");
            // Reopened in simple mode, the same saved order lists the line at index 0 with no
            // group header.
            screen = phone.Do("click btnSavedOrdersOE", "item savedOrdersList 0");
            Assert.Contains("Logistik.OrderEntryCreateOrder ", screen);
            Assert.Contains("[0] \"40310 Avfettning 5 l: 2,0 L x 189,00 = 378,00\"", screen);
        }

        [Fact]
        public void FavoriteSavedToTheServerIsOfferedOnAnotherDevice()
        {
            using var server = new Server();
            var phone = OrderEntry(server);
            // The favourite box is ticked on the quantity screen while the article is added.
            phone.Do("type etCustomerOE 1001", "click btnNewOrderOE", "type etArticleOE 30200", "click btnAddArticleOE", "item lvSearchArticleOE 0", "check cbFavorite", "type etQuantity 1", "click btnSaveArticleQuantity");
            Assert.Contains("toast: Favoriterna är sparade", phone.Do("menu menuSaveFavoritesOE"));

            // A second, newly configured phone shares only the server with the first, so the
            // favourite can only have come from there.
            phone = OrderEntry(server);
            var screen = phone.Do("type etCustomerOE 1002", "click btnNewOrderOE", "menu menuFavoritesOE");
            Assert.Contains("text_articleno=\"30200\"", screen);
            // 25 x 14,50 = 362,50.
            Assert.Contains("30200 Installationskabel EKK 3G1,5: 25,0 M x 14,50 = 362,50", Plain(phone.Do("item lvFavoritesOE 0", "type etQuantity 25", "click btnSaveArticleQuantity")));
        }

        [Fact]
        public void FavoritesTickedOnTheDeviceAreKept_AndAnEditedLineKeepsItsPlace()
        {
            using var server = new Server();
            var phone = OrderEntry(server);
            phone.Do("click btnSearchOrderOE", "type etSearchOrderOE 50234", "click btnSearchOrderOE", "item lvSearchOrdersOE 0");
            // 40310 is a favourite saved on the server, 40300 one ticked on the device only.
            phone.Do("item lvOrderLinesOE 0", "check cbFavorite", "back", "menu menuSaveFavoritesOE");
            // Ticking the favourite box on an edited line, and changing its quantity, leaves the
            // order of the lines as it was.
            var screen = Plain(phone.Do("item lvOrderLinesOE 1", "check cbFavorite", "type etQuantity 6", "click btnSaveArticleQuantity"));
            Assert.Contains("[0] \"40310 Avfettning 5 l: 10,0 L", screen);
            Assert.Contains("[1] \"40300 ", screen);

            screen = phone.Do("menu menuFavoritesOE");
            Assert.Contains("text_articleno=\"40310\"", screen);
            Assert.Contains("text_articleno=\"40300\"", screen);

            phone.Do("click btnSendOrderOE", "dialog negative");
            // The 6 typed on 40300 is added to the 24 already ordered, giving 30; 40310 is
            // unchanged at 10.
            Assert.Equal(new[] { "40310:10", "40300:30" }, Post(server, "GetOrder", new { OrderNr = 50234 })["OrderRows"].Select(r => $"{r["ArticleNr"]}:{r["QtyOrdered"]}"));
        }

        [Fact]
        public void FavoriteDraggedToANewPlace_AllAreSavedInTheNewOrder()
        {
            using var server = new Server();
            // Seeds favourites template 1 in sort order 10010, 20100, 30200.
            Post(server, "SaveFavorites", new { favoritesTemplate = 1, FavoritesItems = new[] { new { ArtNr = "10010", SortId = 1 }, new { ArtNr = "20100", SortId = 2 }, new { ArtNr = "30200", SortId = 3 } } });
            var phone = OrderEntry(server);
            phone.Do("type etCustomerOE 1001", "click btnNewOrderOE", "menu menuFavoritesOE");

            // A long press picks the first row up; the finger draws it down over the next two rows (48 px each).
            var screen = phone.Do("longclick lvFavoritesOE 0", "draw lvFavoritesOE 20,20 20,70 20,120");
            // The toast shows the new order was saved as soon as the row was dropped.
            Assert.Contains("toast: Favoriterna är sparade", screen);
            var rows = new[] { "20100", "30200", "10010" };
            // Sorting the expected list by each article's position on screen must give the list
            // back unchanged. An article missing from the screen gets IndexOf -1, sorts first and
            // fails the check.
            Assert.Equal(rows, rows.OrderBy(a => screen.IndexOf("text_articleno=\"" + a + "\"")));
            // The server returns the favourites in the new order as well.
            Assert.Equal(rows, Post(server, "GetFavorites", new { favoritesTemplate = 1 })["FavoriteItems"].Select(i => (string)i["ArtNr"]));
        }

        [Fact]
        public void DiscountTypesOfTheListAndTheirPrices()
        {
            // A null name maps to None, like "Ingen".
            Assert.Equal(new[] { DiscountType.None, DiscountType.Percent, DiscountType.Currency, DiscountType.NewPrice, DiscountType.None },
                new[] { "Ingen", "Procent", "Belopp", "Nytt pris", null }.Select(OrderHelper.DiscountModel.getDiscountTypeByString));

            // The row total takes the discounted price, else the price; no price gives no total.
            var view = new Logistik.Models.OrderEntry.View.Order.OrderLine { Price = 100, CalculatedPrice = 85 };
            // CalculatedPrice wins over Price when it is set: 3 x 85 = 255.
            Assert.Equal(255m, OrderHelper.CalcRowTotalAfterChanged(view, 3));
            Assert.Equal(300m, OrderHelper.CalcRowTotalAfterChanged(new Logistik.Models.OrderEntry.View.Order.OrderLine { Price = 100 }, 3));
            // With neither price set there is nothing to multiply, so the result is null.
            Assert.Null(OrderHelper.CalcRowTotalAfterChanged(new Logistik.Models.OrderEntry.View.Order.OrderLine(), 3));

            // Sent rows: percent and currency as discounts, a new price as the price, none lets the
            // server price the row; removed and not-to-save rows stay on the device.
            var rows = OrderHelper.CreateOrderRowsForSendingRequest(new[]
            {
                new Line { ArtNr = "A", RowNumber = 1, RowType = Defs.TypeOfRow.art, QuantityOrdered = 1, DiscountType = DiscountType.Percent, Discount = 10 },
                new Line { ArtNr = "B", RowNumber = 2, RowType = Defs.TypeOfRow.art, QuantityOrdered = 1, DiscountType = DiscountType.Currency, Discount = 15 },
                new Line { ArtNr = "C", RowNumber = 3, RowType = Defs.TypeOfRow.art, QuantityOrdered = 1, DiscountType = DiscountType.NewPrice, Price = 50, Discount = 50 },
                new Line { ArtNr = "D", RowNumber = 4, RowType = Defs.TypeOfRow.art, QuantityOrdered = 1, Price = 70 },
                new Line { ArtNr = "E", RowNumber = 5, RowType = Defs.TypeOfRow.art, Removed = true },
                new Line { ArtNr = "F", RowNumber = 6, RowType = Defs.TypeOfRow.art, LineSaveState = Defs.LineSaveStates.DoNotSaveToGalbemex },
            }).ToList();
            // Null values become empty strings in the interpolation. A sends only a percent and B
            // only an amount. C's new price goes out as the price, with no discount. D's price of
            // 70 is not sent at all. E and F produce no rows.
            Assert.Equal(new[] { "A:10::", "B::15:", "C:::50", "D:::" },
                rows.Select(r => $"{r.ArticleNr}:{r.Price.DiscountPercent}:{r.Price.DiscountCurrency}:{r.Price.Price}"));
        }
    }
}

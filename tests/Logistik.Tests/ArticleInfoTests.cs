/*
 * Each test drives a phone through text commands against its own new Server and checks the screen
 * text that Phone.Do returns. LoggedIn prepares a signed-in phone on the main menu. Search runs
 * the menu search from there, so later commands in a test act on whatever screen that search left
 * open. The tests cover lookup by number and by name, the stock and booking card, a search with no
 * hit, and changes to stock place and barcode that a later search or scan must reflect.
 */
using Xunit;

namespace Logistik.Tests
{
    /// <summary>Article information by search or scan, and changing an article's stock place or barcode.</summary>
    public class ArticleInfoTests
    {
        /// <summary>
        /// Starts the main screen before configuring and signing in, so every test begins from the
        /// main menu. The make defaults to unknown, and the two scanning tests pass their own.
        /// </summary>
        static Phone LoggedIn(Server server, string make = "unknown")
        {
            var phone = new Phone(make);
            phone.Do("start MainActivity");
            phone.Configure(server);
            phone.LogIn("anna", "Lager123");
            return phone;
        }

        /// <summary>
        /// The field is the spinner position: these tests use 0 to search by article number and 1
        /// to search by name. The returned text is the screen after the search button is clicked.
        /// </summary>
        static string Search(Phone phone, int field, string text) =>
            phone.Do("menu menu_search", "select spinner1 " + field, "type edit1 " + text, "click button1");

        [Fact]
        public void SearchByArticleNumberOpensTheArticle()
        {
            using var server = new Server();
            var screen = Search(LoggedIn(server), 0, "20100");
            Assert.Contains("== Logistik.Activities.ArticleInformation", screen);
            Assert.Contains("artInfoArtNr TextView \"20100\"", screen);
            Assert.Contains("artInfoName TextView \"Skruvdragare 18V inkl 2 batterier\"", screen);
            Assert.Contains("artInfoStockPlace TextView \"B-01-1\"", screen);
        }

        [Fact]
        public void CardListsTheStockPerPlaceAndTheBookings()
        {
            using var server = new Server();
            var screen = Search(LoggedIn(server), 0, "10010");
            // Quantities are shown with a decimal comma, one place per line: here 140 at A-01-1
            // and 20 at INLEV. Bookings follow the same form, and the order booking is a negative
            // quantity written with the Unicode minus sign.
            Assert.Contains("artInfoStocks TextView \"A-01-1: 140,0\\nINLEV: 20,0\"", screen);
            Assert.Contains("artInfoBookings TextView \"Order 50231: \u221210,0\\nInköp 7101: 200,0\"", screen);
        }

        [Fact]
        public void SearchByNameWithSeveralHitsOffersAPick()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            var screen = Search(phone, 1, "Träskruv");
            Assert.Contains("-- dialog: \"Välj artikel\"", screen);
            Assert.Contains("inventory_list_artnr=\"10010\"", screen);
            Assert.Contains("[1] inventory_list_artnr=\"10011\"", screen);
            // Dialog item 1 is the second hit, so the card opens for 10011.
            screen = phone.Do("dialog item 1");
            Assert.Contains("artInfoArtNr TextView \"10011\"", screen);
        }

        [Fact]
        public void SearchWithoutHitStaysOnTheMenu()
        {
            using var server = new Server();
            var screen = Search(LoggedIn(server), 1, "Finnsinte");
            Assert.Contains("toast: Ingen artikel hittades: Finnsinte", screen);
            Assert.StartsWith("== Logistik.MainActivity", screen);
        }

        [Fact]
        public void PlacedArticleIsFoundAtItsNewStockPlace()
        {
            using var server = new Server();
            var phone = LoggedIn(server, "CIPHERLAB");
            phone.Do("start articleChangeStockPlace");
            var screen = phone.Do("scan 7312345001035");
            Assert.Contains("prodNoDialogTxt TextView \"10020\"", screen);
            screen = phone.Do("type stockplaceDialogTxt D-09-9", "dialog positive");
            Assert.Contains("toast: Lyckades att spara ny information", screen);
            Assert.Contains("inventory_list_stockplace=\"D-09-9\"", screen);
            phone.Do("back");
            screen = Search(phone, 0, "10020");
            Assert.Contains("artInfoStockPlace TextView \"D-09-9\"", screen);
        }

        [Fact]
        public void ChangedBarcodeFindsTheArticleWhenScanned()
        {
            using var server = new Server();
            var phone = LoggedIn(server, "CIPHERLAB");
            Search(phone, 0, "10020");
            var screen = phone.Do("menu action_changeStockplace", "type barcodeDialogTxt 7312345009994", "dialog positive");
            Assert.Contains("artInfoBarcode TextView \"7312345009994\"", screen);
            screen = phone.Do("back", "scan 7312345009994");
            Assert.Contains("artInfoArtNr TextView \"10020\"", screen);
            screen = phone.Do("back", "scan 7312345001035");
            // The old barcode no longer finds the article, so the new barcode replaced it rather
            // than being added beside it.
            Assert.Contains("toast: Ingen artikel hittades:", screen);
        }
    }
}

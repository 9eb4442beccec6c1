/*
 * Drives the warehouse app through a simulated phone against a local server to check stock-take
 * journals end to end. Each test signs in, opens the stock-take list and steps through screens
 * with scripted commands; `Phone.Do` returns the resulting screen as text, and the assertions
 * search that text for views and attribute values. After a journal is completed,
 * `FiguratorSdk.Stock` reads the server's stock per product and location. This shows that counts
 * entered on the phone reach the server, and that refused input leaves the server's stock
 * unchanged.
 */
using Xunit;

namespace Logistik.Tests
{
    public class StockTakeTests
    {
        [Fact]
        public void Counting_a_journal_and_completing_it_sets_the_servers_stock()
        {
            // Each test creates and disposes its own Server, so the stock figures asserted below
            // do not depend on what other tests have posted.
            using var server = new Server();
            var phone = new Phone("FOXCONN");
            // Signing in must reach the main activity before any `start` command can open a
            // screen.
            Assert.Contains("Logistik.MainActivity", phone.ConfigureFigurator(server, "lager", "lager1"));

            // Item 0 of the journal list opens the first journal; its heading confirms which one
            // was opened.
            var screen = phone.Do("start StockTake", "item recyclerView1 0");
            Assert.Contains("Inventering gång A", screen);

            // A line counted by hand, a line found by scanning its product (and counted up by scanning).
            phone.Do("item productinfolines 0", "type editTextProductJournalLinesCounted 80", "click saveButton");
            Assert.Contains("Lasyr vit 3 l", phone.Do("scan 7350012340059"));
            // The scan adds one to whatever the count field holds, so typing 4 and then scanning
            // gives 5.00.
            Assert.Contains("\"5.00\"", phone.Do("type editTextProductJournalLinesCounted 4", "scan 7350012340059"));
            phone.Do("click saveButton");

            // An article that is not on the journal, found by its name, counted on a location and serial number.
            phone.Do("menu menu_search", "select spinnerSearchEntity 1", "type orderEntrySearchResultLayout Kapsåg", "key ime",
                "type availableProductLocationsAC A-02", "item availableProductLocationsAC 0",
                "type serialNumberAC KS", "item serialNumberAC 1", "type editTextProductJournalLinesCounted 0");
            // Saving returns to the journal details, where each line shows its counted quantity,
            // product text and serial number as attributes.
            screen = phone.Do("click saveButton");
            Assert.Contains("counted=\"80\"", screen);
            Assert.Contains("counted=\"5\"", screen);
            Assert.Contains("text=\"Kapsåg 305 mm\"", screen);
            Assert.Contains("tv_val_serial_number=\"KS-0002\"", screen);

            // Completing asks for confirmation; the positive answer posts the journal and returns
            // to the list, which no longer shows INV-2412.
            screen = phone.Do("click savingOrderBtn", "dialog positive");
            Assert.Contains("Logistik.StockTake", screen);
            Assert.DoesNotContain("INV-2412", screen);

            // The hand count sets A-01-01 to 80, the scanned line gives 5, and the serial-numbered
            // line gives 1 even though 0 was typed; 20015 at A-01-02 keeps 12.
            Assert.Equal(80m, FiguratorSdk.Stock(server, "20015", "A-01-01"));
            Assert.Equal(12m, FiguratorSdk.Stock(server, "20015", "A-01-02"));
            Assert.Equal(5m, FiguratorSdk.Stock(server, "40050", "A-01-02"));
            Assert.Equal(1m, FiguratorSdk.Stock(server, "30001", "A-02-01"));
        }

        [Fact]
        public void Scanning_the_product_on_an_uncounted_line_counts_it_up_from_one()
        {
            using var server = new Server();
            var phone = new Phone("FOXCONN");
            Assert.Contains("Logistik.MainActivity", phone.ConfigureFigurator(server, "lager", "lager1"));

            var screen = phone.Do("start StockTake", "item recyclerView1 0", "scan 7350012340059");
            // The first scan only opens the matching line, leaving the count empty.
            Assert.Contains("editTextProductJournalLinesCounted EditText \"\"", screen);
            // A second scan counts up from the empty field, giving 1.00.
            Assert.Contains("editTextProductJournalLinesCounted EditText \"1.00\"", phone.Do("scan 7350012340059"));
        }

        [Fact]
        public void A_locked_journal_a_line_without_location_and_a_batch_product_without_batch_are_refused()
        {
            using var server = new Server();
            var phone = new Phone("FOXCONN");
            Assert.Contains("Logistik.MainActivity", phone.ConfigureFigurator(server, "lager", "lager1"));

            // INV-2413 is held by anna: the journal does not open, the user may leave or take over.
            var screen = phone.Do("start StockTake", "item recyclerView1 1");
            Assert.Contains("Journalen är låst", screen);
            Assert.DoesNotContain("productid=", screen);
            // The negative answer leaves the journal unopened and returns to the list.
            Assert.Contains("Logistik.StockTake", phone.Do("dialog negative"));

            // Opening it again and answering positively takes the journal over and shows its
            // lines.
            screen = phone.Do("item recyclerView1 1", "dialog positive");
            Assert.Contains("productid=\"10020\"", screen);

            // JournalValidator: a new line needs a location.
            screen = phone.Do("menu menu_search", "select spinnerSearchEntity 1", "type orderEntrySearchResultLayout Lasyr", "key ime",
                "type editTextProductJournalLinesCounted 3", "click saveButton");
            // The refused save keeps the edit screen and the product text open, so the user can
            // add the location.
            Assert.Contains("toast: Lagerplats saknas", screen);
            Assert.Contains("\"Lasyr vit 3 l\"", screen);
            Assert.Contains("ProductJournalItemEdit", screen);
            phone.Do("back");

            // The line of a batch-managed product, counted without a batch, is refused at completion.
            phone.Do("item productinfolines 0", "type editTextProductJournalLinesCounted 12", "click saveButton");
            // Completion is refused here, so the phone stays on the journal details instead of
            // returning to the list.
            screen = phone.Do("click savingOrderBtn", "dialog positive");
            Assert.Contains("needs a batch or serial number", screen);
            Assert.Contains("Logistik.ProductJournalDetails", screen);
            // The refused completion leaves B-01-01 at its earlier 46, not the 12 that was typed.
            Assert.Equal(46m, FiguratorSdk.Stock(server, "10020", "B-01-01"));
        }
    }
}

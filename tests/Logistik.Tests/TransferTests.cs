/*
 * Drives transfer journals through the simulated phone and checks that stock moves between
 * locations on the server. A shared helper signs in, creates journal FL-0002 and picks product
 * 20015 with a source and a target location. The tests then save lines, complete the journal and
 * compare the server's per-location stock with the expected figures. One test also reads the
 * posted journals through the SDK provider. This shows that the completed journal is recorded as
 * posted.
 */
using Dpab.Figurator.Libs.Sdk.Features.Application.Context;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Interfaces;
using Xunit;

namespace Logistik.Tests
{
    public class TransferTests
    {
        /// <summary>Signed in on warehouse HUVUDLAGER, a new transfer journal with product 20015 found by its name (A-01-01 holds 85 available).</summary>
        private static Phone NewJournalWithProduct(Server server)
        {
            var phone = new Phone("FOXCONN");
            Assert.Contains("Logistik.MainActivity", phone.ConfigureFigurator(server, "lager", "lager1"));
            // The list already holds FL-0001, so the new journal uses the next id.
            Assert.Contains("FL-0001", phone.Do("start ArticleChangeItemList"));
            var screen = phone.Do("click addJournalBtn", "type CreateTransferJournal_JournalId FL-0002",
                "type CreateTransferJournal_Name Flytt regel", "click CreateTransferJournal_Save");
            Assert.Contains("JournalName TextView \"Flytt regel\"", screen);
            screen = phone.Do("menu menu_search", "select spinnerSearchEntity 1", "type orderEntrySearchResultLayout Träskruv", "key ime");
            Assert.Contains("available_quantity TextView \"85.00\"", screen);
            // The source location defaults to A-01-01, the location shown with 85 available.
            Assert.Contains("selectAcceptanceAC AutoCompleteTextView \"A-01-01\"", screen);
            // Typing the prefix and choosing item 1 selects A-01-02 as the target, as the saved
            // line's target attribute confirms.
            phone.Do("type findAcceptance A-01-", "item findAcceptance 1");
            return phone;
        }

        [Fact]
        public void Moving_stock_with_a_new_transfer_journal_moves_it_on_the_server()
        {
            using var server = new Server();
            var phone = NewJournalWithProduct(server);

            // Saving a quantity of 3 adds a line that moves stock from A-01-01 to A-01-02.
            var screen = phone.Do("type artNumber 3", "click saveButton");
            Assert.Contains("locationid=\"A-01-01\"", screen);
            Assert.Contains("targetlocationid=\"A-01-02\"", screen);
            Assert.Contains("Träskruv 4,0x40 (200 st)", screen);

            screen = phone.Do("click savingOrderBtn", "dialog positive");
            Assert.Contains("ArticleChangeItemList", screen);
            Assert.DoesNotContain("FL-0002", screen);

            // Worked numbers: A-01-01 drops from 85 to 82, and A-01-02 rises from 12 to 15.
            Assert.Equal(82m, FiguratorSdk.Stock(server, "20015", "A-01-01"));
            Assert.Equal(15m, FiguratorSdk.Stock(server, "20015", "A-01-02"));
            // The test signs in on the SDK side before resolving the provider, then asks for the
            // first page of up to 10 posted journals.
            FiguratorSdk.SignIn(server);
            var posted = CustomContext.Resolve<IProductTransferJournalProvider>().GetListAsync(new ProductJournalListQuery { Posted = true }, 1, 10).GetAwaiter().GetResult();
            Assert.Contains(posted.Data, j => j.JournalId == "FL-0002");
        }

        [Fact]
        public void A_quantity_above_what_the_source_holds_is_refused()
        {
            using var server = new Server();
            var phone = NewJournalWithProduct(server);

            // Typing 600 is more than the 85 available at the source, so the save is refused with
            // a toast naming that limit.
            var screen = phone.Do("type artNumber 600", "click saveButton");
            Assert.Contains("toast: Quantity need to be less or equal to 85", screen);
            Assert.Contains("TransferProductToOtherLocationActivity", screen);

            // Going back shows the journal without any line, and the source still holds 85.
            Assert.DoesNotContain("productid=", phone.Do("back"));
            Assert.Equal(85m, FiguratorSdk.Stock(server, "20015", "A-01-01"));
        }

        [Fact]
        public void Batches_typed_on_new_lines_and_changed_on_an_edited_line_are_moved()
        {
            using var server = new Server();
            var phone = new Phone("FOXCONN");
            Assert.Contains("Logistik.MainActivity", phone.ConfigureFigurator(server, "lager", "lager1"));
            phone.Do("start ArticleChangeItemList", "click addJournalBtn", "type CreateTransferJournal_JournalId FL-0002",
                "type CreateTransferJournal_Name Flytt batch", "click CreateTransferJournal_Save");

            // 10020 holds stock at its standard location B-01-01, so the screen stacks a second batch field on the first.
            foreach (var (quantity, target) in new[] { (5, 1), (3, 2) })
                phone.Do("menu menu_search", "type orderEntrySearchResultLayout 10020", "key ime", "type batchNumberAC B2411",
                    "type artNumber " + quantity, "type findAcceptance A-", "item findAcceptance " + target, "click saveButton");
            // Item 1 is the second line, the one with 3; its batch is changed to B2412 before
            // completion.
            var screen = phone.Do("item productinfolines 1", "type batchNumberAC B2412", "click saveButton");
            Assert.Contains("tv_val_batch_id=\"B2412\"", screen);
            Assert.Contains("ArticleChangeItemList", phone.Do("click savingOrderBtn", "dialog positive"));

            // Worked numbers: B2411 drops by 5 and B2412 by 3 at B-01-01, so they started at 36
            // and 10, which is the 46 held there in total.
            Assert.Equal(31m, FiguratorSdk.Stock(server, "10020", "B-01-01", "B2411"));
            Assert.Equal(5m, FiguratorSdk.Stock(server, "10020", "A-01-02", "B2411"));
            Assert.Equal(7m, FiguratorSdk.Stock(server, "10020", "B-01-01", "B2412"));
            Assert.Equal(3m, FiguratorSdk.Stock(server, "10020", "A-02-01", "B2412"));
        }
    }
}

using Dpab.Figurator.Libs.Sdk.Features.Api.Exceptions;
using Dpab.Figurator.Libs.Sdk.Features.Application.Context;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Interfaces;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Xunit;

namespace Logistik.Tests
{
    /// <summary>The Figurator SDK (lib/) against the server stand-in, signed in as a Figurator user.</summary>
    internal static class FiguratorSdk
    {
        public static void SignIn(Server server, string user = "lager", string password = "lager1", string company = "Nordvik Trävaror AB")
        {
            CustomContext.Set("BaseUrl", server.Url);
            CustomContext.Set("Username", user);
            CustomContext.Set("Password", password);
            CustomContext.Set("CompanyId", company);
        }

        /// <summary>The server's available stock of the product at the location (of one batch when given).</summary>
        public static decimal Stock(Server server, string productId, string locationId, string batch = null)
        {
            SignIn(server);
            var product = CustomContext.Resolve<IProductProvider>().GetProductAsync(productId).GetAwaiter().GetResult();
            return product.ProductStock.Where(s => s.LocationId == locationId && (batch == null || s.TrackingBatchId == batch)).Sum(s => s.Available);
        }
    }

    public class SdkTests
    {
        [Fact]
        public async Task Paging_through_PaginatedResponse_reaches_every_item_once()
        {
            using var server = new Server();
            FiguratorSdk.SignIn(server);
            var products = CustomContext.Resolve<IProductProvider>();

            var ids = new List<string>();
            int total;
            var page = 1;
            do
            {
                var response = await products.GetProductsAsync(null, page++, 2);
                Assert.True(response.Data.Count <= 2);
                ids.AddRange(response.Data.Select(p => p.Id));
                total = response.Meta.TotalCount;
            }
            while (ids.Count < total && page < 10);

            Assert.Equal(5, total);
            Assert.Equal(total, ids.Distinct().Count());
        }

        [Fact]
        public async Task Query_of_the_journal_list_selects_posted_or_open_journals()
        {
            using var server = new Server();
            FiguratorSdk.SignIn(server);
            var journals = CustomContext.Resolve<IProductStockTakeJournalProvider>();

            var open = await journals.GetListAsync(new ProductJournalListQuery { Posted = false }, 1, 10);
            var posted = await journals.GetListAsync(new ProductJournalListQuery { Posted = true }, 1, 10);

            Assert.Equal(new[] { "INV-2412", "INV-2413" }, open.Data.Select(j => j.JournalId));
            Assert.Equal(new[] { "INV-2411" }, posted.Data.Select(j => j.JournalId));
        }

        [Fact]
        public async Task Error_status_becomes_the_api_exception_with_the_servers_reason()
        {
            using var server = new Server();
            FiguratorSdk.SignIn(server);

            // 404: a product the company does not have.
            await Assert.ThrowsAsync<NotFoundException>(() => CustomContext.Resolve<IProductProvider>().GetProductAsync("99999"));

            // 409: a journal id that is taken; the message is the server's.
            var transfers = CustomContext.Resolve<IProductTransferJournalProvider>();
            var taken = await Assert.ThrowsAsync<ValidationException>(() => transfers.PostAsync(new ProductTransferJournal { JournalId = "FL-0001", Name = "x" }));
            Assert.Contains("FL-0001", taken.Message);

            // 422: a transfer that moves more than the source holds (U-02 holds 120.5).
            var journal = await transfers.PostAsync(new ProductTransferJournal { JournalId = "FL-T1", Name = "för mycket" });
            await CustomContext.Resolve<IProductTransferJournalLineProvider>().PostAsync(journal.JournalId, new ProductTransferJournalLine
            {
                ProductId = "10010", WarehouseId = "UTELAGER", LocationId = "U-02", ToWarehouseId = "UTELAGER", ToLocationId = "U-01", Quantity = 500,
            });
            await Assert.ThrowsAsync<ValidationException>(() => transfers.CommitJournalAsync(journal.JournalId));
            Assert.Equal(120.5m, FiguratorSdk.Stock(server, "10010", "U-02"));

            // A wrong password never gets a token.
            FiguratorSdk.SignIn(server, password: "fel");
            await Assert.ThrowsAsync<HttpRequestException>(() => CustomContext.Resolve<IProductProvider>().GetProductAsync("10010"));
        }
    }
}

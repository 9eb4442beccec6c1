/*
 * Builds stock journal lines from an order-entry Article. Each conversion copies the article
 * number, description and quantity into the matching journal line type. The stock-take model
 * conversion wraps the plain stock-take line, so both stock-take outputs always carry the same
 * field values.
 */
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Logistik.Erp.Figurator.Modules.StockTake.Adapters;
using Logistik.Models.OrderEntry.View;

namespace Logistik.Extensions;

public static class ArticleExtension
{
    /// <summary>
    /// The counted quantity is set equal to the article quantity, so the line starts with no
    /// difference. Location, batch and serial number are empty strings rather than null.
    /// </summary>
    public static ProductStockTakeJournalLine ConvetToProductStockTakeJournalLine(this Article article)
    {
        return new ProductStockTakeJournalLine
        {
            Quantity = article.Quantity,
            Counted = article.Quantity,
            LocationId = string.Empty,
            ProductId = article.ArtNr,
            Text = article.Description,
            BatchId = string.Empty,
            SerialNumber = string.Empty
        };
    }

    /// <summary>
    /// Wraps the line from ConvetToProductStockTakeJournalLine and starts it unchanged.
    /// </summary>
    public static ProductStockTakeJournalLineModel ConvetToProductStockTakeJournalLineModel(this Article article)
    {
        return new ProductStockTakeJournalLineModel
        {
            productStockTakeJournalLine = article.ConvetToProductStockTakeJournalLine(),
            Changed = false
        };
    }

    /// <summary>
    /// Source and destination locations are both the article's StockPlace. The journal id is
    /// supplied by the caller.
    /// </summary>
    public static ProductTransferJournalLine ConvetToProductTransferJournalLine(this Article article, string journalId)
    {
        return new ProductTransferJournalLine
        {
            Quantity = article.Quantity,
            LocationId = article.StockPlace,
            ProductId = article.ArtNr,
            Text = article.Description,
            ToLocationId = article.StockPlace,
            JournalId = journalId
        };
    }
}

using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models;

namespace Logistik.Erp.Figurator.Modules.StockTake.Adapters
{
    /// <summary>
    /// A stock-take journal line as listed, and whether it was changed on the device.
    /// </summary>
    public class ProductStockTakeJournalLineModel
    {
        public ProductStockTakeJournalLine productStockTakeJournalLine { get; set; }

        public bool Changed { get; set; }
    }
}

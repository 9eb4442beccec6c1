using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;

namespace Logistik.Erp.Figurator.Modules.StockTake.Adapters
{
    /// <summary>
    /// A journal line (stock take or transfer) as listed, and whether it was changed on the device.
    /// </summary>
    public class ProductJournalLineModel
    {
        public ProductJournalLineCommon productStockTakeJournalLine { get; set; }

        public bool Changed { get; set; }
    }
}

using Logistik.Models;

namespace Logistik.Controllers
{
    /// <summary>
    /// Shared state of the goods-receipt screens and the quantity/rest rules of purchase lines.
    /// </summary>
    public class PurchaseController
    {
        private static PurchaseController instance;

        public static PurchaseController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PurchaseController();
                }

                return instance;
            }
        }

        public enum PurchaseSort
        {
            PurchaseNo
        }

        /// <summary>
        /// The purchase line being received.
        /// </summary>
        public PurchaseLineModel PurchaseProduct { get; set; }

        /// <summary>
        /// The purchase lines as the server sent them.
        /// </summary>
        public List<PurchaseLineModel> PurchaseItemsGalbemexOriginal { get; set; } = new List<PurchaseLineModel>();

        /// <summary>
        /// Each line takes the expected quantity of its original row (same purchase and row
        /// number); on a line with something picked, a rest the user did not set becomes what is
        /// still expected after the quantity already picked (a rest set before any pick would
        /// show in PurchaseProduct's rest field and be taken as typed). The lines come back
        /// ordered by the sort key.
        /// </summary>
        public List<PurchaseLineModel> ApplyLogicalStuffForQuantityAndRest(PurchaseSort sort, List<PurchaseLineModel> original, List<PurchaseLineModel> lines)
        {
            foreach (var line in lines)
            {
                var originalLine = original?.FirstOrDefault(x => x.PurchaseNo == line.PurchaseNo && x.RowNr == line.RowNr);
                if (originalLine != null)
                {
                    line.ExpectedNo = originalLine.ExpectedNo;
                }

                if (!line.RestSetByUser && line.QuantityAlreadyPicked > 0)
                {
                    line.Rest = Math.Max(0, line.ExpectedNo - line.QuantityAlreadyPicked);
                }
            }

            switch (sort)
            {
                case PurchaseSort.PurchaseNo:
                default:
                    return lines.OrderBy(x => x.PurchaseNo).ThenBy(x => x.RowNr).ToList();
            }
        }
    }
}

/*
 * PurchaseLineSubModule is one detail record under a purchase line: serial, batch, best-before,
 * picked, expected and rest amounts. It links to its line through the strings Bestnr and
 * BestLineNr. The constructor sets nothing, so strings start null, unlike OrderSubModule.
 */
using SQLite;

namespace Logistik.Models
{
    public class PurchaseLineSubModule
    {
        [AutoIncrement, PrimaryKey, NotNull]
        public int Id { get; set; }
        public string Bestnr { get; set; }
        public string BestLineNr { get; set; }
        public string ArtNr { get; set; }
        public string ArtName { get; set; }
        public string SerialNumber { get; set; }
        public string BatchNumber { get; set; }
        public string BestBefore { get; set; }
        public decimal PickedItems { get; set; }
        public string OriginalBarcode { get; set; }
        public decimal ExpectedItems { get; set; }
        public string Unit { get; set; }
        public int ArticlesScanned { get; set; }
        public decimal Rest { get; set; }


        public PurchaseLineSubModule() 
        {
        }
    }
}

/*
 * Plain data holder for one article row. It adds these fields to the order-entry Article view: id,
 * article number, two descriptions, unit, price, three stock quantities, the SetAsRest flag,
 * barcode, two remarks and a stock place. It has no behavior of its own.
 */
namespace Logistik
{
    public class ArticleInfo : Logistik.Models.OrderEntry.View.Article
    {
        public int Id { get; set; }

        public string? ArtNr { get; set; }

        public string? Description { get; set; }

        public string? ExtraDescription { get; set; }

        public string? Unit { get; set; }

        public decimal Price { get; set; }

        public decimal QuantityInStock { get; set; }

        public decimal QuantityAvailable { get; set; }

        public decimal QuantityOrderedInStock { get; set; }

        public bool SetAsRest { get; set; }

        public string? Barcode { get; set; }

        public string? Remark1 { get; set; }

        public string? Remark2 { get; set; }

        public string? StockPlace { get; set; }
    }
}

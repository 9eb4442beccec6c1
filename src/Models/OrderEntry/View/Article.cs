using OO4Service;

namespace Logistik.Models.OrderEntry.View
{
    /// <summary>
    /// An article as the order-entry and search screens show it, with stock figures, the chosen
    /// quantity and price, and the favourite template it belongs to. It travels between screens as
    /// JSON.
    /// </summary>
    public class Article
    {
        public int Id { get; set; }

        public string ArtNr { get; set; }

        public string Description { get; set; }

        public string ExtraDescription { get; set; }

        public string Unit { get; set; }

        public string Barcode { get; set; }

        public string Remark1 { get; set; }

        public string Remark2 { get; set; }

        public string StockPlace { get; set; }

        public string MainSupplier { get; set; }

        public string LocationId { get; set; }

        public string Batch { get; set; }

        public string SerialNumber { get; set; }

        public decimal? Price { get; set; }

        public string Currency { get; set; }

        public decimal? Weight { get; set; }

        public decimal Quantity { get; set; }

        public decimal? QuantityInStock { get; set; }

        public decimal? QuantityAvailable { get; set; }

        public decimal? QuantityOrderedInStock { get; set; }

        public bool SetAsRest { get; set; }

        public string TextRow { get; set; }

        public bool? Favorite { get; set; }

        public int Template { get; set; }

        public int SortId { get; set; }

        public string GroupNr { get; set; }

        public string GroupName { get; set; }

        /// <summary>
        /// Marked in a search list for adding several articles at once.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// An article from a search hit: number, names, unit, barcode, remarks, stock place and
        /// the stock figures.
        /// </summary>
        public static Article CreateFrom(SearchArticleResponseItem item)
        {
            return new Article
            {
                ArtNr = item.Nr,
                Description = item.Name,
                ExtraDescription = item.ExtraName,
                Unit = item.Unit,
                Barcode = item.Barcode,
                Remark1 = item.Remark1,
                Remark2 = item.Remark2,
                StockPlace = item.StockPlace,
                QuantityInStock = item.QuantityInStock,
                QuantityAvailable = item.Available
            };
        }

        /// <summary>
        /// An article read by number, with its price and currency when the request asked for
        /// them. The reserved quantity is what is in stock but not available.
        /// </summary>
        public static Article CreateFromGetArticleResponse(GetArticleResponse resp)
        {
            return new Article
            {
                ArtNr = resp.Nr,
                Description = resp.Name,
                ExtraDescription = resp.ExtraName,
                Unit = resp.Unit,
                Barcode = resp.Barcode,
                Remark1 = resp.Remark1,
                Remark2 = resp.Remark2,
                StockPlace = resp.StockPlace,
                MainSupplier = resp.MainSupplier,
                QuantityInStock = resp.QuantityInStock,
                QuantityAvailable = resp.Available,
                QuantityOrderedInStock = resp.QuantityInStock - resp.Available,
                Price = resp.Price,
                Currency = resp.Currency
            };
        }
    }
}

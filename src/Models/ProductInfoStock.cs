/*
 * ProductInfoStock holds stock, available and available-quantity figures for one location and
 * warehouse, collected in ProductInfoModel.Stocks.
 */
namespace Logistik.Models
{
    public class ProductInfoStock
    {
        public decimal StockQuantity { get; set; }
        public decimal Available { get; set; }
        public decimal AvailableQuantity { get; set; }
        public string LocationId { get; set; }
        public string WarehouseId { get; set; }
    }
}

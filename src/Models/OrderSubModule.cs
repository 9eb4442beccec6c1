/*
 * OrderSubModule is one detail record under an order line, such as serial number, batch,
 * best-before or SSCC. It links to its order by the string Ordernr and to its line by the string
 * OrderLineNr. The constructor sets most strings to "" (OriginalBarcode stays null).
 * GetCorrectDateFormat normalizes best-before text.
 */
using SQLite;
using System;

namespace Logistik.Models
{
    public class OrderSubModule
    {
        [AutoIncrement, PrimaryKey, NotNull]
        public int Id { get; set; }
        /// <summary>
        /// Ordernr is indexed, but OrderLineNr is a string while OrderLineModel.OrderLineNo is an
        /// int, so matching the two needs a conversion.
        /// </summary>
        [Indexed]
        public string Ordernr { get; set; }
        public string OrderLineNr { get; set; }
        public string ArtNr { get; set; }
        public string ArtName { get; set; }
        public string SerialNumber { get; set; }

        public string BatchNumber { get; set; }
        /// <summary>
        /// BestBefore is stored as text. Run it through GetCorrectDateFormat to get a uniform
        /// yyyy-MM-dd form.
        /// </summary>
        public string BestBefore { get; set; }
        public decimal PickedItems { get; set; }
        public string OriginalBarcode { get; set; }
        public string SSCC { get; set; }
        public string Unit { get; set; }

        public int ArticlesScanned { get; set; }

        /// <summary>
        /// ArticlesScanned and Id start at 0.
        /// </summary>
        public OrderSubModule()
        {
            Ordernr = string.Empty;
            OrderLineNr = string.Empty;
            ArtNr = string.Empty;
            SerialNumber = string.Empty;
            BatchNumber = string.Empty;
            BestBefore = string.Empty;
            SSCC = string.Empty;
            PickedItems = decimal.Zero;
            ArtName = string.Empty;
            Unit = string.Empty;
        }

        /// <summary>
        /// The text is parsed with the current culture and any time of day is dropped. Null or ""
        /// returns "", and text that cannot be parsed throws a FormatException.
        /// </summary>
        public static string GetCorrectDateFormat(string date)
        {
            if (!string.IsNullOrEmpty(date))
                return Convert.ToDateTime(date).ToString("yyyy-MM-dd");
            else
                return string.Empty;
        }
    }
}

namespace Logistik
{
    /// <summary>
    /// An EAN-13 read by EANParser. For in-store codes (first digit 2) the article part and the
    /// amount are taken apart.
    /// </summary>
    public class EanBarcode
    {
        /// <summary>
        /// The screens name the same kinds differently: Article is EAN, and Weight and
        /// EAN13_VariableAmount are EAN_Weight (the weighed code whose amount is added up).
        /// </summary>
        public enum BarcodeType
        {
            /// <summary>
            /// In-store code (prefix 27 to 29) with no amount in it.
            /// </summary>
            None,
            EAN,
            EAN_Weight,
            EAN_Price,
            Article = EAN,
            Weight = EAN_Weight,
            EAN13_VariableAmount = EAN_Weight
        }

        public BarcodeType TypeOfBarcode { get; set; }

        /// <summary>
        /// The article digits of an in-store code (digits 3 to 7); with "20" before and "00000"
        /// after it gives the code the article is stored under, whatever amount was scanned.
        /// </summary>
        public string CompositeArtno { get; set; }

        /// <summary>
        /// The weight in kilograms for EAN_Weight; null for the other kinds.
        /// </summary>
        public decimal? Quantity { get; set; }
    }
}

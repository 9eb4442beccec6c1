namespace Logistik
{
    /// <summary>
    /// The GS1 application identifiers of one scan that the app uses, as the raw texts of the
    /// element strings. Dates are YYMMDD; an identifier missing from the scan is null.
    /// </summary>
    public class AiCode
    {
        /// <summary>
        /// AI 00, serial shipping container code.
        /// </summary>
        public string SSCC { get; set; }

        /// <summary>
        /// AI 01, GTIN of the item itself.
        /// </summary>
        public string GTIN { get; set; }

        /// <summary>
        /// AI 02, GTIN of the trade items contained in a logistic unit.
        /// </summary>
        public string GTINorContent { get; set; }

        /// <summary>
        /// AI 10, batch or lot number.
        /// </summary>
        public string Batchnr { get; set; }

        /// <summary>
        /// AI 21, serial number.
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// AI 15, best before date.
        /// </summary>
        public string BestByDate { get; set; }

        /// <summary>
        /// AI 17, expiration date.
        /// </summary>
        public string ExpireDate { get; set; }

        /// <summary>
        /// AI 30, variable count of items.
        /// </summary>
        public string Quantity { get; set; }

        /// <summary>
        /// AI 37, count of the trade items (AI 02) contained in a logistic unit.
        /// </summary>
        public string ContentQuantity { get; set; }

        /// <summary>
        /// AI 310n, net weight in kilograms.
        /// </summary>
        public decimal? NetWeightKg { get; set; }

        /// <summary>
        /// AI 311n, length in metres.
        /// </summary>
        public decimal? LengthM { get; set; }

        /// <summary>
        /// AI 315n, net volume in litres.
        /// </summary>
        public decimal? NetVolumeL { get; set; }
    }
}

/*
 * PurchaseLineModel is a stored purchase line: product identity, ordered, expected, rest and
 * picked quantities, dates, and batch, serial and best-before. Quantities are doubles, while
 * DeliveryRemainder is a decimal. DeliveryNote_ToCreate gathers lines, purchase heads, a delivery
 * note number and a supplier number into one object, and its constructor gives empty lists and
 * strings.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace Logistik.Models
{
    public class PurchaseLineModel
    {
        /// <summary>
        /// The primary key here is the lowercase id, assigned by SQLite on insert.
        /// </summary>
        [AutoIncrement, PrimaryKey, NotNull]
        public int id { get; set; }
        [MaxLength(30)]
        public string ProductNo { get; set; }
        [MaxLength(50)]
        public string ProductName { get; set; }
        [MaxLength(50)]
        public string Barcode { get; set; }
        [MaxLength(50)]
        public string ExtraName { get; set; }
        public double PurchaseNo { get; set; }
        public double ExpectedNo { get; set; }
        public double Rest { get; set; }
        public bool RestFlagIsSet { get; set; }
        /// <summary>
        /// QuantityPicked and QuantityAlreadyPicked are separate doubles. Nothing here keeps them
        /// in step with Rest.
        /// </summary>
        public double QuantityPicked { get; set; }
        public double QuantityAlreadyPicked { get; set; }
        public bool ChangesMade { get; set; }
        public int RowNr { get; set; }
        public string PurchaseDate { get; set; }
        public string Unit { get; set; }
        public string MainSupplierNr { get; set; }
        public string BatchNr { get; set; }
        public string SerialNr { get; set; }
        /// <summary>
        /// BestBefore is a nullable DateTime, while PurchaseLineSubModule keeps its BestBefore as a
        /// string.
        /// </summary>
        public DateTime? BestBefore { get; set; }

        public int Mode { get; set; }

        public bool IsTextRow { get; set; }
        public bool RestSetByUser { get; set; }
        public string LocationId { get; set; }
        public string PurchaseId { get; set; }
        /// <summary>
        /// Status is a long that defaults to 0.
        /// </summary>
        public long Status { get; set; }
        public decimal DeliveryRemainder { get; set; }
        public string ExternalId { get; set; }

        /// <summary>
        /// The empty constructor leaves every string null and every number and flag at 0 or false.
        /// </summary>
        public PurchaseLineModel() {  }
    }

    public class DeliveryNote_ToCreate
    {
        public List<PurchaseLineModel> purchaseLines { get; set; }
        public List<PurchaseModel> purchaseHead { get; set; }
        public string DeliveryNoteNr { get; set; }
        public string SupplierNr { get; set; }

        /// <summary>
        /// Lists and strings start empty, so callers can add lines and heads without null checks.
        /// </summary>
        public DeliveryNote_ToCreate()
        {
            DeliveryNoteNr = string.Empty;
            SupplierNr = string.Empty;
            purchaseHead = new List<PurchaseModel>();
            purchaseLines = new List<PurchaseLineModel>();
        }
    }
}

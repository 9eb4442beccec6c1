/*
 * ProductDeliveryModel is a stored row for one product movement: product, date, quantity, prices,
 * accounting references, and batch, serial and best-before. DeliveryIn and DeliveryOut flag the
 * direction. There is no constructor logic, so strings start null and numbers 0.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Logistik.Models
{

    public class ProductDeliveryModel
    {
        /// <summary>
        /// Id is assigned by SQLite on insert.
        /// </summary>
        [AutoIncrement, PrimaryKey, NotNull]
        public int Id { get; set; }
        [MaxLength(50)]
        public string ProdNo { get; set; }
        [MaxLength(50)]
        public string ProdName { get; set; }
        /// <summary>
        /// DateDelivery is text of at most 50 characters, not a DateTime, so the caller must parse
        /// it before comparing dates.
        /// </summary>
        [MaxLength(50)]
        public string DateDelivery { get; set; }
        [MaxLength(30)]
        public string Unit { get; set; }
        public double Quantity { get; set; }
        public double Price { get; set; }
        public double ShippingPrice { get; set; }
        [MaxLength(30)]
        public string Comment { get; set; }
        [MaxLength(30)]
        public string Account { get; set; }
        [MaxLength(30)]
        public string Resenh { get; set; }
        [MaxLength(30)]
        public string Project { get; set; }
        /// <summary>
        /// The two flags are independent. Nothing here stops both, or neither, from being set.
        /// </summary>
        public bool DeliveryIn { get; set; }
        public bool DeliveryOut { get; set; }
        public string BatchNr { get; set; }
        public string SerialNr { get; set; }
        /// <summary>
        /// BestBefore is a nullable DateTime here, unlike the string form used in the sub-module
        /// records.
        /// </summary>
        public DateTime? BestBefore { get; set; }
        public string LineText { get; set; }
    }
}

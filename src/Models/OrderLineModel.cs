/*
 * OrderLineModel is the stored form of one order line: product identity, stock place, and ordered,
 * picked and remaining quantities. The constructor fills the strings with "" and the numbers with
 * zero, so a fresh line has almost no null fields. SubModules holds the line's detail records in
 * memory only, because it is neither stored nor serialized. CreateFrom starts a new line from a
 * product lookup result and marks it as changed.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace Logistik.Models
{
    public class OrderLineModel
    {
        /// <summary>
        /// Id is assigned by SQLite on insert, so it stays 0 until the row has been saved.
        /// </summary>
        [AutoIncrement, PrimaryKey, NotNull]
        public int Id { get; set; }
        /// <summary>
        /// These attributes apply to OrderNo despite the blank line. The index serves lookups of
        /// all lines of one order.
        /// </summary>
        [MaxLength(30), Indexed]

        public string OrderNo { get; set; }
        public int OrderLineNo { get; set; }
        public string ExternalId { get; set; }
        [MaxLength(30)]
        public string ProductNo { get; set; }
        [MaxLength(50)]
        public string ProductName { get; set; }
        [MaxLength(50)]
        public string BarCode { get; set; }
        /// <summary>
        /// PickedItems is a decimal, while the ordered and left-to-pick quantities are doubles, so
        /// comparing them needs an explicit conversion.
        /// </summary>
        public decimal PickedItems { get; set; }
        public double QuantityOrdered { get; set; }
        public double QuantityLeftToPick { get; set; }
        public bool ChangesMade { get; set; }
        public string StockPlace { get; set; }
        public string ServerResponse { get; set; }
        /// <summary>
        /// These are nullable, but the constructor sets them to 0, so they are null only if
        /// assigned null later or loaded as null.
        /// </summary>
        public decimal? QtyOrderedOriginal { get; set; }
        public decimal? QtyDeliveredOriginal { get; set; }
        public string MyTexts { get; set; }
        public string Unit { get; set; }
        public decimal Weight { get; set; }
        public int ActivityCall { get; set; }

        public bool IsEmptyRows { get; set; }
        public string ProductName_X { get; set; }
        /// <summary>
        /// SubModules is skipped by both SQLite and Json.NET. The detail records must be saved and
        /// reloaded separately, or they are lost.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public List<OrderSubModule> SubModules { get; set; } = new List<OrderSubModule>();

        /// <summary>
        /// Ids, quantities and ActivityCall start at 0, and IsEmptyRows and ChangesMade start
        /// false.
        /// </summary>
        public OrderLineModel()
        {
            SubModules = new List<OrderSubModule>();
            OrderNo = string.Empty;
            OrderLineNo = 0;
            ProductNo = string.Empty;
            ProductName = string.Empty;
            BarCode = string.Empty;
            PickedItems = decimal.Zero;
            QuantityOrdered = 0;
            QuantityLeftToPick = 0;
            ChangesMade = false;
            StockPlace = string.Empty;
            ServerResponse = string.Empty;
            // new decimal() is zero, so the original quantities start at 0, not null.
            QtyOrderedOriginal = new decimal();
            QtyDeliveredOriginal = new decimal();
            MyTexts = string.Empty;
            Unit = string.Empty;
            ProductName_X = string.Empty;
            Weight = Decimal.Zero;
        }


        /// <summary>
        /// The line copies barcode, number, names, unit and stock place, but no quantity or order
        /// number. Those stay at 0 and "". ChangesMade is true so the new line counts as modified.
        /// Any exception is caught, so a null productInfoModel returns an all-default line instead
        /// of throwing.
        /// </summary>
        internal static OrderLineModel CreateFrom(ProductInfoModel productInfoModel)
        {
            OrderLineModel ret = new OrderLineModel();
            try
            {
                ret.BarCode = productInfoModel.Barcode;
                ret.ProductNo = productInfoModel.ProdNo;
                ret.ProductName = productInfoModel.ProdName;
                ret.ProductName_X = productInfoModel.ExtraDescription;
                ret.Unit = productInfoModel.Unit;
                ret.StockPlace = productInfoModel.StockPlace;
                ret.ChangesMade = true;
                ret.SubModules = new List<OrderSubModule>();
            }
            catch (Exception)
            {
            }

            return ret;
        }
    }
}

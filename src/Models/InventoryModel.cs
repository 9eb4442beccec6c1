/*
 * Declares the sqlite-net row types used for product inventory counts. InventoryModel is the full
 * record for one product. InventoryOfflineModel is a slimmer row that can also travel between
 * Android components as a Parcelable. InventoryOfflineToReport holds only what is needed to send a
 * count. All three keep quantities and inventory dates as strings, so callers parse them before
 * doing arithmetic or comparisons.
 */
using SQLite;
using System;

namespace Logistik.Models
{

    /// <summary>
    /// Id is filled in by SQLite on insert through AutoIncrement, so a new object needs no id of
    /// its own.
    /// </summary>
    public class InventoryModel
    {
        [AutoIncrement]
        [PrimaryKey]
        [NotNull]
        public int Id { get; set; }
        /// <summary>
        /// Indexed gives ProdNo its own index, so lookups by product number avoid a full table
        /// scan; MaxLength sets the column size when sqlite-net creates the table.
        /// </summary>
        [MaxLength(50), Indexed]
        public string ProdNo { get; set; }
        [MaxLength(50)]
        public string ProdName { get; set; }
        [MaxLength(50)]
        public string QuantityToReport { get; set; }
        [MaxLength(50)]
        public string QuantityAlreadyReported { get; set; }
        public string Barcode { get; set; }
        [MaxLength(50)]
        public string StockPlace { get; set; }
        [MaxLength(50)]
        public string ModeInventory { get; set; }
        [MaxLength(50)]
        public string DateInventory { get; set; }
        [MaxLength(30)]
        public string OfflineAlreadyInventoried { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// These flags are plain bool columns and are false for a newly created object until code
        /// sets them.
        /// </summary>
        public bool ReportedToGalbemex { get; set; }
        public bool IsStockGoods { get; set; }
        public bool FailedToReport { get; set; }
        /// <summary>
        /// Both dates are nullable, so a product with no recorded date is stored as NULL rather
        /// than as DateTime.MinValue.
        /// </summary>
        public DateTime? LastInventoryDate { get; set; }
        public DateTime? InventoryDateOld { get; set; }
    }


    /// <summary>
    /// Derives from Java.Lang.Object so it can implement the Java IParcelable interface and be
    /// carried inside a Parcel.
    /// </summary>
    public class InventoryOfflineModel : Java.Lang.Object, Android.OS.IParcelable
    {
        [AutoIncrement]
        [PrimaryKey]
        [NotNull]
        public int Id { get; set; }
        [MaxLength(50)]
        public string ProdNo { get; set; }
        [MaxLength(50)]
        public string ProdName { get; set; }
        [MaxLength(50)]
        public string QuantityToReport { get; set; }
        [MaxLength(50)]
        public string QuantityAlreadyInventoried { get; set; }
        [MaxLength(50)]
        public string Barcode { get; set; }
        [MaxLength(50)]
        public string UnitCode { get; set; }
        [MaxLength(30)]
        public string DateInventory { get; set; }
        [MaxLength(30)]
        public string SyncDate { get; set; }
        public bool IsStockGoods { get; set; }
        /// <summary>
        /// An explicit public parameterless constructor is needed because declaring the private
        /// Parcel constructor removes the implicit one, and sqlite-net builds rows through a
        /// parameterless constructor.
        /// </summary>
        public InventoryOfflineModel()
        {
        }


        /// <summary>
        /// ExportField publishes this method's result as the static Java field CREATOR, which
        /// Android reads to rebuild instances from a Parcel.
        /// </summary>
        [Java.Interop.ExportField("CREATOR")]
        public static GenericParcelableCreator<InventoryOfflineModel> GetCreator()
        {
            return _creator1;
        }

        private static readonly GenericParcelableCreator<InventoryOfflineModel> _creator1
        = new GenericParcelableCreator<InventoryOfflineModel>((parcel1) => { return new InventoryOfflineModel(parcel1); });

        /// <summary>
        /// Reads in exactly the order WriteToParcel writes the eight strings. Id and IsStockGoods
        /// are not in the parcel, so a rebuilt object has 0 and false for them.
        /// </summary>
        private InventoryOfflineModel(Android.OS.Parcel parcel1)
        {
            ProdNo = parcel1.ReadString();
            ProdName = parcel1.ReadString();
            QuantityToReport = parcel1.ReadString();
            QuantityAlreadyInventoried = parcel1.ReadString();
            Barcode = parcel1.ReadString();
            UnitCode = parcel1.ReadString();
            DateInventory = parcel1.ReadString();
            SyncDate = parcel1.ReadString();
        }

        /// <summary>
        /// Returning 0 declares that the parcel carries no file descriptors.
        /// </summary>
        public int DescribeContents()
        {
            return 0;
        }

        /// <summary>
        /// Any field added here must be read at the same position in the Parcel constructor, or
        /// every later string shifts into the wrong property.
        /// </summary>
        public void WriteToParcel(Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags)
        {
            dest.WriteString(ProdNo);
            dest.WriteString(ProdName);
            dest.WriteString(QuantityToReport);
            dest.WriteString(QuantityAlreadyInventoried);
            dest.WriteString(Barcode);
            dest.WriteString(UnitCode);
            dest.WriteString(DateInventory);
            dest.WriteString(SyncDate);
        }
    }

    /// <summary>
    /// A minimal row with product, quantity and date, plus a FailedToReport flag that starts as
    /// false.
    /// </summary>
    public class InventoryOfflineToReport
    {
        [AutoIncrement]
        [PrimaryKey]
        [NotNull]
        public int Id { get; set; }
        [MaxLength(50)]
        public string ProdNo { get; set; }
        [MaxLength(50)]
        public string ProdName { get; set; }
        [MaxLength(50)]
        public string QuantityToReport { get; set; }
        [MaxLength(30)]
        public string DateInventory { get; set; }
        public bool FailedToReport { get; set; }

    }
}

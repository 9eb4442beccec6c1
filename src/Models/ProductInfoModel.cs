/*
 * ProductInfoModel holds product lookup data and is both a SQLite row and an Android Parcelable,
 * so it can be stored and passed between Android components. WriteToParcel writes eleven strings
 * in a fixed order, and the private parcel constructor reads them back in that same order.
 * GetCreator exposes the shared creator that Android calls for that read. Id and Stocks do not
 * cross the parcel. ProductInfoModel_NonParsable is a plain copy of most fields without the
 * Android base.
 */
using Android.OS;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace Logistik.Models
{
    /// <summary>
    /// Deriving from Java.Lang.Object lets this managed class implement the Java interface
    /// IParcelable.
    /// </summary>
    public class ProductInfoModel : Java.Lang.Object, Android.OS.IParcelable
    {
        [AutoIncrement, PrimaryKey, NotNull]
        public int Id { get; set; }
        [MaxLength(60)]
        public string ProdNo { get; set; }
        [MaxLength(60)]
        public string ProdName { get; set; }
        [MaxLength(60)]
        public string ExtraDescription { get; set; }
        [MaxLength(50)]
        public string StockPlace { get; set; }
        [MaxLength(50)]
        public string Barcode { get; set; }
        [MaxLength(30)]
        public string Unit { get; set; }
        [MaxLength(50)]
        public string Note1 { get; set; }
        [MaxLength(50)]
        public string Note2 { get; set; }
        [MaxLength(50)]
        public string AvailableInStock { get; set; }
        public string QuantityInStock { get; set; }
        public string MainSupplier { get; set; }
        /// <summary>
        /// Stocks is not initialized and is not written to the parcel, so it is null after
        /// construction and after unparceling.
        /// </summary>
        public List<ProductInfoStock> Stocks { get; set; }


        /// <summary>
        /// The public parameterless constructor leaves every field null or 0. It is used for new
        /// objects and for rows SQLite materializes.
        /// </summary>
        public ProductInfoModel() { }


        /// <summary>
        /// ExportField publishes the return value as the static Java field CREATOR, which Android
        /// reads to rebuild instances from a parcel.
        /// </summary>
        [Java.Interop.ExportField("CREATOR")]
        public static GenericParcelableCreator<ProductInfoModel> GetCreator()
        {
            return _creator1;
        }
        /// <summary>
        /// One creator is shared by all instances. Its lambda calls the private parcel constructor.
        /// </summary>
        private static readonly GenericParcelableCreator<ProductInfoModel> _creator1 = new GenericParcelableCreator<ProductInfoModel>(parcel => new ProductInfoModel(parcel));
        /// <summary>
        /// The reads must match the write order in WriteToParcel exactly. A field added in one
        /// place but not the other shifts every later value. Id and Stocks are not read, so they
        /// come back as 0 and null.
        /// </summary>
        private ProductInfoModel(Parcel parcel1)
        {
            ProdNo = parcel1.ReadString();
            ProdName = parcel1.ReadString();
            ExtraDescription = parcel1.ReadString();
            StockPlace = parcel1.ReadString();
            Barcode = parcel1.ReadString();
            Unit = parcel1.ReadString();
            Note1 = parcel1.ReadString();
            Note2 = parcel1.ReadString();
            AvailableInStock = parcel1.ReadString();
            QuantityInStock = parcel1.ReadString();
            MainSupplier = parcel1.ReadString();
        }

        /// <summary>
        /// Returning 0 declares no special contents, such as file descriptors.
        /// </summary>
        public int DescribeContents()
        {
            return 0;
        }

        /// <summary>
        /// The flags are ignored. The same eleven strings are written whatever the context.
        /// </summary>
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            dest.WriteString(ProdNo);
            dest.WriteString(ProdName);
            dest.WriteString(ExtraDescription);
            dest.WriteString(StockPlace);
            dest.WriteString(Barcode);
            dest.WriteString(Unit);
            dest.WriteString(Note1);
            dest.WriteString(Note2);
            dest.WriteString(AvailableInStock);
            dest.WriteString(QuantityInStock);
            dest.WriteString(MainSupplier);
        }
    }

    /// <summary>
    /// ProductInfoModel_NonParsable has no Android base, SQLite attributes, MainSupplier or Stocks.
    /// Its QuantityInStock can be set only from inside this assembly.
    /// </summary>
    public class ProductInfoModel_NonParsable
    {
        public int Id { get; set; }
        public string ProdNo { get; set; }
        public string ProdName { get; set; }
        public string ExtraDescription { get; set; }
        public string StockPlace { get; set; }
        public string Barcode { get; set; }
        public string Unit { get; set; }
        public string Note1 { get; set; }
        public string Note2 { get; set; }
        public string AvailableInStock { get; set; }
        public string QuantityInStock { get; internal set; }
    }
}

using Android.OS;
using System;
using System.Reflection.Metadata;

namespace Logistik.Models
{
    /// <summary>
    /// GenericParcelableCreator adapts a delegate to Android's IParcelableCreator, so each
    /// Parcelable model supplies only a lambda that calls its parcel constructor. PurchaseModel is
    /// a Parcelable purchase header with five strings, written and read in the same order. It
    /// exposes its creator as CREATOR. IsSelected is not parceled, so it is false on the receiving
    /// side.
    /// </summary>
    public sealed class GenericParcelableCreator<T> : Java.Lang.Object, IParcelableCreator
    where T : Java.Lang.Object, new()
    {
        /// <summary>
        /// _createFunc is the delegate given by the owning model. It must read the parcel in that
        /// model's write order.
        /// </summary>
        private readonly Func<Parcel, T> _createFunc;

        public GenericParcelableCreator(Func<Parcel, T> createFromParcelFunc)
        {
            _createFunc = createFromParcelFunc;
        }

        public Java.Lang.Object CreateFromParcel(Parcel source)
        {
            return _createFunc(source);
        }
        /// <summary>
        /// The array holds size null entries. Array covariance lets T[] be returned as
        /// Java.Lang.Object[].
        /// </summary>
        public Java.Lang.Object[] NewArray(int size)
        {
            T[] ret = new T[size];
            return ret;
        }
    }


    public class PurchaseModel : Java.Lang.Object, Android.OS.IParcelable
    {
        public string Bestnr { get; set; }
        public string SupplierNr { get; set; }
        public string SupplierName { get; set; }
        public string Bestdate { get; set; }
        public bool IsSelected { get; set; }
        public string DeliveryNoteNr { get; set; }
        /// <summary>
        /// Returning 0 declares no special contents in the parcel.
        /// </summary>
        public int DescribeContents()
        {
            return 0;
        }

        /// <summary>
        /// ExportField publishes this as the static Java field CREATOR that Android uses to
        /// unparcel instances.
        /// </summary>
        [Java.Interop.ExportField("CREATOR")]
        public static GenericParcelableCreator<PurchaseModel> GetCreator()
        {
            return _creator;
        }

        private static readonly GenericParcelableCreator<PurchaseModel> _creator = new GenericParcelableCreator<PurchaseModel>(parcel => new PurchaseModel(parcel));

        /// <summary>
        /// Strings start empty and IsSelected starts false.
        /// </summary>
        public PurchaseModel()
        {
            Bestnr = string.Empty;
            SupplierNr = string.Empty;
            SupplierName = string.Empty;
            Bestdate = string.Empty;
            IsSelected = false;
            DeliveryNoteNr = string.Empty;
        }
        /// <summary>
        /// The reads follow the order of WriteToParcel, and IsSelected is not read, so it is false.
        /// </summary>
        public PurchaseModel(Parcel parcel)
        {
            Bestnr = parcel.ReadString();
            SupplierNr = parcel.ReadString();
            SupplierName = parcel.ReadString();
            Bestdate = parcel.ReadString();
            DeliveryNoteNr = parcel.ReadString();
        }

        /// <summary>
        /// Changing this order requires the same change in the parcel constructor.
        /// </summary>
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            dest.WriteString(Bestnr);
            dest.WriteString(SupplierNr);
            dest.WriteString(SupplierName);
            dest.WriteString(Bestdate);
            dest.WriteString(DeliveryNoteNr);
        }
    }


}

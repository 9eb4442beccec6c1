/*
 * Suppliers holds a supplier's name and number plus a nested Address, with no behavior except
 * ToString. Address is a plain field holder with no validation.
 */
using Android.OS;
using Java.Interop;

namespace Logistik.Models
{
    public class Suppliers
    {
        public string SupplierName { get; set; }
        public string SupplierNr { get; set; }
        public Address SuppliersAddress { get; set; }

        /// <summary>
        /// ToString gives "name - number" for display. For example, Nord and 1001 give "Nord -
        /// 1001", and null values print as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", SupplierName, SupplierNr);
        }
    }

    public class Address
    {
        public string Name { get; set; }
        public string Adress { get; set; }
        public string Adress2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string GLN { get; set; }

    }
}

/*
 * Holds one barcode read as text.
 */
using Android.Content;
using Android.Device;
using Android.Util;

namespace Logistik.Barcode
{
    public class ScanResultCLRS30
    {
        public string Barcode { get; set; }
    }
}

/*
 * Holds one barcode read together with its symbology and check character.
 */
using Android.Content;
using Android.OS;
using Android.Util;

namespace Logistik.Barcode
{
    public class ScanResultHoneywell
    {
        public string Barcode { get; set; }
        public SymbologyHoneywell Symbology { get; set; }
        public string CheckCharacter { get; set; }
    }
}

using System.Collections.Generic;

namespace Logistik
{
    /// <summary>
    /// Result of a product search from a scan: the products found and the scanner buffer of the
    /// search.
    /// </summary>
    public class SearchBarcodeResults
    {
        public ScannerBuffer buffer { get; set; }

        public List<object> items { get; set; }
    }
}

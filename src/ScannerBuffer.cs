using System;
using System.Collections.Generic;

namespace Logistik
{
    /// <summary>
    /// What a scan left behind for the next screen: the barcode type, the code that was searched
    /// for, the full scan, and the batch, serial, best-before, quantity and SSCC fields. The buffer
    /// travels between screens as JSON.
    /// </summary>
    public class ScannerBuffer
    {
        public BCType BCType { get; set; }

        /// <summary>
        /// The code the product search used: the GTIN for GS1, the normalised code for weight
        /// EANs, otherwise the scan itself.
        /// </summary>
        public string OriginalParsedBarcode { get; set; }

        public string FullScannedBarcode { get; set; }

        public int ArticlesScanned { get; set; }

        /// <summary>
        /// Holds one item for every DataType from the start, so callers index it without checking.
        /// </summary>
        public Dictionary<DataType, BufferItem> Items { get; set; }

        public ScannerBuffer()
        {
            Items = new Dictionary<DataType, BufferItem>();
            foreach (DataType type in Enum.GetValues(typeof(DataType)))
            {
                Items[type] = new BufferItem();
            }
        }

        /// <summary>
        /// An empty buffer of the given type. Every screen (Logistik, OrderOnline, Purchases) gets
        /// the same set of items.
        /// </summary>
        public static ScannerBuffer newInstance(BCType type, Defs.Activity_Request_ScannerBuffer_Settings requestedBy)
        {
            return new ScannerBuffer { BCType = type };
        }

        public class BufferItem
        {
            public string Value { get; set; }
        }
    }
}

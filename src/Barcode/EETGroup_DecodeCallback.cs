/*
 * Adapts the scanner library's decode callback to BarcodeActivity. A completed decode that has
 * data is forwarded as barcode text and barcode name to OnEETScannerScanComplete.
 */
using Android.Runtime;
using Android.Util;
using Com.Rscja.Barcode;
using System;

namespace Logistik.Barcode
{
    public class EETGroup_DecodeCallback : Java.Lang.Object, BarcodeDecoder.IDecodeCallback
    {
        private BarcodeActivity _barcode_activity;

        public EETGroup_DecodeCallback(BarcodeActivity barcodeActivity)
        {
            _barcode_activity = barcodeActivity;
        }

        public void OnDecodeComplete(Com.Rscja.Deviceapi.Entity.BarcodeEntity entity)
        {
            // Decodes with no data are dropped without notice.
            if (entity.BarcodeData == null)
                return;

            try
            {
                _barcode_activity.OnEETScannerScanComplete(entity.BarcodeData, entity.BarcodeName);
            }
            catch (Exception ex)
            {
                Log.Error("EETScanner.OnDecodeComplete", ex.Message);
                // Rethrows the original exception after logging its message, which keeps its stack
                // trace.
                throw;
            }
        }
    }
}

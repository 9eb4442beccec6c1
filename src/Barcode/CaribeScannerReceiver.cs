/*
 * Receives a scanner broadcast and decodes the barcode bytes as UTF-8 text. A non-empty result
 * goes to the receiving context, cast to BarcodeActivity, and the scan device is stopped
 * afterwards if one was set.
 */
using Android.Content;
using Android.Device;
using System.Text;

namespace Logistik.Barcode
{
    public class CaribeScannerReceiver : BroadcastReceiver
    {
        public ScanDevice sd = null;

        public override void OnReceive(Context context, Intent intent)
        {
            var barocode = intent.GetByteArrayExtra("barocode");
            // Without a length extra, the whole byte array is decoded.
            var barocodelen = intent.GetIntExtra("length", barocode.Length);
            var temp = intent.GetByteExtra("barcodeType", 0);
            var barcodeType = temp.ToString();
            var scanResult = Encoding.UTF8.GetString(barocode, 0, barocodelen);

            if (!string.IsNullOrEmpty(scanResult))
            {
                BarcodeActivity barcodeActivity = context as BarcodeActivity;
                // The symbology is passed as empty text.
                barcodeActivity.BarcodeRead(scanResult, string.Empty);
            }

            if (sd != null)
                sd.StopScan();
        }
    }
}

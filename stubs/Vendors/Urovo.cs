// Stand-in for the Urovo scanner binding ScanDevice (namespace Android.Device, as the vendor ships
// it; "alps" handhelds): the scan service sends each read as the broadcast "scan.rcv.message" with
// the data as bytes in extra "barocode", its length in "length" and a symbology code in "barcodeType".
using System.Text;
using Android.Content;
using StandInDevice = Android.StandIn.Device;
using Vendors.StandIn;

namespace Android.Device
{
    public class ScanDevice : Java.Lang.Object
    {
        private const string ScanAction = "scan.rcv.message";

        public ScanDevice() { Scanner.Register(Scan); }

        /// <summary>Stops a read in progress (each read ends by itself once sent).</summary>
        public void StopScan() { }

        private static void Scan(Read read) => StandInDevice.Post(() =>
        {
            var bytes = Encoding.UTF8.GetBytes(read.Data);
            var intent = new Intent(ScanAction);
            intent.PutExtra("barocode", bytes);
            intent.PutExtra("length", bytes.Length);
            intent.PutExtra("barcodeType", (sbyte)(read.AimId.Length > 1 ? read.AimId[1] : 0));
            StandInDevice.SendBroadcast(intent);
        });
    }
}

// Stand-in for the CipherLab barcode reader binding (RS30/RS31/RK25), namespaces
// Com.Cipherlab.Barcode and Com.Cipherlab.Barcodebase. As on the device, the reader service sends
// its reads as broadcasts: "com.cipherlab.barcodebaseapi.GET_DATA" (a read after SoftScanTrigger:
// "...SOFTTRIGGER_DATA") with the text in extra "Decoder_Data" (AIM identifier in front, e.g.
// "]E0" for EAN-13) and a ReaderDataStruct in extra "BarcodeData"; "...SERVICE_CONNECTED" once
// InitInstance has bound the service.
using Android.Content;
using Android.OS;
using Android.StandIn;
using Com.Cipherlab.Barcodebase;
using Vendors.StandIn;

namespace Com.Cipherlab.Barcode
{
    public class ReaderManager : Java.Lang.Object
    {
        private const string Action = "com.cipherlab.barcodebaseapi.";
        private static readonly object gate = new object();
        private static ReaderManager instance;
        private bool softTrigger;

        private ReaderManager() { }

        /// <summary>The reader manager of the device; binding to its service is reported by a SERVICE_CONNECTED broadcast.</summary>
        public static ReaderManager InitInstance(Context context)
        {
            lock (gate) instance ??= new ReaderManager();
            Scanner.Register(instance.Scan);
            Device.Post(() => Device.SendBroadcast(new Intent(Action + "SERVICE_CONNECTED")));
            return instance;
        }

        public void Release() { lock (gate) softTrigger = false; }

        /// <summary>Starts a read from the app; the read then arrives as SOFTTRIGGER_DATA.</summary>
        public void SoftScanTrigger() { lock (gate) softTrigger = true; }

        private void Scan(Read read) => Device.Post(() =>
        {
            bool soft;
            lock (gate) { soft = softTrigger; softTrigger = false; }
            var intent = new Intent(Action + (soft ? "SOFTTRIGGER_DATA" : "GET_DATA"));
            intent.PutExtra("Decoder_Data", read.AimId + read.Data);
            intent.PutExtra("BarcodeData", new ReaderDataStruct(read.Data, read.AppName));
            Device.SendBroadcast(intent);
        });
    }
}

namespace Com.Cipherlab.Barcodebase
{
    /// <summary>One read as the reader service hands it over (a parcelable in the broadcast).</summary>
    public class ReaderDataStruct : Java.Lang.Object, IParcelable
    {
        internal ReaderDataStruct(string data, string codeType) { CodeDataStr = data; CodeTypeStr = codeType; }
        public string CodeDataStr { get; }
        public string CodeTypeStr { get; }
    }
}

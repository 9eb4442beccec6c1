// Stand-in for the Chainway (Rscja) device API binding used on EET Group handhelds, namespaces
// Com.Rscja.Barcode and Com.Rscja.Deviceapi.Entity: BarcodeFactory.Instance.BarcodeDecoder, which
// after Open hands each read to its decode callback (on the UI thread) as a BarcodeEntity.
using Android.Content;
using Android.StandIn;
using Com.Rscja.Deviceapi.Entity;
using Vendors.StandIn;

namespace Com.Rscja.Barcode
{
    public class BarcodeFactory : Java.Lang.Object
    {
        private BarcodeFactory() { }
        public static BarcodeFactory Instance { get; } = new BarcodeFactory();
        public BarcodeDecoder BarcodeDecoder { get; } = new BarcodeDecoder();
    }

    public class BarcodeDecoder : Java.Lang.Object
    {
        private readonly object gate = new object();
        private IDecodeCallback callback;
        private bool open;

        internal BarcodeDecoder() { }

        public void SetDecodeCallback(IDecodeCallback decodeCallback) { lock (gate) callback = decodeCallback; }

        public bool Open(Context context)
        {
            lock (gate) open = true;
            Scanner.Register(Scan);
            return true;
        }

        public void Close() { lock (gate) open = false; }

        private void Scan(Read read) => Device.Post(() =>
        {
            IDecodeCallback target;
            lock (gate) target = open ? callback : null;
            target?.OnDecodeComplete(new BarcodeEntity(read.Data, read.AppName));
        });

        public interface IDecodeCallback
        {
            void OnDecodeComplete(BarcodeEntity barcodeEntity);
        }
    }
}

namespace Com.Rscja.Deviceapi.Entity
{
    public class BarcodeEntity : Java.Lang.Object
    {
        internal BarcodeEntity(string data, string name) { BarcodeData = data; BarcodeName = name; }
        public string BarcodeData { get; }
        public string BarcodeName { get; }
    }
}

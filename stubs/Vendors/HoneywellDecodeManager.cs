// Stand-in for the Honeywell DecodeManager binding (older Honeywell handhelds), namespaces
// Com.Honeywell.Decodemanager, .Barcode and .Symbologyconfig. The manager talks to its Handler as
// the SDK does: message 4098 once the decoder is ready for its symbology settings, 4096 with a
// DecodeResult for a read, 4097 for a decode that timed out. A read (`scan`) is a press of the scan
// key (key code Unknown, scan code 148) with the barcode in front of the engine: the app's key
// handler starts the decode (DoDecode) and gets the result; a decode already running takes it directly.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Com.Honeywell.Decodemanager.Barcode;
using Com.Honeywell.Decodemanager.Symbologyconfig;
using Vendors.StandIn;

namespace Com.Honeywell.Decodemanager
{
    public class DecodeManager : Java.Lang.Object
    {
        private const int DecodeComplete = 4096, DecodeFailed = 4097, DecoderReady = 4098;
        private const int ScanKey = 148;
        private static readonly object gate = new object();
        /// <summary>The manager that holds the engine (the last one created and not released).</summary>
        private static DecodeManager current;
        /// <summary>The barcode in front of the engine while the scan key is down.</summary>
        private static Read aimed;

        private readonly Handler handler;
        private bool ean13 = true, ean13Check = true, qr = true;
        private bool decoding;
        private Timer timeout;

        public DecodeManager(Context context, Handler handler)
        {
            this.handler = handler;
            lock (gate) current = this;
            Scanner.Register(Scan);
            handler.SendMessage(new Message { What = DecoderReady });
        }

        public void SetSymbologyConfigs(SymbologyConfigs symbologyConfigs)
        {
            lock (gate)
                foreach (var c in symbologyConfigs.Configs)
                {
                    if (c is SymbologyConfigCodeEan13 e) { ean13 = e.Enabled; ean13Check = e.CheckTransmit; }
                    if (c is SymbologyConfigCodeQRCode q) qr = q.Enabled;
                }
        }

        /// <summary>Starts a decode; without a read within the timeout (ms) the handler gets 4097.</summary>
        public void DoDecode(int timeoutMs)
        {
            Read read;
            lock (gate)
            {
                if (current != this) return;
                read = aimed;
                aimed = null;
                decoding = true;
                timeout?.Dispose();
                timeout = null;
                if (read == null) timeout = new Timer(_ => Fail(), null, timeoutMs, Timeout.Infinite);
            }
            if (read != null) Complete(read);
        }

        public void CancelDecode()
        {
            lock (gate)
            {
                decoding = false;
                timeout?.Dispose();
                timeout = null;
            }
        }

        public void Release()
        {
            CancelDecode();
            lock (gate) if (current == this) current = null;
        }

        private void Fail()
        {
            lock (gate)
            {
                if (!decoding) return;
                decoding = false;
                timeout?.Dispose();
                timeout = null;
            }
            handler.SendMessage(new Message { What = DecodeFailed });
        }

        /// <summary>Ends the decode with the read; a symbology switched off does not decode (the decode goes on until its timeout).</summary>
        private void Complete(Read read)
        {
            bool checkDigit;
            lock (gate)
            {
                if (read.Sym == Sym.Ean13 && !ean13 || read.Sym == Sym.Qr && !qr) return;
                checkDigit = ean13Check;
                decoding = false;
                timeout?.Dispose();
                timeout = null;
            }
            var data = read.Sym == Sym.Ean13 && !checkDigit && read.Data.Length > 1
                ? read.Data.Substring(0, read.Data.Length - 1) : read.Data;
            handler.SendMessage(new Message { What = DecodeComplete, Obj = new DecodeResult(data, CodeIdOf(read)) });
        }

        /// <summary>The Honeywell code identifier of the symbology.</summary>
        private static int CodeIdOf(Read read) => read.Sym switch
        {
            Sym.Ean13 => 'd', Sym.Ean8 => 'D', Sym.UpcA => 'c', Sym.Code128 => 'j', Sym.Gs1_128 => 'I',
            Sym.Code39 => 'b', Sym.Qr => 's', Sym.DataMatrix => 'w', Sym.I25 => 'e', _ => 0,
        };

        /// <summary>A read from the device, on the UI thread: into a running decode, else a press of the scan key.</summary>
        private static void Scan(Read read) => Device.Post(() =>
        {
            DecodeManager dm;
            lock (gate) dm = current != null && current.decoding ? current : null;
            if (dm != null) { dm.Complete(read); return; }
            lock (gate) aimed = read;
            Device.SendKey(Keycode.Unknown, ScanKey);
            Device.Post(() => { lock (gate) aimed = null; });
        });
    }
}

namespace Com.Honeywell.Decodemanager.Barcode
{
    public class DecodeResult : Java.Lang.Object
    {
        internal DecodeResult(string data, int codeId) { BarcodeData = data; CodeId = codeId; }
        public string BarcodeData { get; }
        /// <summary>The Honeywell code identifier (a character, e.g. 'd' for EAN-13).</summary>
        public int CodeId { get; }
    }
}

namespace Com.Honeywell.Decodemanager.Symbologyconfig
{
    public class SymbologyConfigCodeEan13 : Java.Lang.Object
    {
        internal bool Enabled = true, CheckTransmit = true;
        public void EnableSymbology(bool enable) => Enabled = enable;
        public void EnableCheckTransmit(bool enable) => CheckTransmit = enable;
    }

    public class SymbologyConfigCodeQRCode : Java.Lang.Object
    {
        internal bool Enabled = true;
        public void EnableSymbology(bool enable) => Enabled = enable;
    }

    public class SymbologyConfigs : Java.Lang.Object
    {
        internal readonly List<Java.Lang.Object> Configs = new List<Java.Lang.Object>();
        public void AddSymbologyConfig(SymbologyConfigCodeEan13 config) => Configs.Add(config);
        public void AddSymbologyConfig(SymbologyConfigCodeQRCode config) => Configs.Add(config);
    }
}

// Stand-in for the Honeywell Mobility SDK (AIDC) binding, namespace Com.Honeywell.Aidc: AidcManager
// and BarcodeReader with its listeners. A read (`scan`) reaches a claimed reader: with
// TRIG_CONTROL_MODE "clientControl" as a trigger press and release to the trigger listeners (the app
// starts and stops the decode), with "autoControl" (the default) as a decode of its own; a decode
// session the app started takes the read directly. Callbacks run on the UI thread. GS1-128 data
// comes with its symbology identifier "]C1" in front (the FNC1 in first position), as these
// readers transmit it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;
using Vendors.StandIn;

namespace Com.Honeywell.Aidc
{
    public class AidcManager : Java.Lang.Object
    {
        private BarcodeReader reader;

        private AidcManager() { }

        /// <summary>Binds to the scanner service; the callback gets the manager once connected (later, on the UI thread).</summary>
        public static void Create(Context context, ICreatedCallback callback)
        {
            Scanner.Register(BarcodeReader.Scan);
            var manager = new AidcManager();
            Device.Post(() => callback.OnCreated(manager));
        }

        public BarcodeReader CreateBarcodeReader() => reader ??= new BarcodeReader();

        protected override void Dispose(bool disposing)
        {
            reader?.Dispose();
            reader = null;
        }

        public interface ICreatedCallback
        {
            void OnCreated(AidcManager p0);
        }
    }

    public class BarcodeReader : Java.Lang.Object
    {
        private static readonly object gate = new object();
        /// <summary>The reader that holds the scan engine (Claim), if any.</summary>
        private static BarcodeReader claimed;

        private readonly List<IBarcodeListener> barcodeListeners = new List<IBarcodeListener>();
        private readonly List<ITriggerListener> triggerListeners = new List<ITriggerListener>();
        private readonly Dictionary<string, Java.Lang.Object> properties = new Dictionary<string, Java.Lang.Object>();
        private bool decoding;
        /// <summary>The barcode in front of the engine while the trigger is held.</summary>
        private Read aimed;

        internal BarcodeReader() { }

        public void Claim() { lock (gate) claimed = this; }

        public void Release()
        {
            lock (gate)
            {
                if (claimed == this) claimed = null;
                decoding = false;
            }
        }

        public void Aim(bool on) { }
        public void Light(bool on) { }

        /// <summary>Starts or stops a decode; a decode stopped without a read reports a failure event.</summary>
        public void Decode(bool on)
        {
            Read read = null;
            bool failed = false;
            lock (gate)
            {
                if (on && !decoding)
                {
                    decoding = true;
                    read = aimed;
                    aimed = null;
                }
                else if (!on && decoding)
                {
                    decoding = false;
                    failed = true;
                }
            }
            if (read != null) Deliver(read);
            if (failed)
                foreach (var l in Listeners(barcodeListeners)) Device.Post(() => l.OnFailureEvent(new BarcodeFailureEvent()));
        }

        public void AddBarcodeListener(IBarcodeListener listener) { lock (gate) barcodeListeners.Add(listener); }
        public void RemoveBarcodeListener(IBarcodeListener listener) { lock (gate) barcodeListeners.Remove(listener); }
        public void AddTriggerListener(ITriggerListener listener) { lock (gate) triggerListeners.Add(listener); }
        public void RemoveTriggerListener(ITriggerListener listener) { lock (gate) triggerListeners.Remove(listener); }

        public void SetProperty(string name, string value) { lock (gate) properties[name] = value; }

        public void SetProperties(IDictionary<string, Java.Lang.Object> values)
        {
            lock (gate) foreach (var kv in values) properties[kv.Key] = kv.Value;
        }

        /// <summary>The values set so far of the named properties (names never set are left out).</summary>
        public IDictionary<string, Java.Lang.Object> GetProperties(IList<string> names)
        {
            var result = new Dictionary<string, Java.Lang.Object>();
            lock (gate)
                foreach (var n in names)
                    if (properties.TryGetValue(n, out var v)) result[n] = v;
            return result;
        }

        protected override void Dispose(bool disposing) => Release();

        /// <summary>A read from the device: on the UI thread, to the reader that holds the engine.</summary>
        internal static void Scan(Read read) => Device.Post(() =>
        {
            BarcodeReader r;
            string mode;
            bool direct;
            lock (gate)
            {
                r = claimed;
                if (r == null) return;
                mode = r.properties.TryGetValue("TRIG_CONTROL_MODE", out var m) ? m?.ToString() : "autoControl";
                direct = r.decoding;
                if (direct) r.decoding = false;
            }
            if (direct) { r.Deliver(read); return; }
            if (mode == "disable") return;
            if (mode == "clientControl")
            {
                lock (gate) r.aimed = read;
                foreach (var l in r.Listeners(r.triggerListeners)) l.OnTriggerEvent(new TriggerStateChangeEvent(true));
                lock (gate) r.aimed = null;
                foreach (var l in r.Listeners(r.triggerListeners)) l.OnTriggerEvent(new TriggerStateChangeEvent(false));
                return;
            }
            r.Deliver(read);
        });

        /// <summary>Ends the decode with the read: a barcode event, or a failure event when its symbology is switched off.</summary>
        private void Deliver(Read read)
        {
            lock (gate) decoding = false;
            var codeId = read.Sym switch
            {
                Sym.Ean13 => "EAN13", Sym.Ean8 => "EAN8", Sym.UpcA => "UPCA", Sym.Code128 => "CODE128", Sym.Gs1_128 => "GS1_128",
                Sym.Code39 => "CODE39", Sym.Qr => "QR", Sym.DataMatrix => "DATAMATRIX", Sym.I25 => "I25", _ => read.Name ?? "",
            };
            bool enabled;
            lock (gate)
                enabled = !(properties.TryGetValue("DEC_" + codeId + "_ENABLED", out var v) || properties.TryGetValue("DEC_" + codeId + "_ENABLE", out v))
                    || !string.Equals(v?.ToString(), "false", StringComparison.OrdinalIgnoreCase);
            foreach (var l in Listeners(barcodeListeners))
            {
                if (enabled) l.OnBarcodeEvent(new BarcodeReadEvent(read.Sym == Sym.Gs1_128 ? read.AimId + read.Data : read.Data, codeId, read.AimId));
                else l.OnFailureEvent(new BarcodeFailureEvent());
            }
        }

        private List<T> Listeners<T>(List<T> list) { lock (gate) return new List<T>(list); }

        public interface IBarcodeListener
        {
            void OnBarcodeEvent(BarcodeReadEvent p0);
            void OnFailureEvent(BarcodeFailureEvent p0);
        }

        public interface ITriggerListener
        {
            void OnTriggerEvent(TriggerStateChangeEvent p0);
        }
    }

    public class BarcodeReadEvent : Java.Lang.Object
    {
        internal BarcodeReadEvent(string data, string codeId, string aimId) { BarcodeData = data; CodeId = codeId; AimId = aimId; }
        public string BarcodeData { get; }
        public string CodeId { get; }
        public string AimId { get; }
    }

    public class BarcodeFailureEvent : Java.Lang.Object
    {
        internal BarcodeFailureEvent() { }
    }

    public class TriggerStateChangeEvent : Java.Lang.Object
    {
        internal TriggerStateChangeEvent(bool state) { State = state; }
        public bool State { get; }
    }

    public class UnsupportedPropertyException : Java.Lang.Exception { }
}

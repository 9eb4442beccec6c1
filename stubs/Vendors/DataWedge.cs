// Stand-in for Zebra DataWedge, the scan service of Zebra ("Zebra Technologies", "Motorola
// Solutions") handhelds; it has no SDK types, apps reach it with intents. It starts with the device.
// It takes the DataWedge API intents ("com.symbol.datawedge.api.ACTION": SET_CONFIG with the INTENT
// and KEYSTROKE plugins, SCANNER_INPUT_PLUGIN ENABLE_PLUGIN/DISABLE_PLUGIN, ENABLE_DATAWEDGE). With
// intent output on, each read goes out as a broadcast to the profile's intent_action (before any
// SET_CONFIG: a profile provisioned on the device, env DATAWEDGE_INTENT_ACTION) with the standard
// extras com.symbol.datawedge.data_string / label_type / source (and the older
// com.motorolasolutions.emdk.datawedge.* names); otherwise DataWedge types the read as keystrokes
// (the device's keyboard wedge), as its default profile does.
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Vendors.StandIn
{
    internal static class DataWedge
    {
        private const string Api = "com.symbol.datawedge.api.";
        private static readonly string[] Makes = { "Zebra Technologies", "Motorola Solutions" };
        private static readonly object gate = new object();
        private static string intentAction = System.Environment.GetEnvironmentVariable("DATAWEDGE_INTENT_ACTION");
        private static bool intentOutput = !string.IsNullOrEmpty(intentAction), keystrokeOutput = true, scannerEnabled = true, enabled = true;

        /// <summary>Starts with the device (Device.Boot runs this module's initializer) on a Zebra make.</summary>
#pragma warning disable CA2255 // a device service of the stand-in, started by Device.Boot
        [ModuleInitializer]
        internal static void Start()
        {
            if (Array.IndexOf(Makes, Build.Manufacturer) < 0) return;
            var filter = new IntentFilter();
            filter.AddAction(Api + "ACTION");
            new ContextWrapper().RegisterReceiver(new ApiReceiver(), filter);
            Route();
        }
#pragma warning restore CA2255

        /// <summary>Intent output takes the reads; with keystroke output only, the device's keyboard wedge types them.</summary>
        private static void Route()
        {
            lock (gate)
            {
                if (intentOutput && !string.IsNullOrEmpty(intentAction)) Device.Scanner[Build.Manufacturer] = (data, symbology) => Scan(new Read(data, symbology));
                else if (keystrokeOutput) Device.Scanner.Remove(Build.Manufacturer);
                else Device.Scanner[Build.Manufacturer] = (data, symbology) => { };
            }
        }

        private static void Scan(Read read) => Device.Post(() =>
        {
            string action;
            lock (gate) action = enabled && scannerEnabled ? intentAction : null;
            if (action == null) return;
            var label = "LABEL-TYPE-" + read.Sym switch
            {
                Sym.Ean13 => "EAN13", Sym.Ean8 => "EAN8", Sym.UpcA => "UPCA", Sym.Code128 => "CODE128", Sym.Gs1_128 => "EAN128",
                Sym.Code39 => "CODE39", Sym.Qr => "QRCODE", Sym.DataMatrix => "DATAMATRIX", Sym.I25 => "I2OF5",
                _ => (read.Name ?? "UNDEFINED").ToUpperInvariant(),
            };
            var intent = new Intent(action);
            foreach (var prefix in new[] { "com.symbol.datawedge.", "com.motorolasolutions.emdk.datawedge." })
            {
                intent.PutExtra(prefix + "source", "scanner");
                intent.PutExtra(prefix + "label_type", label);
                intent.PutExtra(prefix + "data_string", read.Data);
            }
            Device.SendBroadcast(intent);
        });

        private sealed class ApiReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                var extras = intent.Extras;
                if (extras == null) return;
                lock (gate)
                {
                    var plugin = extras.GetString(Api + "SCANNER_INPUT_PLUGIN");
                    if (plugin == "ENABLE_PLUGIN") scannerEnabled = true;
                    if (plugin == "DISABLE_PLUGIN") scannerEnabled = false;
                    var enable = extras.Get(Api + "ENABLE_DATAWEDGE")?.ToString();
                    if (enable != null) enabled = IsTrue(enable);
                    var config = extras.Get(Api + "SET_CONFIG") as Bundle;
                    if (config?.Get("PLUGIN_CONFIG") is Bundle pluginConfig && pluginConfig.Get("PARAM_LIST") is Bundle parameters)
                    {
                        switch (pluginConfig.GetString("PLUGIN_NAME"))
                        {
                            case "INTENT":
                                if (parameters.Get("intent_output_enabled") is Java.Lang.Object on) intentOutput = IsTrue(on.ToString());
                                intentAction = parameters.GetString("intent_action") ?? intentAction;
                                break;
                            case "KEYSTROKE":
                                if (parameters.Get("keystroke_output_enabled") is Java.Lang.Object keys) keystrokeOutput = IsTrue(keys.ToString());
                                break;
                        }
                    }
                }
                Route();
            }

            private static bool IsTrue(string value) => string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Connects the app to Zebra's DataWedge service, which is driven only by broadcast intents. At
 * construction two SET_CONFIG broadcasts create the profile named after the package if it is
 * missing, switch on intent output with the action "<package>.SCAN" and switch off keystroke
 * output. Enable registers one receiver for that action and then enables the scanner plugin;
 * Disable disables the plugin and unregisters. Each received intent goes through
 * ScanBroadcastReceiver to OnScan, which raises ScanReceived with the data, the symbology and a
 * timestamp.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Logistik.Barcode
{
    /// <summary>
    /// Zebra handhelds: reads come from the DataWedge service. The app's DataWedge profile is set
    /// to send every read as a broadcast to this app (and not to type it); Enable and Disable
    /// switch the scanner and the listening on and off.
    /// </summary>
    public class ZebraDataWedgeScannerManager : IZebraBarcodeScannerManager
    {
        private const string ApiAction = "com.symbol.datawedge.api.ACTION";
        private const string ExtraSetConfig = "com.symbol.datawedge.api.SET_CONFIG";
        private const string ExtraScannerInputPlugin = "com.symbol.datawedge.api.SCANNER_INPUT_PLUGIN";
        private const string ExtraData = "com.symbol.datawedge.data_string";
        private const string ExtraLabelType = "com.symbol.datawedge.label_type";

        private readonly Context context;
        private readonly string scanAction;
        private readonly ScanBroadcastReceiver receiver;
        /// <summary>
        /// Tracks whether the receiver is registered, so it is never registered twice or
        /// unregistered while not registered (Android throws for the latter).
        /// </summary>
        private bool registered;

        public event EventHandler<BarcodeScannerEventArgs> ScanReceived;

        public bool IsScannerEnabled { get; private set; }

        /// <summary>
        /// True once the profile was handed to DataWedge.
        /// </summary>
        public bool Availible { get; private set; }

        public ZebraDataWedgeScannerManager(Context context)
        {
            this.context = context;
            // Built from the package name, like the profile name in SendPluginConfig, so reads go
            // only to this app's receiver.
            scanAction = context.PackageName + ".SCAN";
            receiver = new ScanBroadcastReceiver(this);

            try
            {
                // The intent plugin is configured before the keystroke plugin; any exception in
                // either leaves Availible false. SendBroadcast gets no reply from DataWedge, so
                // Availible only means that both broadcasts were sent.
                SendPluginConfig("INTENT", "intent_output_enabled", "true", "intent_action", scanAction, "intent_delivery", "2");
                SendPluginConfig("KEYSTROKE", "keystroke_output_enabled", "false");
                Availible = true;
            }
            catch (Exception ex)
            {
                Log.Error("ZebraDataWedgeScannerManager", ex.Message);
            }
        }

        public void Enable()
        {
            // The receiver is registered before the plugin is enabled, so every read that follows
            // has a listener; repeated Enable calls resend only the enable command.
            if (!registered)
            {
                var filter = new IntentFilter();
                filter.AddAction(scanAction);
                context.RegisterReceiver(receiver, filter);
                registered = true;
            }

            SendScannerInputPlugin("ENABLE_PLUGIN");
            IsScannerEnabled = true;
        }

        public void Disable()
        {
            // The scanner is switched off before the receiver is removed.
            SendScannerInputPlugin("DISABLE_PLUGIN");
            IsScannerEnabled = false;

            if (registered)
            {
                context.UnregisterReceiver(receiver);
                registered = false;
            }
        }

        public void Dispose()
        {
            // Dispose removes only the receiver and leaves the scanner plugin in whatever state it
            // was.
            if (registered)
            {
                context.UnregisterReceiver(receiver);
                registered = false;
            }
        }

        /// <summary>
        /// SET_CONFIG of the app's profile for one output plugin; parameters come as name/value
        /// pairs.
        /// </summary>
        private void SendPluginConfig(string pluginName, params string[] parameters)
        {
            var paramList = new Bundle();
            // Parameters are read as name/value pairs; an odd trailing name is dropped by the "i +
            // 1 < Length" test. For example, with 5 strings the pairs are (0,1) and (2,3), and
            // index 4 is ignored.
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                paramList.PutString(parameters[i], parameters[i + 1]);
            }

            var pluginConfig = new Bundle();
            pluginConfig.PutString("PLUGIN_NAME", pluginName);
            pluginConfig.PutString("RESET_CONFIG", "true");
            pluginConfig.PutBundle("PARAM_LIST", paramList);

            var config = new Bundle();
            config.PutString("PROFILE_NAME", context.PackageName);
            config.PutString("PROFILE_ENABLED", "true");
            // The profile is created on the first call and updated by later calls.
            config.PutString("CONFIG_MODE", "CREATE_IF_NOT_EXIST");
            config.PutBundle("PLUGIN_CONFIG", pluginConfig);

            var intent = new Intent(ApiAction);
            intent.PutExtra(ExtraSetConfig, config);
            context.SendBroadcast(intent);
        }

        private void SendScannerInputPlugin(string command)
        {
            var intent = new Intent(ApiAction);
            intent.PutExtra(ExtraScannerInputPlugin, command);
            context.SendBroadcast(intent);
        }

        private void OnScan(Intent intent)
        {
            var data = intent.GetStringExtra(ExtraData);
            // Intents without a data string raise no event, so ScanReceived never carries null
            // data.
            if (data == null)
            {
                return;
            }

            // DataWedge names the symbology "LABEL-TYPE-EAN13" and so on; the app uses the bare name.
            var symbology = intent.GetStringExtra(ExtraLabelType)?.Replace("LABEL-TYPE-", string.Empty);
            // The timestamp is local time in the round-trip "O" format.
            ScanReceived?.Invoke(this, new BarcodeScannerEventArgs(data, symbology) { TimeStamp = DateTime.Now.ToString("O") });
        }

        /// <summary>
        /// Forwards each broadcast to its owning manager, which lets OnScan stay private.
        /// </summary>
        private class ScanBroadcastReceiver : BroadcastReceiver
        {
            private readonly ZebraDataWedgeScannerManager owner;

            public ScanBroadcastReceiver(ZebraDataWedgeScannerManager owner)
            {
                this.owner = owner;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                owner.OnScan(intent);
            }
        }
    }
}

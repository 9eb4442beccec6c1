/*
 * Assembles a multi-line connectivity report for display: the Wi-Fi state, whether the server is
 * reachable, the device's IPv4 address compared with the server's network, and whether a public
 * web page answers. ConnectionStatus calls the four parts in order and passes the server address
 * from ServerStatus on to ClientStatus. It stores its flag in a static field that ServerStatus
 * reads, so concurrent calls can see each other's flag. All texts come from string resources.
 */
using Android.Content;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Logistik.Helpers;

namespace Logistik.Common.Helpers
{
    public class NetHelper
    {
        /// <summary>
        /// One client is reused for every check instead of being created per call.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        private static bool _checkServerConnection;

        public static string ConnectionStatus(Context context, bool checkServerConnection = false)
        {
            _checkServerConnection = checkServerConnection;

            var sb = new StringBuilder();

            sb.AppendLine(WifiStatus(context));
            sb.AppendLine(ServerStatus(context, out string serverAddress));
            sb.AppendLine(ClientStatus(context, serverAddress));
            sb.AppendLine(InternetStatus(context));

            // Each part already ends with a newline and AppendLine adds another, so the parts are
            // separated by a blank line; the pattern removes only one newline at the very end.
            return Regex.Replace(sb.ToString(), Regex.Escape(Environment.NewLine) + "$", string.Empty);
        }

        public static string WifiStatus(Context context)
        {
            if (!WifiHelper.VerifyConnectionState(context))
            {
                return context.Resources.GetString(Resource.String.SettingsNoWifi) + "." + Environment.NewLine;
            }

            return context.Resources.GetString(Resource.String.SettingsConnectedToWifi) + "." + Environment.NewLine;
        }

        public static string InternetStatus(Context context)
        {
            try
            {
                // Result blocks the calling thread until the request finishes; any failure, a
                // timeout included, goes to the catch branch.
                var response = Client.GetAsync("https://www.google.com").Result;
                return response.StatusCode == HttpStatusCode.OK
                    ? context.Resources.GetString(Resource.String.SettingsInternetConnected) + "." + Environment.NewLine
                    : context.Resources.GetString(Resource.String.SettingsNotInternetConnected) + Environment.NewLine;
            }
            catch
            {
                return Environment.NewLine + context.Resources.GetString(Resource.String.SettingsNotInternetConnected) + " " + Environment.NewLine;
            }
        }

        public static string ClientIpAddress()
        {
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                // Picks the first IPv4 address of this host, or an empty string when there is none
                // or the lookup fails.
                return host.AddressList.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string ServerStatus(Context context, out string serverAddress)
        {
            // The question-mark placeholders stay in the text when no active server is configured.
            var fullServerAddress = "?.?.?.?:?";
            serverAddress = "?.?.?.?";
            var serverModel = ServiceHelper.GetActiveServer();
            if (serverModel != null)
            {
                fullServerAddress = serverModel.ServerAddress + ":" + serverModel.Port;
                serverAddress = serverModel.ServerAddress;
            }

            // With the flag set, a server version request decides the status and any exception
            // reports not connected; without it, the settings already loaded into Globals decide.
            if (_checkServerConnection)
            {
                try
                {
                    ServiceHelper.GetServerVersion();
                    return $"{context.Resources.GetString(Resource.String.SettingsServerConnected)} {fullServerAddress}.{Environment.NewLine}";
                }
                catch
                {
                }
            }
            else
            {
                if (Globals.Instance.ServerGeneralSettings != null && Globals.Instance.ServerGeneralSettings.GotSettings)
                {
                    return $"{context.Resources.GetString(Resource.String.SettingsServerConnected)} {fullServerAddress}.{Environment.NewLine}";
                }
            }

            return $"{context.Resources.GetString(Resource.String.SettingsServerNotConnected)} {fullServerAddress}. {context.Resources.GetString(Resource.String.SettingsCheckServerSettings)}.{Environment.NewLine}";
        }

        private static string ClientStatus(Context context, string serverAddress)
        {
            var clientAddress = "?.?.?.?";
            var ipAddress = ClientIpAddress();
            if (!string.IsNullOrWhiteSpace(ipAddress))
            {
                clientAddress = ipAddress;
            }

            // No address was found, so the subnet check is skipped.
            if (clientAddress == "?.?.?.?")
            {
                return $"{context.Resources.GetString(Resource.String.YourAddress)} {clientAddress} {context.Resources.GetString(Resource.String.Available)}.{Environment.NewLine}";
            }

            if (OnSameSubnet(clientAddress, serverAddress))
            {
                return $"{context.Resources.GetString(Resource.String.YourAddress)} {clientAddress} {context.Resources.GetString(Resource.String.IsOnTheSameNetwork)} {serverAddress}.{Environment.NewLine}";
            }

            return $"{context.Resources.GetString(Resource.String.YourAddress)} {clientAddress} {context.Resources.GetString(Resource.String.IsNOTOnTheSameNetwork)} {serverAddress}, {context.Resources.GetString(Resource.String.Available)}.{Environment.NewLine}";
        }

        private static bool OnSameSubnet(string ipAddress1, string ipAddress2)
        {
            // Only the first three dot-separated parts are compared, so addresses that differ only
            // in the last number count as the same network.
            return ipAddress1.Split('.').Take(3).SequenceEqual(ipAddress2.Split('.').Take(3));
        }
    }
}

/*
 * Reports whether the device has a usable network connection. It first checks the active network,
 * then the mobile network. Any exception is logged and treated as not connected.
 */
using Android.Content;
using Android.Net;
using Android.Util;

namespace Logistik.Common.Helpers;

public class WifiHelper
{
    public static bool VerifyConnectionState(Context context)
    {
        try
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);

            var connected = connectivityManager.ActiveNetworkInfo;

            if (connected != null && connected.IsConnected)
            {
                return true;
            }
            else
            {
                // Servern är inaktivt WIFI eller INTE alls. Kolla  3G
                if (connectivityManager.GetNetworkInfo(ConnectivityType.Mobile).GetState() == NetworkInfo.State.Connected)
                    /* Phone Connected to Mobile Service*/
                    return true;
            }
        }
        catch (Exception ex)
        {
            Log.Error("VerifyingWifiState", ex.Message);
        }

        return false;
    }
}

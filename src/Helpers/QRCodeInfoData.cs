/*
 * Holds server connection data decoded from a setup QR code, plus the URL built from it.
 */
namespace Logistik.Helpers
{
    public class QRCodeInfoData
    {
        public string HostName { get; set; }
        public string Port { get; set; }
        public string Message { get; set; }
        public string AccessKey { get; set; }

        public string FullURL { get; set; }
    }
}

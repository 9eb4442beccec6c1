/*
 * Plain property bags for the authorize and logout calls, with no logic. Every member is a public
 * auto-property, so an unset string stays null and an unset number stays 0.
 */
namespace AuthService
{
    /// <summary>
    /// Request and response types of the AuthService web service (JSON, names as on the wire).
    /// </summary>
    public class AuthorizeRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string HandheldId { get; set; }
    }

    public class AuthorizeResponse
    {
        /// <summary>
        /// State and ErrorMessage form the same status pair as the logout response.
        /// </summary>
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public int Id { get; set; }
        public string Email { get; set; }
        public string Salesman { get; set; }
        public string Ourref { get; set; }
        public string PrintServiceStandardTemplate { get; set; }
        public string ShipmentStandardPrinter { get; set; }
    }

    public class LogoutRequest
    {
        public string AccessKey { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Logout names the device DeviceId, while the authorize request calls it HandheldId.
        /// </summary>
        public string DeviceId { get; set; }
    }

    public class LogoutResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }
}

namespace Logistik.Models.OrderEntry
{
    /// <summary>
    /// Settings of the order-entry server. The upper-case members carry the server's setting of
    /// the same name and stay null when the server does not send it.
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// Set once the settings were read from the server.
        /// </summary>
        public bool hasData { get; set; }

        public bool LogIn_Done { get; set; }

        /// <summary>
        /// Defs.ForceOrderDeliveryMode as a number.
        /// </summary>
        public int? FORCE_DELIVERED_QTY { get; set; }

        /// <summary>
        /// SEARCH_ARTICLE_BOOKINGS as a number.
        /// </summary>
        public int? SEARCH_ARTICLE_BOOKINGS { get; set; }

        /// <summary>
        /// IncreaseScanningMethod as a number: what a scan of the article adds on the quantity
        /// screen.
        /// </summary>
        public int? INCREASE_SCANNING_METHOD { get; set; }

        public bool? USERS_MAP_TO_SALESMAN { get; set; }

        public string USERS_MAP_TO_SALESMAN_DEF { get; set; }

        public bool? USERS_MAP_TO_OUR_REFERENCE { get; set; }

        public string USERS_MAP_TO_OUR_REFERENCE_DEF { get; set; }

        /// <summary>
        /// The order documents (order acknowledgement, pick list, delivery note) a new or loaded
        /// order gets; see OrderHelper.SetDocumentsFromSettings.
        /// </summary>
        public OO4Service.GetSettingsResponseDocument ORDERACK { get; set; }

        public OO4Service.GetSettingsResponseDocument PICKLIST { get; set; }

        public OO4Service.GetSettingsResponseDocument DELIVERYNOTE { get; set; }
    }
}

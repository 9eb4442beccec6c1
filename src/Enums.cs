namespace Logistik
{
    /// <summary>
    /// Value of a service response's State.
    /// </summary>
    public enum ResponseOK
    {
        OK = 0,
        ERROR = -1
    }

    public enum SearchBy
    {
        NumberOfArtikle,
        NameOfArtikle,
        BarcodeOfArtikle
    }

    public enum SEARCH_ARTICLE_BOOKINGS
    {
        TRUE = 1
    }

    /// <summary>
    /// When a delivery report is e-mailed (DeliveryModuleSettings.SendEmailAfterRepporting).
    /// </summary>
    public enum EmailRepport
    {
        Email_Default,
        Email_RecepientHasEmail,
        Email_Disabled
    }
}

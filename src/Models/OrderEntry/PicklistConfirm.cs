/*
 * Option enums for recipients, scan increments, email, printing and the scanning dialog; each
 * one's value 0 is its off or empty choice (Empty, WithZero, Never).
 */
namespace Logistik.Models.OrderEntry
{
    public enum DefaultRecipientModes
    {
        Empty,
        CustomerMail
    }

    public enum IncreaseScanningMethod
    {
        WithZero,
        WithOne,
        WithQuantity,
        WitharticleQuantity
    }

    public enum SendEmailFlagModes
    {
        Never,
        Always,
        WhenEmailAvailable
    }

    public enum PrintModes
    {
        Never,
        Always
    }

    public enum ShowScanningDialogActivity
    {
        Never,
        Always
    }
}

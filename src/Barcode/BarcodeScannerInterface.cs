/*
 * Enumerations for a scanner setup: the library in use, the reported barcode symbology, the sound
 * for each scan stage, and a hard or soft trigger.
 */
namespace Logistik.Barcode
{
    public enum ScannerLibHoneywell
    {
        Unknown,
        Honeywell
    }

   
    public enum SymbologyHoneywell
    {
        Unknown,
        EAN8,
        EAN13,
        GS1128,
        Cod39,
        QRCode
    }

    public enum ScanSoundHoneywell
    {
        Disabled,
        Start,      // Scanning started
        Complete,   // Scanning completed
        Failed      // Scanning failed
    }

    public enum TriggerType
    {
        HARD,
        SOFT
    }
}

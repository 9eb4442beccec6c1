/*
 * Contract for a disposable scanner manager that can be enabled and disabled, reports whether it
 * is enabled and available, and raises ScanReceived.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using Exception = System.Exception;

namespace Logistik.Barcode
{
    public interface IZebraBarcodeScannerManager : IDisposable
    {
        event EventHandler<BarcodeScannerEventArgs> ScanReceived;
        bool IsScannerEnabled { get; }
        bool Availible { get; }

        void Enable();
        void Disable();
    }
}

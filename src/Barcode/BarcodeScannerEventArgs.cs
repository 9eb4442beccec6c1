/*
 * Carries one scan result to event handlers: the scanned data, its symbology name and a timestamp
 * string.
 */
using System;
using Android.OS;
using Android.Content;
using Android.Util;
using Dialogs = Android.App.AlertDialog;

namespace Logistik.Barcode
{
    public class BarcodeScannerEventArgs : EventArgs
    {
        public string Data { get; set; }
        public string Symbology { get; set; }
        public string TimeStamp { get; set; }

        public BarcodeScannerEventArgs() : base()
        {
        }

        /// <summary>
        /// Neither constructor sets TimeStamp, so it stays null until set separately.
        /// </summary>
        public BarcodeScannerEventArgs(string scannedData, string symb) : this()
        {
            this.Data = scannedData;
            this.Symbology = symb;
        }
    }
}

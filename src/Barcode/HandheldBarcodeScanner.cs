/*
 * Declares event argument types for scans, received product counts and key presses. It also
 * declares a shared scanner helper that exposes an OnScan event carrying BarcodeEventArgs.
 */
using System;

namespace Logistik.Barcode
{
    public class BarcodeEventArgs : EventArgs
    {
        public string Barcode { get; set; }
        public string Symbology { get; set; }
    }

    public class OnReceiveProductsEventArgs : EventArgs
    {
        public int NrOfarticles { get; set; }
    }

    public class OnKeyPressedEventArgs : EventArgs
    {
        public bool EnterKeyPressed { get; set; }
    }

    public class HandheldScannerHelper
    {

        #region Singleton

        private static HandheldScannerHelper instance;
        /// <summary>
        /// Created on first read. The setter lets callers replace the instance, and reading after
        /// setting null builds a new one.
        /// </summary>
        public static HandheldScannerHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HandheldScannerHelper();
                }
                return instance;
            }
            set { instance = value; }
        }

        #endregion

        public event OnHandheldBarcodeHandler OnScan;
        public delegate void OnHandheldBarcodeHandler(object sender, BarcodeEventArgs e);
    }
}

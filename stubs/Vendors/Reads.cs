// Part of the device SDK stand-ins (no vendor SDK of its own): what the scanner engines share —
// the symbology of a read (given with `scan DATA SYMBOLOGY`, else told from the data as a scan
// engine does), its AIM identifier, and the hook by which an SDK offers itself to the device.
using System;
using System.Linq;
using Android.StandIn;

namespace Vendors.StandIn
{
    internal enum Sym { Ean13, Ean8, UpcA, Code128, Gs1_128, Code39, Qr, DataMatrix, I25, Other }

    /// <summary>One barcode read: the data and its symbology (Name is the symbology as typed).</summary>
    internal sealed class Read
    {
        public Read(string data, string symbology)
        {
            Data = data;
            Name = symbology;
            Sym = Parse(symbology, data);
        }

        public string Data { get; }
        public string Name { get; }
        public Sym Sym { get; }

        /// <summary>The symbology as a name: the app's own vocabulary (the names its scanner paths use).</summary>
        public string AppName => Sym switch
        {
            Sym.Ean13 => "EAN13", Sym.Ean8 => "EAN8", Sym.UpcA => "UPCA", Sym.Code128 => "CODE128", Sym.Gs1_128 => "GS1_128",
            Sym.Code39 => "Code_39", Sym.Qr => "QRCode", Sym.DataMatrix => "Datamatrix", Sym.I25 => "Interleaved_2/5",
            _ => Name ?? "",
        };

        /// <summary>The AIM symbology identifier a scan engine can send in front of the data ("" when none is known).</summary>
        public string AimId => Sym switch
        {
            Sym.Ean13 => "]E0", Sym.UpcA => "]E0", Sym.Ean8 => "]E4", Sym.Code128 => "]C0", Sym.Gs1_128 => "]C1",
            Sym.Code39 => "]A0", Sym.Qr => "]Q1", Sym.DataMatrix => "]d1", Sym.I25 => "]I0",
            _ => "",
        };

        private static Sym Parse(string name, string data)
        {
            if (string.IsNullOrEmpty(name))
            {
                // No symbology given: an engine tells the retail codes by their length, the rest reads as Code 128.
                if (data.All(char.IsDigit))
                    switch (data.Length) { case 13: return Sym.Ean13; case 8: return Sym.Ean8; case 12: return Sym.UpcA; }
                return Sym.Code128;
            }
            var key = new string(name.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
            switch (key)
            {
                case "EAN13": case "JAN13": return Sym.Ean13;
                case "EAN8": case "JAN8": return Sym.Ean8;
                case "UPCA": case "UPC": return Sym.UpcA;
                case "CODE128": case "128": return Sym.Code128;
                case "GS1128": case "EAN128": case "UCC128": case "GS1": return Sym.Gs1_128;
                case "CODE39": case "39": return Sym.Code39;
                case "QR": case "QRCODE": return Sym.Qr;
                case "DATAMATRIX": case "DM": return Sym.DataMatrix;
                case "I25": case "ITF": case "INTERLEAVED25": case "INTERLEAVED2OF5": return Sym.I25;
                default: return Sym.Other;
            }
        }
    }

    internal static class Scanner
    {
        /// <summary>Offers the SDK's read path to the device for the make it runs on (Build.Manufacturer).</summary>
        public static void Register(Action<Read> deliver) =>
            Device.Scanner[Android.OS.Build.Manufacturer] = (data, symbology) => deliver(new Read(data, symbology));
    }
}

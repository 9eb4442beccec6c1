// Stand-in for the Star Micronics printer libraries: the StarIO Extension wrapper (namespace
// StarIoWrapper: the StarPRNT command builder), the port communication helper
// ScannerLib.StarMicronicsCommunication (SendCommands), and the printer discovery library
// Com.Example.Starmicronicslibrary.PrintLibrary. The device offers one printer, its port name from
// env DEVICE_PRINTER (default "BT:Star mPOP"; empty for none). Every document sent to it is kept as
// its command bytes in DEVICE_DATA/printer/document-NNN.bin, in the order they were sent.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.StandIn;
using Vendors.StandIn;

namespace Vendors.StandIn
{
    /// <summary>The printer the device can reach.</summary>
    internal static class StarPrinter
    {
        private static readonly object gate = new object();

        public static string PortName
        {
            get
            {
                var name = System.Environment.GetEnvironmentVariable("DEVICE_PRINTER");
                return name == null ? "BT:Star mPOP" : name.Trim();
            }
        }

        public static bool Reaches(string portName) => PortName.Length > 0 && string.Equals(portName?.Trim(), PortName, StringComparison.OrdinalIgnoreCase);

        /// <summary>A Bluetooth address under the Star Micronics prefix, the same for the same name.</summary>
        public static string MacAddress
        {
            get
            {
                uint h = 2166136261;
                foreach (var c in PortName) h = (h ^ c) * 16777619;
                return $"00:11:62:{(h >> 16) & 0xFF:X2}:{(h >> 8) & 0xFF:X2}:{h & 0xFF:X2}";
            }
        }

        /// <summary>Prints a document: its bytes go to the next numbered file; returns the path.</summary>
        public static string Print(byte[] commands)
        {
            lock (gate)
            {
                var dir = Path.Combine(Device.DataDir, "printer");
                Directory.CreateDirectory(dir);
                var n = Directory.GetFiles(dir, "document-*.bin").Length + 1;
                var path = Path.Combine(dir, $"document-{n:D3}.bin");
                File.WriteAllBytes(path, commands);
                return path;
            }
        }
    }
}

namespace StarIoWrapper
{
    public enum StarIoExtEmulation { StarPRNT }
    public enum AlignmentPosition { Left = 0 }
    public enum CodePageType { Cp1252 = 32 }
    public enum InternationalType { Sweden = 5 }
    public enum CutPaperAction { PartialCutWithFeed = 3 }

    public static class Extension
    {
        public static ICommandBuilder CreateCommandBuilder(StarIoExtEmulation emulation) => new StarPrntBuilder();
    }

    public interface ICommandBuilder
    {
        void BeginDocument();
        void EndDocument();
        void Append(byte[] data);
        void AppendAlignment(AlignmentPosition position);
        void AppendCharacterSpace(int space);
        void AppendCodePage(CodePageType codePage);
        void AppendInternational(InternationalType international);
        void AppendBitmap(Stream stream, bool diffusion, int width, bool bothScale);
        void AppendCutPaper(CutPaperAction action);
        byte[] Commands { get; }
    }

    /// <summary>Builds StarPRNT (Star line mode) commands.</summary>
    internal sealed class StarPrntBuilder : ICommandBuilder
    {
        private const byte Esc = 0x1B, Gs = 0x1D;
        private readonly MemoryStream commands = new MemoryStream();

        private void Write(params byte[] bytes) => commands.Write(bytes, 0, bytes.Length);

        public void BeginDocument() => Write(Esc, (byte)'@');
        public void EndDocument() { }
        public void Append(byte[] data) => Write(data);
        public void AppendAlignment(AlignmentPosition position) => Write(Esc, Gs, (byte)'a', (byte)position);
        public void AppendCharacterSpace(int space) => Write(Esc, (byte)' ', (byte)space);
        public void AppendCodePage(CodePageType codePage) => Write(Esc, Gs, (byte)'t', (byte)codePage);
        public void AppendInternational(InternationalType international) => Write(Esc, (byte)'R', (byte)international);
        public void AppendCutPaper(CutPaperAction action) => Write(Esc, (byte)'d', (byte)action);

        /// <summary>The raster image command ESC GS S with the print width in dots; the stand-in keeps the picture as sent (length-prefixed) instead of rasterising it.</summary>
        public void AppendBitmap(Stream stream, bool diffusion, int width, bool bothScale)
        {
            byte[] image;
            if (stream is MemoryStream ms) image = ms.ToArray();
            else { var copy = new MemoryStream(); stream.CopyTo(copy); image = copy.ToArray(); }
            Write(Esc, Gs, (byte)'S', (byte)(width & 0xFF), (byte)(width >> 8));
            Write(BitConverter.GetBytes(image.Length));
            Write(image);
        }

        public byte[] Commands => commands.ToArray();
    }
}

namespace ScannerLib
{
    public static class StarMicronicsCommunication
    {
        /// <summary>
        /// Opens the port, writes the commands and closes it. The callback gets the outcome as the
        /// caller's result enum (its members Success, GetPortError, WritePortError); true when printed.
        /// </summary>
        public static bool SendCommands<TResult>(byte[] commands, string portName, string portSettings, int timeout, Action<TResult> callback, Context context) where TResult : struct, Enum
        {
            var result = !StarPrinter.Reaches(portName) ? "GetPortError" : commands == null || commands.Length == 0 ? "WritePortError" : "Success";
            if (result == "Success") StarPrinter.Print(commands);
            callback?.Invoke(Enum.TryParse<TResult>(result, out var r) ? r : default);
            return result == "Success";
        }
    }
}

namespace Com.Example.Starmicronicslibrary
{
    public class PrintLibrary : Java.Lang.Object
    {
        /// <summary>The printers in reach (Bluetooth search).</summary>
        public List<PrinterInfo> FindPrinters()
        {
            var found = new List<PrinterInfo>();
            if (StarPrinter.PortName.Length > 0) found.Add(new PrinterInfo(StarPrinter.PortName, StarPrinter.MacAddress));
            return found;
        }

        public void ConnectPrinter(string portName)
        {
            if (!StarPrinter.Reaches(portName)) throw new Java.Lang.Exception("Failed to open port " + portName);
        }

        public void Disconnect() { }
    }

    public class PrinterInfo : Java.Lang.Object
    {
        internal PrinterInfo(string name, string mac) { PrinterName = name; PrinterMacAddress = mac; }
        public string PrinterName { get; }
        public string PrinterMacAddress { get; }
    }
}

// Part of the Android stand-in: Android.Util, Graphics, Media, Net, Text, Provider, Preferences,
// Android.Manifest, the framework resource ids (Android.Resource), and the namespaces the app only imports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Newtonsoft.Json;

namespace Android.Util
{
    /// <summary>
    /// Stands in for small Android utility, graphics, media, network, settings and preference
    /// types. Most of them return fixed values or do nothing. Logging goes to the device log.
    /// Shared preferences are cached per file path and written as indented JSON on every commit,
    /// with ints stored as long and turned back into int when read.
    /// </summary>
    public enum ComplexUnitType { Dip = 1, Sp = 2 }
    [Flags] public enum Base64Flags { Default = 0, NoWrap = 2 }

    /// <summary>Logcat: lines go to the device log (stderr, with DEVICE_LOG=1).</summary>
    public static class Log
    {
        public static int Error(string tag, string msg) => Device.WriteLog("E", tag, msg);
        /// <summary>
        /// The arguments are appended, separated by spaces, instead of being formatted into the
        /// format string as string.Format would, so "{0}" stays in the text.
        /// </summary>
        public static int Error(string tag, string format, params object[] args) => Device.WriteLog("E", tag, args.Length == 0 ? format : format + " " + string.Join(" ", args));
        public static int Debug(string tag, string msg) => Device.WriteLog("D", tag, msg);
        public static int Info(string tag, string msg) => Device.WriteLog("I", tag, msg);
    }

    public static class Base64
    {
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            var s = Convert.ToBase64String(input);
            if (flags.HasFlag(Base64Flags.NoWrap)) return s;
            // Android's DEFAULT wraps at 76 characters and ends with a newline.
            var lines = Enumerable.Range(0, (s.Length + 75) / 76).Select(i => s.Substring(i * 76, Math.Min(76, s.Length - i * 76)));
            return string.Join("\n", lines) + "\n";
        }
    }

    public class AndroidException : Exception { }
}

namespace Android.Graphics
{
    [Flags] public enum PaintFlags { StrikeThruText = 16 }

    public struct Color
    {
        private readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public static implicit operator int(Color c) => c.argb;

        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            // Only hex works, with or without '#'. A colour name such as "red", which Android
            // accepts, throws FormatException here rather than Android's IllegalArgumentException
            // for bad input.
            var v = Convert.ToUInt32(hex, 16);
            if (hex.Length == 6) v |= 0xFF000000;
            return new Color(unchecked((int)v));
        }

        public static int Argb(int alpha, int red, int green, int blue) => (alpha << 24) | (red << 16) | (green << 8) | blue;
        public static int GetAlphaComponent(int color) => (color >> 24) & 0xFF;
        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;
        public static int GetBlueComponent(int color) => color & 0xFF;

        private static Color Of(uint v) => new Color(unchecked((int)v));
        public static Color White => Of(0xFFFFFFFF);
        public static Color Black => Of(0xFF000000);
        public static Color Red => Of(0xFFFF0000);
        public static Color Gray => Of(0xFF808080);
        public static Color Blue => Of(0xFF0000FF);
        public static Color Cyan => Of(0xFF00FFFF);
        public static Color DarkGreen => Of(0xFF006400);
        public static Color DarkRed => Of(0xFF8B0000);
        public static Color ForestGreen => Of(0xFF228B22);
        public static Color Orange => Of(0xFFFFA500);
        public static Color CornflowerBlue => Of(0xFF6495ED);
        public static Color Purple => Of(0xFF800080);
        public static Color Lime => Of(0xFF00FF00);
        public static Color Indigo => Of(0xFF4B0082);
        public static Color Yellow => Of(0xFFFFFF00);

        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    /// <summary>How a view draws: its colour and pen width.</summary>
    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
    }

    /// <summary>What a view draws in OnDraw, kept as the lines drawn with their pen (the screen shows their count).</summary>
    public class Canvas : Java.Lang.Object
    {
        internal readonly List<(float StartX, float StartY, float StopX, float StopY, Color Color, float Width)> Lines = new List<(float, float, float, float, Color, float)>();

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => Lines.Add((startX, startY, stopX, stopY, paint.Color, paint.StrokeWidth));
    }

    /// <summary>A bitmap kept as the bytes of its file.</summary>
    public class Bitmap : Java.Lang.Object
    {
        private readonly byte[] data;
        internal Bitmap(byte[] data) { this.data = data; }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The format and quality are ignored, and the file's original bytes are written
            // unchanged, unlike Android, which re-encodes the image.
            stream.Write(data, 0, data.Length);
            return true;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat() { }
            public static CompressFormat Png { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? new Bitmap(File.ReadAllBytes(pathName)) : null;
    }
}

namespace Android.Graphics.Drawables
{
    public enum ShapeType { Rectangle = 0, Oval = 1 }

    public class GradientDrawable : Java.Lang.Object
    {
        public GradientDrawable() { }
        /// <summary>
        /// These setters do nothing, so the drawable keeps no colour, radius, shape or size.
        /// </summary>
        public void SetColor(int argb) { }
        public void SetCornerRadius(float radius) { }
        public void SetShape(ShapeType shape) { }
        public void SetSize(int width, int height) { }
    }
}

namespace Android.Media
{
    public enum Stream { Music = 3 }

    /// <summary>No speaker on the stand-in: sounds load and play silently.</summary>
    public class SoundPool : Java.Lang.Object
    {
        private int last;
        public SoundPool(int maxStreams, Stream streamType, int srcQuality) { }
        public int Load(Context context, int resId, int priority) => ++last;
        /// <summary>
        /// Returns the sound id itself, unlike Android, which returns a new stream id, or 0 when
        /// playback fails.
        /// </summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate) => soundID;
    }

    public class AudioManager : Java.Lang.Object
    {
        internal AudioManager() { }
        /// <summary>
        /// The volumes are fixed: the current one is always 10 and the maximum always 15, for every
        /// stream.
        /// </summary>
        public int GetStreamVolume(Stream streamType) => 10;
        public int GetStreamMaxVolume(Stream streamType) => 15;
    }

    public class MediaPlayer : Java.Lang.Object
    {
        private MediaPlayer() { }
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer();
        /// <summary>
        /// Does nothing and plays no sound.
        /// </summary>
        public void Start() { }
    }
}

namespace Android.Net
{
    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public abstract class Uri : Java.Lang.Object
    {
        private sealed class Parsed : Uri { }
        private string text;
        public static Uri FromFile(Java.IO.File file) => new Parsed { text = "file://" + file.AbsolutePath };
        internal static Uri Make(string text) => new Parsed { text = text };
        public override string ToString() => text;
    }

    /// <summary>The stand-in is on a wired network: no mobile data; connected.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo(ConnectivityType.Wifi);
        public NetworkInfo GetNetworkInfo(ConnectivityType networkType) => networkType == ConnectivityType.Wifi ? new NetworkInfo(networkType) : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { }
        public bool IsConnected => true;
        public State GetState() => State.Connected;

        public sealed class State : Java.Lang.Object
        {
            private State() { }
            public static State Connected { get; } = new State();
        }
    }
}

namespace Android.Text
{
    public enum InputTypes { Null = 0 }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Provider
{
    public class Settings : Java.Lang.Object
    {
        public class Secure : Java.Lang.Object
        {
            public const string AndroidId = "android_id";

            /// <summary>The device id: stable per data folder.</summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Device.AndroidId : null;
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            SharedPreferences.Open(context.PackageName + "_preferences");
    }

    /// <summary>Shared preferences kept as a JSON file under the data folder (shared_prefs/NAME.json).</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        private readonly string path;
        private readonly Dictionary<string, object> values;

        private SharedPreferences(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
        }

        internal static SharedPreferences Open(string name)
        {
            var path = Path.Combine(Device.DataDir, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(path, out var p)) open[path] = p = new SharedPreferences(path);
                return p;
            }
        }

        private object Get(string key) { lock (values) return values.TryGetValue(key, out var v) ? v : null; }

        /// <summary>
        /// A stored value of another type gives the default here, unlike Android, whose getters
        /// throw ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) => Get(key) is string s ? s : defValue;
        public bool GetBoolean(string key, bool defValue) => Get(key) is bool b ? b : defValue;
        public int GetInt(string key, int defValue) => Get(key) is long l ? (int)l : Get(key) is int i ? i : defValue;
        public ISharedPreferencesEditor Edit() => new Editor(this);
        /// <summary>A copy of every value; ints (kept as long in the file) come back as int.</summary>
        public IDictionary<string, object> All { get { lock (values) return values.ToDictionary(kv => kv.Key, kv => kv.Value is long l ? (object)(int)l : kv.Value); } }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences prefs;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = (long)value; return this; }
            public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }

            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var c in changes)
                        if (c.Value == null) prefs.values.Remove(c.Key); else prefs.values[c.Key] = c.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.path));
                    // A failed write throws an exception here, unlike Android, whose commit
                    // returns false.
                    File.WriteAllText(prefs.path, JsonConvert.SerializeObject(prefs.values, Formatting.Indented));
                }
                return true;
            }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BroadcastSticky = "android.permission.BROADCAST_STICKY";
            public const string Camera = "android.permission.CAMERA";
            public const string ChangeWifiState = "android.permission.CHANGE_WIFI_STATE";
            public const string DeletePackages = "android.permission.DELETE_PACKAGES";
            public const string Flashlight = "android.permission.FLASHLIGHT";
            public const string InstallPackages = "android.permission.INSTALL_PACKAGES";
            public const string Internet = "android.permission.INTERNET";
            public const string MountUnmountFilesystems = "android.permission.MOUNT_UNMOUNT_FILESYSTEMS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string RequestInstallPackages = "android.permission.REQUEST_INSTALL_PACKAGES";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>The framework's own resources (android.R); their ids are outside the app's 0x7f range.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SimpleDropDownItem1Line = 0x0109000a;
        }

        public static class Id
        {
            public const int Home = 0x0102002c;
            public const int Text1 = 0x01020014;
        }

        public static class Drawable
        {
            public const int IcDialogAlert = 0x01080027;
        }
    }
}

// Namespaces the app only imports (or names in a `using static`).
namespace Android.Service.Autofill { public static class NamespacePlaceholder { } }
namespace Android.Appwidget { public static class NamespacePlaceholder { } }
namespace Android.Hardware { public static class NamespacePlaceholder { } }
namespace Android.Webkit { public static class NamespacePlaceholder { } }
namespace Android.Net.Wifi { public static class NamespacePlaceholder { } }
namespace Android.Icu.Text { public sealed class CaseMap { private CaseMap() { } } }

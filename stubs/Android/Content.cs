// Part of the Android stand-in: Android.Content (Context, Intent, receivers, shared preferences),
// Android.Content.PM (package manager, installer) and Android.Content.Res (resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.Content
{
    /// <summary>
    /// Stands in for the Android content types the app calls. The base Context hands out shared
    /// singleton resources, package manager and content resolver, and keeps broadcast receivers in
    /// the device's receiver list under a lock. Intents keep their action, data, type, component,
    /// flags and extras in plain fields for the device to read, and the package installer writes
    /// session files under the device data folder.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string AccessibilityService = "accessibility";

        public virtual Resources Resources => Resources.Instance;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual string PackageName => AppManifest.Package;
        public virtual Context ApplicationContext => Application.Context;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case AudioService: return new Android.Media.AudioManager();
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case AccessibilityService: return new Android.Views.Accessibility.AccessibilityManager();
            }
            return null;
        }

        public virtual void StartActivity(Intent intent) => Device.Launch(this as Activity, intent, -1);

        /// <summary>Delivers the broadcast to the receivers registered for its action.</summary>
        public virtual void SendBroadcast(Intent intent) => Device.SendBroadcast(intent);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Device.Receivers) Device.Receivers.Add((receiver, filter, this));
            // Always returns null, unlike Android, which returns the sticky broadcast that matches
            // the filter, if there is one.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Device.Receivers)
            {
                if (Device.Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
            }
        }

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(Device.DataDir, "external", "Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        /// <summary>
        /// The handle and ownership arguments are ignored here; no existing Java object is wrapped.
        /// </summary>
        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, GrantReadUriPermission = 1, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraNotUnknownSource = "android.intent.extra.NOT_UNKNOWN_SOURCE";

        internal readonly Bundle extras = new Bundle();
        internal Type Component;
        internal ActivityFlags Flags;
        internal Android.Net.Uri Data;
        internal string MimeType;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(Context packageContext, Java.Lang.Class type) { Component = type.Type; }

        public string Action { get; private set; }
        public Bundle Extras => extras.Count == 0 ? null : extras;

        public Intent PutExtra(string name, string value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, sbyte value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, byte[] value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { extras.Put(name, value); return this; }

        public string GetStringExtra(string name) => extras.Raw(name) as string;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.Raw(name) is bool b ? b : defaultValue;
        public int GetIntExtra(string name, int defaultValue) => extras.Raw(name) is int i ? i : defaultValue;
        public sbyte GetByteExtra(string name, sbyte defaultValue) => extras.Raw(name) is sbyte b ? b : defaultValue;
        public byte[] GetByteArrayExtra(string name) => extras.Raw(name) as byte[];
        public IParcelable GetParcelableExtra(string name) => extras.Raw(name) as IParcelable;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; MimeType = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; MimeType = type; return this; }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (MimeType != null) parts.Add("typ=" + MimeType);
            if (Component != null) parts.Add("cmp=" + Component.FullName);
            // Lists the extras' contents, unlike Android, which only writes "(has extras)". The
            // component is also shown as the type's full name rather than as package/class.
            if (extras.Count > 0) parts.Add("extras=" + extras);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter() { }
        public void AddAction(string action) => Actions.Add(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public sealed class IntentSender : Java.Lang.Object
    {
        internal IntentSender() { }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class DialogKeyEventArgs : EventArgs
    {
        public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
        public bool Handled { get; set; }
        public Keycode KeyCode { get; }
        public KeyEvent Event { get; }
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        IDictionary<string, object> All { get; }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Landscape = 0, Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum PackageInstallMode { FullInstall = 1 }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        private PackageInstaller installer;

        /// <summary>A permission the manifest declares counts as granted (the user said yes).</summary>
        public Permission CheckPermission(string permName, string pkgName) =>
            AppManifest.Permissions.Contains(permName) ? Permission.Granted : Permission.Denied;

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Throws InvalidOperationException, unlike Android, which throws
            // PackageManager.NameNotFoundException. The flags are ignored, and only the version
            // name is filled in.
            if (packageName != AppManifest.Package) throw new InvalidOperationException("PackageManager$NameNotFoundException: " + packageName);
            return new PackageInfo { VersionName = AppManifest.VersionName };
        }

        public PackageInstaller PackageInstaller => installer ??= new PackageInstaller();
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    /// <summary>Installs hand the package over to the system; the device records the hand-off.</summary>
    public class PackageInstaller : Java.Lang.Object
    {
        private int lastId;

        public int CreateSession(SessionParams @params) => ++lastId;
        public Session OpenSession(int sessionId) => new Session(sessionId);

        public class SessionParams : Java.Lang.Object
        {
            /// <summary>
            /// The install mode is ignored.
            /// </summary>
            public SessionParams(PackageInstallMode mode) { }
        }

        public class Session : Java.Lang.Object
        {
            private readonly string path;
            internal Session(int id)
            {
                var dir = Path.Combine(Device.DataDir, "installer");
                Directory.CreateDirectory(dir);
                path = Path.Combine(dir, "session-" + id + ".apk");
            }

            /// <summary>
            /// The name, offset and length are ignored, so every call recreates the session's
            /// single file, unlike Android, which keeps each named write as a separate file in the
            /// session.
            /// </summary>
            public Stream OpenWrite(string name, long offsetBytes, long lengthBytes) => new FileStream(path, FileMode.Create, FileAccess.Write);

            /// <summary>
            /// The status receiver is ignored and no install status is ever sent, unlike Android,
            /// which reports the result through that IntentSender.
            /// </summary>
            public void Commit(IntentSender statusReceiver) =>
                Device.RecordInstall(new Intent(Intent.ActionView).SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(path)), "application/vnd.android.package-archive"));
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources, read from Resources/values/*.xml in the app's output folder.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public string GetString(int id) => ResourceTable.GetString(id);

        /// <summary>Looks up "type/name" or "package:type/name"; 0 when there is no such resource.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var pkg = defPackage;
            var i = name.IndexOf(':');
            if (i >= 0) { pkg = name.Substring(0, i); name = name.Substring(i + 1); }
            var type = defType;
            i = name.IndexOf('/');
            if (i >= 0) { type = name.Substring(0, i); name = name.Substring(i + 1); }
            return pkg == "android" ? ResourceTable.FrameworkId(type, name) : ResourceTable.Find(type, name);
        }
    }
}

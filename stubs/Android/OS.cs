// Part of the Android stand-in: Android.OS (Bundle, Build, Environment, Parcel, AsyncTask, Handler, Looper, Message).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }

        internal int Count => values.Count;
        internal void Put(string key, object value) => values[key] = value;
        internal object Raw(string key) => key != null && values.TryGetValue(key, out var v) ? v : null;

        public string GetString(string key) => Raw(key) as string;
        public void PutString(string key, string value) => Put(key, value);
        public void PutBundle(string key, Bundle value) => Put(key, value);

        /// <summary>The value under the key as a Java object (strings and numbers are wrapped).</summary>
        public Java.Lang.Object Get(string key)
        {
            var v = Raw(key);
            if (v is Java.Lang.Object o) return o;
            if (v is string s) return new Java.Lang.String(s);
            return v == null ? null : new Java.Lang.Object { Boxed = v };
        }

        public override string ToString() => "{" + string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value)) + "}";
    }

    public enum BuildVersionCodes { R = 30 }

    public static class Build
    {
        /// <summary>
        /// These are read from DEVICE_MANUFACTURER and DEVICE_MODEL, or are "unknown" when unset,
        /// not from the device's build properties as on Android.
        /// </summary>
        public static string Manufacturer => System.Environment.GetEnvironmentVariable("DEVICE_MANUFACTURER") ?? "unknown";
        public static string Model => System.Environment.GetEnvironmentVariable("DEVICE_MODEL") ?? "unknown";

        public static class VERSION
        {
            /// <summary>
            /// This is always R (API 30), whatever the device, unlike Android, which reports the
            /// running version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    /// <summary>Storage of the device: everything lives under the data folder (env DEVICE_DATA).</summary>
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static Java.IO.File ExternalStorageDirectory => Dir("external");

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Dir(Path.Combine("external", type ?? ""));

        private static Java.IO.File Dir(string sub)
        {
            var path = Path.Combine(Device.DataDir, sub);
            // The folder is created on every call, unlike Android, whose public directory may not
            // exist yet.
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public interface IBinder { }

    internal sealed class WindowToken : Java.Lang.Object, IBinder { }

    public enum ParcelableWriteFlags { }

    public sealed class Parcel : Java.Lang.Object
    {
        private readonly List<string> items = new List<string>();
        private int next;
        public string ReadString() => next < items.Count ? items[next++] : null;
        public void WriteString(string val) => items.Add(val);
    }

    public interface IParcelable : Android.Runtime.IJavaObject { }

    public interface IParcelableCreator : Android.Runtime.IJavaObject { }

    public abstract class AsyncTask : Java.Lang.Object
    {
        protected AsyncTask() { }
        protected virtual void OnPreExecute() { }
        protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params);
        protected virtual void OnPostExecute(Java.Lang.Object result) { }
    }

    public class Message : Java.Lang.Object
    {
        public Message() { }
        public int What { get; set; }
        public Java.Lang.Object Obj { get; set; }
    }

    /// <summary>Delivers messages on the UI thread (the main looper).</summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Action<Message> handler;

        public Handler(Action<Message> handler) { this.handler = handler; }

        /// <summary>A handler on the given looper; the stand-in has only the main one.</summary>
        public Handler(Looper looper) { }

        public bool Post(Action work)
        {
            Device.Post(work);
            return true;
        }

        public bool PostDelayed(Action work, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => Device.Post(work));
            return true;
        }

        /// <summary>Queues the message; the handler runs on the UI thread.</summary>
        public bool SendMessage(Message msg)
        {
            Device.Post(() => handler?.Invoke(msg));
            return true;
        }
    }

    /// <summary>The UI thread's message loop (Device's UI loop).</summary>
    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }
}

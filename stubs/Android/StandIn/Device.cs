// Part of the Android stand-in: the device. It boots the app as the OS does (Application class,
// then the launcher activity), keeps the activity stack, dialogs, focus, toasts and receivers,
// runs the typed commands of the Phone program and tests, and prints the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    public sealed partial class Device
    {
        private static UiLoop loop;
        private static string dataDir;
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        private static readonly Dictionary<object, View> focus = new Dictionary<object, View>();
        private static readonly List<string> newToasts = new List<string>();
        private static readonly List<Intent> newInstalls = new List<Intent>();
        private static readonly List<Exception> newErrors = new List<Exception>();
        private static readonly object idGate = new object();
        private static readonly HashSet<object> laidOut = new HashSet<object>();

        /// <summary>The booted device (one per process, as the app keeps static state).</summary>
        public static Device Current { get; private set; }

        /// <summary>
        /// Scanner SDK stand-ins register here by manufacturer (case-insensitive, as Build.Manufacturer).
        /// `scan DATA [SYMBOLOGY]` calls the entry of the current DEVICE_MANUFACTURER with (data, symbology)
        /// on the command's thread; with none, the data is typed as keyboard-wedge keys and Enter.
        /// </summary>
        public static IDictionary<string, Action<string, string>> Scanner { get; } = new ConcurrentDictionary<string, Action<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The app assembly.</summary>
        public Assembly App { get; }

        /// <summary>What boot said beyond starting the app (e.g. "no launcher activity"); null when it started one.</summary>
        public string BootMessage { get; private set; }

        /// <summary>How long Command and WaitIdle wait for the app to become idle (env DEVICE_IDLE_TIMEOUT seconds, default 30).</summary>
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(double.TryParse(System.Environment.GetEnvironmentVariable("DEVICE_IDLE_TIMEOUT"), out var s) ? s : 30);

        private Device(Assembly app) { App = app; }

        /// <summary>The data folder: env DEVICE_DATA, else a fresh temp folder.</summary>
        public static string DataDir
        {
            get
            {
                if (dataDir == null)
                {
                    var d = System.Environment.GetEnvironmentVariable("DEVICE_DATA");
                    if (string.IsNullOrEmpty(d)) d = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                    Directory.CreateDirectory(d);
                    dataDir = Path.GetFullPath(d);
                }
                return dataDir;
            }
        }

        /// <summary>Settings.Secure.ANDROID_ID: 16 hex digits made once per data folder.</summary>
        internal static string AndroidId
        {
            get
            {
                var path = Path.Combine(DataDir, "android_id");
                lock (idGate)
                {
                    if (!File.Exists(path)) File.WriteAllText(path, Guid.NewGuid().ToString("N").Substring(0, 16));
                    return File.ReadAllText(path).Trim();
                }
            }
        }

        /// <summary>The activity stack (tests read it by reflection).</summary>
        public IReadOnlyList<Activity> Activities => loop.Invoke(() => Stack.ToList());

        internal static Activity Top => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;
        internal static bool IsUiThread => loop != null && loop.IsCurrent;

        /// <summary>Queues work on the UI thread (before boot there is none: the work runs at once).</summary>
        public static void Post(Action work)
        {
            if (loop == null) work(); else loop.Post(work);
        }

        /// <summary>Boots the app: its [Application] class, OnCreate, then the MainLauncher activity; waits until idle.</summary>
        public static Device Boot(Assembly app)
        {
            if (Current != null) throw new InvalidOperationException("The device is already booted.");
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataDir);
            ResourceTable.Load(app);
            AppManifest.Load(Path.GetDirectoryName(app.Location));
            loop = new UiLoop(Unhandled);
            var device = Current = new Device(app);
            var types = app.GetTypes();
            loop.Invoke(() =>
            {
                var appType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null && typeof(Application).IsAssignableFrom(t));
                var application = appType == null ? new Application()
                    : (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                Application.Context = application;
                // The system's own services start first: code pages (Mono on Android has them) and the vendor
                // stand-ins' device services (their module initializer, e.g. Zebra DataWedge).
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                foreach (var vendors in app.GetReferencedAssemblies().Where(a => a.Name == "Vendors"))
                    System.Runtime.CompilerServices.RuntimeHelpers.RunModuleConstructor(Assembly.Load(vendors).ManifestModule.ModuleHandle);
                try { application.OnCreate(); } catch (Exception e) { Unhandled(e); }
                return 0;
            });
            var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null) device.BootMessage = "no launcher activity";
            else loop.Invoke(() => { Launch(null, new Intent(Application.Context, launcher), -1); return 0; });
            device.WaitIdle();
            return device;
        }

        /// <summary>Waits until the app is idle (see UiLoop.WaitQuiet), running layout passes; false on timeout.</summary>
        public bool WaitIdle()
        {
            var clock = Stopwatch.StartNew();
            while (loop.WaitQuiet(TimeSpan.FromMilliseconds(100), clock, IdleTimeout))
                if (!loop.Invoke(() => { try { return LayoutPass(); } catch (Exception e) { Unhandled(e); return true; } })) return true;
            return false;
        }

        // ---- activities ----

        internal static void Launch(Activity from, Intent intent, int requestCode)
        {
            if (intent.Component == null)
            {
                if (intent.Action == Intent.ActionView) { RecordInstall(intent); return; }
                throw new InvalidOperationException("ActivityNotFoundException: No Activity found to handle " + intent);
            }
            if (!typeof(Activity).IsAssignableFrom(intent.Component))
                throw new InvalidOperationException("ActivityNotFoundException: " + intent.Component.FullName + " is not an activity");
            Post(() => StartNow(from, intent, requestCode));
        }

        private static void StartNow(Activity from, Intent intent, int requestCode)
        {
            var type = intent.Component;
            if (BringToFront(type)) return;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Caller = from;
            activity.RequestCode = requestCode;
            activity.Title = ResourceTable.Text(type.GetCustomAttribute<ActivityAttribute>()?.Label) ?? type.Name;
            var previous = Top;
            Stack.Add(activity);
            if (previous != null && previous.Resumed) { previous.Resumed = false; previous.OnPause(); }
            activity.OnCreate(null);
            if (activity.Finishing) return;
            activity.Resumed = true;
            activity.OnResume();
        }

        /// <summary>
        /// Launch modes: an existing SingleInstance/SingleTask activity comes to the front (SingleTask
        /// clears what is above it), a SingleTop activity already on top is reused; both get paused and resumed.
        /// </summary>
        private static bool BringToFront(Type type)
        {
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? Android.Content.PM.LaunchMode.Multiple;
            var top = Top;
            var existing = mode == Android.Content.PM.LaunchMode.SingleTop ? (top?.GetType() == type && !top.Finishing ? top : null)
                : mode == Android.Content.PM.LaunchMode.SingleInstance || mode == Android.Content.PM.LaunchMode.SingleTask ? Stack.LastOrDefault(a => a.GetType() == type && !a.Finishing)
                : null;
            if (existing == null) return false;
            if (top != null && top.Resumed) { top.Resumed = false; top.OnPause(); }
            if (existing != top)
            {
                if (mode == Android.Content.PM.LaunchMode.SingleTask)
                    foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList()) { above.Finishing = true; FinishNow(above); }
                Stack.Remove(existing);
                Stack.Add(existing);
            }
            if (!existing.Resumed) { existing.Resumed = true; existing.OnResume(); }
            return true;
        }

        internal static void Finish(Activity activity)
        {
            activity.Finishing = true;
            Post(() => FinishNow(activity));
        }

        private static void FinishNow(Activity activity)
        {
            if (activity.Destroyed || !Stack.Contains(activity)) return;
            var wasTop = Top == activity;
            Stack.Remove(activity);
            if (activity.Resumed) { activity.Resumed = false; activity.OnPause(); }
            foreach (var d in Dialogs.Where(d => d.Owner == activity).ToList()) d.Dismiss();
            focus.Remove(activity);
            if (activity.Caller != null && activity.RequestCode >= 0 && !activity.Caller.Destroyed)
                activity.Caller.OnActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            var top = Top;
            if (wasTop && top != null && !top.Resumed && !top.Finishing) { top.Resumed = true; top.OnResume(); }
            activity.Destroyed = true;
            laidOut.Remove(activity);
            activity.OnDestroy();
        }

        // ---- dialogs, focus, toasts, installs, log ----

        internal static void ShowDialog(Dialog dialog) { if (!Dialogs.Contains(dialog)) Dialogs.Add(dialog); }
        internal static void HideDialog(Dialog dialog)
        {
            Dialogs.Remove(dialog);
            laidOut.Remove(dialog);
        }

        /// <summary>The dialogs on top of the current activity, top-most last.</summary>
        private static List<Dialog> OpenDialogs() => Dialogs.Where(d => Stack.Contains(d.Owner as Activity) ? d.Owner == Top : true).ToList();

        /// <summary>Focus is kept per window (activity or dialog), as on Android.</summary>
        internal static View FocusOf(object window) => window != null && focus.TryGetValue(window, out var v) ? v : null;

        /// <summary>The focused view of the front window (the top dialog, else the current activity), if shown.</summary>
        internal static View Focused
        {
            get
            {
                var dialogs = OpenDialogs();
                var v = FocusOf(dialogs.Count > 0 ? dialogs[dialogs.Count - 1] : (object)Top);
                return v != null && v.Shown ? v : null;
            }
        }

        internal static void ContentChanged(object window)
        {
            focus.Remove(window);
            laidOut.Remove(window);
        }

        internal static void SetFocus(View view)
        {
            var window = WindowOf(view);
            if (window == null) return;
            var old = FocusOf(window);
            if (old == view) return;
            focus[window] = view;
            old?.OnFocusChanged(false);
            view.OnFocusChanged(true);
        }

        internal static void ClearFocus(View view)
        {
            focus.Remove(WindowOf(view));
            view.OnFocusChanged(false);
        }

        /// <summary>The activity or dialog whose content holds the view.</summary>
        internal static object WindowOf(View view)
        {
            while (view.Parent != null) view = view.Parent;
            return (object)Stack.FirstOrDefault(a => a.Content == view) ?? Dialogs.FirstOrDefault(d => d.Content == view);
        }

        internal static void RecordToast(string text)
        {
            lock (newToasts) newToasts.Add(text);
        }

        internal static void RecordInstall(Intent intent)
        {
            lock (newInstalls) newInstalls.Add(intent);
        }

        internal static int WriteLog(string level, string tag, string message)
        {
            if (System.Environment.GetEnvironmentVariable("DEVICE_LOG") == "1") Console.Error.WriteLine($"{level}/{tag}: {message}");
            return 0;
        }

        /// <summary>An exception escaped to the UI loop: the app's raiser handlers first, as on Xamarin.</summary>
        private static void Unhandled(Exception e)
        {
            bool handled = false;
            try { handled = AndroidEnvironment.Raise(e); }
            catch (Exception inner) { e = new AggregateException(e, inner); }
            if (handled) { WriteLog("E", "AndroidRuntime", "handled: " + e); return; }
            lock (newErrors) newErrors.Add(e);
            Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
        }

        // ---- hooks for the vendor stand-ins ----

        /// <summary>Delivers a broadcast to the receivers registered for its action (on the UI thread).</summary>
        public static void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> targets;
            lock (Receivers) targets = Receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).ToList();
            foreach (var r in targets) Post(() => r.Receiver.OnReceive(r.Context, intent));
        }

        /// <summary>A hardware key press (down and up) to the focused view / dialog / activity, on the UI thread.</summary>
        public static void SendKey(Keycode code, int scanCode = 0) => Post(() => { DispatchKey(new KeyEvent(KeyEventActions.Down, code, scanCode)); DispatchKey(new KeyEvent(KeyEventActions.Up, code, scanCode)); });

        /// <summary>Android's order: the focused view, else the top dialog, else the activity (OnKeyDown/OnKeyUp, Back → OnBackPressed).</summary>
        private static void DispatchKey(KeyEvent e)
        {
            var dialog = OpenDialogs().LastOrDefault();
            var focused = Focused;
            if (e.Action == KeyEventActions.Up) { e.Tracking = tracker == (dialog ?? (object)Top) && trackedKey == e.KeyCode; tracker = null; }
            if (focused != null && (dialog == null || WindowOf(focused) == (object)dialog) && focused.OnKey(e)) return;
            var top = Top;
            if (dialog != null) dialog.DispatchKey(e.KeyCode, e);
            else if (top == null) return;
            else if (e.Action == KeyEventActions.Down) top.OnKeyDown(e.KeyCode, e);
            else top.OnKeyUp(e.KeyCode, e);
            if (e.Action == KeyEventActions.Down && e.Tracking) { tracker = dialog ?? (object)top; trackedKey = e.KeyCode; }
        }

        private static object tracker;
        private static Keycode trackedKey;

        internal static int LastVisibleRow(AndroidX.RecyclerView.Widget.LinearLayoutManager manager)
        {
            var list = Top == null ? null : All(Top.Content).OfType<AndroidX.RecyclerView.Widget.RecyclerView>().FirstOrDefault(r => r.Manager == manager);
            return (list?.GetAdapter()?.ItemCount ?? 0) - 1;
        }

        /// <summary>
        /// What Android does when the window is laid out after work: the options menu is created,
        /// the first focusable view gets focus, spinners report a changed selection. True if the app was called.
        /// </summary>
        private static bool LayoutPass()
        {
            var top = Top;
            if (top == null || !top.Resumed) return false;
            bool called = false;
            if (top.OptionsMenu == null)
            {
                top.OptionsMenu = new Menu();
                if (!top.OnCreateOptionsMenu(top.OptionsMenu)) top.OptionsMenu.Items.Clear();
                top.OnPrepareOptionsMenu(top.OptionsMenu);
                called = true;
            }
            // A window that shows for the first time gives focus to its first focusable view.
            foreach (var (window, content) in OpenDialogs().Select(d => ((object)d, d.Content)).Prepend((top, top.Content)))
            {
                if (content == null || !laidOut.Add(window) || FocusOf(window) != null) continue;
                var first = All(content).FirstOrDefault(v => v.Focusable && v.Shown);
                if (first != null) { SetFocus(first); called = true; }
            }
            foreach (var root in new[] { top.Content }.Concat(OpenDialogs().Select(d => d.Content)).Where(r => r != null))
                foreach (var v in All(root).ToList())
                    if (v is Spinner s && s.Report()) called = true;
            return called;
        }

        internal static IEnumerable<View> All(View root)
        {
            if (root == null) yield break;
            yield return root;
            foreach (var c in root.Children.ToList())
                foreach (var v in All(c)) yield return v;
        }
    }
}

// Part of the Android stand-in: Android.App (Activity, Application, ActionBar, dialogs, attributes).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }
    public enum ActionBarNavigationMode { Standard = 0 }
    public enum ProgressDialogStyle { Horizontal = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool FinishOnTaskLaunch { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    public class Application : ContextWrapper
    {
        /// <summary>The application context (the app's Application object once the device booted).</summary>
        public static Context Context { get; internal set; }

        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual void OnCreate() { }
        public virtual void OnLowMemory() { }
    }

    public class Activity : ContextWrapper
    {
        internal View Content;
        internal string Title;
        internal Menu OptionsMenu;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool Finishing, Destroyed, Resumed;
        internal readonly Dictionary<int, Dialog> ManagedDialogs = new Dictionary<int, Dialog>();
        private ActionBar actionBar;

        public Activity() { }

        public Intent Intent { get; set; }
        public Application Application => (Application)Android.App.Application.Context;
        public ActionBar ActionBar => actionBar ??= new ActionBar();
        public MenuInflater MenuInflater => new MenuInflater(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public View CurrentFocus => Device.FocusOf(this);

        public virtual void SetContentView(int layoutResID)
        {
            Content = LayoutInflater.From(this).Inflate(layoutResID, null);
            Device.ContentChanged(this);
        }

        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Device.IsUiThread) action(); else Device.Post(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Launch(this, intent, requestCode);

        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public virtual void Finish() => Device.Finish(this);

        /// <summary>
        /// Both overloads always return true and do nothing. Android applies the feature and throws
        /// when this is called after the content is set.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public bool RequestWindowFeature(int featureId) => true;

        /// <summary>The user grants what the manifest declares; the answer arrives on the UI thread.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = Array.ConvertAll(permissions, p => PackageManager.CheckPermission(p, PackageName));
            Device.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public void ShowDialog(int id)
        {
            if (!ManagedDialogs.TryGetValue(id, out var dialog))
            {
                dialog = OnCreateDialog(id);
                if (dialog == null) return;
                ManagedDialogs[id] = dialog;
            }
            dialog.Show();
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnSaveInstanceState(Bundle outState) { }
        protected internal virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        protected internal virtual Dialog OnCreateDialog(int id) => null;

        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item) => OnOptionsItemSelected(item);
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back) return false;
            e.Tracking = true;
            return true;
        }

        /// <summary>Back (released after a tracked press) goes back.</summary>
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back || !e.Tracking) return false;
            OnBackPressed();
            return true;
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal bool HomeAsUp;
        internal ActionBar() { }
        public ActionBarNavigationMode NavigationMode { get; set; }
        public int SelectedNavigationIndex => -1;
        /// <summary>
        /// Ignored in this stub.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
    }

    public class Dialog : Java.Lang.Object
    {
        internal readonly Context Owner;
        internal string Title;
        internal string Message;
        internal View Content;
        internal bool Cancelable = true;

        public Dialog(Context context) { Owner = context; }

        public event EventHandler CancelEvent;
        public event EventHandler<DialogKeyEventArgs> KeyPress;

        public bool IsShowing { get; private set; }

        public void SetContentView(int layoutResID)
        {
            Content = LayoutInflater.From(Owner).Inflate(layoutResID, null);
            Device.ContentChanged(this);
        }
        public void SetTitle(string title) => Title = title;
        public void SetTitle(int titleId) => Title = Owner.Resources.GetString(titleId);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        public void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            Device.ShowDialog(this);
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Device.HideDialog(this);
        }

        /// <summary>
        /// Dismisses in this stub. In Android, Hide only hides the window, and the dialog is not
        /// dismissed.
        /// </summary>
        public void Hide() => Dismiss();

        /// <summary>Extra line for the screen (the date of a date picker).</summary>
        internal virtual string Describe() => null;

        /// <summary>Back on the dialog: the key listener first, then cancel when cancelable.</summary>
        internal bool DispatchKey(Keycode code, KeyEvent e)
        {
            if (KeyPress != null)
            {
                var args = new DialogKeyEventArgs(true, code, e);
                KeyPress(this, args);
                if (args.Handled) return true;
            }
            if (code == Keycode.Back && e.Action == KeyEventActions.Down) { e.Tracking = true; return true; }
            if (code == Keycode.Back && e.Tracking && Cancelable)
            {
                Dismiss();
                CancelEvent?.Invoke(this, EventArgs.Empty);
                return true;
            }
            return code == Keycode.Back;
        }
    }

    public class AlertDialog : Dialog
    {
        public const int ThemeTraditional = 1;

        internal readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler, int Which)> Buttons = new List<(string, EventHandler<DialogClickEventArgs>, int)>();

        protected AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => Message = message;
        public new void SetTitle(string title) => Title = title;

        /// <summary>Presses one of the dialog's buttons (-1 positive, -2 negative, -3 neutral).</summary>
        internal bool Press(int which)
        {
            foreach (var b in Buttons)
            {
                if (b.Which != which) continue;
                b.Handler?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
                return true;
            }
            return false;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            /// <summary>
            /// The icon is ignored.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            /// <summary>
            /// Only a TextView's text becomes the title; any other view gives a null title.
            /// </summary>
            public Builder SetCustomTitle(View customTitleView) { dialog.Title = (customTitleView as TextView)?.Text; return this; }
            public Builder SetView(View view) { dialog.Content = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -1);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(dialog.Owner.Resources.GetString(textId), handler, -1);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -2);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(dialog.Owner.Resources.GetString(textId), handler, -2);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -3);

            private Builder Button(string text, EventHandler<DialogClickEventArgs> handler, int which)
            {
                dialog.Buttons.RemoveAll(b => b.Which == which);
                dialog.Buttons.Add((text, handler, which));
                return this;
            }

            /// <summary>
            /// Every call returns the same dialog object. Android's builder creates a new
            /// AlertDialog on each Create.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        /// <summary>
        /// The theme is ignored.
        /// </summary>
        public ProgressDialog(Context context, int theme) : base(context) { }

        public static ProgressDialog Show(Context context, string title, string message) => Show(context, title, message, false);

        /// <summary>
        /// The indeterminate flag is ignored.
        /// </summary>
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var d = new ProgressDialog(context) { Title = title, Message = message, Cancelable = false };
            d.Show();
            return d;
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        private readonly EventHandler<DateSetEventArgs> dateSet;
        private readonly IOnDateSetListener listener;
        internal int Year, Month, Day;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            dateSet = callBack;
            Init(year, monthOfYear, dayOfMonth);
        }

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            this.listener = listener;
            Init(year, month, dayOfMonth);
        }

        private void Init(int year, int month, int day)
        {
            Year = year; Month = month; Day = day;
            Buttons.Add(("OK", (s, e) => DateChosen(), -1));
            Buttons.Add(("Cancel", null, -2));
        }

        internal override string Describe() => $"date {Year:D4}-{Month + 1:D2}-{Day:D2}";

        /// <summary>Sets the picker's date (month 0-based, as Android's).</summary>
        internal void SetDate(int year, int month, int day) { Year = year; Month = month; Day = day; }

        private void DateChosen()
        {
            dateSet?.Invoke(this, new DateSetEventArgs(Year, Month, Day));
            listener?.OnDateSet(new DatePicker(Owner), Year, Month, Day);
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth;
            }
            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }

        public interface IOnDateSetListener : IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent() { }
        /// <summary>
        /// Every call returns a new, empty object, and all arguments are ignored. Android can
        /// return an existing matching PendingIntent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags) => new PendingIntent();
        public IntentSender IntentSender => new IntentSender();
    }
}

// Part of the Android stand-in: Android.Views (the view tree, inflaters, menus, key events),
// Android.Views.InputMethods and Android.Views.Accessibility.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowFeatures { ActionBar = 8, CustomTitle = 7, IndeterminateProgress = 5, NoTitle = 1 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    /// <summary>A touch on the screen: where (in the view's pixels) and what (down, move, up).</summary>
    public class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
        private readonly float x, y;
        public MotionEventActions Action { get; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public enum Keycode
    {
        Unknown = 0, Back = 4, Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        Star = 17, Pound = 18, VolumeUp = 24, VolumeDown = 25,
        A = 29, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Comma = 55, Period = 56, Tab = 61, Space = 62, Enter = 66, Del = 67, Minus = 69, Equals = 70, Slash = 76, Plus = 81, Search = 84,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEvent(KeyEventActions action, Keycode code, int scanCode) : this(action, code) { ScanCode = scanCode; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int ScanCode { get; }
        /// <summary>Set on a down that a window tracks, and on its up (Android's startTracking / isTracking).</summary>
        internal bool Tracking;
    }

    public class View : Java.Lang.Object
    {
        internal int Id;
        internal string TagName;
        internal ViewGroup Parent;
        private ViewStates visibility;

        public View(Context context) { Context = context; TagName = GetType().Name; }

        public Context Context { get; }
        public Java.Lang.Object Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public float TranslationY { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        /// <summary>
        /// Each view gets its own new token here, while on Android every view attached to one
        /// window shares that window's token and a detached view returns null.
        /// </summary>
        public IBinder WindowToken { get; } = new WindowToken();

        public ViewStates Visibility
        {
            get => visibility;
            set { visibility = value; if (value != ViewStates.Visible && HasFocus) ClearFocus(); }
        }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public bool HasFocus => Device.FocusOf(Device.WindowOf(this)) == this;

        public bool RequestFocus()
        {
            if (!Focusable || !Shown) return false;
            Device.SetFocus(this);
            return true;
        }

        public void ClearFocus() { if (HasFocus) Device.ClearFocus(this); }

        /// <summary>
        /// This stub ignores the colour and changes nothing, unlike Android, which gives the view a
        /// colour background.
        /// </summary>
        public void SetBackgroundColor(Color color) { }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewById(int id)
        {
            // An id of 0 never matches in this stub. Android instead treats only NO_ID (-1) as
            // matching nothing.
            if (id == Id && id != 0) return this;
            foreach (var c in Children)
            {
                var v = c.FindViewById(id);
                if (v != null) return v;
            }
            return null;
        }

        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();
        internal virtual bool Focusable => false;

        /// <summary>Visible itself and all its parents.</summary>
        internal bool Shown => Visibility == ViewStates.Visible && (Parent == null || Parent.Shown);

        internal void OnFocusChanged(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

        /// <summary>A tap: as on Android, the first tap on a focusable view (an EditText) only takes focus; later taps click.</summary>
        internal virtual bool PerformClick()
        {
            if (Focusable && !HasFocus && RequestFocus()) return true;
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>android:focusable="false" in the layout.</summary>
        internal bool NotFocusable;

        internal virtual bool PerformLongClick()
        {
            if (LongClick == null) return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        /// <summary>A touch on this view (the device's draw command); true when handled.</summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>As on Android, a view is drawn when first shown and again after Invalidate.</summary>
        private bool invalid = true;
        internal Canvas Drawn = new Canvas();

        public void Invalidate() => invalid = true;

        protected virtual void OnDraw(Canvas canvas) { }

        /// <summary>The device draws the screen: the view runs OnDraw if it is invalid.</summary>
        internal void DrawIfInvalid()
        {
            if (!invalid) return;
            invalid = false;
            Drawn = new Canvas();
            OnDraw(Drawn);
        }

        /// <summary>Handles a key sent to this view while focused; true when consumed.</summary>
        internal virtual bool OnKey(KeyEvent e) => false;

        /// <summary>What the screen prints after the id and type ("" for nothing).</summary>
        internal virtual string Describe() => "";

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal override IEnumerable<View> Children => children;

        internal void AddChild(View v) { v.Parent = this; children.Add(v); }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;
        private LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = LayoutLoader.Inflate(context, resource);
            // When the view is not attached, this stub ignores root entirely. Android still uses a
            // non-null root to give the inflated view layout parameters.
            if (root != null && attachToRoot) { root.AddChild(view); return root; }
            return view;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        internal MenuInflater(Context context) { }

        public void Inflate(int menuRes, IMenu menu) => LayoutLoader.InflateMenu(menuRes, (Menu)menu);
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetTitle(string title);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal string Title;
        internal bool Visible = true, Enabled = true;
        public int ItemId { get; internal set; }
        public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { ImeNull = 0, Unspecified = 0, Search = 3, Next = 5, Done = 6 }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }
    [Flags] public enum ShowFlags { Forced = 2 }

    /// <summary>There is no soft keyboard on the stand-in; the calls succeed.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }
}

namespace Android.Views.Accessibility
{
    public enum EventTypes { Announcement = 16384 }

    /// <summary>No accessibility service runs on the stand-in.</summary>
    public class AccessibilityManager : Java.Lang.Object
    {
        internal AccessibilityManager() { }
        public bool IsEnabled => false;
        public bool IsTouchExplorationEnabled => false;
        /// <summary>
        /// This stub drops the event silently, unlike Android, which throws IllegalStateException
        /// when accessibility is off. IsEnabled is always false here.
        /// </summary>
        public void SendAccessibilityEvent(AccessibilityEvent e) { }
    }

    public class AccessibilityEvent : Java.Lang.Object
    {
        private AccessibilityEvent() { }
        public static AccessibilityEvent Obtain() => new AccessibilityEvent();
        public EventTypes EventType { get; set; }
        public IList<Java.Lang.ICharSequence> Text { get; } = new List<Java.Lang.ICharSequence>();
    }
}

// Part of the Android stand-in: Android.Widget (text views, buttons, lists, spinners, adapters, toasts).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;
        private Toast(string text) { this.text = text; }
        /// <summary>
        /// The context and duration are ignored. Show only records the text with the device and
        /// displays nothing.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.RecordToast(text);
    }

    public class TextView : View
    {
        private string text = "";
        internal string Hint;

        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text;
            set { text = value ?? ""; AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs()); OnTextSet(); }
        }

        internal virtual void OnTextSet() { }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public ImeAction ImeOptions { get; set; }
        public InputTypes InputType { get; set; }
        public PaintFlags PaintFlags { get; set; }

        /// <summary>
        /// SetTextColor and SetTextSize ignore their arguments and change nothing in this stub,
        /// unlike Android, which restyles the text.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) { }

        /// <summary>Enter on a hardware keyboard reaches the editor-action listener as ImeNull with the key event.</summary>
        internal override bool OnKey(KeyEvent e)
        {
            if (e.KeyCode != Keycode.Enter || EditorAction == null) return false;
            var args = new EditorActionEventArgs(true, ImeAction.ImeNull, e);
            EditorAction(this, args);
            return args.Handled;
        }

        /// <summary>The soft keyboard's action key: the editor action of ImeOptions (Done when unset), without a key event.</summary>
        internal void PressImeAction()
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(true, ImeOptions == ImeAction.Unspecified ? ImeAction.Done : ImeOptions, null));
        }

        internal override string Describe() => Quote(text.Length == 0 && Hint != null ? null : text) + (text.Length == 0 && Hint != null ? " hint=" + Quote(Hint) : "");

        internal static string Quote(string s) => s == null ? "" : "\"" + s.Replace("\n", "\\n") + "\"";

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        internal override bool Focusable => Enabled && !NotFocusable;
        /// <summary>
        /// Both overloads do nothing here, so even an index past the text's end is accepted.
        /// Android moves the cursor and throws IndexOutOfBoundsException for an out-of-range index.
        /// </summary>
        public void SetSelection(int index) { }
        public void SetSelection(int start, int stop) { }
    }

    public class AutoCompleteTextView : EditText
    {
        internal bool Showing;
        private bool noFilter;

        public AutoCompleteTextView(Context context) : base(context) { }

        public IListAdapter Adapter { get; set; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public void ShowDropDown() => Showing = true;

        public void SetText(string text, bool filter)
        {
            noFilter = !filter;
            try { Text = text; } finally { noFilter = false; }
            if (!filter) Showing = false;
        }

        /// <summary>As Android: from two typed characters the adapter filters and the drop-down shows.</summary>
        internal override void OnTextSet()
        {
            if (noFilter) return;
            Showing = Text.Length >= 2;
            if (Showing) (Adapter as ArrayAdapter)?.Filter(Text);
        }

        /// <summary>The rows the drop-down shows (positions in the adapter, filtered as it is).</summary>
        internal int Offered => Showing && Adapter != null ? Adapter.Count : 0;

        /// <summary>Chooses row N of the drop-down: the text becomes the item, then ItemClick.</summary>
        internal void Choose(int n)
        {
            if (n < 0 || n >= Offered) throw new ArgumentException("no drop-down row " + n);
            var row = Adapter.GetView(n, null, null);
            SetText(Adapter.GetItem(n)?.ToString(), false);
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, row, n, Adapter.GetItemId(n)));
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (value && Parent is RadioGroup group)
                    foreach (var other in group.Children.OfType<RadioButton>())
                        if (other != this) other.Checked = false;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal virtual void Toggle() => Checked = !Checked;

        internal override bool PerformClick() { Toggle(); return base.PerformClick(); }

        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + Quote(Text);

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        internal override void Toggle() { if (!Checked) Checked = true; }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        internal int Image;
        public ImageView(Context context) : base(context) { }
        internal override string Describe() => Image != 0 ? "@" + ResourceTable.NameOf(Image) : "";
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public void SetImageResource(int resId) => Image = resId;
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
    }

    public class SearchView : LinearLayout
    {
        private readonly EditText src;

        public SearchView(Context context) : base(context)
        {
            src = new EditText(context) { Id = ResourceTable.FrameworkId("id", "search_src_text"), TagName = "search_src_text" };
            src.AfterTextChanged += (s, e) => QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, src.Text));
            src.FocusChange += (s, e) => QueryTextFocusChange?.Invoke(this, e);
            AddChild(src);
        }

        public string Query => src.Text;
        public bool Iconified { get; set; } = true;
        public void OnActionViewExpanded() { Iconified = false; src.RequestFocus(); }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<FocusChangeEventArgs> QueryTextFocusChange;
        public event EventHandler SearchClick;

        /// <summary>A tap on the collapsed search icon opens the field.</summary>
        internal override bool PerformClick()
        {
            if (Iconified) { Iconified = false; SearchClick?.Invoke(this, EventArgs.Empty); }
            src.RequestFocus();
            return true;
        }

        internal override string Describe() => Iconified ? "(search icon)" : "";

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public const int InvalidPosition = -1;

        internal abstract IAdapter RawAdapter { get; }

        public int Count => RawAdapter?.Count ?? 0;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter { get; set; }
        internal override IAdapter RawAdapter => Adapter;

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        /// <summary>
        /// These three calls do nothing in this stub. Android moves the list's selection, scrolls
        /// and redraws the rows.
        /// </summary>
        public void SetSelection(int position) { }
        public void SmoothScrollToPosition(int position) { }
        public void InvalidateViews() { }

        /// <summary>The rows lie one under the other from the top, RowHeight pixels each (a touch's Y picks the row).</summary>
        internal const int RowHeight = 48;

        /// <summary>The row under the point (the list's pixels), or InvalidPosition.</summary>
        public int PointToPosition(int x, int y) => y >= 0 && Adapter != null && y / RowHeight < Adapter.Count ? y / RowHeight : InvalidPosition;

        internal void ClickRow(int n, bool longClick)
        {
            if (Adapter == null || n < 0 || n >= Adapter.Count) throw new ArgumentOutOfRangeException(nameof(n), "no row " + n);
            var row = Adapter.GetView(n, null, this);
            if (longClick)
                ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(true, this, row, n, Adapter.GetItemId(n)));
            else
                ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, n, Adapter.GetItemId(n)));
        }
    }

    public class Spinner : AdapterView
    {
        private ISpinnerAdapter adapter;
        private int selected = -1, notified = -1;

        public Spinner(Context context) : base(context) { }

        public ISpinnerAdapter Adapter
        {
            get => adapter;
            set { adapter = value; selected = value != null && value.Count > 0 ? 0 : -1; notified = -1; }
        }
        internal override IAdapter RawAdapter => adapter;

        public Java.Lang.Object SelectedItem => adapter != null && selected >= 0 && selected < adapter.Count ? adapter.GetItem(selected) : null;
        public int SelectedItemPosition => selected;

        public void SetSelection(int position)
        {
            if (adapter != null && position >= 0 && position < adapter.Count) selected = position;
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>As on Android, a changed selection is reported on the next layout, also the first one.</summary>
        internal bool Report()
        {
            if (adapter != null && selected >= adapter.Count) selected = adapter.Count > 0 ? 0 : -1;
            if (selected != notified && selected >= 0 && Shown)
            {
                notified = selected;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, selected, adapter.GetItemId(selected)));
                return ItemSelected != null;
            }
            return false;
        }

        internal override string Describe() => TextView.Quote(SelectedItem?.ToString());
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        protected BaseAdapter() { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// Both notifications do nothing here, unlike Android, which tells the registered observers
        /// so attached lists and spinners refresh.
        /// </summary>
        public void NotifyDataSetChanged() { }
        public void NotifyDataSetInvalidated() { }
    }

    public class ArrayAdapter : BaseAdapter
    {
        internal readonly Context context;
        internal readonly int resource;
        private readonly List<Java.Lang.Object> objects;

        protected ArrayAdapter(Context context, int resource) { this.context = context; this.resource = resource; }

        public ArrayAdapter(Context context, int textViewResourceId, string[] objects) : this(context, textViewResourceId)
        {
            this.objects = objects.Select(o => (Java.Lang.Object)o).ToList();
        }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
            new ArrayAdapter(context, textViewResId, ResourceTable.GetArray(textArrayResId));

        /// <summary>
        /// The given layout is ignored: drop-down rows are still inflated from the resource passed
        /// to the constructor.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        /// <summary>The positions the last filter kept (null: all), as ArrayAdapter's filter leaves them.</summary>
        internal List<int> Visible;
        internal int Map(int position) => Visible == null ? position : Visible[position];

        public override int Count => Visible?.Count ?? RawCount;
        internal virtual int RawCount => objects.Count;
        public override Java.Lang.Object GetItem(int position) => ItemObject(position);
        internal Java.Lang.Object ItemObject(int position) => RawItem(Map(position));
        internal virtual Java.Lang.Object RawItem(int index) => objects[index];

        /// <summary>ArrayAdapter's filter: items that, or one of whose words, start with the prefix.</summary>
        internal void Filter(string prefix)
        {
            Visible = null;
            if (string.IsNullOrEmpty(prefix)) return;
            var keep = new List<int>();
            for (int i = 0; i < RawCount; i++)
            {
                var text = RawItem(i)?.ToString() ?? "";
                if (text.Split(' ').Prepend(text).Any(w => w.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))) keep.Add(i);
            }
            Visible = keep;
        }
        public override long GetItemId(int position) => position;

        public int GetPosition(Java.Lang.Object item)
        {
            for (int i = 0; i < Count; i++)
                if (Equals(ItemObject(i), item)) return i;
            return -1;
        }

        /// <summary>One row of the adapter's layout with the item's text in its text view.</summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView ?? LayoutLoader.Inflate(context, resource);
            // Android's ArrayAdapter, built without a field id, requires the row itself to be a
            // TextView and throws otherwise. This stub also accepts a row holding a text1 view, or
            // else any descendant TextView.
            var text = row as TextView ?? row.FindViewById<TextView>(ResourceTable.FrameworkId("id", "text1")) ?? Descendants(row).OfType<TextView>().FirstOrDefault();
            if (text != null) text.Text = GetItem(position)?.ToString();
            return row;
        }

        private static IEnumerable<View> Descendants(View v) => v.Children.SelectMany(c => new[] { c }.Concat(Descendants(c)));
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        private readonly List<T> items;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId) { items = objects.ToList(); }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId) { items = objects.ToList(); }

        internal override int RawCount => items.Count;
        public new T GetItem(int position) => items[Map(position)];
        internal override Java.Lang.Object RawItem(int index) => Wrap(items[index]);
        public int GetPosition(T item) => Visible == null ? items.IndexOf(item) : Visible.FindIndex(i => Equals(items[i], item));
        /// <summary>
        /// Clear and AddAll notify no observers here, whereas Android's ArrayAdapter calls
        /// notifyDataSetChanged by default.
        /// </summary>
        public void Clear() { items.Clear(); Visible = null; }
        public void AddAll(ICollection<T> collection) { items.AddRange(collection); Visible = null; }

        private static Java.Lang.Object Wrap(T item) => item is Java.Lang.Object o ? o : item == null ? null : new Java.Lang.Object { Boxed = item };
    }
}

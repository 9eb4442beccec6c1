// Part of the Android stand-in: AndroidX (fragments, RecyclerView, CardView, FileProvider).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        private FragmentManager fragments;
        public FragmentActivity() { }
        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);
    }

    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }
        public FragmentActivity Activity { get; internal set; }
        public bool IsVisible => Activity != null && !Activity.Destroyed;

        /// <summary>The fragment's view; AndroidX calls this when the fragment is added.</summary>
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }

    public class DialogFragment : Fragment
    {
        public DialogFragment() { }
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag)
        {
            // The tag is ignored and the fragment is never added to the manager, unlike AndroidX,
            // which adds it and lets the manager show its dialog.
            Activity = manager.Host;
            OnCreateDialog(null)?.Show();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Host;
        internal FragmentManager(FragmentActivity host) { Host = host; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<(int Container, Fragment Fragment)> adds = new List<(int, Fragment)>();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            adds.Add((containerViewId, fragment));
            return this;
        }

        /// <summary>Like AndroidX, the fragments are attached after the current UI work.</summary>
        public int Commit()
        {
            Device.Post(() =>
            {
                foreach (var (container, fragment) in adds)
                {
                    fragment.Activity = manager.Host;
                    var parent = manager.Host.FindViewById<ViewGroup>(container);
                    var view = fragment.OnCreateView(manager.Host.LayoutInflater, parent, null);
                    if (view != null && parent != null) parent.AddChild(view);
                }
            });
            // Always 0 in this stub. AndroidX returns the back stack entry id, or a negative
            // number when the transaction was not added to the back stack.
            return 0;
        }
    }

    public abstract class FragmentStatePagerAdapter : Java.Lang.Object
    {
        /// <summary>
        /// The manager argument is ignored.
        /// </summary>
        protected FragmentStatePagerAdapter(FragmentManager fm) { }
        public abstract int Count { get; }
        public abstract Fragment GetItem(int position);
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter adapter;
        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        internal readonly Dictionary<int, ViewHolder> Holders = new Dictionary<int, ViewHolder>();
        internal LayoutManager Manager;

        public RecyclerView(Context context) : base(context) { }

        public void SetLayoutManager(LayoutManager layout) => Manager = layout;
        public void SetAdapter(Adapter adapter) { this.adapter = adapter; Holders.Clear(); }
        public Adapter GetAdapter() => adapter;
        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);
        /// <summary>
        /// Does nothing in this stub; AndroidX scrolls the list to the position.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }

        /// <summary>The bound holder of each row, as a layout pass leaves them (rebinds after a change).</summary>
        internal List<ViewHolder> Rows()
        {
            var rows = new List<ViewHolder>();
            if (adapter == null) return rows;
            var count = adapter.ItemCount;
            foreach (var k in Holders.Keys.Where(k => k >= count).ToList()) Holders.Remove(k);
            for (int i = 0; i < count; i++)
            {
                if (!Holders.TryGetValue(i, out var h) || adapter.Dirty)
                {
                    if (h == null) Holders[i] = h = adapter.OnCreateViewHolder(this, 0);
                    h.Position = i;
                    adapter.OnBindViewHolder(h, i);
                }
                rows.Add(h);
            }
            adapter.Dirty = false;
            return rows;
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal bool Dirty;
            protected Adapter() { }
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual long GetItemId(int position) => -1;
            public void NotifyDataSetChanged() => Dirty = true;
            /// <summary>
            /// Marks the whole adapter dirty, so the next Rows call rebinds every row, where
            /// AndroidX rebinds only that item.
            /// </summary>
            public void NotifyItemChanged(int position) => Dirty = true;
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int Position = -1;
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int LayoutPosition => Position;
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            protected OnScrollListener() { }
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager() { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }

        /// <summary>The screen shows every row.</summary>
        public int FindLastCompletelyVisibleItemPosition() => Device.LastVisibleRow(this);
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Appends the absolute path without checking it. AndroidX maps the file through the
        /// provider's configured paths and throws an IllegalArgumentException for a file outside
        /// them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Make("content://" + authority + "/files" + file.AbsolutePath);
    }
}

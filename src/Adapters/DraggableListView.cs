using Android.Content;
using Android.Views;
using Android.Widget;

namespace Logistik.Adapters
{
    /// <summary>
    /// A list whose rows are sorted by dragging: a long press picks the row up (the adapter's
    /// mMobileCellPosition), moving the finger passes it row by row over the rows it crosses
    /// (SwapItems), and lifting the finger puts it down and raises OnEndEditMode with its new
    /// position. The adapter must be an IDraggableListAdapter.
    /// </summary>
    public class DraggableListView : ListView
    {
        public event EndEditMode OnEndEditMode;

        public DraggableListView(Context context) : base(context)
        {
            ItemLongClick += (s, e) =>
            {
                if (Adapter is IDraggableListAdapter adapter)
                {
                    adapter.mMobileCellPosition = e.Position;
                    InvalidateViews();
                }
            };
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var adapter = Adapter as IDraggableListAdapter;
            if (adapter == null || adapter.mMobileCellPosition == int.MinValue)
            {
                return base.OnTouchEvent(e);
            }

            if (e.Action == MotionEventActions.Move)
            {
                int position = PointToPosition((int)e.GetX(), (int)e.GetY());
                while (position != InvalidPosition && adapter.mMobileCellPosition != position)
                {
                    int from = adapter.mMobileCellPosition;
                    adapter.SwapItems(from, from < position ? from + 1 : from - 1);
                }
            }
            else if (e.Action == MotionEventActions.Up)
            {
                int position = adapter.mMobileCellPosition;
                adapter.mMobileCellPosition = int.MinValue;
                InvalidateViews();
                OnEndEditMode?.Invoke(this, position);
            }
            return true;
        }
    }
}

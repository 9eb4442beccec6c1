/*
 * Asks a listener to load more rows whenever a RecyclerView scrolls and its last item is
 * completely visible, using the LinearLayoutManager to find that position.
 */
using AndroidX.RecyclerView.Widget;

namespace Logistik.Helpers
{
    public class XamarinRecyclerViewOnScrollListener : RecyclerView.OnScrollListener 
    {
        private LinearLayoutManager LayoutManager;
        private IOnScrollListener _onScrollListener;

        public XamarinRecyclerViewOnScrollListener(LinearLayoutManager layoutManager, IOnScrollListener onScrollListener)
        {
            this.LayoutManager = layoutManager;
            this._onScrollListener = onScrollListener;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            int totalItemCount = recyclerView.GetAdapter().ItemCount;
            int pastVisibleItems = this.LayoutManager.FindLastCompletelyVisibleItemPosition();

            // Positions are zero-based, so with 20 items the call fires once position 19 is fully
            // shown. It fires on every qualifying scroll event. An empty adapter also triggers it,
            // because -1 + 1 >= 0.
            if ((pastVisibleItems + 1) >= totalItemCount)
            {
                _onScrollListener.LoadMoreItems();
            }
        }
    }
}

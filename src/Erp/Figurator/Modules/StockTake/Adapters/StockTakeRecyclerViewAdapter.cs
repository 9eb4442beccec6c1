/*
 * Shows stock-take journals in a RecyclerView, each row with id, name and change date, and reports
 * taps by position through ItemClick. StockTakeRecyclerViewHolder looks up the row's views once
 * and forwards clicks to the adapter's OnClick. Rows can be replaced all at once through
 * DataSource or appended one at a time with add.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Logistik.Erp.Figurator.Modules.StockTake.Adapters
{
    /// <summary>
    /// One stock-take journal of the list: id, name, posted and when it was last changed.
    /// </summary>
    public class StockTakeRecyclerViewAdapterModel
    {
        public string JournalId { get; set; }
        public string Name { get; set; }
        public bool Posted { get; set; }
        public DateTime ChangedDate { get; set; }
    }

    /// <summary>
    /// RecyclerView adapter for the journal list; pages loaded later are appended with add.
    /// </summary>
    public class StockTakeRecyclerViewAdapter : RecyclerView.Adapter
    {
        public event EventHandler<int> ItemClick;

        private List<StockTakeRecyclerViewAdapterModel> lines;

        public List<StockTakeRecyclerViewAdapterModel> DataSource
        {
            get
            {
                // A null list from the constructor is replaced by an empty one on first read.
                if (lines == null)
                {
                    lines = new List<StockTakeRecyclerViewAdapterModel>();
                }

                return lines;
            }
            set
            {
                lines = value;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount
        {
            get
            {
                return DataSource.Count;
            }
        }

        public StockTakeRecyclerViewAdapter(List<StockTakeRecyclerViewAdapterModel> objects)
        {
            lines = objects;
        }

        /// <summary>
        /// Each call redraws all rows, not only the one appended.
        /// </summary>
        public void add(StockTakeRecyclerViewAdapterModel item)
        {
            DataSource.Add(item);
            NotifyDataSetChanged();
        }

        void OnClick(int position)
        {
            // With no subscriber, the tap is ignored.
            if (ItemClick != null)
            {
                ItemClick(this, position);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as StockTakeRecyclerViewHolder;
            var thisline = DataSource[position];

            vh.JournalId.Text = thisline.JournalId;
            vh.Name.Text = thisline.Name;
            // Only the date part is shown, as yyyy-MM-dd; the time of day is dropped.
            vh.ChangedDate.Text = thisline.ChangedDate.ToString("yyyy-MM-dd");
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.stocktake_listitem, parent, false);
            return new StockTakeRecyclerViewHolder(itemView, OnClick);
        }
    }

    public class StockTakeRecyclerViewHolder : RecyclerView.ViewHolder
    {
        public TextView JournalId;
        public TextView Name;
        public TextView ChangedDate;

        public StockTakeRecyclerViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            JournalId = itemView.FindViewById<TextView>(Resource.Id.lblStockTakeJournalId);
            Name = itemView.FindViewById<TextView>(Resource.Id.lblStockTakeJournalName);
            ChangedDate = itemView.FindViewById<TextView>(Resource.Id.lblStockTakeJournalChanged);
            // LayoutPosition is read when the click happens, so the position reported is the row's
            // current one, not the one it had when the holder was created.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }
}

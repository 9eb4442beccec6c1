/*
 * Holds the views of one product journal line row in a RecyclerView list, so they are looked up
 * once per inflated row rather than on every bind. The constructor finds each TextView and
 * TableRow by resource id, stores the root view, and routes taps and long presses to the caller's
 * callbacks with the row's position.
 */
using System;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Views;

namespace Logistik.Erp.Figurator.Adapters
{
	#region ProductJournalLinesListHolder
	public class ProductJournalLinesListHolder : RecyclerView.ViewHolder
	{
		public TextView ProductJournalLineProductId { get; set; }
		public TextView ProductJournalLinesText { get; set; }
		public TextView ProductJournalLinesCounted { get; set; }
		public TextView ProductJournalLinesLocationId { get; set; }
		public TextView ProductJournalLinesLocationIdText { get; set; }
		public TextView ProductJournalLinesTargetLocationId { get; set; }
		public TableRow TragetLocationRow { get; set; }
		public TableRow SerialNumberRow { get; set; }
		public TableRow BatchRow { get; set; }
		public TextView onHandCountedTxt { get; set; }
		public TextView SerialNumber { get; set; }
		public TextView BatchId { get; set; }
		public TextView Unit { get; set; }
		public View view { get; set; }

		public ProductJournalLinesListHolder(View itemView, Action<int> listener, Action<int> longclicklistener) : base(itemView)
		{
			// A cast on a null lookup result gives null, so an id missing from the layout leaves
			// its property null instead of throwing here.
			SerialNumber = (TextView)itemView.FindViewById(Resource.Id.tv_val_serial_number);
			BatchId = (TextView)itemView.FindViewById(Resource.Id.tv_val_batch_id);
			ProductJournalLineProductId = (TextView)itemView.FindViewById(Resource.Id.tv_val_p_journallines_productid);
			ProductJournalLinesText = (TextView)itemView.FindViewById(Resource.Id.tv_val_p_journallines_text);
			ProductJournalLinesCounted = (TextView)itemView.FindViewById(Resource.Id.tv_val_p_journallines_counted);
			ProductJournalLinesLocationId = (TextView)itemView.FindViewById(Resource.Id.tv_val_p_journallines_locationid);
			ProductJournalLinesLocationIdText = (TextView)itemView.FindViewById(Resource.Id.tv_val_p_journallines_locationid_text);
			ProductJournalLinesTargetLocationId = (TextView)itemView.FindViewById(Resource.Id.tv_val_p_journallines_targetlocationid);
			// TragetLocationRow is found by the journal lines row id, not by an id named for a
			// target location.
			TragetLocationRow = (TableRow)itemView.FindViewById(Resource.Id.tr_rg_journallines_productjournallines);
			SerialNumberRow = (TableRow)itemView.FindViewById(Resource.Id.tr_serial_number);
			BatchRow = (TableRow)itemView.FindViewById(Resource.Id.tr_batch_id);
			Unit = (TextView)itemView.FindViewById(Resource.Id.tv_val_p_journallines_unitId);
			
			// LayoutPosition is read when the event fires, so a recycled holder reports the
			// position it currently shows.
			itemView.Click += (sender, e) => listener(base.LayoutPosition);
			itemView.LongClick += (sender, e) => longclicklistener(base.LayoutPosition);
			view = itemView;

		}	


		#endregion	
	}
}

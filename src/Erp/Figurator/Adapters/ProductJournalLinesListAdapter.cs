/*
 * Binds the lines of one product journal into a RecyclerView. The journal type, fixed at
 * construction, decides which quantity is shown and whether the target-location row appears. Every
 * line is read through its productStockTakeJournalLine member and cast to the transfer or
 * stock-take line type for the fields only that type has. Taps reach ItemClick with the adapter
 * position through the holder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Logistik.Erp.Figurator.Modules.StockTake.Adapters;

namespace Logistik.Erp.Figurator.Adapters
{
	#region ProductJournalLinesListAdapter
	/// <summary>
	/// The lines of a stock-take or transfer journal: a stock take shows the counted quantity, a
	/// transfer the quantity and the target location.
	/// </summary>
	public class ProductJournalLinesListAdapter : RecyclerView.Adapter
	{
		public event EventHandler<int> ItemClick;

		/// <summary>
		/// May be null after construction; DataSource replaces null with an empty list on first
		/// read, so ItemCount is 0.
		/// </summary>
		private List<ProductJournalLineModel> lines;
		private readonly ProductJournalType journalType;

		public List<ProductJournalLineModel> DataSource
		{
			get
			{
				if (lines == null)
				{
					lines = new List<ProductJournalLineModel>();
				}

				return lines;
			}
			set
			{
				// Setting a new list redraws every row. Changing the list in place is not noticed
				// until a Notify method is called.
				lines = value;
				NotifyDataSetChanged();
			}
		}

		public ProductJournalLinesListAdapter(List<ProductJournalLineModel> objects, ProductJournalType journalType)
		{
			lines = objects;
			this.journalType = journalType;
		}

		public override int ItemCount
		{
			get
			{
				return DataSource.Count;
			}
		}

		void OnClick(int position)
		{
			if (ItemClick != null)
			{
				ItemClick(this, position);
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var vh = holder as ProductJournalLinesListHolder;
			var line = DataSource[position].productStockTakeJournalLine;

			vh.ProductJournalLineProductId.Text = line.ProductId;
			vh.ProductJournalLinesText.Text = line.Text;
			vh.ProductJournalLinesLocationId.Text = line.LocationId;
			vh.Unit.Text = line.OrderLine?.FK_UnitId;
			vh.SerialNumber.Text = line.SerialNumber;
			vh.BatchId.Text = line.BatchId;
			// Visibility is set both ways on every bind because a recycled holder still carries
			// the state of the line it showed last.
			vh.SerialNumberRow.Visibility = string.IsNullOrEmpty(line.SerialNumber) ? ViewStates.Gone : ViewStates.Visible;
			vh.BatchRow.Visibility = string.IsNullOrEmpty(line.BatchId) ? ViewStates.Gone : ViewStates.Visible;

			if (journalType == ProductJournalType.Transfer)
			{
				// Quantities show at most two decimals with a dot: 3.456 shows as 3.46, 12.50 as
				// 12.5 and 4 as 4.
				vh.ProductJournalLinesCounted.Text = line.Quantity.ToString("0.##", CultureInfo.InvariantCulture);
				// If the line is not a ProductTransferJournalLine, the cast gives null and the
				// target field is left empty.
				vh.ProductJournalLinesTargetLocationId.Text = (line as ProductTransferJournalLine)?.ToLocationId;
				vh.TragetLocationRow.Visibility = ViewStates.Visible;
			}
			else
			{
				// A stock-take line with no counted value shows an empty field, not zero.
				vh.ProductJournalLinesCounted.Text = (line as ProductStockTakeJournalLine)?.Counted?.ToString("0.##", CultureInfo.InvariantCulture);
				vh.TragetLocationRow.Visibility = ViewStates.Gone;
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.productjournallines_listitem, parent, false);
			// Both callbacks given to the holder lead to the same OnClick.
			return new ProductJournalLinesListHolder(itemView, OnClick, OnClick);
		}
	}
	#endregion
}

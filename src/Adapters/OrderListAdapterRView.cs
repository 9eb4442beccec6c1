/*
 * Shows orders in a RecyclerView and narrows it to one customer once an order is checked.
 * OnCreateViewHolder inflates a figurator or a standard row layout, depending on the flag passed
 * to the constructor. OrderListRViewHolder looks up the child views and forwards row taps to
 * ItemClick. OnBindViewHolder fills the views from lines and hides or shows the lock row. It then
 * applies the customer filter held in aux, and finally applies the server's comment setting. The
 * shared IsSelected_Click handler updates the row's selection and aux, then redraws every row.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using AndroidX.RecyclerView.Widget;
using AndroidX.CardView.Widget;
using Logistik.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logistik.Adapters
{
    /// <summary>
    /// Row data for the RecyclerView adapter. The user fields default to empty strings, so the lock
    /// row stays hidden unless LockedBy is given a value.
    /// </summary>
    public class OrderListAdapterModelRView
    {
        public string OrderNo { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNo { get; set; }
        public string Info1 { get; set; }
        public string Info2 { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string Dispatcher { get; set; }
        public bool IsSelected { get; set; }
        public string auxSelected { get; set; }
        public string WayofDelivery { get; set; }
        public string LockedBy { get; set; } = string.Empty;
        public string PickedBy { get; set; } = string.Empty;
        public string DeliveredBy { get; set; } = string.Empty;
        public bool IsEmptyRows { get; set; }
    }

    public class OrderListAdapterRView : RecyclerView.Adapter
    {
        /// <summary>
        /// Raised with the layout position of the tapped row.
        /// </summary>
        public event EventHandler<int> ItemClick;

        private List<OrderListAdapterModelRView> lines;
        /// <summary>
        /// Chooses which row layout OnCreateViewHolder inflates. It is set once, in the
        /// constructor.
        /// </summary>
        private bool IsFigurator;
        public List<OrderListAdapterModelRView> DataSource
        {
            get
            {
                if (lines == null)
                {
                    lines = new List<OrderListAdapterModelRView>();
                }

                return lines;
            }
            set
            {
                // Keeps the caller's list itself and redraws every row. Later changes the caller
                // makes to that list appear on the next bind.
                lines = value;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount
        {
            get
            {
                // Going through DataSource means a null list reads as an empty one, with a count
                // of 0.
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

        public override long GetItemId(int position)
        {
            // The base RecyclerView.Adapter returns NO_ID, as stable ids are not enabled here.
            return base.GetItemId(position);
        }

        /// <summary>
        /// Customer number the list is narrowed to. An empty string means every row is shown.
        /// </summary>
        private string aux = string.Empty;

        /// <summary>
        /// Shared by every row checkbox. It finds its row through the Tag set in OnBindViewHolder,
        /// stores the new checked state, and updates aux. It then redraws all rows, so rows of
        /// other customers collapse right away.
        /// </summary>
        private void IsSelected_Click(object sender, EventArgs e)
        {
            var box = (CheckBox)sender;
            int a = (int)box.Tag;
            lines[a].IsSelected = box.Checked;

            if (box.Checked)
            {
                aux = lines[a].CustomerNo;
                lines[a].auxSelected = lines[a].CustomerNo;
            }
            else
            {
                // The filter is cleared only when no row is still selected. Unchecking one of two
                // checked orders therefore keeps the filter active.
                if (!lines.Where(x => x.IsSelected).ToList().Any())
                {
                    aux = string.Empty;
                }
            }

            NotifyDataSetChanged();
        }

        public OrderListAdapterRView(List<OrderListAdapterModelRView> objects, bool isFigurator)
        {
            // The list is used as given, not copied. It must not be null when rows are bound,
            // because OnBindViewHolder indexes it directly.
            lines = objects;
            IsFigurator = isFigurator;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders always come from OnCreateViewHolder, so the cast always gives an
            // OrderListRViewHolder.
            var vh = holder as OrderListRViewHolder;
            OrderListAdapterModelRView thisline = lines[position];

            vh.Ordernr.Text = thisline.OrderNo;
            vh.Customernr.Text = thisline.CustomerNo;
            vh.Customername.Text = thisline.CustomerName;
            vh.Info1.Text = thisline.Info1;
            vh.Info2.Text = thisline.Info2;
            // A missing delivery date is shown as the current date, in yyyy-MM-dd form.
            vh.DeliveryDate.Text = thisline.DeliveryDate.GetValueOrDefault(DateTime.Now).ToString("yyyy-MM-dd");
            vh.IsSelected.Checked = thisline.IsSelected;
            vh.Dispatcher.Text = thisline.Dispatcher;
            // Rebound on every bind, so a recycled checkbox always refers to the row it currently
            // shows.
            vh.IsSelected.Tag = position;
            // The lock row is hidden for rows without a LockedBy value and shown again otherwise.
            if (string.IsNullOrEmpty(thisline?.LockedBy) && vh.linearLayoutLockedBy != default)
            {
                vh.linearLayoutLockedBy.Visibility = ViewStates.Gone;
            }
            else if (vh.LockedBy != default)
            {
                if (vh.linearLayoutLockedBy != default)
                {
                    vh.linearLayoutLockedBy.Visibility = ViewStates.Visible;
                }
                vh.LockedBy.Text = thisline?.LockedBy ?? string.Empty;
            }

            // Hiding the checkbox when multiple order picking is off means aux can then only
            // change through SetActiveCustomer.
            if (!Globals.Instance.ServerGeneralSettings.MultipleOrderPicking)
            {
                vh.IsSelected.Visibility = ViewStates.Gone;
            }
            
            // One handler per holder; it reads the row index from the Tag, not from position.
            vh.IsSelected.Click -= IsSelected_Click;
            vh.IsSelected.Click += IsSelected_Click;

            // With aux set to "C100", a row showing customer "C100" keeps all its blocks and the
            // card visible. Any other row has them all set to Gone.
            if (!String.IsNullOrEmpty(aux))
            {
                if (vh.Customernr.Text.Equals(aux))
                {
                     vh.relativeLayout.Visibility     = ViewStates.Visible;
                     vh.linearLayout2.Visibility      = ViewStates.Visible;
                     vh.linearLayout3.Visibility      = ViewStates.Visible;
                     vh.linearLayout4.Visibility      = ViewStates.Visible;
                     vh.linearLayout5.Visibility      = ViewStates.Visible;
                     vh.rowLayout.Visibility = ViewStates.Visible;
                     vh.cardView.Visibility = ViewStates.Visible;
                     vh.linearLayout5.Visibility = ViewStates.Visible;
                }
                else
                {
                     vh.relativeLayout.Visibility     = ViewStates.Gone;
                     vh.linearLayout2.Visibility      = ViewStates.Gone;
                     vh.linearLayout3.Visibility      = ViewStates.Gone;
                     vh.linearLayout4.Visibility      = ViewStates.Gone;
                     vh.linearLayout5.Visibility      = ViewStates.Gone;
                     vh.rowLayout.Visibility = ViewStates.Gone;
                     vh.cardView.Visibility = ViewStates.Gone;
                }
            }else
            {
                 vh.relativeLayout.Visibility     = ViewStates.Visible;
                 vh.linearLayout2.Visibility      = ViewStates.Visible;
                 vh.linearLayout3.Visibility      = ViewStates.Visible;
                 vh.linearLayout4.Visibility      = ViewStates.Visible;
                 vh.linearLayout5.Visibility      = ViewStates.Visible;
                 vh.rowLayout.Visibility = ViewStates.Visible;
                 vh.cardView.Visibility = ViewStates.Visible;
            }

            // Maps the setting onto the two comment blocks. A value of 0 hides both, 1 shows only
            // linearLayout4, and 2 shows only linearLayout5. Any other value shows both. If
            // LogistikSettings is null, every comparison is false, so both blocks are shown.
            if(Globals.Instance.ServerGeneralSettings.LogistikSettings?.Picklist.OrderPicklistShowCommentContract == 0)
            {
                vh.linearLayout4.Visibility = ViewStates.Gone;
                vh.linearLayout5.Visibility = ViewStates.Gone;
            }else if (Globals.Instance.ServerGeneralSettings.LogistikSettings?.Picklist.OrderPicklistShowCommentContract == 1)
            {
                vh.linearLayout4.Visibility = ViewStates.Visible;
                vh.linearLayout5.Visibility = ViewStates.Gone;
            }
            else if (Globals.Instance.ServerGeneralSettings.LogistikSettings?.Picklist.OrderPicklistShowCommentContract == 2)
            {
                vh.linearLayout4.Visibility = ViewStates.Gone;
                vh.linearLayout5.Visibility = ViewStates.Visible;
            }
            else
            {
                vh.linearLayout4.Visibility = ViewStates.Visible;
                vh.linearLayout5.Visibility = ViewStates.Visible;
            }

            // Overrides the setting for linearLayout4 when the figurator is active. A null Info1
            // also passes this test, because only the empty string is excluded.
            if (ErpHelper.IsFiguratorActive && thisline.Info1 != "")
            {
                vh.linearLayout4.Visibility = ViewStates.Visible;
            }
        }
        /// <summary>
        /// Narrows the list to the given customer number, or shows all rows when given an empty
        /// string, then redraws.
        /// </summary>
        public void SetActiveCustomer(string pos)
        {
            aux = pos;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Both layouts share one holder type. Ids that a layout lacks leave the matching holder
        /// fields null.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if(IsFigurator)
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.orderlist_row_rview_figurator, parent, false);
                return new OrderListRViewHolder(itemView, OnClick);
            }else
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.orderlist_row_rview, parent, false);
                return new OrderListRViewHolder(itemView, OnClick);
            }
        }
    }

    /// <summary>
    /// Looks up each row view once, when the holder is created. Fields whose ids are absent from
    /// the inflated layout stay null.
    /// </summary>
    public class OrderListRViewHolder : RecyclerView.ViewHolder
    {
        public TextView Ordernr;
        public TextView Customernr;
        public TextView Customername;
        public TextView Info1;
        public TextView Info2;
        public TextView DeliveryDate;
        public CheckBox IsSelected;
        public TextView Dispatcher;
        public TextView LockedBy;
        public FrameLayout rowLayout;
        public RelativeLayout relativeLayout;
        public LinearLayout linearLayout2;
        public LinearLayout linearLayout3;
        public LinearLayout linearLayout4;
        public LinearLayout linearLayout5;
        public LinearLayout linearLayoutLockedBy;
        public CardView cardView;

        public OrderListRViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            Ordernr = itemView.FindViewById<TextView>(Resource.Id.lblOrderno);
            LockedBy = itemView.FindViewById<TextView>(Resource.Id.lblLockedBy);
            Customernr = itemView.FindViewById<TextView>(Resource.Id.lblCustno);
            Customername = itemView.FindViewById<TextView>(Resource.Id.lblCustname);
            Info1 = itemView.FindViewById<TextView>(Resource.Id.lblOrderInfoRef);
            Info2 = itemView.FindViewById<TextView>(Resource.Id.lblOrderInfoRef2);
            DeliveryDate = itemView.FindViewById<TextView>(Resource.Id.lblDeliverydate);
            Dispatcher = itemView.FindViewById<TextView>(Resource.Id.lblDispatchingNr);
            IsSelected = itemView.FindViewById<CheckBox>(Resource.Id.IsSelectedCheckBox);
            relativeLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.relativeLayout5);
            linearLayout2 = itemView.FindViewById<LinearLayout>(Resource.Id.linearLayout2);
            linearLayout3 = itemView.FindViewById<LinearLayout>(Resource.Id.linearLayout3);
            linearLayout4 = itemView.FindViewById<LinearLayout>(Resource.Id.linearLayout4);
            linearLayout5 = itemView.FindViewById<LinearLayout>(Resource.Id.linearLayout5);
            linearLayoutLockedBy = itemView.FindViewById<LinearLayout>(Resource.Id.linearLayoutLockedBy);
            rowLayout = itemView.FindViewById<FrameLayout>(Resource.Id.rowLayout);
            cardView = base.ItemView.FindViewById<CardView>(Resource.Id.cardView);
            // Reads LayoutPosition at tap time, not at creation time, so the reported index
            // follows the row as holders are recycled.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }

    /// <summary>
    /// Plain row data for a product list. Quantities are held as strings, and OrderLineNo
    /// identifies the line within OrderNo.
    /// </summary>
    public class ProductsListAdapterModel
    {
        public string ArtNo { get; set; }
        public string StockPlace { get; set; }
        public string Picked { get; set; }
        public string Ordered { get; set; }
        public string QtyDeliveredOriginal { get; set; }
        public string QtyOrderedOrigininal { get; set; }
        public string Name { get; set; }
        public string OrderNo { get; set; }
        public string TextRows { get; set; }
        public int OrderLineNo { get; set; }
        public string Barcode { get; set; }
        public bool ChangesMade { get; set; }
        public string Unit { get; set; }
        public bool HasBatchSerieDate { get; set; }
    }
}

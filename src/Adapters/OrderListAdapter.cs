/*
 * Shows orders in a classic list view and narrows it to a single customer once an order is
 * checked. GetView inflates each row once and keeps its child views in an OrderListHolder stored
 * in the row's Tag. On every bind, the current row's data is written into those views. The aux
 * field holds the active customer number. The checkbox handler sets aux when a box is checked and
 * clears it when none is left checked. SetActiveCustomer sets it directly. Each bind then shows
 * the row's layout blocks if its customer matches aux, or if aux is empty, and hides them
 * otherwise.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Logistik;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logistik.Adapters
{
    /// <summary>
    /// Row data for this adapter. The row checkbox writes IsSelected back here, and a checked row
    /// copies its CustomerNo into auxSelected.
    /// </summary>
    public class OrderListAdapterItem
    {
        public string OrderNo { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNo { get; set; }
        public string Info1 { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string Dispatcher { get; set; }
        public bool IsSelected { get; set; }
        public string auxSelected { get; set; }
        public string WayofDelivery { get; set; }
        public bool IsEmptyRows { get; set; }
    }

    public class OrderListAdapter : ArrayAdapter<OrderListAdapterItem>
    {
        private Activity context;
        /// <summary>
        /// Rows looked up by position in GetView and by checkbox Tag in the click handler. The
        /// ArrayAdapter's own item store decides which positions are requested, so both must hold
        /// the same items in the same order.
        /// </summary>
        private List<OrderListAdapterItem> lines;
        private List<OrderListAdapterItem> tempLines;

        public List<OrderListAdapterItem> DataSource
        {
            // Creates an empty list on first read, so callers never get null from here.
            get
            {
                if (lines == null)
                {
                    lines = new List<OrderListAdapterItem>();
                }
                return lines;
            }
            set
            {
                // Empties the adapter's own store first, so that AddAll refills it rather than
                // appending the new rows after the old ones.
                Clear();
                lines = value;
                if (value != null)
                    AddAll(value.ToArray());
                NotifyDataSetInvalidated();
            }
        }

        public List<OrderListAdapterItem> TempLines
        {
            get
            {
                if (tempLines == null) {
                    tempLines = new List<OrderListAdapterItem>();
                }
                return tempLines;
            }
            set
            {
                tempLines = value;
            }
        }
        /// <summary>
        /// Customer number the list is narrowed to. An empty string means every row is shown.
        /// </summary>
        private string aux = string.Empty;

        public OrderListAdapter(Activity context, List<OrderListAdapterItem> lines) : base(context, Android.Resource.Id.Text1, lines)
        {
            this.context = context;
            this.lines = lines;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            OrderListHolder holder = null;
            OrderListAdapterItem thisline = lines[position];

            // A null convertView means a new row. The layout is inflated, its children are looked
            // up once, and the holder is cached in the Tag. Recycled rows take the holder from the
            // Tag instead.
            if (convertView == null)
            {
                holder = new OrderListHolder();
                convertView = context.LayoutInflater.Inflate(Resource.Layout.orderlist_row, parent, false);
                holder.Ordernr = convertView.FindViewById<TextView>(Resource.Id.lblOrderno);
                holder.Customernr = convertView.FindViewById<TextView>(Resource.Id.lblCustno);
                holder.Customername = convertView.FindViewById<TextView>(Resource.Id.lblCustname);
                holder.Info1 = convertView.FindViewById<TextView>(Resource.Id.lblOrderInfoRef);
                holder.DeliveryDate = convertView.FindViewById<TextView>(Resource.Id.lblDeliverydate);
                holder.Dispatcher = convertView.FindViewById<TextView>(Resource.Id.lblDispatchingNr);
                holder.IsSelected = convertView.FindViewById<CheckBox>(Resource.Id.IsSelectedCheckBox);
                holder.relativeLayout = convertView.FindViewById<RelativeLayout>(Resource.Id.relativeLayout5);
                holder.linearLayout2 = convertView.FindViewById<LinearLayout>(Resource.Id.linearLayout2);
                holder.linearLayout3 = convertView.FindViewById<LinearLayout>(Resource.Id.linearLayout3);
                holder.linearLayout4 = convertView.FindViewById<LinearLayout>(Resource.Id.linearLayout4);
                holder.rowLayout = convertView.FindViewById<LinearLayout>(Resource.Id.rowLayout);
                // Without multiple order picking, the checkbox is hidden, so aux can then only
                // change through SetActiveCustomer.
                if (!Globals.Instance.ServerGeneralSettings.MultipleOrderPicking)
                {
                    holder.IsSelected.Visibility = ViewStates.Gone;
                }
                // Subscribed once per inflated row, not once per bind. The row index comes from
                // the checkbox Tag, which every bind overwrites with the current position.
                holder.IsSelected.Click += (sender, e) =>
                {
                    int a = (int)((CheckBox)sender).Tag;
                    lines[a].IsSelected = holder.IsSelected.Checked;

                    if (holder.IsSelected.Checked)
                        {
                            aux = holder.Customernr.Text;
                            // Read from lines[a], since thisline is captured from the bind that
                            // inflated this view and can be a different row after recycling.
                            lines[a].auxSelected = lines[a].CustomerNo;
                        }
                        else
                        {
                            // The filter is cleared only when no row at all is still selected. For
                            // example, with two orders of one customer checked, unchecking one
                            // keeps the filter on that customer.
                            if (!lines.Where(x => x.IsSelected).ToList().Any())
                            {
                                 aux = string.Empty;
                            }
                        NotifyDataSetChanged();
                        }
        

                    NotifyDataSetChanged();
                };
                convertView.Tag = holder;
            }
            else
            {
                holder = (OrderListHolder)convertView.Tag;
            }
            holder.Ordernr.Text = thisline.OrderNo;
            holder.Customernr.Text = thisline.CustomerNo;
            holder.Customername.Text = thisline.CustomerName;
            holder.Info1.Text = thisline.Info1;
            // A missing delivery date is shown as the current date, in yyyy-MM-dd form.
            holder.DeliveryDate.Text = thisline.DeliveryDate.GetValueOrDefault(DateTime.Now).ToString("yyyy-MM-dd");
            holder.IsSelected.Checked = thisline.IsSelected;
            holder.Dispatcher.Text = thisline.Dispatcher;
            // Keeps the checkbox pointing at the row it currently shows, because recycled views
            // move between positions.
            holder.IsSelected.Tag = position;

            // With aux set to "C100", only rows whose displayed customer number is exactly "C100"
            // keep their blocks visible. The comparison is case-sensitive. All other rows collapse
            // to Gone.
            if(!String.IsNullOrEmpty(aux))
            {
                if (holder.Customernr.Text.Equals(aux))
                {
                    holder.relativeLayout.Visibility     = ViewStates.Visible;
                    holder.linearLayout2.Visibility      = ViewStates.Visible;
                    holder.linearLayout3.Visibility      = ViewStates.Visible;
                    holder.linearLayout4.Visibility      = ViewStates.Visible;
                    holder.rowLayout.Visibility = ViewStates.Visible;
                    NotifyDataSetChanged();
                }
                else
                {
                    holder.relativeLayout.Visibility     = ViewStates.Gone;
                    holder.linearLayout2.Visibility      = ViewStates.Gone;
                    holder.linearLayout3.Visibility      = ViewStates.Gone;
                    holder.linearLayout4.Visibility      = ViewStates.Gone;
                    holder.rowLayout.Visibility = ViewStates.Gone;
                    NotifyDataSetChanged();
                }
            }else
            {
                holder.relativeLayout.Visibility     = ViewStates.Visible;
                holder.linearLayout2.Visibility      = ViewStates.Visible;
                holder.linearLayout3.Visibility      = ViewStates.Visible;
                holder.linearLayout4.Visibility      = ViewStates.Visible;
                holder.rowLayout.Visibility = ViewStates.Visible;
            }
 
            return convertView;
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
    }
    /// <summary>
    /// Derives from Java.Lang.Object so that it can be stored in View.Tag and cast back on reuse.
    /// </summary>
    public class OrderListHolder : Java.Lang.Object
    {
        public TextView Ordernr;
        public TextView Customernr;
        public TextView Customername;
        public TextView Info1;
        public TextView DeliveryDate;
        public CheckBox IsSelected;
        public TextView Dispatcher;
        public LinearLayout rowLayout;
        public RelativeLayout relativeLayout;
        public LinearLayout linearLayout2;
        public LinearLayout linearLayout3;
        public LinearLayout linearLayout4;
    }
}

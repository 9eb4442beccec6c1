/*
 * Shows order search results as list rows using the view-holder pattern. When a row view is first
 * created, its child views are looked up once and kept in a DeliveryOrderListHolder on the view's
 * Tag, and recycled views reuse that holder. DataSource swaps the base adapter's items and the
 * lines list together, and GetView reads from lines, so both must hold the same orders. The lock
 * panel appears only when an order has a LockedBy value.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Java.Lang;
using Logistik.Models;
using System.Collections.Generic;
using System.Linq;

namespace Logistik.Adapters
{
    public class DeliverySignature_SearchOrders_ListAdapter : ArrayAdapter<OrderModel>
    {
        Activity context;
        private List<OrderModel> lines;
        public List<OrderModel> DataSource
        {
            get
            {
                // A null list is replaced by a new empty one, which is kept so callers always get
                // a list to read. It is not added to the base items.
                if (lines == null)
                {
                    lines = new List<OrderModel>();
                }
                return lines;
            }
            set
            {
                // Base items are cleared before lines is reassigned, so a null value leaves the
                // adapter empty.
                Clear();
                lines = value;
                if (value != null)
                {
                    AddAll(value.ToArray());
                }
                NotifyDataSetInvalidated();
            }
        }

        string aux = string.Empty;

        public DeliverySignature_SearchOrders_ListAdapter(Activity context, List<OrderModel> lines)
            : base(context, Android.Resource.Layout.SimpleListItem1, lines)
        {
            this.context = context;
            this.lines = lines;
        }

        protected override void Dispose(bool nested)
        {
            context = null;
            base.Dispose(false);
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            var item = lines[position];
            DeliveryOrderListHolder holder;

            if (convertView == null)
            {
                holder = new DeliveryOrderListHolder();
                // Inflated with attachToRoot false so that the list, not the inflater, adds the
                // view to parent. Child views are looked up only on this path.
                convertView = context.LayoutInflater.Inflate(Resource.Layout.DeliverySignature_SearchOrders_ListItem, parent, false);
                holder.Ordernr = convertView.FindViewById<TextView>(Resource.Id.orders_searchl_ordernr);
                holder.Customernr = convertView.FindViewById<TextView>(Resource.Id.orders_searchl_customernr);
                holder.Customername = convertView.FindViewById<TextView>(Resource.Id.orders_searchl_customername);
                holder.DeliveryDate = convertView.FindViewById<TextView>(Resource.Id.orders_searchl_date);
                holder.DispatcherName = convertView.FindViewById<TextView>(Resource.Id.orders_searchl_dispatcher);
                holder.LinearLayoutLockedBy = convertView.FindViewById<LinearLayout>(Resource.Id.orders_searchl_lockedInfo);
                holder.LockedBy = convertView.FindViewById<TextView>(Resource.Id.orders_searchl_lockedby);
                convertView.Tag = holder;
            }
            else
            {
                // A recycled view's holder already points at its child views, so no FindViewById
                // calls are needed.
                holder = (DeliveryOrderListHolder)convertView.Tag;
            }

            holder.Ordernr.Text = item.OrderNo.ToString();
            holder.Customernr.Text = item.CustomerNo;
            holder.Customername.Text = item.CustomerName;
            // Formatted as a four-digit year, month and day joined by dashes.
            holder.DeliveryDate.Text = item.DeliveryDate.ToString("yyyy-MM-dd");
            holder.DispatcherName.Text = item.Dispatcher;

            // Both branches set the visibility because a recycled view keeps whatever state the
            // previous order left, e.g. a visible lock panel from a locked order.
            if (string.IsNullOrEmpty(item?.LockedBy))
            {
                holder.LinearLayoutLockedBy.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                holder.LinearLayoutLockedBy.Visibility = Android.Views.ViewStates.Visible;
                holder.LockedBy.Text = item?.LockedBy ?? string.Empty;
            }

            return convertView;
        }
    }

    /// <summary>
    /// The Java.Lang.Object base lets an instance be stored in View.Tag, which holds Java objects.
    /// </summary>
    public class DeliveryOrderListHolder : Java.Lang.Object
    {
        public TextView Ordernr;
        public TextView Customernr;
        public TextView Customername;
        public TextView Info1;
        public TextView DeliveryDate;
        public TextView DispatcherName;
        public TextView LockedBy;
        public LinearLayout LinearLayoutLockedBy;
    }
}

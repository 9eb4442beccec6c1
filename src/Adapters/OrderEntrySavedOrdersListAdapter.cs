/*
 * Shows the orders saved on the device, one row per order with customer number and name and the
 * last-change time. Null lists are turned into empty ones both in the constructor and in the
 * setter, so Count and GetView always have a list to read.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Logistik.Models.OrderEntry;
using System.Collections.Generic;

namespace Logistik.Adapters
{
    /// <summary>
    /// The orders saved on the device: customer number and name, and when the order was last
    /// changed.
    /// </summary>
    public class OrderEntrySavedOrdersListAdapter : BaseAdapter
    {
        Context context;
        List<Order> orders;

        public List<Order> DataSource
        {
            get { return orders; }
            set
            {
                // Null becomes an empty list, so Count returns 0 instead of throwing.
                orders = value ?? new List<Order>();
                NotifyDataSetChanged();
            }
        }

        public OrderEntrySavedOrdersListAdapter(Context context, List<Order> orders)
        {
            this.context = context;
            this.orders = orders ?? new List<Order>();
        }

        public override int Count => orders.Count;

        /// <summary>
        /// No item object is exposed, so a row's position (also its id) is the only way to find its
        /// order in DataSource.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => null;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var order = orders[position];
            var view = convertView ?? LayoutInflater.From(context).Inflate(Resource.Layout.OrderEntrySavedOrderRow, parent, false);
            view.FindViewById<TextView>(Resource.Id.txtSavedOrderCustomer).Text = order.CustomerNumber + " " + order.CustomerName;
            // Shown as year-month-day and 24-hour time, without seconds.
            view.FindViewById<TextView>(Resource.Id.txtSavedOrderDate).Text = order.ModifiedTimestamp.ToString("yyyy-MM-dd HH:mm");
            return view;
        }
    }
}

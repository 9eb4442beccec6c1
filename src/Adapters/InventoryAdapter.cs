/*
 * Binds a list of three-string tuples (article number, name, stock place) to list rows, reusing
 * the row views Android passes back. Every read goes through DataSource, which replaces a null
 * list with an empty one, so a null list shows as zero rows instead of failing.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace Logistik.Adapters
{
    /// <summary>
    /// The article picker rows: article number, name and stock place of each hit.
    /// </summary>
    public class InventoryAdapter : BaseAdapter
    {
        private readonly Context context;
        /// <summary>
        /// May be null when the constructor or the DataSource setter is given null; the DataSource
        /// getter then creates an empty list in its place.
        /// </summary>
        private List<Tuple<string, string, string>> lines;

        public List<Tuple<string, string, string>> DataSource
        {
            get
            {
                if (lines == null)
                {
                    lines = new List<Tuple<string, string, string>>();
                }
                return lines;
            }
            set
            {
                lines = value;
                // Tells the list view to redraw after the list is replaced.
                NotifyDataSetChanged();
            }
        }

        public InventoryAdapter(Context context, List<Tuple<string, string, string>> lines)
        {
            this.context = context;
            this.lines = lines;
        }

        public override int Count => DataSource.Count;

        /// <summary>
        /// The row's item is its article number (Item1) only, not the whole tuple.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => DataSource[position].Item1;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = DataSource[position];
            // A recycled convertView still holds an earlier row's texts; all three texts are
            // overwritten below, so none of them carry over.
            var view = convertView ?? LayoutInflater.From(context).Inflate(Resource.Layout.InventoryAdapter_ListItem, parent, false);
            view.FindViewById<TextView>(Resource.Id.inventory_list_artnr).Text = item.Item1;
            view.FindViewById<TextView>(Resource.Id.inventory_list_name).Text = item.Item2;
            view.FindViewById<TextView>(Resource.Id.inventory_list_stockplace).Text = item.Item3;
            return view;
        }
    }
}

using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace Logistik.Adapters
{
    /// <summary>
    /// Rows of the project / profit centre / account / location / cause chooser: Item1 and Item2
    /// (label and code) on the first line, Item3 and Item4 (label and name) on the second.
    /// </summary>
    public class Project_ProfCenter_Adapter : BaseAdapter
    {
        private readonly Context context;
        private List<Tuple<string, string, string, string>> items;

        /// <summary>
        /// Replacing the list (the dialog's filter does) redraws the rows.
        /// </summary>
        public List<Tuple<string, string, string, string>> DataSource
        {
            get { return items; }
            set
            {
                items = value ?? new List<Tuple<string, string, string, string>>();
                NotifyDataSetChanged();
            }
        }

        public Project_ProfCenter_Adapter(Context context, List<Tuple<string, string, string, string>> items)
        {
            this.context = context;
            this.items = items ?? new List<Tuple<string, string, string, string>>();
        }

        public override int Count => items.Count;

        public override Java.Lang.Object GetItem(int position) => null;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            var view = convertView ?? LayoutInflater.From(context).Inflate(Resource.Layout.Project_ProfitCentre_ListItem, parent, false);
            view.FindViewById<TextView>(Resource.Id.pc_listitem_code).Text = item.Item1 + item.Item2;
            view.FindViewById<TextView>(Resource.Id.pc_listitem_name).Text = item.Item3 + item.Item4;
            return view;
        }
    }
}

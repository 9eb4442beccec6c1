/*
 * Lists the stored server rows of the settings screen in Android's built-in one-text layout, two
 * lines per row. DataSource replaces the list and redraws the view.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Logistik.Feature.Settings;
using System.Collections.Generic;

namespace Logistik.Adapters
{
    /// <summary>
    /// The stored server rows of ServerSettings: the name shown, then the full address.
    /// </summary>
    public class ServerRowAdapter : BaseAdapter
    {
        private readonly Context context;
        private List<SettingsServerModel> items;

        public ServerRowAdapter(Context context, List<SettingsServerModel> items)
        {
            this.context = context;
            // The list is kept as given, not copied, so changes made to it elsewhere show on the
            // next redraw.
            this.items = items;
        }

        public List<SettingsServerModel> DataSource
        {
            get { return items; }
            set
            {
                items = value;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// The list must not be null when the view asks for rows.
        /// </summary>
        public override int Count => items.Count;

        public override Java.Lang.Object GetItem(int position) => null;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(Android.Resource.Layout.SimpleListItem1, parent, false);
            var server = items[position];
            // Display name on the first line and full address on the second, both in the same text
            // view.
            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = server.AddressToShow + "\n" + server.ServersFullAddress;
            return view;
        }
    }
}

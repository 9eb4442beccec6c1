/*
 * Binds order lines to list rows, each row inflated from its own layout. DataSource replaces both
 * the base adapter's items and the listItems copy, then invalidates the list. GetView reads item
 * text through GetItem but reads the styling flags through listItems at the same position, so the
 * two must stay in step.
 */
using Android.App;
using Android.Graphics;
using Android.Widget;
using Java.Lang;
using Logistik.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logistik.Adapters
{
    public class DeliverySignature_OrderLines_Adapter : ArrayAdapter<ProductsListAdapterModel>
    {
        Activity context;
        /// <summary>
        /// Indexed by GetView alongside the base adapter's items. The constructor and DataSource
        /// both store a fresh copy made with ToList, so later changes to the caller's list do not
        /// reach it.
        /// </summary>
        public IList<ProductsListAdapterModel> listItems { get; set; }

        public IList<ProductsListAdapterModel> DataSource
        {
            get { return listItems; }
            set
            {
                // Base items are cleared first, so a null value leaves the adapter with no rows
                // instead of the old ones.
                Clear();

                if (value != null)
                {
                    AddAll(value.ToArray());
                }
                listItems = value?.ToList();
                // Invalidated rather than changed, which tells the list the old rows are gone and
                // must all be rebuilt.
                NotifyDataSetInvalidated();
            }
        }

        public DeliverySignature_OrderLines_Adapter(Activity context, IList<ProductsListAdapterModel> objects)
            : base(context, Android.Resource.Layout.SimpleListItem1, objects)
        {
            this.context = context;
            listItems = objects.ToList();
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            // Every call inflates a new row, so each text, colour and visibility below is set from
            // this item alone.
            var view = context.LayoutInflater.Inflate(Resource.Layout.DeliverySignature_Orders_ListItem, null);
            var item = GetItem(position);
            view.FindViewById<TextView>(Resource.Id.t_articleNo).Text = item.ArtNo;
            view.FindViewById<TextView>(Resource.Id.t_loaded).Text = string.Empty;
            view.FindViewById<TextView>(Resource.Id.t_onstock).Text = string.Empty;
            view.FindViewById<TextView>(Resource.Id.t_ordered).Text = item.Ordered;
            view.FindViewById<TextView>(Resource.Id.t_orderArticleDesc).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.t_plockname).Text = string.Empty;
            // The info form is hidden by default, and only a non-empty TextRows shows it again.
            view.FindViewById<RelativeLayout>(Resource.Id.orderLayout_infoForm).Visibility = Android.Views.ViewStates.Gone;

            // A row whose ArtNo is exactly "Artnr." is treated as a header, and its three layouts
            // get the fixed background colour.
            if ("Artnr.".Equals(listItems[position].ArtNo))
            {
                view.FindViewById<RelativeLayout>(Resource.Id.RelativeLayout14).SetBackgroundColor(Color.ParseColor("#5a87a1"));
                view.FindViewById<LinearLayout>(Resource.Id.linearLayout12).SetBackgroundColor(Color.ParseColor("#5a87a1"));
                view.FindViewById<RelativeLayout>(Resource.Id.orderLayout_infoForm).SetBackgroundColor(Color.ParseColor("#5a87a1"));
            }

            if (!string.IsNullOrEmpty(listItems[position].TextRows))
            {
                view.FindViewById<RelativeLayout>(Resource.Id.orderLayout_infoForm).Visibility = Android.Views.ViewStates.Visible;
                view.FindViewById<TextView>(Resource.Id.t_textrows).Text = listItems[position].TextRows;
            }


            // A row with a name but no article number, e.g. ArtNo "" and Name "Note", shows the
            // name in grey with the ordered column blank, as a free-text line.
            if (string.IsNullOrEmpty(listItems[position].ArtNo) && !string.IsNullOrEmpty(listItems[position].Name))
            {
                view.FindViewById<TextView>(Resource.Id.t_orderArticleDesc).SetTextColor(Color.Gray);
                view.FindViewById<TextView>(Resource.Id.t_ordered).Text = string.Empty;
            }

            return view;
        }
    }
}

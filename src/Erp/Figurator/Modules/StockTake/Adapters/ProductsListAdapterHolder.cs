/*
 * Shows, in a list, the journal lines a scanned product matches, one row per line with article
 * number, name and stock place. ProductsListAdapterModelHolder carries the values, and
 * ProductsListAdapterHolder inflates and fills a row view for each.
 */
using Android.App;
using Android.Views;
using Android.Widget;

namespace Logistik.Erp.Figurator.Modules.StockTake.Adapters
{
    /// <summary>One journal line offered when a scanned product is on several lines.</summary>
    public class ProductsListAdapterModelHolder
    {
        public string ArtNo { get; set; }
        public string StockPlace { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Carried with the row but not displayed by GetView.
        /// </summary>
        public string ExternalId { get; set; }
    }

    /// <summary>
    /// List adapter of the pick-a-line dialog: article, name and location of each line.
    /// </summary>
    public class ProductsListAdapterHolder : BaseAdapter
    {
        private readonly Activity context;

        public List<ProductsListAdapterModelHolder> DataSource { get; set; }

        public ProductsListAdapterHolder(Activity context, List<ProductsListAdapterModelHolder> items)
        {
            this.context = context;
            DataSource = items;
        }

        /// <summary>
        /// A null DataSource counts as an empty list.
        /// </summary>
        public override int Count => DataSource?.Count ?? 0;

        public override Java.Lang.Object GetItem(int position) => null;

        /// <summary>
        /// The position doubles as the row id.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = DataSource[position];
            // A recycled row view is reused, and all three texts are overwritten, so no text from
            // an earlier item remains.
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.productslist_holder_item, parent, false);
            view.FindViewById<TextView>(Resource.Id.lblHolderArtNo).Text = item.ArtNo;
            view.FindViewById<TextView>(Resource.Id.lblHolderName).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.lblHolderStockPlace).Text = item.StockPlace;
            return view;
        }
    }
}

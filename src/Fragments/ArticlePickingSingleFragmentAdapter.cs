/*
 * Single-page variant of the article-picking pager adapter. The constructor unpacks the order
 * line, its sub-modules and the scanner buffer from the bundle's JSON into Globals.Instance, and
 * the only page is a main fragment created with false as its first argument. Its fragments stay in
 * the private data map and are not published to Globals, so only GetFragment on this adapter can
 * reach them.
 */
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Logistik.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using static Logistik.Models.OrderLineModel;

namespace Logistik.Fragments
{
    public class ArticlePickingSingleFragmentAdapter : FragmentStatePagerAdapter
    {
        Context context;
        /// <summary>
        /// Static, so it holds the order-line JSON of whichever instance of this class was
        /// constructed last.
        /// </summary>
        public static string dataparse;

        Dictionary<int, Fragment> data;



        public ArticlePickingSingleFragmentAdapter(FragmentManager fm, Bundle bundle, Context context) : base(fm)
        {
            dataparse = bundle.GetString("OrderLine");
            this.context = context;
            string subModule = bundle.GetString("SubModule");
            Globals.Instance.Current_Picklist_OrderLine_Logistik = JsonConvert.DeserializeObject<OrderLineModel>(dataparse);
            Globals.Instance.Current_Picklist_OrderLine_Logistik.SubModules = new List<OrderSubModule>();
            Globals.Instance.Current_Picklist_OrderLine_Logistik.SubModules = JsonConvert.DeserializeObject<List<OrderSubModule>>(subModule);
            Globals.Instance.Current_ScannerBuffer = JsonConvert.DeserializeObject<ScannerBuffer>(bundle.GetString("ScannerBuffer"));
            data = new Dictionary<int, Fragment>();

        }

        public override int Count
        {
            get { return 1; }
        }

        //this method will create fragments dynamically in view pager
        public override Fragment GetItem(int position)
        {

            // A new main fragment is built on every call and kept in data.
            Fragment fragment = ArticlePickingMainFragment.newInstance(false, context);
            data[position] = fragment;
            return fragment;
        }

        /// <summary>
        /// Indexes data directly, so calling it for a position GetItem has not produced throws
        /// KeyNotFoundException.
        /// </summary>
        internal Fragment GetFragment(int v)
        {

            // Returns the fragment kept in data by GetItem for this position.
            return data[v];

        }
    }
}

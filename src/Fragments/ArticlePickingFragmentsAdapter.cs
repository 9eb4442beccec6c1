/*
 * Supplies the three pages of an article-picking view pager and records each page's fragment by
 * position so other code can reach it. The constructor unpacks the order line, its sub-modules,
 * the original barcode and the scanner buffer from the bundle's JSON strings into
 * Globals.Instance, so it must run before the pages read that state. GetItem builds fragments on
 * demand and stores them in data. That dictionary's reference is also published as
 * Globals.Instance.CurrentFragmetsDictionary, and GetFragment and IsFragmentVisible look pages up
 * in it.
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
    public class ArticlePickingFragmentsAdapter : FragmentStatePagerAdapter
    {

        /// <summary>
        /// Holds the raw order-line JSON. It is static, so each newly constructed adapter
        /// overwrites it for every instance.
        /// </summary>
        public static string dataparse;

        /// <summary>
        /// Maps position to fragment and is filled by GetItem. The same instance is shared with
        /// Globals.Instance.CurrentFragmetsDictionary until SetFragmentDictionary replaces it on
        /// this adapter only.
        /// </summary>
        public Dictionary<int, Fragment> data;

        private Context context;

        /// <summary>
        /// Fixed page count, matching the positions 0, 1 and 2 that GetItem handles.
        /// </summary>
        private int PAGE_COUNT = 3;



        public ArticlePickingFragmentsAdapter(FragmentManager fm, Bundle bundle, Context context) : base(fm)
        {
            dataparse = bundle.GetString("OrderLine");
            this.context = context;
            string subModule = bundle.GetString("SubModule");
            Globals.Instance.Current_Picklist_OrderLine_Logistik = JsonConvert.DeserializeObject<OrderLineModel>(dataparse);
            // Sub-modules arrive in a separate bundle entry, so they are deserialized and attached
            // after the order line itself.
            Globals.Instance.Current_Picklist_OrderLine_Logistik.SubModules = new List<OrderSubModule>();
            Globals.Instance.Current_Picklist_OrderLine_Logistik.SubModules = JsonConvert.DeserializeObject<List<OrderSubModule>>(subModule);
            Globals.Instance.CurrentOriginalBarcode = bundle.GetString("OriginalBarcode");
            Globals.Instance.Current_ScannerBuffer = JsonConvert.DeserializeObject<ScannerBuffer>(bundle.GetString("ScannerBuffer"));
            // A fresh empty map is published globally, so lookups made before any page is created
            // see no fragments.
            data = new Dictionary<int, Fragment>();
            Globals.Instance.CurrentFragmetsDictionary = data;
        }

        public override int Count
        {
            get { return PAGE_COUNT; }
        }

        public Dictionary<int, Fragment> GetFragmentList()
        {
            return data;
        }

        //this method will create fragments dynamically in view pager
        public override Fragment GetItem(int position)
        {
            Fragment fragment = null;
            // Any other position leaves fragment null, and that null is still stored and returned.
            switch (position)
            {
                case 0:
                    fragment = ArticlePickingMainFragment.newInstance(true, context);
                    break;
                case 1:
                    fragment = ArticlePickingBatchAndSerialFragment.newInstance(context);
                    break;
                case 2:
                    fragment = new ArticlePickingOverviewFragment();
                    break;

            }

            // The pager may call GetItem again for a position whose state it discarded, and the
            // newest fragment then replaces the old entry.
            if (data.ContainsKey(position))
            {
                data[position] = fragment;
            }
            else
            {
                data.Add(position, fragment);

            }
            Globals.Instance.CurrentFragmetsDictionary = data;
            return fragment;
        }

        public void SetFragmentDictionary(Dictionary<int, Fragment> value)
        {
            data = value;
        }

        internal Fragment GetFragment(int v)
        {
            // If data is empty, the global dictionary is adopted and v is indexed directly, so v
            // must exist there. A non-empty data without v, or no fragments anywhere, yields a new
            // detached Fragment.
            if (data != null && data.Count > 0)
            {
                if (data.ContainsKey(v))
                {
                    return data[v];
                }
            }
            else if (Globals.Instance.CurrentFragmetsDictionary != null && Globals.Instance.CurrentFragmetsDictionary.Count > 0)
            {
                data = Globals.Instance.CurrentFragmetsDictionary;
                return data[v];
            }

            return new Fragment();

        }


        internal bool IsFragmentVisible(int v)
        {

            // Returns false if position v has not been created through GetItem yet.
            if (data.TryGetValue(v, out Fragment fragment) && fragment.IsVisible)
            {
                return true;

            }

            return false;
        }
    }
}

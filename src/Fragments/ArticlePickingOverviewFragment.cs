/*
 * Lists what has been picked on the current picklist line, one text row per OrderSubModule,
 * rebuilt from Globals each time Refresh runs.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using System.Globalization;
using System.Linq;

namespace Logistik
{
    /// <summary>
    /// Third page of the picking pager: what has been picked on the current line so far, one row
    /// per batch/serial/best-before/SSCC record.
    /// </summary>
    public class ArticlePickingOverviewFragment : Fragment
    {
        private ListView subModulesList;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ArticlePickingOverviewFragment, container, false);
            subModulesList = view.FindViewById<ListView>(Resource.Id.pickOverviewList);
            Refresh();
            return view;
        }

        public void Refresh()
        {
            // Refresh before OnCreateView has no list to fill and returns.
            if (subModulesList == null)
                return;
            // A line with no SubModules gives an empty list; each row starts with the quantity in
            // invariant "0.##" form, e.g. 2.5 shows as "2.5" and 3 as "3", followed by unit and
            // codes; only the outer blanks are trimmed.
            var rows = (Globals.Instance.Current_Picklist_OrderLine_Logistik.SubModules ?? new System.Collections.Generic.List<Models.OrderSubModule>())
                .Select(m => $"{m.PickedItems.ToString("0.##", CultureInfo.InvariantCulture)} {m.Unit} {m.BatchNumber} {m.SerialNumber} {m.BestBefore} {m.SSCC}".Trim()).ToList();
            subModulesList.Adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleListItem1, rows);
        }
    }
}

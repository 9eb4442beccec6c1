/*
 * Shows four pick-list preferences, using OrderController's current values as defaults when a
 * preference is missing. The controls are radio buttons and two spinners. The spinners'
 * ItemSelected handlers track their positions in fields. Save reads the radio buttons and those
 * fields, commits all four preferences, and copies three of them to OrderController before
 * closing. The order-list sort mode is only written to preferences. The home button closes the
 * screen without saving.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Logistik.Controllers;
using System;
using System.ComponentModel;
using System.Linq;

namespace Logistik
{
    /// <summary>
    /// How the pick list's lines are sorted (prefs "Order Items Sort" / "SortASCDESC", copied to
    /// OrderController), where the list goes after a pick (OrderRowListReturnMode) and how the
    /// order list is sorted (picklistSortMode).
    /// </summary>
    [Activity(Label = "@string/mnu_sorting")]
    public class SortPicklistSettings : Activity
    {
        /// <summary>
        /// The radio button of each OrderSorting value, in the enum's order (ProductNo = 1 … ).
        /// </summary>
        private static readonly int[] sortButtons = { Resource.Id.sortByProductNo, Resource.Id.sortByStockPlace, Resource.Id.sortByPicked, Resource.Id.sortByProductNoDesc, Resource.Id.sortNone, Resource.Id.sortByPickedStockPlace, Resource.Id.sortByPickedProductNo };

        private ISharedPreferences prefs;
        private Spinner returnModeSpinner;
        private Spinner orderListSortSpinner;
        /// <summary>
        /// Used as the integer value of OrderListReturnMode, so the spinner's entries must be in
        /// the enum's order.
        /// </summary>
        private int returnModePosition;
        /// <summary>
        /// A position in the modes list built in OnCreate. It is -1 when the stored mode is not in
        /// that list.
        /// </summary>
        private int orderSortPosition;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SortPicklistSettingsLayout);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            prefs = PreferenceManager.GetDefaultSharedPreferences(this);

            var sortBy = prefs.GetInt(Defs.SharedPrefs.OrderItemsSort, OrderController.Instance.SortOrderBy);
            // A stored value outside 1..7, such as 0, checks no sort button. Save then stores
            // OrderSorting.None.
            if (sortBy >= 1 && sortBy <= sortButtons.Length)
                FindViewById<RadioButton>(sortButtons[sortBy - 1]).Checked = true;
            // Any stored mode other than Desc shows Ascending.
            var descending = prefs.GetInt(Defs.SharedPrefs.SortMode, OrderController.Instance.SortingMode) == (int)OrderSortingMode.Desc;
            FindViewById<RadioButton>(descending ? Resource.Id.sortDescending : Resource.Id.sortAscending).Checked = true;

            returnModeSpinner = FindViewById<Spinner>(Resource.Id.returnModeSpinner);
            // If parsing fails, returnMode keeps its default of 0, so the first spinner entry is
            // selected.
            Enum.TryParse(prefs.GetString(Defs.OrderRowListReturnMode, OrderController.Instance.OrderRowsReturnToMode.ToString()), out OrderListReturnMode returnMode);
            returnModePosition = (int)returnMode;
            returnModeSpinner.SetSelection(returnModePosition);
            returnModeSpinner.ItemSelected += (s, e) => returnModePosition = e.Position;

            orderListSortSpinner = FindViewById<Spinner>(Resource.Id.orderListSortSpinner);
            var modes = Enum.GetValues(typeof(Defs.PickListSortMode)).Cast<Defs.PickListSortMode>().ToList();
            // Each entry is the text of the enum field's Description attribute. A field without
            // one throws at the [0] index.
            orderListSortSpinner.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem,
                modes.Select(m => ((DescriptionAttribute)typeof(Defs.PickListSortMode).GetField(m.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description).ToList());
            // An unparsable stored name leaves orderSort at the enum's zero value.
            Enum.TryParse(prefs.GetString(Defs.SharedPrefs.picklistSortMode, Defs.PickListSortMode.DontSort.ToString()), out Defs.PickListSortMode orderSort);
            orderSortPosition = modes.IndexOf(orderSort);
            orderListSortSpinner.SetSelection(orderSortPosition);
            orderListSortSpinner.ItemSelected += (s, e) => orderSortPosition = e.Position;

            FindViewById<Button>(Resource.Id.saveSortSettingsBtn).Click += (s, e) => Save();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void Save()
        {
            // FindIndex yields -1 when no button is checked, giving 0, which is replaced by None.
            // Otherwise the value is index + 1; for example, sortByPicked gives 3.
            var sortBy = Array.FindIndex(sortButtons, id => FindViewById<RadioButton>(id).Checked) + 1;
            if (sortBy == 0)
                sortBy = (int)OrderSorting.None;
            var sortingMode = FindViewById<RadioButton>(Resource.Id.sortDescending).Checked ? (int)OrderSortingMode.Desc : (int)OrderSortingMode.Asc;
            // Math.Max turns a -1 position into the enum's zero value.
            var returnMode = (OrderListReturnMode)Math.Max(0, returnModePosition);
            // The position is cast straight to the enum. This matches the spinner entry only while
            // the enum's values run 0, 1, 2 in the order GetValues lists them.
            var orderSort = (Defs.PickListSortMode)Math.Max(0, orderSortPosition);

            // Commit writes synchronously, so the preferences are stored before the controller is
            // updated and the activity closes.
            prefs.Edit()
                .PutInt(Defs.SharedPrefs.OrderItemsSort, sortBy)
                .PutInt(Defs.SharedPrefs.SortMode, sortingMode)
                .PutString(Defs.OrderRowListReturnMode, returnMode.ToString())
                .PutString(Defs.SharedPrefs.picklistSortMode, orderSort.ToString())
                .Commit();
            OrderController.Instance.SortOrderBy = sortBy;
            OrderController.Instance.SortingMode = sortingMode;
            OrderController.Instance.OrderRowsReturnToMode = returnMode;
            Finish();
        }
    }
}

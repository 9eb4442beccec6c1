/*
 * Lists orders waiting for delivery, fetched from the service for the dispatcher typed in the
 * field, or for all dispatchers when the field is empty. The dispatcher text and the chosen sort
 * mode are stored in shared preferences, so both are kept between visits. The sort is applied from
 * the stored value, not read from the spinner. SearchOrders loads the orders field, and ShowOrders
 * sorts that field and hands it to the list adapter. OrdersList_ItemClick reads the same sorted
 * list by position, so indexes match the rows on screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using Logistik.Adapters;
using Logistik.Controllers;
using Logistik.Models;
using LogistikService;
using Newtonsoft.Json;

namespace Logistik
{
    /// <summary>
    /// Orders ready for delivery (picked), searched by dispatcher (pref "speditor", empty for all)
    /// and sorted by the mode kept in pref "SortModeDelivery". A chosen order is fetched with its
    /// rows and opened in DeliverySignatureOrderDetails.
    /// </summary>
    [Activity(Label = "@string/Delivery")]
    public class DeliverySignatureSearchOrdersList : Activity
    {
        private EditText speditorTxt;
        private Spinner sortModeSpinner;
        private ListView ordersList;
        /// <summary>
        /// Starts empty, so ShowOrders and the item click work before the first search returns. It
        /// is only ever replaced by a new list, never changed in place.
        /// </summary>
        private List<OrderModel> orders = new List<OrderModel>();
        private ISharedPreferences _prefs;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DeliverySignatureSearchOrdersList);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            speditorTxt = FindViewById<EditText>(Resource.Id.speditorTxt);
            sortModeSpinner = FindViewById<Spinner>(Resource.Id.sortModeSpinner);
            ordersList = FindViewById<ListView>(Resource.Id.ordersList);

            // The field starts with the dispatcher that was searched last time.
            speditorTxt.Text = _prefs.GetString(Defs.SharedPrefs.speditor, string.Empty);

            // The sort modes are listed by their descriptions, in the order of the enum.
            var sortModes = Enum.GetValues(typeof(Defs.PickListSortMode)).Cast<Defs.PickListSortMode>()
                .Select(m => typeof(Defs.PickListSortMode).GetField(m.ToString()).GetCustomAttribute<DescriptionAttribute>().Description).ToList();
            sortModeSpinner.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, sortModes);
            // The stored int is used here as a spinner position and is cast back to the enum in
            // ShowOrders. Positions and enum values therefore agree only while the enum values run
            // 0, 1, 2 and so on in declaration order.
            sortModeSpinner.SetSelection(_prefs.GetInt(Defs.SharedPrefs.SortModeDelivery, (int)Defs.PickListSortMode.DeliveryDate));
            sortModeSpinner.ItemSelected += (sender, e) =>
            {
                // The position is stored at once with Commit and the loaded list is sorted again
                // locally; no new server search is made.
                _prefs.Edit().PutInt(Defs.SharedPrefs.SortModeDelivery, e.Position).Commit();
                ShowOrders();
            };

            FindViewById<Button>(Resource.Id.searchOrdersBtn).Click += async delegate { await SearchOrders(); };
            ordersList.ItemClick += OrdersList_ItemClick;
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // Searched again on every return, so a delivered order has left the list.
            await SearchOrders();
        }

        private async Task SearchOrders()
        {
            // The trimmed text is what gets stored and searched, so a field holding only spaces
            // counts as empty and fetches all orders.
            var speditor = speditorTxt.Text.Trim();
            _prefs.Edit().PutString(Defs.SharedPrefs.speditor, speditor).Commit();
            try
            {
                var field = string.IsNullOrEmpty(speditor) ? GetOrdersForDeliverySearchField.All : GetOrdersForDeliverySearchField.Dispatcher;
                // The service call blocks until the server answers, so it runs off the UI thread.
                orders = await Task.Run(() => ApplicationController.GetOrdersForDelivery_WCF(this, speditor, field));
            }
            catch (Exception ex)
            {
                // On failure the list is emptied, so the earlier result does not stay on screen.
                // The no-orders toast below then follows the error toast.
                orders = new List<OrderModel>();
                Toast.MakeText(this, "Hämta order error: " + ex.Message, ToastLength.Short).Show();
            }
            ShowOrders();
            if (!orders.Any())
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.NoOrdersForDelivery), ToastLength.Short).Show();
            }
        }

        private void ShowOrders()
        {
            // The mode is read back from preferences on every call, so a refresh from SearchOrders
            // uses the last stored choice.
            switch ((Defs.PickListSortMode)_prefs.GetInt(Defs.SharedPrefs.SortModeDelivery, (int)Defs.PickListSortMode.DeliveryDate))
            {
                case Defs.PickListSortMode.DeliveryDate: orders = orders.OrderBy(o => o.DeliveryDate).ToList(); break;
                // Order numbers are parsed to 64-bit integers for sorting, so 9 comes before 10,
                // not after it as in text order.
                case Defs.PickListSortMode.Ordernr: orders = orders.OrderBy(o => Convert.ToInt64(o.OrderNo)).ToList(); break;
                case Defs.PickListSortMode.Customernr: orders = orders.OrderBy(o => o.CustomerNo).ToList(); break;
                case Defs.PickListSortMode.Customername: orders = orders.OrderBy(o => o.CustomerName).ToList(); break;
                case Defs.PickListSortMode.Dispather: orders = orders.OrderBy(o => o.Dispatcher).ToList(); break;
                // A new list also here: the adapter empties the list it was given before refilling.
                default: orders = orders.ToList(); break;
            }

            // The adapter is created once; later calls only swap its DataSource.
            if (ordersList.Adapter == null)
            {
                ordersList.Adapter = new DeliverySignature_SearchOrders_ListAdapter(this, orders);
            }
            else
            {
                (ordersList.Adapter as DeliverySignature_SearchOrders_ListAdapter).DataSource = orders;
            }
        }

        /// <summary>
        /// e.Position indexes the orders field. That field matches the adapter's rows because
        /// ShowOrders set both from the same list.
        /// </summary>
        private async void OrdersList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // Also keeps the server's order in Globals.OrderToDeliveryOriginal for the signature.
                var order = await ApplicationController.GetSingleOrderForDelivery(orders[e.Position].OrderNo);
                // The whole order goes as JSON, and the customer's e-mail goes as a separate
                // extra.
                var intent = new Intent(this, typeof(DeliverySignatureOrderDetails));
                intent.PutExtra("orderToDeliver", JsonConvert.SerializeObject(order));
                intent.PutExtra("DeliveryCustomerEmail", order.CustomerEmail);
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                // A failed fetch shows the message, and the user stays on the list.
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // The action-bar home arrow closes this screen; the base call still runs for every
            // item.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

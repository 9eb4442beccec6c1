/*
 * Lists the orders to pick from the Galbemex server or, when Figurator is active, from Figurator
 * sales orders, and opens OrderDetails for one or several of them. A search can come from the
 * button, the keyboard's search or done key, a scanned barcode, the refresh menu or OnResume.
 * Every one of these paths goes through LoadOrdersAsync, which replaces the adapter's rows and the
 * count text. The spinner position is kept in searchFieldPosition and in shared preferences, so
 * the last search field is restored on the next start.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Logistik.Adapters;
using Logistik.Barcode;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Dpab.Figurator.Libs.Shared.Features.Sales.SalesOrder.Models;
using Logistik.Helpers;
using Logistik.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Logistik.OOApplication;

namespace Logistik
{
    /// <summary>
    /// The orders waiting to be picked. A tap opens the order's pick list (OrderDetails); with
    /// MultipleOrderPicking, ticked orders of one customer are picked together.
    /// </summary>
    [Activity(Label = "@string/OrderPicking")]
    public class OrderList : BarcodeActivity
    {
        /// <summary>
        /// The search field of each entry of Defs.searchOrderField, in the same order.
        /// </summary>
        private static readonly TSearchOrderForPick[] searchFields = { TSearchOrderForPick.All, TSearchOrderForPick.Dispatcher, TSearchOrderForPick.Orderno, TSearchOrderForPick.CustomerNo, TSearchOrderForPick.CustomerName, TSearchOrderForPick.ArticleNumber };

        private Spinner searchFieldSpinner;
        private EditText searchValueTxt;
        private TextView orderCountTxt;
        private Button pickSelectedBtn;
        private RecyclerView ordersView;
        private OrderListAdapterRView adapter;
        private ISharedPreferences prefs;
        /// <summary>
        /// Index into searchFields, taken from the spinner and saved to preferences on each
        /// selection.
        /// </summary>
        private int searchFieldPosition;
        /// <summary>
        /// False until the first load in OnResume, so the list is fetched once when first shown.
        /// </summary>
        private bool loaded;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OrderListLayout);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            searchFieldSpinner = FindViewById<Spinner>(Resource.Id.searchOrderFieldSpinner);
            searchValueTxt = FindViewById<EditText>(Resource.Id.searchOrderValueTxt);
            orderCountTxt = FindViewById<TextView>(Resource.Id.orderCountTxt);
            pickSelectedBtn = FindViewById<Button>(Resource.Id.pickSelectedOrdersBtn);
            ordersView = FindViewById<RecyclerView>(Resource.Id.orderListRecyclerView);

            // Figurator and standard searches offer different field lists in the spinner.
            var fields = ErpHelper.IsFiguratorActive ? Defs.figuratorSearchOrderField : Defs.searchOrderField;
            searchFieldSpinner.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, fields);
            // The saved position is capped to the list shown, since it may come from the other
            // list: a saved 5 with three entries selects 2.
            searchFieldPosition = Math.Min(prefs.GetInt(Defs.SharedPrefs.searchOrderField, 0), fields.Count - 1);
            searchFieldSpinner.SetSelection(searchFieldPosition);
            searchFieldSpinner.ItemSelected += (s, e) =>
            {
                searchFieldPosition = e.Position;
                prefs.Edit().PutInt(Defs.SharedPrefs.searchOrderField, e.Position).Commit();
            };

            adapter = new OrderListAdapterRView(new List<OrderListAdapterModelRView>(), ErpHelper.IsFiguratorActive);
            // A tap opens just the tapped order.
            adapter.ItemClick += (s, position) => OpenOrders(new List<string> { adapter.DataSource[position].OrderNo });
            ordersView.SetLayoutManager(new LinearLayoutManager(this));
            ordersView.SetAdapter(adapter);

            FindViewById<Button>(Resource.Id.searchOrdersBtn).Click += async (s, e) => await LoadOrdersAsync();
            searchValueTxt.EditorAction += async (s, e) =>
            {
                if (e.ActionId == ImeAction.Search || e.ActionId == ImeAction.Done)
                    await LoadOrdersAsync();
            };

            // The pick-selected button is shown and wired only when the server setting
            // MultipleOrderPicking is on.
            if (Globals.Instance.ServerGeneralSettings.MultipleOrderPicking)
            {
                pickSelectedBtn.Visibility = ViewStates.Visible;
                // Collects the numbers of all ticked rows, in list order.
                pickSelectedBtn.Click += (s, e) => OpenOrders(adapter.DataSource.Where(x => x.IsSelected).Select(x => x.OrderNo).ToList());
            }

            // A scanned order number is looked up at once.
            OnBarcode += async (s, e) =>
            {
                searchValueTxt.Text = e.Barcode;
                // Index 2 is Orderno in searchFields; with Figurator the first entry is chosen,
                // and the Figurator search ignores the field.
                searchFieldPosition = ErpHelper.IsFiguratorActive ? 0 : 2;
                searchFieldSpinner.SetSelection(searchFieldPosition);
                await LoadOrdersAsync();
            };
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // Loaded when first shown and again when a pick was reported or released.
            if (!loaded || OOApplicationData.Instance.OrderPickData.AutoUpdateOrderList)
            {
                loaded = true;
                // The flag is cleared before the load, so one report triggers only one reload.
                OOApplicationData.Instance.OrderPickData.AutoUpdateOrderList = false;
                await LoadOrdersAsync();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_orderlist, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                case Resource.Id.menu_refresh:
                    // The load runs without being awaited, and the menu handler returns at once.
                    _ = LoadOrdersAsync();
                    return true;
                case Resource.Id.menu_settings:
                    StartActivity(new Intent(this, typeof(UserSettings)));
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Fetches the orders matching the search and shows them in the order the picklist sort
        /// setting (pref picklistSortMode) asks for.
        /// </summary>
        private async Task LoadOrdersAsync()
        {
            List<OrderModel> orders;
            // Math.Max turns a spinner position of -1 (nothing selected) into the All field.
            var field = searchFields[Math.Max(0, searchFieldPosition)];
            if (ErpHelper.IsFiguratorActive)
                orders = await GetFiguratorOrdersAsync(searchValueTxt.Text ?? string.Empty);
            else
                orders = await new ApplicationController().GetOrdersGalbemexWithSearchField(this, searchValueTxt.Text ?? string.Empty, field);
            // A null list, which GetFiguratorOrdersAsync returns on error, leaves the shown rows
            // and count as they were.
            if (orders == null)
                return;

            // An unreadable saved mode leaves sortMode at the enum's default; DontSort, and any
            // mode not listed, keeps the fetched order.
            Enum.TryParse(prefs.GetString(Defs.SharedPrefs.picklistSortMode, Defs.PickListSortMode.DontSort.ToString()), out Defs.PickListSortMode sortMode);
            switch (sortMode)
            {
                case Defs.PickListSortMode.DeliveryDate: orders = orders.OrderBy(o => o.DeliveryDate).ToList(); break;
                // Shorter numbers come first, then the rest sort by text, so 9 comes before 10 and
                // 10 before 11.
                case Defs.PickListSortMode.Ordernr: orders = orders.OrderBy(o => o.OrderNo.Length).ThenBy(o => o.OrderNo).ToList(); break;
                case Defs.PickListSortMode.Customernr: orders = orders.OrderBy(o => o.CustomerNo).ToList(); break;
                case Defs.PickListSortMode.Customername: orders = orders.OrderBy(o => o.CustomerName).ToList(); break;
                case Defs.PickListSortMode.Dispather: orders = orders.OrderBy(o => o.Dispatcher).ToList(); break;
            }

            adapter.DataSource = orders.Select(o => new OrderListAdapterModelRView
            {
                OrderNo = o.OrderNo,
                CustomerNo = o.CustomerNo,
                CustomerName = o.CustomerName,
                Info1 = o.Info,
                Info2 = o.Info2,
                DeliveryDate = o.DeliveryDate == DateTime.MinValue ? (DateTime?)null : o.DeliveryDate,
                Dispatcher = o.Dispatcher,
                WayofDelivery = o.WayOfDelivery,
                LockedBy = o.LockedBy,
                PickedBy = o.PickedBy,
                DeliveredBy = o.DeliveredBy
            }).ToList();
            adapter.SetActiveCustomer(string.Empty);
            orderCountTxt.Text = $"{Resources.GetString(Resource.String.OrdersToPick)} {orders.Count}";
        }

        /// <summary>
        /// Figurator: the open sales orders whose number or customer matches the search text.
        /// </summary>
        private async Task<List<OrderModel>> GetFiguratorOrdersAsync(string searchValue)
        {
            try
            {
                // Only the search text is passed as SearchText; the chosen field is not used here.
                var items = await FiguratorController.GetSalesOrderList(new SalesOrderListQuery { SearchText = searchValue });
                return items.Select(o => new OrderModel
                {
                    OrderNo = o.Id,
                    CustomerNo = o.CustomerId,
                    CustomerName = o.CustomerName,
                    DeliveryDate = o.DeliveryDate ?? DateTime.MinValue,
                    LockedBy = o.LockedBy,
                    Info = string.Empty,
                    Info2 = string.Empty
                }).ToList();
            }
            catch (Exception ex)
            {
                // Errors are shown briefly, and null is returned so the list stays as it was.
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                return null;
            }
        }

        private void OpenOrders(List<string> orderNumbers)
        {
            // Nothing is opened when no order is ticked.
            if (orderNumbers.Count == 0)
                return;
            var intent = new Intent(this, typeof(OrderDetails));
            // The first number goes as orderNumber and the whole list as JSON in orderNumbers; a
            // single tap sends a list of one.
            intent.PutExtra("orderNumber", orderNumbers[0]);
            intent.PutExtra("orderNumbers", JsonConvert.SerializeObject(orderNumbers));
            StartActivity(intent);
        }
    }
}

/*
 * Searches the server's orders and opens a chosen one for editing. Search_Click fills orders and
 * the list adapter from the same sorted list, so a row position indexes orders directly.
 * OrdersList_ItemClick fetches that order, stores it in SQLite as the active order, makes its
 * customer current and opens the editor for the order mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models.OrderEntry.View;
using Logistik.WS;
using OO4Service;
using static Logistik.OOApplication;

namespace Logistik
{
    /// <summary>
    /// Searches the server's orders (order no., customer no. or name; delivered ones when
    /// checked) with their totals. A tapped order is loaded onto the device and opened in the
    /// order editor; sending it then updates the server's order.
    /// </summary>
    [Activity(Label = "@string/OESearchOrder")]
    public class OrderEntrySearchOrders : Activity
    {
        EditText searchText;
        CheckBox delivered;
        ListView ordersList;
        List<SearchOrderModelResponse> orders = new List<SearchOrderModelResponse>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OrderEntrySearchOrders);

            searchText = FindViewById<EditText>(Resource.Id.etSearchOrderOE);
            delivered = FindViewById<CheckBox>(Resource.Id.cbDeliveredOE);
            ordersList = FindViewById<ListView>(Resource.Id.lvSearchOrdersOE);
            FindViewById<Button>(Resource.Id.btnSearchOrderOE).Click += Search_Click;
            ordersList.ItemClick += OrdersList_ItemClick;
        }

        private async void Search_Click(object sender, EventArgs e)
        {
            // The trimmed text is searched in Smart mode, and the Delivered box sets levererad in
            // the filter data.
            var result = await new ApplicationController().SearchOrder(this, searchText.Text?.Trim() ?? string.Empty, SearchOrderFields.Smart, new SearchOrderData { levererad = delivered.Checked });
            // A null result leaves the previous list and rows as they were.
            if (result == null)
            {
                return;
            }

            // Highest order numbers come first; each row shows order no., customer no., name and
            // total with two decimals.
            orders = result.OrderByDescending(x => x.OrderNr).ToList();
            ordersList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
                orders.Select(x => x.OrderNr + " " + x.CustomerNr + " " + x.Name + " " + x.Total.ToString_With_Predefinied_Decimals(2)).ToList());
            if (orders.Count == 0)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.OENoOrdersFound), ToastLength.Short).Show();
            }
        }

        private async void OrdersList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = orders[e.Position];
            try
            {
                var order = await OO4Helper.LoadOrder(ServiceHelper.GetActiveOO4Server().AccessKey, item.OrderNr, item.CustomerNr);
                if (order == null)
                {
                    Toast.MakeText(this, string.Format(Resources.GetString(Resource.String.OEOrderNotFetched), item.OrderNr), ToastLength.Long).Show();
                    return;
                }

                // The fetched order is converted for SQLite, given the document settings, and then
                // created as the active order.
                var loaded = SQLiteController.Save_Loaded_Order_FromGalbemex_To_Sqlite(order);
                OrderHelper.SetDocumentsFromSettings(loaded.orderHead);
                OOApplicationData.Instance.OrderData.ActiveOrderId = SQLiteController.Create_Loaded_Order(loaded);
                // The result is discarded; the call is made so that the order's customer becomes
                // the current one.
                await ApplicationController.GetCustomer(item.CustomerNr);
                // Tells the editor that this order came from the server, so sending it updates
                // that order instead of creating one.
                Globals.Instance.OrderOnline_LoadOrderStatus = Defs.OrderOnlineLoadOrderStatus.LoadedOrderGalbemex;
                StartActivity(new Intent(this, OrderEntryCreateOrder.EditorFor(Globals.Instance.OrderOnline_OrderMode)));
            }
            catch (Exception ex)
            {
                // A fetch or storage error shows the exception message and leaves this screen
                // open.
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}

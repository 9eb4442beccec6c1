/*
 * Lists the order-entry orders saved in the local SQLite store and lets the user reopen one or
 * delete them all. OnResume reloads the list through PopulateListAdapter, which creates the
 * adapter once and afterwards only swaps its DataSource. Tapping a row, once a connection check
 * passes, records that order's id as active and fetches its customer on a background task behind a
 * progress dialog. It then starts one of two order screens, chosen by the global order mode.
 * Delete all asks for confirmation in a dialog kept in a field, dismisses every saved order by id,
 * then reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Java.Lang;
using Logistik.Adapters;
using Logistik.Common.Helpers;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models.OrderEntry;
using static Logistik.OOApplication;
using Exception = System.Exception;
using Thread = System.Threading.Thread;

namespace Logistik.Activities.OrderEntry
{
    [Activity(Label = "@string/SavedOrder")]
    public class SavedOrdersListOrderEntry : Activity
    {
        /// <summary>
        /// Last list read from SQLite; replaced on every reload and again during delete all.
        /// </summary>
        public List<Order> orders;
        ListView OrdersListView;
        ProgressDialog progressDialog;
        /// <summary>
        /// Confirmation dialog built by DeleteSavedOrders, kept so both button handlers can dismiss
        /// it.
        /// </summary>
        Dialog dialog;

        /// <summary>
        /// Only wires views and handlers; the list is filled in OnResume, which also runs after
        /// OnCreate, so it is refreshed each time this screen comes back to the front.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.OrderEntrypreviousorders);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            OrdersListView = FindViewById<ListView>(Resource.Id.savedOrdersList);

            Button DeleteallOrdersBtn = FindViewById<Button>(Resource.Id.deleteallOrders);
            DeleteallOrdersBtn.Click += DeleteallOrdersBtn_Click;

            OrdersListView.ItemClick += OrdersListView_ItemClick;
        }

        private async void OrdersListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (WifiHelper.VerifyConnectionState(this))
            {
                // The row is taken from the adapter's DataSource by the clicked position, so that
                // list must be the one the ListView is showing.
                var item = ((OrderEntrySavedOrdersListAdapter)OrdersListView.Adapter).DataSource[e.Position];

                // Set before the customer lookup and before any order screen is started.
                OOApplicationData.Instance.OrderData.ActiveOrderId = item.Id;

                StartProgressDialogBeforeData();

                // Cleared first so the previous order's customer is not left in place if the
                // lookup below throws.
                OOApplicationData.Instance.OrderData.CurrentOOCustomer = null;
                // The lookup runs on a thread-pool task so the UI thread stays free; the await
                // continues here once it finishes.
                OOApplicationData.Instance.OrderData.CurrentOOCustomer = await Task.Run(() => { return ApplicationController.GetCustomer(item.CustomerNumber); });

                DismissProgressDialog();

                string currentCurrency = OOApplicationData.Instance.OrderData.CurrentOOCustomer.Currency;

                // Mode 0 opens the plain order screen and GroupedMode the grouped-articles screen;
                // any other mode leaves the user on this list.
                if ((int)Globals.Instance.OrderOnline_OrderMode == 0)
                {
                    Intent intent = new Intent(this, typeof(OrderEntryCreateOrder));
                    StartActivity(intent);
                }
                else if (Globals.Instance.OrderOnline_OrderMode == Defs.OrderOnlineOrderMode.GroupedMode)
                {
                    Intent intent = new Intent(this, typeof(OrderEntryCreateOrderGroupedArticles));
                    StartActivity(intent);
                }                
            }
            else
            {
                // Without a connection nothing is changed; the user only sees a short toast.
                RunOnUiThread(() => { Toast.MakeText(this, "Ingen nätverksanslutning, kan inte hämta kund information", ToastLength.Short).Show(); });
                return;
            }
        }

        /// <summary>
        /// Shows an indeterminate wait dialog through RunOnUiThread and keeps it in progressDialog
        /// so DismissProgressDialog can close it.
        /// </summary>
        void StartProgressDialogBeforeData()
        {
            if (progressDialog != null)
            {
                progressDialog = null;
            }

            RunOnUiThread(() =>
            {
                progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.pleasewait), "Hämtar kund info från Galbemex Administration...", true);
            });
        }

        /// <summary>
        /// Posts the dismissal back to the UI thread from a new thread; it needs progressDialog to
        /// have been set by StartProgressDialogBeforeData.
        /// </summary>
        void DismissProgressDialog()
        {

            new Thread(new ThreadStart(delegate
            {
                RunOnUiThread(() => { progressDialog.Dismiss(); });
            })).Start();
        }

        void DeleteallOrdersBtn_Click(object sender, EventArgs e)
        {
            DeleteSavedOrders();

        
        }



        protected override void OnResume()
        {
            base.OnResume();
            PopulateListAdapter();
        }

        /// <summary>
        /// Reads every saved order; a non-empty result goes into the existing adapter or a new one.
        /// </summary>
        private void PopulateListAdapter()
        {
            orders = new List<Order>();
            orders = SQLiteController.Get_All_SavedOrders_OrderEntry();


            if (orders != null && orders.Count > 0)
            {
                // The adapter is created once; later loads only replace its DataSource.
                if (OrdersListView.Adapter == null)
                {
                    OrdersListView.Adapter = new OrderEntrySavedOrdersListAdapter(this, orders);
                }
                else
                {
                    (OrdersListView.Adapter as OrderEntrySavedOrdersListAdapter).DataSource = orders;
                }
            }
            else
            {
                // Null or empty results show a toast and install an adapter over an empty list, so
                // rows from an earlier load disappear.
                Toast.MakeText(this, "Det finns inga sparade order", ToastLength.Short).Show();
                OrdersListView.Adapter = new OrderEntrySavedOrdersListAdapter(this, new List<Order>());
            }
        }

        /// <summary>
        /// Builds a Yes/No confirmation; only Yes deletes, No just dismisses the dialog.
        /// </summary>
        private void DeleteSavedOrders()
        {

            AlertDialog.Builder alert = new AlertDialog.Builder(this);

            alert.SetTitle("Viktigt");
            alert.SetMessage("\u0081Vill du ta bort alla sparade order?");
            alert.SetPositiveButton("Ja", DeleteAllOrdersYes);
            alert.SetNegativeButton("Nej", DeleteOrdersNo);
            dialog = alert.Create();
            dialog.Show();
        }

        void DeleteOrdersNo(object sender, DialogClickEventArgs e)
        {
            dialog.Dismiss();
        }

        /// <summary>
        /// Re-reads the saved orders rather than using the shown list, dismisses each one by id,
        /// then reloads the list.
        /// </summary>
        void DeleteAllOrdersYes(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (dialog != null)
                {
                    dialog.Dismiss();
                }

                orders = new List<Order>();
                orders = SQLiteController.Get_All_SavedOrders_OrderEntry();

                // A null list or a failing dismissal throws into the catch below, which shows the
                // exception message as a toast and skips the reload.
                foreach (var item in orders)
                {
                    OrderHelper.DismissOrder(item.Id);
                }

                PopulateListAdapter();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                return;
            }
        }

        /// <summary>
        /// The action-bar home button behaves like Back; both branches then end in the base
        /// handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();

            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}

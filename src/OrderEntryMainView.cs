/*
 * Starts order entry from a customer search: the typed number or name is looked up on the server,
 * and the chosen or newly created customer gets a new order stored in SQLite before the editor
 * opens. NewOrder_Click chooses between starting at once, the ChooseCustomer dialog and the
 * create-customer prompt, and all three paths end in StartNewOrder. StartNewOrder sets the active
 * order id, the current customer and the load status in shared application state, and starts the
 * editor only after all three are set.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Logistik.Activities.OrderEntry;
using Logistik.Activities.Settings;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models.OrderEntry;
using OO4Service;
using static Logistik.OOApplication;

namespace Logistik
{
    /// <summary>
    /// Order-entry home: a new order for a customer (found by number or name, or created), the
    /// orders saved on the device, a search among the server's orders and the order-entry
    /// settings.
    /// </summary>
    [Activity(Label = "@string/OrderEntry")]
    public class OrderEntryMainView : Activity
    {
        EditText customerText;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OrderEntryMainView);

            customerText = FindViewById<EditText>(Resource.Id.etCustomerOE);
            FindViewById<Button>(Resource.Id.btnNewOrderOE).Click += NewOrder_Click;
            FindViewById<Button>(Resource.Id.btnSavedOrdersOE).Click += delegate { StartActivity(new Intent(this, typeof(SavedOrdersListOrderEntry))); };
            FindViewById<Button>(Resource.Id.btnSearchOrderOE).Click += delegate { StartActivity(new Intent(this, typeof(OrderEntrySearchOrders))); };
            FindViewById<Button>(Resource.Id.btnSettingsOE).Click += delegate { StartActivity(new Intent(this, typeof(OrderEntrySettings))); };
        }

        /// <summary>
        /// One hit starts the order for that customer; several ask which one; none offers to
        /// create a customer with the typed text as its name.
        /// </summary>
        private async void NewOrder_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only entry only shows a hint, and no search is made.
            var value = customerText.Text?.Trim();
            if (string.IsNullOrEmpty(value))
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.OECustomerHint), ToastLength.Short).Show();
                return;
            }

            try
            {
                var hits = await new ApplicationController().SearchCustomersInAsync(value, SearchCustomerField.Smart);
                // An exact number match wins over a single hit: typing 100 with hits 100 and 1001
                // starts an order for 100, while a lone hit is taken even when its number differs
                // from the text.
                var exact = hits.FirstOrDefault(x => x.Nr == value);
                if (exact != null || hits.Length == 1)
                {
                    await StartNewOrder((exact ?? hits[0]).Nr);
                }
                else if (hits.Length > 1)
                {
                    ChooseCustomer(hits);
                }
                else
                {
                    // With no hits, this offers to create a customer named by the typed text; No
                    // just closes the dialog.
                    new AlertDialog.Builder(this)
                        .SetTitle(Resources.GetString(Resource.String.OENoCustomerTitle))
                        .SetMessage(string.Format(Resources.GetString(Resource.String.OECreateCustomer), value))
                        .SetPositiveButton(Resource.String.Yes, async (s, a) => await CreateCustomer(value))
                        .SetNegativeButton(Resource.String.No, (s, a) => { })
                        .Show();
                }
            }
            catch (Exception ex)
            {
                // A failure of the search or of starting the order shows the exception message.
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        private void ChooseCustomer(Models.OrderEntry.View.Customer[] hits)
        {
            var list = new ListView(this);
            // Rows show number and name, and a.Position in the click handler indexes hits because
            // the adapter is built from hits in the same order.
            list.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, hits.Select(x => x.Nr + " " + x.Name).ToList());
            var dialog = new AlertDialog.Builder(this).SetTitle(Resources.GetString(Resource.String.OEChooseCustomer)).SetView(list).SetNegativeButton(Resource.String.Cancel, (s, a) => { }).Create();
            list.ItemClick += async (s, a) =>
            {
                // The dialog is dismissed before the order is fetched, so no second row from it
                // can be tapped.
                dialog.Dismiss();
                await StartNewOrder(hits[a.Position].Nr);
            };
            dialog.Show();
        }

        private async System.Threading.Tasks.Task CreateCustomer(string name)
        {
            var resp = await ApplicationController.CreateCustomer(new Models.OrderEntry.View.Customer { Name = name });
            // A null response or any State other than 0 counts as failure; the server's
            // ErrorMessage is shown when present, otherwise a generic text.
            if (resp == null || resp.State != 0)
            {
                Toast.MakeText(this, resp?.ErrorMessage ?? Resources.GetString(Resource.String.OECustomerNotCreated), ToastLength.Long).Show();
                return;
            }
            // The number the server returned for the new customer is used to start the order.
            await StartNewOrder(resp.Nr);
        }

        /// <summary>
        /// Fetches the customer (GetCustomer makes it the current one), stores a new order for it
        /// on the device and opens the editor of the chosen order mode.
        /// </summary>
        private async System.Threading.Tasks.Task StartNewOrder(string customerNr)
        {
            var customer = await ApplicationController.GetCustomer(customerNr);
            // A missing customer, or one without a number, stops here with a message naming the
            // requested number.
            if (customer == null || string.IsNullOrEmpty(customer.Nr))
            {
                Toast.MakeText(this, string.Format(Resources.GetString(Resource.String.OECustomerNotFetched), customerNr), ToastLength.Long).Show();
                return;
            }

            // The order head copies the customer's contact, delivery and currency fields, and
            // CustomerNumber and CustomerName repeat the number and name on the order itself.
            var order = new Order
            {
                CustomerNumber = customer.Nr,
                CustomerName = customer.Name,
                orderHead = new Order.OrderHead
                {
                    kundnr = customer.Nr,
                    kundnamn = customer.Name,
                    orgNr = customer.OrganisationNo,
                    epost = customer.EmailAddress,
                    telefon1 = customer.Telephone,
                    adress = customer.Address,
                    adress2 = customer.Address2,
                    postnr = customer.ZipCode,
                    ort = customer.City,
                    landkod = customer.CountryCode,
                    land = customer.Country,
                    levnamn = customer.DeliveryName,
                    levadress = customer.DeliveryAddress,
                    levadress2 = customer.DeliveryAddress2,
                    levpostnr = customer.DeliveryZipCode,
                    levort = customer.DeliveryCity,
                    levlandkod = customer.DeliveryCountryCode,
                    levland = customer.DeliveryCountry,
                    valuta = customer.Currency
                }
            };
            // Document settings are applied to the head before it is stored.
            OrderHelper.SetDocumentsFromSettings(order.orderHead);

            // The value CreateOrder returns for the stored order becomes the active order id.
            OOApplicationData.Instance.OrderData.ActiveOrderId = SQLiteController.CreateOrder(order);
            OOApplicationData.Instance.OrderData.CurrentOOCustomer = customer;
            // Marks the order as new, unlike OrderEntrySearchOrders, which sets
            // LoadedOrderGalbemex for an order fetched from the server.
            Globals.Instance.OrderOnline_LoadOrderStatus = Defs.OrderOnlineLoadOrderStatus.NewOrder;
            customerText.Text = string.Empty;

            // EditorFor maps the configured order mode to the editor activity type to start.
            StartActivity(new Intent(this, OrderEntryCreateOrder.EditorFor(Globals.Instance.OrderOnline_OrderMode)));
        }
    }
}

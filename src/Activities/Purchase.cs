/*
 * Lists open purchase orders for goods receipt, lets the user tick several and passes them to
 * PurchaseDetails. The search fields offered depend on the active ERP. Under Figurator,
 * FiguratorController is queried for purchase orders and supplier names are resolved one by one.
 * Otherwise a GetBookingsRequest goes to ApplicationController. Every search replaces purchases,
 * the single list behind both the list view and the tick toggling, so ticks are lost whenever the
 * list reloads, including on each OnResume.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views.InputMethods;
using Android.Widget;
using Dpab.Figurator.Libs.Shared.Features.Journal.Purchase.Models;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Logistik.Helpers;
using Logistik.Models;
using LogistikService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Logistik.Activities
{
    /// <summary>
    /// Goods receipt: searches the open purchase orders and opens PurchaseDetails with the chosen ones.
    /// </summary>
    [Activity(Label = "@string/Purchase_Title")]
    public class Purchase : Activity
    {
        private Spinner searchSpinner;
        private EditText searchTxt;
        private ListView purchaseList;
        /// <summary>
        /// Indexed by list position. PopulateList builds one row per entry in the same order, and
        /// PurchaseList_ItemClick relies on that.
        /// </summary>
        private List<PurchaseModel> purchases = new List<PurchaseModel>();
        private ISharedPreferences _prefs;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Purchase);

            searchSpinner = FindViewById<Spinner>(Resource.Id.purchaseSearchSpinner);
            searchTxt = FindViewById<EditText>(Resource.Id.purchaseSearchTxt);
            purchaseList = FindViewById<ListView>(Resource.Id.purchaseList);

            var adapter = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item, ErpHelper.IsFiguratorActive ? Defs.figuratorSearchPurchasesFields : Defs.searchPurchasesFields);
            searchSpinner.Adapter = adapter;
            _prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // The last chosen search field is restored by its text. GetPosition returns -1 for an
            // empty or no longer offered entry, and the spinner then keeps its first item.
            int position = adapter.GetPosition(_prefs.GetString("purchaseSearch", string.Empty));
            if (position >= 0)
            {
                searchSpinner.SetSelection(position);
            }

            FindViewById<Button>(Resource.Id.purchaseSearchBtn).Click += async (s, e) => await SearchAsync();
            FindViewById<Button>(Resource.Id.purchaseShowBtn).Click += ShowBtn_Click;
            searchTxt.EditorAction += async (s, e) =>
            {
                if (e.ActionId == ImeAction.Search || e.ActionId == ImeAction.Done)
                {
                    await SearchAsync();
                }
            };
            purchaseList.ItemClick += PurchaseList_ItemClick;
        }

        /// <summary>
        /// Searches each time the screen becomes visible, both right after OnCreate and on return
        /// from PurchaseDetails.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            await SearchAsync();
        }

        private async Task SearchAsync()
        {
            // The chosen field is stored before searching, so the next visit preselects it.
            _prefs.Edit().PutString("purchaseSearch", searchSpinner.SelectedItem?.ToString()).Commit();
            List<PurchaseModel> result;
            if (ErpHelper.IsFiguratorActive)
            {
                result = await SearchFiguratorAsync();
            }
            else
            {
                // The field is sent as its index in searchPurchasesFields. A selection not found
                // there gives -1, which is clamped to 0, the first field.
                var request = new GetBookingsRequest
                {
                    SearchField = Math.Max(0, Defs.searchPurchasesFields.IndexOf(searchSpinner.SelectedItem?.ToString())),
                    SearchValue = searchTxt.Text ?? string.Empty
                };
                result = await new ApplicationController().GetPurchaseGalbemexNew_RO(this, request);
            }
            // A null result empties the list and shows the no-purchases message. On the Figurator
            // path null covers both no hits and a failed search.
            purchases = result ?? new List<PurchaseModel>();
            if (result == null)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.txt_noPurchasesFound), ToastLength.Short).Show();
            }
            PopulateList();
        }

        /// <summary>
        /// The open purchase orders of a supplier or with a supplier's order number; null when
        /// none is found or the search fails.
        /// </summary>
        private async Task<List<PurchaseModel>> SearchFiguratorAsync()
        {
            try
            {
                string field = searchSpinner.SelectedItem?.ToString();
                // Only the "Levnr" and "Levordernr" entries set a filter. With any other entry
                // both filters stay null.
                var orders = await FiguratorController.GetPurchaseOrders(new DpabPurchaseOrderListQuery
                {
                    SupplierId = field == "Levnr" ? searchTxt.Text : null,
                    SupplierOrderId = field == "Levordernr" ? searchTxt.Text : null
                });
                var names = new Dictionary<string, string>();
                // Each distinct supplier is fetched once, one await after another. For example,
                // five orders from two suppliers cost two supplier lookups.
                foreach (var supplierId in orders.Select(o => o.SupplierId).Distinct())
                {
                    names[supplierId] = (await FiguratorController.GetSupplierAsync(supplierId)).Name;
                }
                var result = orders.Select(o => new PurchaseModel { Bestnr = o.PurchaseOrderId, SupplierNr = o.SupplierId, SupplierName = names[o.SupplierId], Bestdate = o.OrderDate?.ToString("yyyy-MM-dd") }).ToList();
                return result.Any() ? result : null;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("GetPurchaseOrders", ex.Message);
                return null;
            }
        }

        private void PopulateList()
        {
            // Ticked rows start with "[x] ", the others with "[ ] ", followed by order number,
            // supplier number, supplier name and date.
            purchaseList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
                purchases.Select(p => (p.IsSelected ? "[x] " : "[ ] ") + p.Bestnr + " " + p.SupplierNr + " " + p.SupplierName + " " + p.Bestdate).ToList());
        }

        private void PurchaseList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Flips the tick and redraws, so a second tap on a row unticks it.
            purchases[e.Position].IsSelected = !purchases[e.Position].IsSelected;
            PopulateList();
        }

        private void ShowBtn_Click(object sender, EventArgs e)
        {
            var selected = purchases.Where(p => p.IsSelected).ToList();
            if (!selected.Any())
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.txt_choosePurchase), ToastLength.Short).Show();
                return;
            }
            var intent = new Intent(this, typeof(PurchaseDetails));
            // Only the four head fields are sent. PurchaseDetails deserializes them into
            // PurchaseModel again, so IsSelected arrives at its default.
            intent.PutExtra("Purchases", JsonConvert.SerializeObject(selected.Select(p => new { p.Bestnr, p.SupplierNr, p.SupplierName, p.Bestdate })));
            StartActivity(intent);
        }
    }
}

/*
 * Builds a new purchase order, or a dispatch note, line by line and submits it. Lines come back
 * from SearchArticleLogistik as JSON articles and are kept in rows. Under Figurator every add and
 * remove goes to the server at once. purchaseOrderId is created by the first added line and reused
 * for all later ones. SendAsync chooses among three paths: under Figurator the order is already
 * complete on the server, and a dispatch note only posts it as received; otherwise
 * ApplicationController creates a delivery note or a new purchase from all rows.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dpab.Figurator.Libs.Shared.Features.Journal.Purchase.Models;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Logistik.Helpers;
using Logistik.Models;
using Logistik.Models.OrderEntry.View;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Logistik.Activities
{
    /// <summary>
    /// A new purchase order for the supplier chosen in SearchSupliers (or for each article's main
    /// supplier), or a dispatch note from that supplier. Lines are added through
    /// SearchArticleLogistik, and removed by a tap. On Figurator the order lives on the server: it is
    /// created with the first line, each line is added to it and removed from it at once, and a
    /// dispatch note is that order received in full.
    /// </summary>
    [Activity(Label = "@string/PurchaseCreateNew_Title")]
    public class PurchaseCreateNew : Activity
    {
        /// <summary>
        /// Fixed from the CreateType extra. It decides the supplier label, whether the delivery
        /// note row shows, and which submit path SendAsync takes.
        /// </summary>
        private Defs.PurchaseTypes purchaseType;
        private Suppliers supplier;
        private EditText deliveryNoteTxt;
        private ListView linesList;
        /// <summary>
        /// Display order of the list. LinesList_ItemClick maps a tapped position back to its row
        /// through it.
        /// </summary>
        private List<PurchaseLineModel> rows = new List<PurchaseLineModel>();
        /// <summary>
        /// Null until the first Figurator line creates the server order. After that it is shared by
        /// all later lines and shown in the created message.
        /// </summary>
        private string purchaseOrderId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PurchaseCreateNew);

            purchaseType = PurhcaseHelper.GetPurchaseType(Intent.GetStringExtra("CreateType"));
            string supplierJson = Intent.GetStringExtra("Supplier");
            // Without a Supplier extra a new Suppliers instance is used, so its default fields go
            // into the order and heads.
            supplier = string.IsNullOrEmpty(supplierJson) ? new Suppliers() : JsonConvert.DeserializeObject<Suppliers>(supplierJson);

            deliveryNoteTxt = FindViewById<EditText>(Resource.Id.purchaseCreateDeliveryNoteTxt);
            linesList = FindViewById<ListView>(Resource.Id.purchaseCreateLinesList);
            // In main-supplier mode the label names no supplier, since each row carries its
            // article's MainSupplierNr.
            FindViewById<TextView>(Resource.Id.purchaseCreateSupplierTxt).Text = purchaseType == Defs.PurchaseTypes.NewPurchase_MainSupplier
                ? Resources.GetString(Resource.String.txt_mainSupplier)
                : supplier.ToString();
            FindViewById<LinearLayout>(Resource.Id.purchaseCreateDeliveryNoteRow).Visibility =
                purchaseType == Defs.PurchaseTypes.DispatchNote ? ViewStates.Visible : ViewStates.Gone;

            linesList.ItemClick += LinesList_ItemClick;
            FindViewById<Button>(Resource.Id.purchaseCreateAddBtn).Click += AddBtn_Click;
            FindViewById<Button>(Resource.Id.purchaseCreateSendBtn).Click += async (s, e) => await SendAsync();
            PopulateList();
        }

        private void AddBtn_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(SearchArticleLogistik));
            intent.PutExtra("requestCode", (int)Defs.ActivitiesIntentRequest.PurchaseNewItem);
            StartActivityForResult(intent, (int)Defs.ActivitiesIntentRequest.PurchaseNewItem);
        }

        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A Canceled or empty result adds nothing.
            if (resultCode != Result.Ok || data == null)
            {
                return;
            }
            var articles = JsonConvert.DeserializeObject<List<Article>>(data.GetStringExtra("articleInfo"));
            // PurchaseNo -1 marks a line that is on no existing order. Select is lazy, so each row
            // is built only when the loop below reaches it.
            var added = articles.Select(a => new PurchaseLineModel
            {
                ProductNo = a.ArtNr,
                ProductName = a.Description,
                Barcode = a.Barcode,
                Unit = a.Unit,
                MainSupplierNr = a.MainSupplier,
                PurchaseNo = -1,
                QuantityPicked = (double)a.Quantity,
                QuantityAlreadyPicked = (double)a.Quantity,
                LocationId = a.LocationId,
                BatchNr = a.Batch,
                SerialNr = a.SerialNumber
            });
            // Under Figurator a row joins rows only after the server has accepted its line, so
            // rows follows the server order. If a call throws, rows added earlier in the batch
            // stay and the remaining ones are skipped. PopulateList still runs either way.
            try
            {
                foreach (var row in added)
                {
                    if (ErpHelper.IsFiguratorActive)
                    {
                        // ??= creates the order only while purchaseOrderId is null, dated today,
                        // for the chosen supplier. For example, adding three articles in two
                        // batches creates one order with three lines.
                        purchaseOrderId ??= (await FiguratorController.AddPurchaseOrder(new DpabPurchaseOrder { SupplierId = supplier.SupplierNr, OrderDate = DateTime.Today })).PurchaseOrderId;
                        row.PurchaseId = purchaseOrderId;
                        // The returned LineId is kept as ExternalId. RemoveRowAsync needs it,
                        // together with PurchaseId, to delete the server line.
                        row.ExternalId = (await FiguratorController.AddPurchaseOrderLine(purchaseOrderId, new DpabPurchaseOrderLine
                        {
                            ProductId = row.ProductNo,
                            Quantity = (decimal)row.QuantityPicked,
                            LocationId = row.LocationId,
                            BatchId = row.BatchNr,
                            SerialId = row.SerialNr
                        })).LineId;
                    }
                    rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
            PopulateList();
        }

        private void LinesList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The row is captured now, so Yes removes this row even if the list changes while the
            // dialog is open.
            var row = rows[e.Position];
            new AlertDialog.Builder(this)
                .SetTitle(Resources.GetString(Resource.String.Delete))
                .SetMessage(Resources.GetString(Resource.String.AskRemoveLine))
                .SetPositiveButton(Resources.GetString(Resource.String.Yes), async (s, a) => await RemoveRowAsync(row))
                .SetNegativeButton(Resources.GetString(Resource.String.No), (s, a) => { })
                .Show();
        }

        /// <summary>
        /// The local row is removed only after the server delete succeeds. If the delete fails, the
        /// row stays listed and the error is shown.
        /// </summary>
        private async Task RemoveRowAsync(PurchaseLineModel row)
        {
            try
            {
                if (ErpHelper.IsFiguratorActive)
                {
                    await FiguratorController.RemovePurchaseOrderLine(row.PurchaseId, row.ExternalId);
                }
                rows.Remove(row);
                PopulateList();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        private void PopulateList()
        {
            linesList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
                rows.Select(x => x.ProductNo + " " + x.ProductName + " " + x.QuantityPicked).ToList());
        }

        private async Task SendAsync()
        {
            try
            {
                if (ErpHelper.IsFiguratorActive)
                {
                    // With no rows the method stops without finishing, so the user can still add
                    // lines.
                    if (!rows.Any())
                    {
                        Toast.MakeText(this, Resources.GetString(Resource.String.txt_nothingToReport), ToastLength.Short).Show();
                        return;
                    }
                    // A Figurator new purchase needs no further call, because its lines are
                    // already on the server. A dispatch note posts them as received through
                    // PurchaseDetails' lock-and-post path. Since each row's QuantityAlreadyPicked
                    // equals its QuantityPicked, each line is reported received at its ordered
                    // quantity.
                    if (purchaseType == Defs.PurchaseTypes.DispatchNote)
                    {
                        await PurchaseDetails.PostFiguratorAsync(this, rows);
                    }
                    Toast.MakeText(this, purchaseType == Defs.PurchaseTypes.DispatchNote
                        ? Resources.GetString(Resource.String.txt_purchasePosted)
                        : Resources.GetString(Resource.String.txt_purchaseCreated) + " " + purchaseOrderId, ToastLength.Long).Show();
                    Finish();
                }
                else if (purchaseType == Defs.PurchaseTypes.DispatchNote)
                {
                    // Only this path reads the typed delivery note number. All rows go under this
                    // single head.
                    var head = new PurchaseModel { SupplierNr = supplier.SupplierNr, SupplierName = supplier.SupplierName, DeliveryNoteNr = deliveryNoteTxt.Text };
                    var resp = await new ApplicationController().CreateDeliveryNote_From_Purchases(rows.ToArray(), new[] { head });
                    Toast.MakeText(this, Resources.GetString(Resource.String.txt_deliveryNoteCreated) + " " + resp.DocumentNo, ToastLength.Long).Show();
                    Finish();
                }
                else
                {
                    var head = new PurchaseModel { SupplierNr = supplier.SupplierNr, SupplierName = supplier.SupplierName };
                    // Main-supplier mode uses BySupplierPerItem; the other types use BySupplier
                    // with the chosen supplier in head.
                    var mode = purchaseType == Defs.PurchaseTypes.NewPurchase_MainSupplier ? TCreateBestMode.BySupplierPerItem : TCreateBestMode.BySupplier;
                    var created = await new ApplicationController().CreateNewPurchase_RO(this, head, rows, mode);
                    // A null result keeps the screen open with the rows intact.
                    if (created != null)
                    {
                        Toast.MakeText(this, Resources.GetString(Resource.String.txt_purchaseCreated) + " " + string.Join(", ", created.Select(x => x.bestnr)), ToastLength.Long).Show();
                        Finish();
                    }
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}

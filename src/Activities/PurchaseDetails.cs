/*
 * Shows the lines of the chosen purchase orders, records received quantities per line and reports
 * them. Under Figurator, lines come from the server orders and are posted back per order under a
 * lock. Otherwise PurchaseController merges the server lines with a SQLite working copy, each
 * received line is saved at once, and reporting deletes the copy. lines holds every line and
 * shownLines the listed subset, so taps and scans resolve through shownLines while returned lines
 * are matched back into lines by key.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Dpab.Figurator.Libs.Shared.Features.Journal.Purchase.Models;
using Logistik.Barcode;
using Logistik.Erp.Figurator;
using Logistik.Erp.Figurator.Modules;
using Logistik.Services;
using Logistik.Controllers;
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
    /// The lines of the purchase orders chosen in Purchase. A line is received by scan or tap in
    /// PurchaseProduct; articles not on the orders are added as lines with PurchaseNo -1. The
    /// working copy of the order lines is kept in SQLite until the receipt is reported.
    /// </summary>
    [Activity(Label = "@string/PurchaseDetails_Title")]
    public class PurchaseDetails : BarcodeActivity
    {
        /// <summary>
        /// Used for both receiving screens. Any result whose requestCode is not PurchaseNewItem is
        /// read as a returned line.
        /// </summary>
        private const int ReceiveLineRequest = 1;
        private ListView purchaseLinesList;
        private EditText deliveryNoteTxt;
        /// <summary>
        /// The heads as sent by Purchase. The first one carries the delivery note number for the
        /// whole report.
        /// </summary>
        private List<PurchaseModel> purchaseHeads;
        private List<string> bestnrs;
        private List<PurchaseLineModel> lines = new List<PurchaseLineModel>();
        /// <summary>
        /// Rebuilt by PopulateList. List positions index into shownLines, not into lines.
        /// </summary>
        private List<PurchaseLineModel> shownLines = new List<PurchaseLineModel>();
        private ArticleService _articleService;

        public PurchaseDetails()
        {
            _articleService = ServiceLocator.GetService<ArticleService>();
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PurchaseDetails);

            purchaseLinesList = FindViewById<ListView>(Resource.Id.purchaseLinesList);
            deliveryNoteTxt = FindViewById<EditText>(Resource.Id.purchaseDeliveryNoteTxt);
            FindViewById<Button>(Resource.Id.purchaseReportBtn).Click += async (s, e) => await ReportAsync();
            FindViewById<Button>(Resource.Id.purchaseAddArticleBtn).Click += AddArticleBtn_Click;
            // A tap passes no scanner buffer.
            purchaseLinesList.ItemClick += async (s, e) => await OpenLineAsync(shownLines[e.Position], null);
            OnBarcode += PurchaseDetails_OnBarcode;

            purchaseHeads = JsonConvert.DeserializeObject<List<PurchaseModel>>(Intent.GetStringExtra("Purchases"));
            bestnrs = purchaseHeads.Select(x => x.Bestnr).ToList();
            // OnCreate is async void and returns before loading ends, so the list stays empty
            // until LoadLinesAsync has run.
            await LoadLinesAsync();
        }

        /// <summary>
        /// The server's lines are the original; lines already received on this device and not yet
        /// reported come from SQLite.
        /// </summary>
        private async Task LoadLinesAsync()
        {
            // Figurator keeps no local copy. Only lines with DeliveryRemainder above zero are
            // taken, with that remainder as ExpectedNo; for example a remainder of 6 lists as 0/6.
            if (ErpHelper.IsFiguratorActive)
            {
                foreach (var id in bestnrs)
                {
                    var order = await FiguratorController.GetPurchaseOrder(id);
                    lines.AddRange(order.Lines.Where(l => l.DeliveryRemainder > 0).Select(l => new PurchaseLineModel
                    {
                        PurchaseId = order.PurchaseOrderId,
                        ExternalId = l.LineId,
                        ProductNo = l.ProductId,
                        ProductName = l.Description,
                        ExpectedNo = (double)l.DeliveryRemainder,
                        DeliveryRemainder = l.DeliveryRemainder,
                        LocationId = l.LocationId
                    }));
                }
                foreach (var line in lines)
                {
                    // Barcodes are fetched one product at a time after all orders are read. The
                    // scan handler matches lines on them.
                    line.Barcode = (await FiguratorController.GetProductsAsync(line.ProductNo)).Barcode;
                }
                PopulateList();
                return;
            }
            var original = await new ApplicationController().GetPurchaseRowsGalbemex_RO(this, bestnrs) ?? new List<PurchaseLineModel>();
            PurchaseController.Instance.PurchaseItemsGalbemexOriginal = original;
            // A non-empty working copy holds lines received on this device and not yet reported,
            // and it is kept as is. Only a first visit seeds SQLite from the server lines and
            // reads them back.
            var saved = SQLiteController.GetPurchaseLines_AlreadySaved(bestnrs);
            if (!saved.Any())
            {
                SQLiteController.SavePurchaseItemsInSqlite(original);
                saved = SQLiteController.GetPurchaseLines_AlreadySaved(bestnrs);
            }
            // Combines the server original with the saved copy, using PurchaseSort.PurchaseNo. The
            // original is also stored in PurchaseController, where ReportAsync reads it again.
            lines = PurchaseController.Instance.ApplyLogicalStuffForQuantityAndRest(PurchaseController.PurchaseSort.PurchaseNo, original, saved);
            PopulateList();
        }

        private void PopulateList()
        {
            // A line is listed when it has a product number and either a positive ExpectedNo or
            // PurchaseNo -1. For example, an order line with ExpectedNo 0 is hidden, while an
            // added article stays listed.
            shownLines = lines.Where(x => !string.IsNullOrEmpty(x.ProductNo) && (x.ExpectedNo > 0 || x.PurchaseNo == -1)).ToList();
            purchaseLinesList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
                shownLines.Select(x => (x.PurchaseNo == -1 ? "-" : x.PurchaseId ?? x.PurchaseNo.ToString()) + " " + x.ProductNo + " " + x.ProductName + " "
                    + x.QuantityAlreadyPicked + "/" + x.ExpectedNo + (x.RestFlagIsSet ? " " + Resources.GetString(Resource.String.txt_lineDone) : "")).ToList());
        }

        private void AddArticleBtn_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(SearchArticleLogistik));
            intent.PutExtra("requestCode", (int)Defs.ActivitiesIntentRequest.PurchaseNewItem);
            // Only the first order number is passed on, even when several orders were chosen.
            intent.PutExtra("orderNumber", bestnrs.FirstOrDefault());
            StartActivityForResult(intent, (int)Defs.ActivitiesIntentRequest.PurchaseNewItem);
        }

        /// <summary>
        /// A scan opens the first unfinished line with that barcode. A barcode that is on no line
        /// is looked up and received as a line of its own (PurchaseProduct builds it with
        /// PurchaseNo -1).
        /// </summary>
        private async void PurchaseDetails_OnBarcode(object sender, BarcodeEventArgs e)
        {
            try
            {
                var search = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Purchases);
                // An unfinished line with the barcode is preferred, then a finished one is
                // reopened. With no matching line, the raw barcode is passed on for lookup.
                var line = shownLines.FirstOrDefault(x => x.Barcode == e.Barcode && !x.RestFlagIsSet) ?? shownLines.FirstOrDefault(x => x.Barcode == e.Barcode);
                await OpenLineAsync(line, search.buffer, line == null ? e.Barcode : null);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
            }
        }

        private async Task OpenLineAsync(PurchaseLineModel line, ScannerBuffer buffer, string barcode = null)
        {
            // Under Figurator only lines already on the orders can be received, so an unknown
            // barcode just gets the not-found message.
            if (ErpHelper.IsFiguratorActive)
            {
                if (line == null)
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.txt_articleNotFound) + " " + barcode, ToastLength.Short).Show();
                    return;
                }
                // The line is handed over in the PurchaseController singleton, not in the intent.
                PurchaseController.Instance.PurchaseProduct = line;
                var figuratorIntent = new Intent(this, typeof(FiguratorProductDetails));
                figuratorIntent.PutExtra("model", "ProductInfoModel");
                figuratorIntent.PutExtra("ArticleInformation", new ProductInfoModel { ProdNo = line.ProductNo });
                StartActivityForResult(figuratorIntent, ReceiveLineRequest);
                return;
            }
            // A known line is looked up by exact article number, an unknown barcode by the barcode
            // field.
            var products = line != null
                ? await _articleService.GetArticleFromProductInfoModel(line.ProductNo, this, TLogArtikelsokFalt.artnr_exakt)
                : await _articleService.GetArticleFromProductInfoModel(barcode, this, TLogArtikelsokFalt.streckkod);
            var product = products?.FirstOrDefault();
            // A known line opens even when the article lookup finds nothing. Only an unknown
            // barcode with no article stops here.
            if (line == null && product == null)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.txt_articleNotFound) + " " + barcode, ToastLength.Short).Show();
                return;
            }
            PurchaseController.Instance.PurchaseProduct = line;
            var intent = new Intent(this, typeof(PurchaseProduct));
            if (product != null)
            {
                intent.PutExtra("ArticleInformation", product);
            }
            if (buffer != null)
            {
                intent.PutExtra("ScannerBuffer", JsonConvert.SerializeObject(buffer));
            }
            StartActivityForResult(intent, ReceiveLineRequest);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode != Result.Ok || data == null)
            {
                return;
            }
            // Added articles enter lines already received and marked done. ChangesMade makes
            // ReportAsync include them.
            if (requestCode == (int)Defs.ActivitiesIntentRequest.PurchaseNewItem)
            {
                var articles = JsonConvert.DeserializeObject<List<Article>>(data.GetStringExtra("articleInfo"));
                foreach (var article in articles)
                {
                    lines.Add(new PurchaseLineModel
                    {
                        ProductNo = article.ArtNr,
                        ProductName = article.Description,
                        ExtraName = article.ExtraDescription,
                        Barcode = article.Barcode,
                        Unit = article.Unit,
                        PurchaseNo = -1,
                        QuantityPicked = (double)article.Quantity,
                        QuantityAlreadyPicked = (double)article.Quantity,
                        RestFlagIsSet = true,
                        ChangesMade = true
                    });
                }
            }
            else
            {
                // The returned line replaces the stored one matched on all five keys and keeps its
                // list position. A line with no match is appended at the end.
                var line = JsonConvert.DeserializeObject<PurchaseLineModel>(data.GetStringExtra("PurchaseLineModel"));
                line.RestFlagIsSet = data.GetBooleanExtra("RestFlag", false);
                // Both quantities end equal, and ChangesMade marks the line for reporting.
                line.QuantityPicked = line.QuantityAlreadyPicked;
                line.ChangesMade = true;
                int index = lines.FindIndex(x => x.PurchaseNo == line.PurchaseNo && x.RowNr == line.RowNr && x.ProductNo == line.ProductNo && x.PurchaseId == line.PurchaseId && x.ExternalId == line.ExternalId);
                if (index >= 0)
                {
                    lines.RemoveAt(index);
                }
                // With the remove extra set, the matched line is dropped and not put back.
                if (!data.GetBooleanExtra("remove", false))
                {
                    lines.Insert(index >= 0 ? index : lines.Count, line);
                }
                // Only order lines (PurchaseNo 0 or more) go to the SQLite copy, one at a time as
                // they come back. Added articles stay in memory until reported.
                if (ErpHelper.IsGalbemexActive && line.PurchaseNo >= 0)
                {
                    SQLiteController.SavePurchaseItemsInSqlite(new List<PurchaseLineModel> { line });
                }
            }
            PopulateList();
        }

        /// <summary>
        /// Sends the received lines as one delivery note. The working copy is then removed, so the
        /// orders are read again from the server next time.
        /// </summary>
        private async Task ReportAsync()
        {
            // Recomputes lines from the stored original and the current lines before filtering on
            // ChangesMade.
            lines = PurchaseController.Instance.ApplyLogicalStuffForQuantityAndRest(PurchaseController.PurchaseSort.PurchaseNo, PurchaseController.Instance.PurchaseItemsGalbemexOriginal, lines);
            var received = lines.Where(x => x.ChangesMade).ToList();
            if (!received.Any())
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.txt_nothingToReport), ToastLength.Short).Show();
                return;
            }
            // The delivery note number is set on the first head only.
            purchaseHeads.First().DeliveryNoteNr = deliveryNoteTxt.Text;
            try
            {
                if (ErpHelper.IsFiguratorActive)
                {
                    // Figurator returns before the SQLite delete, as it keeps no working copy.
                    await PostFiguratorAsync(this, received);
                    Toast.MakeText(this, Resources.GetString(Resource.String.txt_purchasePosted), ToastLength.Long).Show();
                    Finish();
                    return;
                }
                long documentNo = await new ApplicationController().ReportPurchase_RO(received.ToArray(), purchaseHeads.ToArray(), this);
                // The working copy is deleted only after the report call returns. If that call
                // throws, the received lines stay in SQLite for the next visit.
                SQLiteController.DeleteExistingPurchaseItems(bestnrs);
                Toast.MakeText(this, Resources.GetString(Resource.String.txt_deliveryNoteCreated) + " " + documentNo, ToastLength.Long).Show();
                Finish();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Each purchase order is locked, gets the received quantity, location, batch and serial
        /// of its received lines, is posted, and is unlocked again.
        /// </summary>
        internal static async Task PostFiguratorAsync(Context context, List<PurchaseLineModel> received)
        {
            // Lines without a PurchaseId, such as articles added in PurchaseDetails, are skipped.
            // The rest are grouped per order.
            foreach (var order in received.Where(x => x.PurchaseId != null).GroupBy(x => x.PurchaseId))
            {
                var lockStatus = await FiguratorController.LockPurchaseOrderAsync(order.Key);
                // A failed lock throws before any line of that order changes. Orders handled
                // earlier in the loop stay posted.
                if (!lockStatus.LockAttemptSuccessful)
                {
                    throw new Exception(context.Resources.GetString(Resource.String.txt_purchaseLocked) + " " + order.Key);
                }
                try
                {
                    foreach (var line in order)
                    {
                        await FiguratorController.UpdatePurchaseOrderLine(order.Key, line.ExternalId, new DpabPurchaseOrderLine
                        {
                            LineId = line.ExternalId,
                            ProductId = line.ProductNo,
                            ReceivedQuantity = (decimal)line.QuantityAlreadyPicked,
                            LocationId = line.LocationId,
                            BatchId = line.BatchNr,
                            SerialId = line.SerialNr
                        });
                    }
                    await FiguratorController.PostingPurchaseOrder(new DpabPurchaseOrderPosting(), order.Key);
                }
                finally
                {
                    // Runs in finally, so the order is unlocked even when an update or the posting
                    // throws.
                    await FiguratorController.UnlockPurchaseOrderAsync(order.Key);
                }
            }
        }

        public override void Finish()
        {
            // The barcode handler is detached when the screen finishes, so later scans no longer
            // reach it.
            OnBarcode -= PurchaseDetails_OnBarcode;
            base.Finish();
        }
    }
}

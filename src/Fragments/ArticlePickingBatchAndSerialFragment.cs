/*
 * Edit fields for batch, serial, best-before and SSCC of the quantity being picked. Refresh copies
 * them from the scanner buffer; the user may change them; GetSubModule turns them into an
 * OrderSubModule for the current picklist line. Both Refresh and GetSubModule need OnCreateView to
 * have run first, since the fields are found there.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Logistik.Models;

namespace Logistik
{
    /// <summary>
    /// Second page of the picking pager: batch, serial, best-before and SSCC of the quantity picked
    /// now, filled from the scanned GS1 code (Globals.Current_ScannerBuffer) and editable.
    /// </summary>
    public class ArticlePickingBatchAndSerialFragment : Fragment
    {
        private EditText batchTxt;
        private EditText serialTxt;
        private EditText bestBeforeTxt;
        private EditText ssccTxt;

        public static ArticlePickingBatchAndSerialFragment newInstance(Context context)
        {
            // The context is not used; a bare instance is returned.
            return new ArticlePickingBatchAndSerialFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ArticlePickingBatchAndSerialFragment, container, false);
            batchTxt = view.FindViewById<EditText>(Resource.Id.pickBatchTxt);
            serialTxt = view.FindViewById<EditText>(Resource.Id.pickSerialTxt);
            bestBeforeTxt = view.FindViewById<EditText>(Resource.Id.pickBestBeforeTxt);
            ssccTxt = view.FindViewById<EditText>(Resource.Id.pickSSCCTxt);
            Refresh();
            return view;
        }

        public void Refresh()
        {
            // Before OnCreateView the fields are null, so a Refresh from the pager before the view
            // exists does nothing.
            if (batchTxt == null)
                return;
            var items = Globals.Instance.Current_ScannerBuffer.Items;
            // Each field takes the buffer entry of its DataType, and a null Value shows as empty
            // text.
            batchTxt.Text = items[DataType.BATCHNR].Value ?? string.Empty;
            serialTxt.Text = items[DataType.SERIALNR].Value ?? string.Empty;
            bestBeforeTxt.Text = items[DataType.BESTBEFORE].Value ?? string.Empty;
            ssccTxt.Text = items[DataType.SSCC].Value ?? string.Empty;
        }

        /// <summary>
        /// The batch/serial/best-before/SSCC record of the quantity picked now on the current line;
        /// null when none of them is given.
        /// </summary>
        public OrderSubModule GetSubModule(decimal quantity)
        {
            // When all four fields are blank or whitespace, no record is made and null is
            // returned.
            if (string.IsNullOrWhiteSpace(batchTxt.Text) && string.IsNullOrWhiteSpace(serialTxt.Text) && string.IsNullOrWhiteSpace(bestBeforeTxt.Text) && string.IsNullOrWhiteSpace(ssccTxt.Text))
                return null;
            // Order, line, article and unit come from the current picklist line; the four codes
            // are trimmed, e.g. a batch of " A1 " is stored as "A1", and quantity becomes
            // PickedItems.
            var line = Globals.Instance.Current_Picklist_OrderLine_Logistik;
            return new OrderSubModule
            {
                Ordernr = line.OrderNo,
                OrderLineNr = line.OrderLineNo.ToString(),
                ArtNr = line.ProductNo,
                ArtName = line.ProductName,
                Unit = line.Unit,
                BatchNumber = batchTxt.Text.Trim(),
                SerialNumber = serialTxt.Text.Trim(),
                BestBefore = bestBeforeTxt.Text.Trim(),
                SSCC = ssccTxt.Text.Trim(),
                OriginalBarcode = Globals.Instance.CurrentOriginalBarcode,
                PickedItems = quantity,
                ArticlesScanned = Globals.Instance.Current_ScannerBuffer.ArticlesScanned
            };
        }
    }
}

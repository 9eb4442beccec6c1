using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using System.Globalization;

namespace Logistik
{
    /// <summary>
    /// First page of the picking pager: the line being picked (Globals.Current_Picklist_OrderLine_Logistik)
    /// and the quantity to pick now. withPages tells that the batch/serial and overview pages come
    /// with it (ArticlePickingFragmentsAdapter) rather than this page alone.
    /// </summary>
    public class ArticlePickingMainFragment : Fragment
    {
        private bool withPages;
        private TextView artNoTxt;
        private TextView artNameTxt;
        private TextView stockPlaceTxt;
        private TextView quantityInfoTxt;
        private TextView textRowsTxt;
        private EditText quantityTxt;

        public static ArticlePickingMainFragment newInstance(bool withPages, Context context)
        {
            return new ArticlePickingMainFragment { withPages = withPages };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ArticlePickingMainFragment, container, false);
            artNoTxt = view.FindViewById<TextView>(Resource.Id.pickArtNoTxt);
            artNameTxt = view.FindViewById<TextView>(Resource.Id.pickArtNameTxt);
            stockPlaceTxt = view.FindViewById<TextView>(Resource.Id.pickStockPlaceTxt);
            quantityInfoTxt = view.FindViewById<TextView>(Resource.Id.pickQuantityInfoTxt);
            textRowsTxt = view.FindViewById<TextView>(Resource.Id.pickTextRowsTxt);
            quantityTxt = view.FindViewById<EditText>(Resource.Id.pickQuantityTxt);
            Refresh();
            return view;
        }

        /// <summary>
        /// Shows the current line again; the quantity field starts at the articles the scan
        /// counted (ScannerBuffer.ArticlesScanned), empty when the line was tapped.
        /// </summary>
        public void Refresh()
        {
            if (quantityTxt == null)
                return;
            var line = Globals.Instance.Current_Picklist_OrderLine_Logistik;
            artNoTxt.Text = line.ProductNo;
            artNameTxt.Text = line.ProductName;
            stockPlaceTxt.Text = line.StockPlace;
            quantityInfoTxt.Text = $"{line.PickedItems.ToString("0.##", CultureInfo.InvariantCulture)} / {line.QuantityOrdered.ToString("0.##", CultureInfo.InvariantCulture)} {line.Unit}";
            textRowsTxt.Text = line.MyTexts;
            textRowsTxt.Visibility = withPages && !string.IsNullOrEmpty(line.MyTexts) ? ViewStates.Visible : ViewStates.Gone;
            var scanned = Globals.Instance.Current_ScannerBuffer.ArticlesScanned;
            quantityTxt.Text = scanned > 0 ? scanned.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// Adds to the quantity field, as a repeated scan of the same article does.
        /// </summary>
        public void AddQuantity(decimal quantity)
        {
            quantityTxt.Text = ((GetQuantity() ?? 0) + quantity).ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The quantity entered, with either decimal separator; null when it is not a number.
        /// </summary>
        public decimal? GetQuantity()
        {
            var text = (quantityTxt?.Text ?? string.Empty).Replace(',', '.');
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var q) ? q : (decimal?)null;
        }
    }
}

/*
 * A dialog for changing one article's barcode and stock place. Show builds and opens it, filled
 * from the product; OK runs SaveNewBarcode, which sends a new model holding only number, barcode
 * and place through ArticleService. The product passed in is changed, and onSaved is called, only
 * after the service reports success.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Logistik.Models;
using Logistik.Services;
using System;

namespace Logistik.Helpers
{
    /// <summary>
    /// The StockPlaceDialog of the article card and "Placera artikel": the article's barcode and
    /// stock place to change. OK saves both; once the server took them they are set on the product
    /// and onSaved is called. The dialog is dismissed whether the save worked or not.
    /// </summary>
    public class StockPlaceDialog
    {
        private readonly Activity activity;
        private readonly ProductInfoModel product;
        private readonly ArticleService articleService;
        private readonly Action onSaved;
        private AlertDialog alertdialog;

        public EditText BarcodeTxt { get; private set; }
        public EditText StockplaceTxt { get; private set; }
        /// <summary>
        /// alertdialog is set by Show before the instance is returned, so this is valid on any
        /// instance callers get.
        /// </summary>
        public bool IsShowing => alertdialog.IsShowing;

        /// <summary>
        /// Private, so every instance comes from Show with its views and dialog already set.
        /// </summary>
        private StockPlaceDialog(Activity activity, ProductInfoModel product, ArticleService articleService, Action onSaved)
        {
            this.activity = activity;
            this.product = product;
            this.articleService = articleService;
            this.onSaved = onSaved;
        }

        public static StockPlaceDialog Show(Activity activity, ProductInfoModel product, ArticleService articleService, Action onSaved)
        {
            var dialog = new StockPlaceDialog(activity, product, articleService, onSaved);
            View dialogView = activity.LayoutInflater.Inflate(Resource.Layout.StockPlaceDialog, null);
            AlertDialog.Builder alert = new AlertDialog.Builder(activity);
            alert.SetTitle(activity.Resources.GetString(Resource.String.mnu_change_stockplace));
            alert.SetView(dialogView);

            // Number and name are shown as plain text; only barcode and place can be edited.
            dialogView.FindViewById<TextView>(Resource.Id.prodNoDialogTxt).Text = product.ProdNo;
            dialogView.FindViewById<TextView>(Resource.Id.prodNameDialogTxt).Text = product.ProdName;
            dialog.BarcodeTxt = dialogView.FindViewById<EditText>(Resource.Id.barcodeDialogTxt);
            dialog.StockplaceTxt = dialogView.FindViewById<EditText>(Resource.Id.stockplaceDialogTxt);
            dialog.BarcodeTxt.Text = product.Barcode;
            dialog.StockplaceTxt.Text = product.StockPlace;

            alert.SetPositiveButton(activity.Resources.GetString(Resource.String.txt_ok), dialog.SaveNewBarcode);
            alert.SetNegativeButton(activity.Resources.GetString(Resource.String.txt_cancel), (s, e) => dialog.alertdialog.Dismiss());
            dialog.alertdialog = alert.Create();
            dialog.alertdialog.Show();
            return dialog;
        }

        private async void SaveNewBarcode(object sender, DialogClickEventArgs e)
        {
            try
            {
                // A separate model is sent so that the caller's product keeps its old values if
                // the save fails or returns false.
                var prod = new ProductInfoModel
                {
                    ProdNo = product.ProdNo,
                    Barcode = BarcodeTxt.Text,
                    StockPlace = StockplaceTxt.Text
                };
                // When the service returns false, no toast is shown here and the product stays
                // unchanged; the dialog is still closed.
                if (await articleService.ArticleChange_Barcode_Stock(activity, prod))
                {
                    // Updates go through RunOnUiThread, so the toast, the product fields and
                    // onSaved run on the UI thread whichever thread the await resumes on.
                    activity.RunOnUiThread(() =>
                    {
                        Toast.MakeText(activity, activity.Resources.GetString(Resource.String.artInfoSaved), ToastLength.Short).Show();
                        product.Barcode = prod.Barcode;
                        product.StockPlace = prod.StockPlace;
                        onSaved();
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception message is appended directly after the artInfoNotSaved text.
                activity.RunOnUiThread(() => { Toast.MakeText(activity, activity.Resources.GetString(Resource.String.artInfoNotSaved) + ex.Message, ToastLength.Short).Show(); });
            }
            finally
            {
                // The dialog is closed on success, on false and on error alike.
                activity.RunOnUiThread(() => { alertdialog.Dismiss(); });
            }
        }
    }
}

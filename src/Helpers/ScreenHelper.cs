using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using Logistik.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Logistik.Helpers
{
    /// <summary>
    /// Pieces the article-search screens share (manual delivery in and out, inventory, placera artikel).
    /// </summary>
    public static class ScreenHelper
    {
        /// <summary>
        /// The search row: the spinner offers the fields of Spinner_Item_Array; the search button,
        /// and Search or Done on the keyboard, run the search.
        /// </summary>
        public static void SetUpArticleSearch(this Spinner searchSpinner, Context context, Button searchBtn, EditText searchTxt, Func<Task> search)
        {
            var adapter = ArrayAdapter.CreateFromResource(context, Resource.Array.Spinner_Item_Array, Resource.Layout.SpinnerLayout);
            adapter.SetDropDownViewResource(Resource.Layout.SpinnerDialogLayout);
            searchSpinner.Adapter = adapter;

            searchBtn.Click += async (s, e) => await search();
            searchTxt.EditorAction += async (s, e) =>
            {
                if (e.ActionId == ImeAction.Search || e.ActionId == ImeAction.Done)
                {
                    await search();
                }
            };
        }

        /// <summary>
        /// The search spinner's label (Spinner_Item_Array) chooses the field, as in MainActivity.
        /// </summary>
        public static TLogArtikelsokFalt SelectedSearchField(this Spinner searchSpinner)
        {
            switch ((searchSpinner.SelectedItem)?.ToString())
            {
                case "Benämning":
                    return TLogArtikelsokFalt.ben;
                case "Streckkod":
                    return TLogArtikelsokFalt.streckkod;
                default:
                    return TLogArtikelsokFalt.artnr_fuzzy;
            }
        }

        /// <summary>
        /// The hits of an article search: none is told, one is chosen at once, several are offered
        /// in a list (rows) to pick one from.
        /// </summary>
        public static void ChooseFoundArticle<T>(this Activity activity, string searchValue, List<T> found, Func<IListAdapter> rows, Action<T> choose)
        {
            if (found == null || found.Count == 0)
            {
                Toast.MakeText(activity, activity.Resources.GetString(Resource.String.ID_NO_SUCH_ARTICLE) + " " + searchValue, ToastLength.Short).Show();
            }
            else if (found.Count == 1)
            {
                choose(found.First());
            }
            else
            {
                Dialog dialog = null;
                var modeList = new ListView(activity);
                modeList.Adapter = rows();
                modeList.ItemClick += (s, e) =>
                {
                    dialog.Dismiss();
                    choose(found[e.Position]);
                };
                dialog = new AlertDialog.Builder(activity).SetTitle(activity.Resources.GetString(Resource.String.TitleProduct)).SetView(modeList).Create();
                dialog.Show();
            }
        }

        /// <summary>
        /// A report needs a chosen article and a quantity; a toast tells which is missing.
        /// </summary>
        public static bool CanReport(this Activity activity, object currentProd, EditText quantityTxt)
        {
            if (currentProd == null)
            {
                Toast.MakeText(activity, activity.Resources.GetString(Resource.String.TitleProduct), ToastLength.Short).Show();
                return false;
            }
            if (string.IsNullOrEmpty(quantityTxt.Text))
            {
                Toast.MakeText(activity, activity.Resources.GetString(Resource.String.quantityvalidation), ToastLength.Short).Show();
                return false;
            }
            return true;
        }

        /// <summary>
        /// The history of manual deliveries in or out: date, article number, name and quantity a row.
        /// </summary>
        public static void ShowDeliveryHistory(this ListView historyList, Context context, List<ProductDeliveryModel> deliveries)
        {
            var history = deliveries
                .Select(q => q.DateDelivery + "  " + q.ProdNo + "  " + q.ProdName + "  " + q.Quantity)
                .ToList();
            historyList.Adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleListItem1, history);
        }
    }
}

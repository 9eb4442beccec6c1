/*
 * Shows article search hits as one text per row, with the layout chosen by the caller. In Click
 * mode a row is number, name and, if known, available stock with unit. In AddToOrder mode selected
 * rows also get an "[x]" marker and their chosen quantity. Lines holds an array copy of the list
 * given at construction.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Logistik.Common.Helpers;
using Logistik.Helpers;
using Logistik.Models.OrderEntry.View;
using System.Collections.Generic;
using System.Linq;

namespace Logistik.Adapters
{
    /// <summary>
    /// Article search hits: number, name and stock. In AddToOrder mode a row also shows whether
    /// it is selected and the quantity chosen for it.
    /// </summary>
    public class OrderEntrySearchArticleItemAdapter : BaseAdapter
    {
        public enum ActionModes
        {
            Click,
            AddToOrder
        }

        Context context;
        int layout;

        public Article[] Lines { get; set; }

        public ActionModes ActionMode { get; set; }

        public OrderEntrySearchArticleItemAdapter(Context context, int layout, List<Article> lines)
        {
            this.context = context;
            this.layout = layout;
            // A null list becomes an empty array; ToArray copies the list, so later changes to the
            // caller's list do not show here.
            Lines = (lines ?? new List<Article>()).ToArray();
            ActionMode = ActionModes.Click;
        }

        public override int Count => Lines.Length;

        public override Java.Lang.Object GetItem(int position) => null;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var article = Lines[position];
            // The caller's layout may be a TextView itself or may contain one with id Text1; the
            // assignment after the text is built handles both.
            var view = convertView ?? LayoutInflater.From(context).Inflate(layout, parent, false);
            var text = article.ArtNr + " " + article.Description;
            // Stock is shown only when QuantityAvailable is set, with the number of decimals taken
            // from the article's unit via UnitHelper.
            if (article.QuantityAvailable != null)
            {
                text += " (" + article.QuantityAvailable.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article)) + " " + article.Unit + ")";
            }
            // In Click mode IsSelected is ignored. Example in AddToOrder mode: a selected article
            // "100 Bolt" with 12 available and quantity 3 becomes "[x] 100 Bolt (12 st) : 3".
            if (ActionMode == ActionModes.AddToOrder && article.IsSelected)
            {
                text = "[x] " + text + " : " + article.Quantity.ToString_With_Predefinied_Decimals(UnitHelper.NrOfDecimalsFromArticle(article));
            }
            (view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1)).Text = text;
            return view;
        }
    }
}

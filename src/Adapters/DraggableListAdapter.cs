/*
 * Feeds a drag-to-reorder list of articles. GetView draws each article and hides the row at
 * mMobileCellPosition, and SwapItems exchanges two articles while that hidden slot follows the
 * dragged item. Rows and Count come from the articles list rather than the base adapter's items,
 * so reordering through SwapItems or Lines changes what is shown.
 */
using Android.App;
using Android.Widget;
using Java.Lang;
using Logistik.Models.OrderEntry.View;
using System.Collections.Generic;
using System.Linq;

namespace Logistik.Adapters
{
    public class DraggableListAdapter : ArrayAdapter<Article>, IDraggableListAdapter
    {
        List<Article> articles;
        Activity context;
        /// <summary>
        /// Position of the row being dragged. int.MinValue, set in the constructor, matches no
        /// position, so every row is visible.
        /// </summary>
        public int mMobileCellPosition { get; set; }
        public List<Article> DataSource
        {
            get { return articles; }
            set
            {
                Clear();
                articles = value;
                if (value != null)
                {
                    AddAll(value.ToArray());
                }
                NotifyDataSetInvalidated();
            }
        }
        public List<Article> Lines
        {
            get { return articles; }
            // Replaces articles without touching the base items or notifying the list. The new
            // list appears on the next redraw.
            set
            {
                articles = value;
            }
        }
        public DraggableListAdapter(Activity context, int id, List<Article> articles)
            : base(context, id, articles)
        {
            this.articles = articles;
            this.context = context;
            mMobileCellPosition = int.MinValue;
        }

        public override long GetItemId(int position)
        {
            // Ids are positions, so an article's id changes when it is swapped.
            return position;
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            var article = articles[position];
            var view = context.LayoutInflater.Inflate(Resource.Layout.DragableItemLayout, parent, false);
            var tvDescription = view.FindViewById<TextView>(Resource.Id.text_description);
            var tvArtNo = view.FindViewById<TextView>(Resource.Id.text_articleno);

            tvDescription.Text = article.Description;
            tvArtNo.Text = article.ArtNr;

            // The dragged row's own slot is drawn invisible, leaving a gap where it will drop.
            view.Visibility = mMobileCellPosition == position ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible;
            view.TranslationY = 0;

            return view;
        }

        public override int Count
        {
            get
            {
                if (articles != null) { return articles.Count; }
                else { return 0; }
            }
        }

        /// <summary>
        /// E.g. SwapItems(2, 3) moves the article from row 2 to row 3. It then sets
        /// mMobileCellPosition to 3, so row 3 is drawn as the gap, and redraws.
        /// </summary>
        public void SwapItems(int indexOne, int indexTwo)
        {
            var article = articles[indexOne];
            articles[indexOne] = articles[indexTwo];
            articles[indexTwo] = article;

            mMobileCellPosition = indexTwo;

            NotifyDataSetChanged();
        }
    }
}

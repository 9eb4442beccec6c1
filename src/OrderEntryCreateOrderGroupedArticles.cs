/*
 * Lists an order's lines grouped by article group and starts the article search in group mode.
 * ListRows stores the lines in Globals.Instance.TotalArticle_Grouped_Preorder. It then yields the
 * groups sorted by name, each as a heading row with a null line followed by that group's lines
 * ordered by row number, then id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Logistik.Activities;
using Logistik.Models.OrderEntry.View;

namespace Logistik
{
    /// <summary>
    /// The order editor of GroupedMode: the lines are listed under their article group, and new
    /// articles are chosen from the server's article groups.
    /// </summary>
    [Activity(Label = "@string/OEGroupedOrder")]
    public class OrderEntryCreateOrderGroupedArticles : OrderEntryCreateOrder
    {
        protected override IEnumerable<(string, Order.OrderLine)> ListRows(List<Order.OrderLine> lines)
        {
            Globals.Instance.TotalArticle_Grouped_Preorder = lines;
            // Lines without a group name share the empty key, which sorts first and is headed by
            // the 'other group' text.
            foreach (var group in lines.GroupBy(x => x.GroupName ?? string.Empty).OrderBy(x => x.Key))
            {
                yield return (Text(Resource.String.OEGroupHeading, group.Key.Length == 0 ? Resources.GetString(Resource.String.OEOtherGroup) : group.Key), null);
                foreach (var line in group.OrderBy(x => x.RowNumber).ThenBy(x => x.Id))
                {
                    yield return (LineText(line), line);
                }
            }
        }

        protected override void AddArticle_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(OrderEntryarticleSearch));
            intent.PutExtra("orderId", orderId);
            var articleText = FindViewById<Android.Widget.EditText>(Resource.Id.etArticleOE);
            intent.PutExtra("searchText", articleText.Text ?? string.Empty);
            // The field is emptied once its text has been copied into the intent.
            articleText.Text = string.Empty;
            intent.PutExtra("groups", true);
            StartActivity(intent);
        }
    }
}

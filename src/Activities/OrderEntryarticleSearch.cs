/*
 * Searches articles for an order being entered and hands the chosen one to the quantity screen.
 * The groups extra, read once at start, fixes the mode. Either the server's full article and group
 * list is filtered locally, or the server runs a smart search on the text. A tapped result fetches
 * the full article and starts the quantity screen for a result. Whatever that screen returns,
 * OnActivityResult closes this screen too, so control goes straight back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Logistik.Adapters;
using Logistik.Controllers;
using Logistik.Models.OrderEntry.View;
using OO4Service;

namespace Logistik.Activities
{
    /// <summary>
    /// Finds articles for the order (orderId): by number, name or barcode, or, with "groups",
    /// among the server's article groups. A tapped article opens the quantity screen; when that
    /// closes, this screen closes too.
    /// </summary>
    [Activity(Label = "@string/ID_SEARCHARTICLE")]
    public class OrderEntryarticleSearch : Activity
    {
        public enum ActionClickState
        {
            Click,
            AddToOrder
        }

        int orderId;
        bool groups;
        EditText searchText;
        ListView resultList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OrderEntryarticleSearch);

            orderId = Intent.GetIntExtra("orderId", 0);
            groups = Intent.GetBooleanExtra("groups", false);
            searchText = FindViewById<EditText>(Resource.Id.etSearchArticleOE);
            resultList = FindViewById<ListView>(Resource.Id.lvSearchArticleOE);
            searchText.Text = Intent.GetStringExtra("searchText") ?? string.Empty;

            FindViewById<Button>(Resource.Id.btnSearchArticleOE).Click += delegate { Search(); };
            resultList.ItemClick += ResultList_ItemClick;

            // In groups mode the list shows at once even without text, because an empty filter
            // matches every entry. A plain search runs at start only if the caller passed search
            // text.
            if (groups || !string.IsNullOrWhiteSpace(searchText.Text))
            {
                Search();
            }
        }

        private async void Search()
        {
            try
            {
                var value = searchText.Text?.Trim() ?? string.Empty;
                Article[] hits;
                if (groups)
                {
                    // An entry matches when its ArtNr starts with the text or its Description
                    // contains it, both ignoring case. For example "ab" matches ArtNr "AB-100" and
                    // Description "Tab stand". A null list from the server becomes an empty
                    // result.
                    hits = (await ApplicationController.GetArticlesAndGroupsFromServer(0) ?? new Article[0])
                        .Where(x => value.Length == 0 || x.ArtNr.StartsWith(value, StringComparison.OrdinalIgnoreCase) || (x.Description ?? string.Empty).IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0)
                        .ToArray();
                }
                else
                {
                    hits = await new ApplicationController().SearchArticlesAsync(value, SearchArticleFields.Smart);
                }

                // The adapter is replaced on every search, so ResultList_ItemClick indexes the
                // hits of the latest search.
                resultList.Adapter = new OrderEntrySearchArticleItemAdapter(this, Resource.Layout.SearchArticleLogistikLayout, new List<Article>(hits));
                if (hits.Length == 0)
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.ID_NO_SUCH_ARTICLE) + " " + value, ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        private async void ResultList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var hit = (resultList.Adapter as OrderEntrySearchArticleItemAdapter).Lines[e.Position];
            try
            {
                var article = await ApplicationController.GetArticle(hit.ArtNr);
                // Only groups mode passes the tapped hit along. A plain search passes null, so the
                // quantity screen gets just the fetched article.
                var intent = OrderEntryCreateOrder.QuantityIntentFor(this, orderId, article, groups ? hit : null);
                StartActivityForResult(intent, 1);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Every result, Canceled included, closes this screen. requestCode is not checked because
        /// 1 is the only request started here.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            Finish();
        }
    }
}

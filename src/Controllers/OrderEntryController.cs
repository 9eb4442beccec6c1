using Logistik.Models.OrderEntry;
using Newtonsoft.Json;
using View = Logistik.Models.OrderEntry.View;

namespace Logistik.Controllers
{
    /// <summary>
    /// Order entry: moves the order being entered and the favourite articles between the screens'
    /// view models and the SQLite tables.
    /// </summary>
    public class OrderEntryController
    {
        /// <summary>
        /// Favourite template number (as sent to the server); never 0.
        /// </summary>
        public enum OrderFavoritesTemplate
        {
            DefaultTemplate = 1
        }

        public enum ScreenOrientation
        {
        }

        /// <summary>
        /// The stored order with its head and its lines not removed, as the view model; null when
        /// there is no such order.
        /// </summary>
        public View.Order Get_Loaded_Order_FromDatabase(int orderId)
        {
            var order = SQLiteController.Get_Loaded_Order(orderId);
            if (order == null)
            {
                return null;
            }

            return new View.Order
            {
                Id = order.Id,
                OrderNr = order.OrderNr,
                OrderHead = order.orderHead == null ? null : Copy<View.OrderHead>(order.orderHead),
                OrderLines = (order.OrderLines ?? new List<Order.OrderLine>()).Select(Copy<View.Order.OrderLine>).ToList()
            };
        }

        /// <summary>
        /// Stores a new line on its order (line.OrderId) and gives the line its new Id.
        /// </summary>
        public void AddOrderLineToOrderInDatabase(View.Order.OrderLine line)
        {
            line.Id = SQLiteController.AddOrderLineToOrder(Copy<Order.OrderLine>(line));
        }

        public void UpdateOrderLineInDatabase(View.Order.OrderLine line)
        {
            SQLiteController.UpdateOrderLine(Copy<Order.OrderLine>(line));
        }

        /// <summary>
        /// Stores the article as a favourite of its template (the current template when it has
        /// none), or updates the stored one; an article without a Favorite flag counts as a
        /// favourite.
        /// </summary>
        public void AddorUpdateFavoriteToSqlite(View.Article article)
        {
            int template = article.Template != 0 ? article.Template : (int)Globals.Instance.CurrentOrderTemplate;
            var item = new Article
            {
                artNr = article.ArtNr,
                Description = article.Description,
                Unit = article.Unit,
                Favorite = article.Favorite ?? true,
                Template = template,
                Price = article.Price,
                Quantity = article.Quantity,
                SortId = article.SortId,
                GroupNr = article.GroupNr ?? string.Empty,
                GroupName = article.GroupName ?? string.Empty,
                Weigth = article.Weight ?? 0
            };

            var stored = SQLiteController.SearchIfFavorite(article.ArtNr, template);
            if (stored != null)
            {
                item.Id = stored.Id;
                SQLiteController.Updatearticle(item);
            }
            else
            {
                SQLiteController.Createarticle(item);
            }
        }

        /// <summary>
        /// The order-entry view models and tables use the same member names.
        /// </summary>
        private static T Copy<T>(object source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}

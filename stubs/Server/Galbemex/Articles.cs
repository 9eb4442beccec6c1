// Business-server stand-in: the Galbemex article methods of the Logistik and OO4Svc services
// (search, lookup, bookings, offline list, barcode / stock place changes, stock-take counts),
// computed from the article register, the stock and the open orders.
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Galbemex
{
    public static partial class GalbemexApi
    {
        // ---- Logistik ----

        /// <summary>SearchField as the app's TLogArtikelsokFalt: 0 article no. contains, 1 name
        /// contains, 2 barcode, 3 article no. exact, 4 article no. exact, 5 barcode.</summary>
        static JObject LogistikSearchArticle(ServerState s, JObject req)
        {
            var field = req.Int("SearchField");
            var value = (req.Str("SearchValue") ?? "").Trim();
            Func<JObject, bool> match;
            switch (field)
            {
                case 0: match = a => Contains(a["ArticleNo"], value); break;
                case 1: match = a => Contains(a["Name"], value) || Contains(a["Name2"], value); break;
                case 2:
                case 5: match = a => ServerState.Same(a["Barcode"], value) || SameGtin((string)a["Barcode"], value); break;
                case 3:
                case 4: match = a => ServerState.Same(a["ArticleNo"], value); break;
                default: return Fail($"Okänt sökfält {field}");
            }

            return Ok(new { Items = s.Items("articles").Where(match).Select(a => LogistikArticle(s, a)) });
        }

        /// <summary>GS1: a GTIN-8/12/13 and its 14-digit form with leading zeros (AI 01 of a GS1
        /// code) are the same GTIN.</summary>
        static bool SameGtin(string barcode, string value) =>
            !string.IsNullOrEmpty(barcode) && !string.IsNullOrEmpty(value) && barcode.Length <= 14 && value.Length <= 14
            && barcode.All(char.IsDigit) && value.All(char.IsDigit) && barcode.TrimStart('0') == value.TrimStart('0');

        static JObject LogistikArticle(ServerState s, JObject a)
        {
            var no = (string)a["ArticleNo"];
            var inStock = s.InStock(no);
            return new JObject
            {
                ["ArticleNo"] = no,
                ["ArticleName"] = a["Name"],
                ["ArticleName2"] = a["Name2"],
                ["Barcode"] = a["Barcode"],
                ["UnitCode"] = a["UnitCode"],
                ["StockPlace"] = a["StockPlace"],
                ["IsStockGoods"] = (bool?)a["IsStockGoods"] ?? true,
                ["QuantityInStock"] = inStock,
                ["QuantityAvailable"] = inStock - s.Reserved(no),
                ["QuantityOnOrder"] = s.OnOrder(no),
                ["QuantityInventoried"] = (double?)a["QuantityInventoried"] ?? 0,
                ["InvFlg"] = (bool?)a["InvFlg"] ?? false,
                ["InvDat"] = a["InvDat"],
                ["InvDatOld"] = a["InvDatOld"],
                ["Remark1"] = a["Remark1"],
                ["Remark2"] = a["Remark2"],
                ["MainSupplier"] = a["MainSupplier"],
                ["Weight"] = a["Weight"],
                ["Volume"] = a["Volume"],
                ["Stocks"] = new JArray(s.Items("stock").Where(q => ServerState.Same(q["ArticleNo"], no))
                    .Select(q => new JObject { ["StockPlace"] = q["StockPlace"], ["Quantity"] = q["Quantity"] })),
            };
        }

        /// <summary>GetOfflineArticlesRequest: Quantity (page size), StartFromArticle (the last
        /// article no. of the previous page; empty for the first page). Sorted by article no. Stock
        /// goods only: the app takes every row it gets as a stock article to count.</summary>
        static JObject LogistikOfflineArticles(ServerState s, JObject req)
        {
            var quantity = req.Int("Quantity", int.MaxValue);
            if (quantity <= 0)
                quantity = int.MaxValue;
            var start = req.Str("StartFromArticle") ?? "";
            var items = s.Items("articles")
                .Where(a => (bool?)a["IsStockGoods"] != false)
                .Where(a => string.Compare((string)a["ArticleNo"], start, StringComparison.OrdinalIgnoreCase) > 0)
                .OrderBy(a => (string)a["ArticleNo"], StringComparer.OrdinalIgnoreCase)
                .Take(quantity)
                .Select(a => new { ArticleNo = (string)a["ArticleNo"], Name1 = (string)a["Name"], Barcode = (string)a["Barcode"], UnitCode = (string)a["UnitCode"] });
            return Ok(new { Items = items });
        }

        /// <summary>ArticleNo, Barcode (empty clears it). A barcode belongs to one article only.</summary>
        static JObject SetArticleBarcode(ServerState s, JObject req)
        {
            var a = s.Article(req.Str("ArticleNo"));
            if (a == null)
                return Fail($"Artikel {req.Str("ArticleNo")} finns inte");
            var barcode = (req.Str("Barcode") ?? "").Trim();
            var other = barcode.Length == 0 ? null : s.ArticleByBarcode(barcode);
            if (other != null && other != a)
                return Fail($"Streckkoden {barcode} används redan av artikel {other["ArticleNo"]}");
            a["Barcode"] = barcode;
            return Ok(new { Success = true });
        }

        /// <summary>ArticleNo, StockPlace: the article's own stock place.</summary>
        static JObject SetArticleStockplace(ServerState s, JObject req)
        {
            var a = s.Article(req.Str("ArticleNo"));
            if (a == null)
                return Fail($"Artikel {req.Str("ArticleNo")} finns inte");
            var place = (req.Str("StockPlace") ?? "").Trim();
            if (place.Length == 0)
                return Fail("Lagerplats saknas");
            a["StockPlace"] = place;
            return Ok(new { Success = true });
        }

        /// <summary>InventoryArticleRequest: ArticleNo, Quantity (counted), UserId. Records the count
        /// and sets the quantity on hand to it: a surplus is booked on the article's stock place, a
        /// shortage is taken from that place first, then from the others.</summary>
        static JObject InventoryArticle(ServerState s, JObject req)
        {
            var a = s.Article(req.Str("ArticleNo"));
            if (a == null)
                return Fail($"Artikel {req.Str("ArticleNo")} finns inte");
            if ((bool?)a["IsStockGoods"] == false)
                return Fail($"Artikel {a["ArticleNo"]} är inte lagervara");
            var counted = req.Dbl("Quantity");
            if (counted < 0)
                return Fail("Antalet kan inte vara negativt");

            var no = (string)a["ArticleNo"];
            var diff = counted - s.InStock(no);
            var place = (string)a["StockPlace"] ?? "";
            var rows = s.Items("stock").Where(q => ServerState.Same(q["ArticleNo"], no))
                .OrderByDescending(q => ServerState.Same(q["StockPlace"], place)).ToList();
            if (diff > 0)
            {
                var row = rows.FirstOrDefault(q => ServerState.Same(q["StockPlace"], place));
                if (row == null)
                {
                    row = new JObject { ["ArticleNo"] = no, ["StockPlace"] = place, ["Quantity"] = 0.0 };
                    s.List("stock").Add(row);
                }
                row["Quantity"] = ((double?)row["Quantity"] ?? 0) + diff;
            }
            // A shortage is taken from the article's own stock place first, then from the others.
            foreach (var row in rows)
            {
                if (diff >= 0)
                    break;
                var take = Math.Min(-diff, (double?)row["Quantity"] ?? 0);
                row["Quantity"] = ((double?)row["Quantity"] ?? 0) - take;
                diff += take;
            }

            a["InvDatOld"] = a["InvDat"]?.DeepClone();
            a["InvDat"] = DateTime.Now;
            a["InvFlg"] = true;
            a["QuantityInventoried"] = counted;
            a["InventoriedBy"] = req.Int("UserId");
            return Ok(new { Success = true });
        }

        // ---- OO4Svc ----

        /// <summary>SearchArticleRequestOO: SearchField 0 article no. (begins with), 1 name
        /// (contains), 2 barcode (exact), other values any of them; SearchValue.</summary>
        static JObject OO4SearchArticle(ServerState s, JObject req)
        {
            var field = req.Int("SearchField");
            var value = (req.Str("SearchValue") ?? "").Trim();
            Func<JObject, bool> match = field switch
            {
                0 => a => ((string)a["ArticleNo"] ?? "").StartsWith(value, StringComparison.OrdinalIgnoreCase),
                1 => a => Contains(a["Name"], value) || Contains(a["Name2"], value),
                2 => a => ServerState.Same(a["Barcode"], value),
                _ => a => Contains(a["ArticleNo"], value) || Contains(a["Name"], value) || Contains(a["Name2"], value) || ServerState.Same(a["Barcode"], value),
            };
            return Ok(new { Items = s.Items("articles").Where(match).Select(a => OO4Article(s, a, true)) });
        }

        static JObject OO4Article(ServerState s, JObject a, bool includePrice)
        {
            var no = (string)a["ArticleNo"];
            var inStock = s.InStock(no);
            return new JObject
            {
                ["Nr"] = no,
                ["Name"] = a["Name"],
                ["ExtraName"] = a["Name2"],
                ["Unit"] = a["UnitCode"],
                ["NrOfDecimals"] = s.Decimals((string)a["UnitCode"]),
                ["Barcode"] = a["Barcode"],
                ["StockPlace"] = a["StockPlace"],
                ["QuantityInStock"] = inStock,
                ["Available"] = inStock - s.Reserved(no),
                ["QuantityOrdered"] = s.OnOrder(no),
                ["Price"] = includePrice ? a["Price"] : null,
                ["Currency"] = includePrice ? s.Section("company")["Currency"] : null,
                ["Remark1"] = a["Remark1"],
                ["Remark2"] = a["Remark2"],
                ["MainSupplier"] = a["MainSupplier"],
                ["GroupCode"] = a["GroupCode"],
                ["IsStockGoods"] = (bool?)a["IsStockGoods"] ?? true,
            };
        }

        /// <summary>GetArticleRequest: Nr, IncludePrice (1 = with price).</summary>
        static JObject OO4GetArticle(ServerState s, JObject req)
        {
            var a = s.Article(req.Str("Nr"));
            if (a == null)
                return Fail($"Artikel {req.Str("Nr")} finns inte");
            return Ok(OO4Article(s, a, req.Int("IncludePrice") == 1));
        }

        /// <summary>GetArticlesRequest: optional Nrs (list of article numbers); all articles without it.</summary>
        static JObject OO4GetArticles(ServerState s, JObject req)
        {
            var nrs = (req.Get("Nrs") as JArray)?.Select(t => (string)t).ToList();
            var list = s.Items("articles").Where(a => nrs == null || nrs.Any(n => ServerState.Same(a["ArticleNo"], n)));
            return Ok(new { Items = list.Select(a => OO4Article(s, a, true)) });
        }

        /// <summary>GetArticleBookingsRequest: ArticleNo. The open sales-order rows (reservations)
        /// and purchase-order rows (on order) of the article.</summary>
        static JObject OO4ArticleBookings(ServerState s, JObject req)
        {
            var a = s.Article(req.Str("ArticleNo"));
            if (a == null)
                return Fail($"Artikel {req.Str("ArticleNo")} finns inte");
            var no = (string)a["ArticleNo"];
            var items = new JArray();
            foreach (var o in s.Items("salesOrders").Where(o => !ServerState.IsClosed(o)))
                foreach (var r in ServerState.RowsOf(o).Where(r => ServerState.Same(r["ArticleNo"], no)))
                {
                    var rest = ((double?)r["QuantityOrdered"] ?? 0) - ((double?)r["QuantityDelivered"] ?? 0);
                    if (rest > 0)
                        items.Add(new JObject
                        {
                            ["Type"] = "Order", ["DocumentNo"] = o["OrderNo"], ["RowNo"] = r["RowNo"], ["Date"] = o["DeliveryDate"],
                            ["No"] = o["CustomerNo"], ["Name"] = s.Customer((string)o["CustomerNo"])?["Name"], ["Quantity"] = -rest,
                        });
                }
            foreach (var o in s.Items("purchaseOrders").Where(o => !ServerState.IsClosed(o)))
                foreach (var r in ServerState.RowsOf(o).Where(r => ServerState.Same(r["ArticleNo"], no)))
                {
                    var rest = ((double?)r["QuantityOrdered"] ?? 0) - ((double?)r["QuantityDelivered"] ?? 0);
                    if (rest > 0)
                        items.Add(new JObject
                        {
                            ["Type"] = "Inköp", ["DocumentNo"] = o["BookingNo"], ["RowNo"] = r["RowNo"], ["Date"] = o["DeliveryDate"],
                            ["No"] = o["SupplierNo"], ["Name"] = s.Supplier((string)o["SupplierNo"])?["SupplierName"], ["Quantity"] = rest,
                        });
                }
            var inStock = s.InStock(no);
            return Ok(new
            {
                ArticleNo = no,
                QuantityInStock = inStock,
                QuantityReserved = s.Reserved(no),
                QuantityOrdered = s.OnOrder(no),
                Available = inStock - s.Reserved(no),
                Items = items,
            });
        }

        static bool Contains(JToken token, string value) =>
            value.Length == 0 || (((string)token) ?? "").Contains(value, StringComparison.OrdinalIgnoreCase);
    }
}

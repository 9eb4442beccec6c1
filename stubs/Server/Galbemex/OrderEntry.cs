// Business-server stand-in: the Galbemex "OO4Svc" order-entry methods (customers and contacts,
// order create / update / get / search, favourites, article groups, packages of an order). Orders
// entered here are the same sales orders the Logistik service offers for picking.
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Galbemex
{
    public static partial class GalbemexApi
    {
        /// <summary>OO4 customer member → seed customer member.</summary>
        static readonly (string Oo4, string Seed)[] CustomerFields =
        {
            ("Nr", "CustomerNo"), ("Name", "Name"), ("Address", "Address1"), ("Address2", "Address2"), ("ZipCode", "ZipCode"),
            ("City", "City"), ("Country", "Country"), ("CountryCode", "CountryCode"), ("Telephone", "Telephone"),
            ("Telephone2", "Telephone2"), ("MobileTelephone", "MobileTelephone"), ("Fax", "Fax"), ("EmailAddress", "Email"),
            ("OrganisationNo", "OrganisationNo"), ("DeliveryName", "DeliveryName"), ("DeliveryAddress", "DeliveryAddress1"),
            ("DeliveryAddress2", "DeliveryAddress2"), ("DeliveryZipCode", "DeliveryZipCode"), ("DeliveryCity", "DeliveryCity"),
            ("DeliveryCountry", "DeliveryCountry"), ("DeliveryCountryCode", "DeliveryCountryCode"),
            ("WayOfDelivery", "WayOfDeliveryCode"), ("Dispatcher", "Dispatcher"),
        };

        static void AddOrderEntry()
        {
            Handlers["OO4Svc/GetCustomer"] = (s, req) =>
            {
                var c = s.Customer(req.Str("Nr"));
                return c == null ? Fail($"Kund {req.Str("Nr")} finns inte") : Ok(Oo4Customer(c));
            };
            Handlers["OO4Svc/SearchCustomer"] = SearchCustomer;
            Handlers["OO4Svc/CreateCustomer"] = CreateCustomer;
            Handlers["OO4Svc/UpdateCustomer"] = UpdateCustomer;
            Handlers["OO4Svc/GetContacts"] = (s, req) =>
            {
                var c = s.Customer(req.Str("CustomerNr"));
                if (c == null)
                    return Fail($"Kund {req.Str("CustomerNr")} finns inte");
                return Ok(new { CustomerNr = (string)c["CustomerNo"], Items = c["Contacts"]?.DeepClone() ?? new JArray() });
            };
            Handlers["OO4Svc/CreateOrder"] = (s, req) => SaveOrder(s, req, false);
            Handlers["OO4Svc/UpdateOrder"] = (s, req) => SaveOrder(s, req, true);
            Handlers["OO4Svc/GetOrder"] = GetOrder;
            Handlers["OO4Svc/SearchOrder"] = SearchOrder;
            Handlers["OO4Svc/SaveFavorites"] = SaveFavorites;
            Handlers["OO4Svc/GetFavorites"] = GetFavorites;
            Handlers["OO4Svc/GetArticlesAndGroups"] = ArticlesAndGroups;
            Handlers["OO4Svc/GetPackagesForOrder"] = PackagesForOrder;
        }

        static JObject Oo4Customer(JObject c)
        {
            var o = new JObject();
            foreach (var (oo4, seed) in CustomerFields)
                o[oo4] = c[seed]?.DeepClone();
            return o;
        }

        /// <summary>SearchCustomerRequest: SearchField (0 customer no. begins with, 1 name contains,
        /// other: number, name, city or telephone contains), SearchValue, Limit (not used: the app
        /// always sends 1).</summary>
        static JObject SearchCustomer(ServerState s, JObject req)
        {
            var field = req.Int("SearchField");
            var value = (req.Str("SearchValue") ?? "").Trim();
            Func<JObject, bool> match = field switch
            {
                0 => c => ((string)c["CustomerNo"] ?? "").StartsWith(value, StringComparison.OrdinalIgnoreCase),
                1 => c => Contains(c["Name"], value),
                _ => c => Contains(c["CustomerNo"], value) || Contains(c["Name"], value) || Contains(c["City"], value) || Contains(c["Telephone"], value),
            };
            return Ok(new { Items = s.Items("customers").Where(match).Select(Oo4Customer) });
        }

        static string ApplyCustomer(JObject c, JObject req)
        {
            foreach (var (oo4, seed) in CustomerFields)
                if (oo4 != "Nr" && req.Get(oo4) != null)
                    c[seed] = req.Get(oo4).DeepClone();
            return string.IsNullOrWhiteSpace((string)c["Name"]) ? "Kundens namn saknas" : null;
        }

        /// <summary>CreateCustomerRequest: the customer members as UpdateCustomer names them, plus
        /// Name; Nr (empty: the next free customer no.). Answer: Nr.</summary>
        static JObject CreateCustomer(ServerState s, JObject req)
        {
            var nr = (req.Str("Nr") ?? "").Trim();
            if (nr.Length > 0 && s.Customer(nr) != null)
                return Fail($"Kund {nr} finns redan");
            if (nr.Length == 0)
                nr = (s.Items("customers").Select(c => long.TryParse((string)c["CustomerNo"], out var n) ? n : 0).DefaultIfEmpty(1000).Max() + 1).ToString();
            var customer = new JObject { ["CustomerNo"] = nr };
            var error = ApplyCustomer(customer, req);
            if (error != null)
                return Fail(error);
            s.List("customers").Add(customer);
            return Ok(new { Nr = nr, CustomerNr = nr });
        }

        /// <summary>UpdateCustomerRequest: Nr and the members to change (EmailAddress, Telephone,
        /// Telephone2, MobileTelephone, Fax, Address, Address2, ZipCode, City, CountryCode, Country,
        /// Delivery*, OrganisationNo).</summary>
        static JObject UpdateCustomer(ServerState s, JObject req)
        {
            var c = s.Customer(req.Str("Nr"));
            if (c == null)
                return Fail($"Kund {req.Str("Nr")} finns inte");
            var copy = (JObject)c.DeepClone();
            var error = ApplyCustomer(copy, req);
            if (error != null)
                return Fail(error);
            c.Replace(copy);
            return Ok(new { Nr = (string)copy["CustomerNo"] });
        }

        /// <summary>CreateOrderRequest (CreateOrder / UpdateOrder): CustomerNr, OrderNr (update),
        /// DeliveryDate, YourOrderNr, YourReferens, OurReferens, Seller, DeliveryWay, Project,
        /// ProfitCentre, Delivered, Cancelled, Not_Done, addresses, Rows (ArticleNr, QtyOrdered,
        /// QtyDelivered, Price {Price, DiscountPercent, DiscountCurrency}, Text, ExtraTexts). A saved
        /// order that is not marked Not_Done is open for picking. Answer: OrderNr.</summary>
        static JObject SaveOrder(ServerState s, JObject req, bool update)
        {
            var c = s.Customer(req.Str("CustomerNr"));
            if (c == null)
                return Fail($"Kund {req.Str("CustomerNr")} finns inte");
            JObject order = null;
            if (update)
            {
                var nr = (long?)req.Get("OrderNr") ?? (long?)req.Get("OrderNo");
                order = s.Items("salesOrders").FirstOrDefault(o => (long?)o["OrderNo"] == nr);
                if (order == null)
                    return Fail($"Order {nr} finns inte");
                if (!HasStatus(order, "Open") && !HasStatus(order, "NotDone"))
                    return Fail($"Order {nr} är redan plockad och kan inte ändras");
            }

            var rows = new JArray();
            var rowNo = 0;
            foreach (var r in (req.Get("Rows") as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var artNr = r.Str("ArticleNr");
                if (string.IsNullOrWhiteSpace(artNr))
                {
                    var text = r.Str("Text") ?? r.Str("ExtraTexts");
                    if (!string.IsNullOrWhiteSpace(text))
                        rows.Add(new JObject { ["RowNo"] = ++rowNo, ["IsTextRow"] = true, ["Text"] = text });
                    continue;
                }
                var a = s.Article(artNr);
                if (a == null)
                    return Fail($"Artikel {artNr} finns inte");
                var price = r.Get("Price") as JObject;
                rows.Add(new JObject
                {
                    ["RowNo"] = ++rowNo,
                    ["ArticleNo"] = a["ArticleNo"],
                    ["QuantityOrdered"] = r.Dbl("QtyOrdered"),
                    // No delivered quantity (null) leaves the updated row's as it was.
                    ["QuantityDelivered"] = r.Get("QtyDelivered") is JToken d && d.Type != JTokenType.Null ? (double)d
                        : Num(ServerState.RowsOf(order ?? new JObject()).FirstOrDefault(o => (int?)o["RowNo"] == rowNo && (string)o["ArticleNo"] == (string)a["ArticleNo"])?["QuantityDelivered"]),
                    // A currency discount is taken off the unit price.
                    ["PriceEach"] = (price?.Get("Price") is JToken p && p.Type != JTokenType.Null ? (double)p : Num(a["Price"])) - (price == null ? 0 : price.Dbl("DiscountCurrency")),
                    ["Discount"] = price == null ? 0 : price.Dbl("DiscountPercent"),
                    ["Text"] = r.Str("Text"),
                });
                if (!string.IsNullOrWhiteSpace(r.Str("ExtraTexts")))
                    rows.Add(new JObject { ["RowNo"] = ++rowNo, ["IsTextRow"] = true, ["Text"] = r.Str("ExtraTexts") });
            }
            if (!rows.OfType<JObject>().Any(q => (bool?)q["IsTextRow"] != true))
                return Fail("Ordern har inga artikelrader");

            if (order == null)
            {
                order = new JObject
                {
                    ["OrderNo"] = s.Items("salesOrders").Select(o => (long)o["OrderNo"]).DefaultIfEmpty(50000).Max() + 1,
                    ["OrderDate"] = DateTime.Today,
                    ["PickedBy"] = "", ["LockedBy"] = "", ["DeliveredBy"] = "", ["ContractNo"] = "", ["Info1"] = "",
                };
                s.List("salesOrders").Add(order);
            }
            order["CustomerNo"] = c["CustomerNo"];
            order["DeliveryDate"] = req.Date("DeliveryDate") ?? DateTime.Today;
            order["YourReference"] = req.Str("YourReferens");
            order["YourOrderNo"] = req.Str("YourOrderNr");
            order["OurReference"] = req.Str("OurReferens");
            order["Seller"] = req.Str("Seller");
            order["WayOfDeliveryCode"] = req.Str("DeliveryWay") ?? c["WayOfDeliveryCode"];
            order["Dispatcher"] = order["Dispatcher"] ?? c["Dispatcher"];
            order["Project"] = req.Str("Project");
            order["ProfitCentre"] = req.Str("ProfitCentre");
            order["CommentField"] = order["CommentField"] ?? "";
            foreach (var f in new[] { "DeliveryName", "DeliveryAddress", "DeliveryAddress2", "DeliveryZipCode", "DeliveryCity", "DeliveryCountry", "DeliveryCountryCode" })
                order[f] = req.Str(f);
            order["Status"] = req.Bool("Cancelled") ? "Cancelled" : req.Bool("Delivered") ? "Delivered" : req.Bool("Not_Done") ? "NotDone" : "Open";
            order["Rows"] = rows;
            return Ok(new { OrderNr = (long)order["OrderNo"], OrderNo = (long)order["OrderNo"] });
        }

        /// <summary>GetOrderRequest: OrderNr. Answer: OrderHead (CreateOrderRequest member names) and OrderRows.</summary>
        static JObject GetOrder(ServerState s, JObject req)
        {
            var nr = (long?)req.Get("OrderNr");
            var o = s.Items("salesOrders").FirstOrDefault(q => (long?)q["OrderNo"] == nr);
            if (o == null)
                return Fail($"Order {nr} finns inte");
            return Ok(new JObject
            {
                ["OrderHead"] = OrderHead(s, o),
                ["OrderRows"] = new JArray(ServerState.RowsOf(o).Select(r =>
                {
                    var a = s.Article((string)r["ArticleNo"]);
                    return new JObject
                    {
                        ["RowNr"] = r["RowNo"],
                        ["ArticleNr"] = r["ArticleNo"],
                        ["Text"] = (bool?)r["IsTextRow"] == true ? r["Text"] : a?["Name"],
                        ["IsTextRow"] = (bool?)r["IsTextRow"] == true,
                        ["Unit"] = a?["UnitCode"],
                        ["QtyOrdered"] = Num(r["QuantityOrdered"]),
                        ["QtyDelivered"] = Num(r["QuantityDelivered"]),
                        ["Price"] = Num(r["PriceEach"]),
                        ["DiscountPercent"] = Num(r["Discount"]),
                    };
                })),
            });
        }

        static JObject OrderHead(ServerState s, JObject o)
        {
            var c = s.Customer((string)o["CustomerNo"]);
            return new JObject
            {
                ["OrderNr"] = o["OrderNo"],
                ["CustomerNr"] = o["CustomerNo"],
                ["Name"] = c?["Name"],
                ["Address"] = c?["Address1"], ["Address2"] = c?["Address2"], ["ZipCode"] = c?["ZipCode"], ["City"] = c?["City"],
                ["Country"] = c?["Country"], ["CountryCode"] = c?["CountryCode"],
                ["DeliveryName"] = o["DeliveryName"] ?? c?["DeliveryName"], ["DeliveryAddress"] = o["DeliveryAddress"] ?? c?["DeliveryAddress1"],
                ["DeliveryAddress2"] = o["DeliveryAddress2"], ["DeliveryZipCode"] = o["DeliveryZipCode"], ["DeliveryCity"] = o["DeliveryCity"],
                ["DeliveryCountry"] = o["DeliveryCountry"], ["DeliveryCountryCode"] = o["DeliveryCountryCode"],
                ["OrderDate"] = o["OrderDate"],
                ["DeliveryDate"] = o["DeliveryDate"],
                ["YourReferens"] = o["YourReference"], ["YourOrderNr"] = o["YourOrderNo"], ["OurReferens"] = o["OurReference"],
                ["Seller"] = o["Seller"], ["DeliveryWay"] = o["WayOfDeliveryCode"], ["Project"] = o["Project"], ["ProfitCentre"] = o["ProfitCentre"],
                ["Delivered"] = HasStatus(o, "Delivered"), ["Cancelled"] = HasStatus(o, "Cancelled"), ["Not_Done"] = HasStatus(o, "NotDone"),
                ["Total"] = OrderTotal(o),
            };
        }

        /// <summary>SearchOrderRequest: SearchField (0 order no., 1 customer no., 2 customer name,
        /// other: any), SearchValue, SearchData {levererad, makulerad, ej_klar} (which orders to
        /// include; without it all). Items: the order heads.</summary>
        static JObject SearchOrder(ServerState s, JObject req)
        {
            var field = req.Int("SearchField");
            var value = (req.Str("SearchValue") ?? "").Trim();
            var data = req.Get("SearchData") as JObject;
            Func<JObject, bool> match = field switch
            {
                0 => o => value.Length == 0 || ServerState.Same(o["OrderNo"], value),
                1 => o => value.Length == 0 || ServerState.Same(o["CustomerNo"], value),
                2 => o => Contains(s.Customer((string)o["CustomerNo"])?["Name"], value),
                _ => o => Contains(o["OrderNo"], value) || Contains(o["CustomerNo"], value) || Contains(s.Customer((string)o["CustomerNo"])?["Name"], value),
            };
            Func<JObject, bool> wanted = o => data == null
                || (HasStatus(o, "Delivered") ? data.Bool("levererad")
                    : HasStatus(o, "Cancelled") ? data.Bool("makulerad")
                    : HasStatus(o, "NotDone") ? data.Bool("ej_klar")
                    : !data.Bool("levererad"));
            return Ok(new { Items = s.Items("salesOrders").Where(match).Where(wanted).Select(o => OrderHead(s, o)) });
        }

        /// <summary>SaveFavoritesRequest: favoritesTemplate, FavoritesItems (ArtNr, ArtName, SortId).</summary>
        static JObject SaveFavorites(ServerState s, JObject req)
        {
            var template = req.Int("favoritesTemplate");
            var items = (req.Get("FavoritesItems") as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            foreach (var i in items)
                if (s.Article(i.Str("ArtNr")) == null)
                    return Fail($"Artikel {i.Str("ArtNr")} finns inte");
            s.Section("favorites")[template.ToString()] = new JArray(items.Select(i => new JObject
            {
                ["ArtNr"] = i.Str("ArtNr"), ["ArtName"] = i.Str("ArtName"), ["SortId"] = i.Int("SortId"),
            }));
            return Ok(new { FileSavedSuccesfully = true });
        }

        /// <summary>GetFavoritesRequest: favoritesTemplate.</summary>
        static JObject GetFavorites(ServerState s, JObject req)
        {
            var template = req.Int("favoritesTemplate");
            var items = s.Section("favorites")[template.ToString()] as JArray ?? new JArray();
            return Ok(new JObject
            {
                ["templateNr"] = template,
                ["FavoriteItems"] = new JArray(items.OfType<JObject>().OrderBy(i => (int?)i["SortId"]).Select(i => i.DeepClone())),
            });
        }

        /// <summary>GetArticlesAndArticleGroupsRequest: ArticleModes (1: stock goods only, else all).</summary>
        static JObject ArticlesAndGroups(ServerState s, JObject req)
        {
            var stockOnly = req.Int("ArticleModes") == 1;
            return Ok(new
            {
                ArticleGroups = s.Items("articleGroups").Select(g => new
                {
                    Code = (string)g["Code"],
                    Description = (string)g["Description"],
                    Articles = s.Items("articles")
                        .Where(a => ServerState.Same(a["GroupCode"], (string)g["Code"]) && (!stockOnly || ((bool?)a["IsStockGoods"] ?? true)))
                        .Select(a => new { ArticleNo = (string)a["ArticleNo"], Description = (string)a["Name"] }),
                }).Where(g => g.Articles.Any()),
            });
        }

        /// <summary>GetPackageForOrderRequest: Ordernr. The packages reported with the pick list.</summary>
        static JObject PackagesForOrder(ServerState s, JObject req)
        {
            var nr = req.Str("Ordernr");
            var o = s.Items("salesOrders").FirstOrDefault(q => ServerState.Same(q["OrderNo"], nr ?? ""));
            if (o == null)
                return Fail($"Order {nr} finns inte");
            var packages = (o["Packages"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
            var kolliNr = 0;
            var result = new JArray();
            foreach (var k in packages)
            {
                var p = new JObject
                {
                    ["KolliNr"] = int.TryParse(k.Str("Number"), out var n) ? n : ++kolliNr,
                    ["OrderNo"] = o["OrderNo"].ToString(),
                    ["NrOfPackages"] = k.Dbl("Quantity"),
                    ["PackageType"] = k.Str("PackageCode"),
                    ["BruttoWeight"] = ParseNum(k.Str("GrossWeight")),
                    ["NettoWeight"] = ParseNum(k.Str("NetWeight")),
                    ["BruttoVolume"] = ParseNum(k.Str("GrossVolume")),
                    ["NettoVolume"] = ParseNum(k.Str("NetVolume")),
                    ["flakmeter"] = k.Str("SquareMeter"),
                    ["Length"] = k.Str("Length"),
                    ["Height"] = k.Str("Height"),
                    ["Width"] = k.Str("Width"),
                    ["PackageIdentity_SSCC"] = k.Str("Identity"),
                    ["BatchNumber"] = k.Str("BatchNo"),
                    ["PackageRows"] = new JArray(((k.Get("Lines") as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>()).Select(l => new JObject
                    {
                        ["OrderNr"] = o["OrderNo"],
                        ["Order_Row_Nr"] = l.Int("RowNo"),
                        ["ArticleNr"] = l.Str("ArticleNo"),
                        ["ArticleName"] = l.Str("Name") ?? (string)s.Article(l.Str("ArticleNo"))?["Name"],
                        ["Quantity"] = l.Dbl("Quantity"),
                    })),
                };
                // Best-before is a date member: sent only when the package carries a valid date.
                if (DateTime.TryParse(k.Str("BestBefore"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var bestBefore))
                    p["BestBefore"] = bestBefore;
                result.Add(p);
            }
            return Ok(new JObject { ["Packages"] = result });
        }

        static double ParseNum(string text) =>
            double.TryParse((text ?? "").Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
    }
}

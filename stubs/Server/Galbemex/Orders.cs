// Business-server stand-in: the Galbemex "Logistik" sales-order methods for order picking and
// delivery (order lists, pick lists, row and pick reports, delivery report, signature, dispatcher
// and way-of-delivery changes). An order goes Open → Picked (ReportPicklist) → Delivered
// (ReportBackDelivery); picking takes the goods from stock, and a delivery that differs from the
// pick (a changed line, an article added or returned at the customer) moves the difference.
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Galbemex
{
    public static partial class GalbemexApi
    {
        static void AddOrders()
        {
            Handlers["Logistik/GetOrdersForPick"] = (s, req) => OrderList(s, req, "Open");
            Handlers["Logistik/GetOrdersForDelivery"] = (s, req) => OrderList(s, req, "Picked");
            Handlers["Logistik/GetSinglePicklist"] = GetSinglePicklist;
            Handlers["Logistik/CancelPicklistOrder"] = CancelPicklistOrder;
            Handlers["Logistik/ReportPicklistRow"] = ReportPicklistRow;
            Handlers["Logistik/ReportPicklist"] = ReportPicklist;
            Handlers["Logistik/ReportPicklist2"] = ReportPicklist;
            Handlers["Logistik/GetDeliveryOrder"] = GetDeliveryOrder;
            Handlers["Logistik/ReportBackDelivery"] = ReportBackDelivery;
            Handlers["Logistik/StoreSignature"] = StoreSignature;
            Handlers["Logistik/GetSignature"] = GetSignature;
            Handlers["Logistik/SetDispatcherForOrder"] = (s, req) => SetOrderCode(s, req, "DispatcherCode", "dispatchers", "Dispatcher", "Speditören");
            Handlers["Logistik/SetOrderWayOfDelivery"] = (s, req) => SetOrderCode(s, req, "WayOfDeliveryCode", "waysOfDelivery", "WayOfDeliveryCode", "Leveranssättet");
        }

        static JObject SalesOrder(ServerState s, JObject req) =>
            s.Items("salesOrders").FirstOrDefault(o => (long?)o["OrderNo"] == (long?)req.Get("OrderNo") || (long?)o["OrderNo"] == (long?)req.Get("DocumentNo"));

        static bool HasStatus(JObject order, string status) => string.Equals((string)order["Status"] ?? "Open", status, StringComparison.OrdinalIgnoreCase);

        static double Num(JToken t) => t == null || t.Type == JTokenType.Null ? 0 : (double)t;

        /// <summary>SearchField as TSearchOrderForPick: 0 all, 1 dispatcher, 2 order no., 3 customer
        /// no., 4 customer name (contains), 5 order no. (begins with), 6 article no. on a row.</summary>
        static JObject OrderList(ServerState s, JObject req, string status)
        {
            var field = req.Int("SearchField");
            var value = (req.Str("SearchValue") ?? "").Trim();
            Func<JObject, bool> match;
            switch (field)
            {
                case 0: match = o => true; break;
                case 1: match = o => ServerState.Same(o["Dispatcher"], value); break;
                case 2: match = o => ServerState.Same(o["OrderNo"], value); break;
                case 3: match = o => ServerState.Same(o["CustomerNo"], value); break;
                case 4: match = o => Contains(s.Customer((string)o["CustomerNo"])?["Name"], value); break;
                case 5: match = o => ((string)o["OrderNo"]).StartsWith(value, StringComparison.OrdinalIgnoreCase); break;
                case 6: match = o => ServerState.RowsOf(o).Any(r => ServerState.Same(r["ArticleNo"], value)); break;
                default: return Fail($"Okänt sökfält {field}");
            }

            var items = s.Items("salesOrders").Where(o => HasStatus(o, status)).Where(match)
                .OrderBy(o => (DateTime?)o["DeliveryDate"]).ThenBy(o => (long)o["OrderNo"])
                .Select(o => new
                {
                    OrderNo = (long)o["OrderNo"],
                    CustomerNo = (string)o["CustomerNo"],
                    CustomerName = (string)s.Customer((string)o["CustomerNo"])?["Name"],
                    Dispatcher = (string)o["Dispatcher"],
                    WayOfDeliveryCode = (string)o["WayOfDeliveryCode"],
                    DeliveryDate = (DateTime?)o["DeliveryDate"],
                    ContractNo = (string)o["ContractNo"],
                    CommentField = (string)o["CommentField"],
                    Info1 = (string)o["Info1"],
                    PickedBy = (string)o["PickedBy"],
                    LockedBy = (string)o["LockedBy"],
                    DeliveredBy = (string)o["DeliveredBy"],
                });
            return Ok(new { Items = items });
        }

        static JArray Header(ServerState s, JObject o)
        {
            var c = s.Customer((string)o["CustomerNo"]);
            var lines = new List<string> { $"Order {o["OrderNo"]}  Kund {o["CustomerNo"]} {c?["Name"]}" };
            if (!string.IsNullOrEmpty((string)o["YourReference"])) lines.Add($"Er referens: {o["YourReference"]}");
            if (!string.IsNullOrEmpty((string)o["YourOrderNo"])) lines.Add($"Ert ordernr: {o["YourOrderNo"]}");
            lines.Add($"Leveranssätt: {s.FindBy("waysOfDelivery", "Code", (string)o["WayOfDeliveryCode"])?["Name"] ?? o["WayOfDeliveryCode"]}");
            return new JArray(lines);
        }

        static JArray Footer(JObject o) =>
            new JArray(new[] { (string)o["CommentField"] }.Where(q => !string.IsNullOrWhiteSpace(q)));

        static JObject Address(JObject c, string prefix = "") => c == null ? null : new JObject
        {
            ["Name"] = c[prefix + "Name"] ?? c["Name"],
            ["Address1"] = c[prefix + "Address1"] ?? c["Address1"],
            ["Address2"] = c[prefix + "Address2"] ?? c["Address2"],
            ["ZipCode"] = c[prefix + "ZipCode"] ?? c["ZipCode"],
            ["City"] = c[prefix + "City"] ?? c["City"],
            ["Country"] = c[prefix + "Country"] ?? c["Country"],
            ["CountryCode"] = c[prefix + "CountryCode"] ?? c["CountryCode"],
            ["GS1Loc"] = c["GS1Loc"],
        };

        /// <summary>Text rows that follow an article row belong to it, joined by "###".</summary>
        static string ConnectedText(JObject order, JObject row)
        {
            var rows = ServerState.RowsOf(order).ToList();
            var texts = rows.SkipWhile(r => r != row).Skip(1).TakeWhile(r => (bool?)r["IsTextRow"] == true).Select(r => (string)r["Text"]);
            return string.Join("###", texts);
        }

        /// <summary>GetSinglePicklistRequest: OrderNo, UserId, Username. Opening the pick list locks
        /// the order for the user (LockedBy).</summary>
        static JObject GetSinglePicklist(ServerState s, JObject req)
        {
            var o = SalesOrder(s, req);
            if (o == null)
                return Fail($"Order {req.Str("OrderNo")} finns inte");
            if (!HasStatus(o, "Open"))
                return Fail($"Order {o["OrderNo"]} är redan plockad");
            o["LockedBy"] = req.Str("Username") ?? "";

            var c = s.Customer((string)o["CustomerNo"]);
            var rows = ServerState.RowsOf(o).ToList();
            var items = new JArray();
            foreach (var r in rows)
            {
                var textRow = (bool?)r["IsTextRow"] == true;
                var a = textRow ? null : s.Article((string)r["ArticleNo"]);
                var ordered = Num(r["QuantityOrdered"]);
                var delivered = Num(r["QuantityDelivered"]);
                var connectedTo = textRow ? rows.TakeWhile(q => q != r).LastOrDefault(q => (bool?)q["IsTextRow"] != true) : null;
                items.Add(new JObject
                {
                    ["RowNo"] = r["RowNo"],
                    ["RowType"] = (int?)r["RowType"] ?? 0,
                    ["IsTextRow"] = textRow,
                    ["Text"] = textRow ? r["Text"] : a?["Name"],
                    ["ConnectedRowNo"] = (int?)connectedTo?["RowNo"] ?? 0,
                    ["ConnectedTextLines"] = textRow ? "" : ConnectedText(o, r),
                    ["ArticleNo"] = r["ArticleNo"],
                    ["ArticleName"] = a?["Name"],
                    ["ArticleName2"] = a?["Name2"],
                    ["Barcode"] = a?["Barcode"],
                    ["StockPlace"] = a?["StockPlace"],
                    ["UnitCode"] = a?["UnitCode"],
                    ["ArticleWeight"] = a?["Weight"],
                    ["ArticleVolume"] = a?["Volume"],
                    ["QuantityOrdered"] = ordered,
                    ["QuantityDelivered"] = delivered,
                    ["Quantity"] = Math.Max(0, ordered - delivered),
                    ["PriceEach"] = r["PriceEach"],
                    ["Discount"] = r["Discount"],
                    ["OwnPrice"] = false,
                    ["DeliveryDate"] = o["DeliveryDate"],
                    ["Remark1"] = a?["Remark1"],
                    ["Remark2"] = a?["Remark2"],
                });
            }

            return Ok(new JObject
            {
                ["OrderNo"] = o["OrderNo"],
                ["CustomerNo"] = o["CustomerNo"],
                ["CustomerName"] = c?["Name"],
                ["Email"] = c?["Email"],
                ["FaxNo"] = c?["Fax"],
                ["Rating"] = (int?)c?["Rating"] ?? 0,
                ["YourReference"] = o["YourReference"],
                ["YourOrderNo"] = o["YourOrderNo"],
                ["WayOfDeliveryCode"] = o["WayOfDeliveryCode"],
                ["Dispatcher"] = o["Dispatcher"],
                ["DeliveryDate"] = o["DeliveryDate"],
                ["Total"] = OrderTotal(o),
                ["InvoiceAddress"] = Address(c),
                ["DeliveryAddress"] = Address(c, "Delivery"),
                ["Header"] = Header(s, o),
                ["Footer"] = Footer(o),
                ["Items"] = items,
            });
        }

        static double OrderTotal(JObject o) =>
            Math.Round(ServerState.RowsOf(o).Sum(r => Num(r["QuantityOrdered"]) * Num(r["PriceEach"]) * (1 - Num(r["Discount"]) / 100)), 2);

        /// <summary>CancelPicklistOrderRequest: OrderNo, UserId, Username. Sends the pick list back
        /// unpicked: the lock and the rows reported so far are dropped.</summary>
        static JObject CancelPicklistOrder(ServerState s, JObject req)
        {
            var o = SalesOrder(s, req);
            if (o == null)
                return Fail($"Order {req.Str("OrderNo")} finns inte");
            if (!HasStatus(o, "Open"))
                return Fail($"Order {o["OrderNo"]} är redan plockad");
            o["LockedBy"] = "";
            foreach (var r in ServerState.RowsOf(o))
                r.Remove("Picks");
            return Ok();
        }

        /// <summary>An article the picker added to the order: a new row after the last, at the
        /// article's price.</summary>
        static JObject AddRow(JObject o, JToken article, double quantity)
        {
            var row = new JObject
            {
                ["RowNo"] = ServerState.RowsOf(o).Select(r => (int?)r["RowNo"] ?? 0).DefaultIfEmpty(0).Max() + 1,
                ["ArticleNo"] = article["ArticleNo"],
                ["QuantityOrdered"] = quantity,
                ["QuantityDelivered"] = 0,
                ["PriceEach"] = article["Price"],
                ["Discount"] = 0,
            };
            ((JArray)o["Rows"]).Add(row);
            return row;
        }

        /// <summary>ReportPicklistRowRequest: OrderNo, RowNo, ArticleNo, Quantity, Mode (1 = first
        /// report of the row, replaces earlier ones; 0 = one more batch/serial part), BatchNo,
        /// SerialNo, BestBefore, UserId, Username. RowNo 0 adds the article as a new row.</summary>
        static JObject ReportPicklistRow(ServerState s, JObject req)
        {
            var o = SalesOrder(s, req);
            if (o == null)
                return Fail($"Order {req.Str("OrderNo")} finns inte");
            if (!HasStatus(o, "Open"))
                return Fail($"Order {o["OrderNo"]} är redan plockad");
            var row = ServerState.RowsOf(o).FirstOrDefault(r => (int?)r["RowNo"] == req.Int("RowNo"));
            // Row 0: an article the picker added to the order; it becomes a new row of the order.
            var added = req.Int("RowNo") == 0 ? s.Article(req.Str("ArticleNo")) : null;
            if (added != null)
                row = AddRow(o, added, req.Dbl("Quantity"));
            if (row == null || (bool?)row["IsTextRow"] == true)
                return Fail($"Rad {req.Int("RowNo")} finns inte på order {o["OrderNo"]}");
            if (!ServerState.Same(row["ArticleNo"], req.Str("ArticleNo") ?? ""))
                return Fail($"Rad {row["RowNo"]} på order {o["OrderNo"]} gäller artikel {row["ArticleNo"]}, inte {req.Str("ArticleNo")}");
            var qty = req.Dbl("Quantity");
            if (qty < 0)
                return Fail("Antalet kan inte vara negativt");

            if (req.Int("Mode") == 1 || !(row["Picks"] is JArray))
                row["Picks"] = new JArray();
            ((JArray)row["Picks"]).Add(new JObject
            {
                ["Quantity"] = qty,
                ["BatchNo"] = req.Str("BatchNo"),
                ["SerialNo"] = req.Str("SerialNo"),
                ["BestBefore"] = req.Date("BestBefore"),
                ["Username"] = req.Str("Username"),
            });
            return Ok();
        }

        /// <summary>ReportPicklistRequest (ReportPicklist and ReportPicklist2): DocumentNo (order
        /// no.), KolliData (packages with Lines: RowNo, ArticleNo, Quantity, ...), Printername,
        /// SendDate, IsMaster, UserId, Username. The picked quantity of a row is what ReportPicklistRow
        /// reported, or else the sum of the package lines for the row (package lines with row 0 make
        /// new rows). It leaves stock, is added to the row's delivered quantity, and the order goes
        /// on to delivery.</summary>
        static JObject ReportPicklist(ServerState s, JObject req)
        {
            var o = SalesOrder(s, req);
            if (o == null)
                return Fail($"Order {req.Str("DocumentNo")} finns inte");
            if (!HasStatus(o, "Open"))
                return Fail($"Order {o["OrderNo"]} är redan plockad");

            var kolli = req.Get("KolliData") as JArray ?? new JArray();
            var lines = kolli.OfType<JObject>().SelectMany(k => (k.Get("Lines") as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>()).ToList();
            var rowsReported = ServerState.RowsOf(o).Any(r => r["Picks"] is JArray);
            // Lines with row 0 (when no rows were reported one by one): articles the picker added;
            // each article becomes a new row of the order.
            foreach (var added in lines.Where(l => !rowsReported && l.Int("RowNo") == 0 && s.Article(l.Str("ArticleNo")) != null).GroupBy(l => (string)s.Article(l.Str("ArticleNo"))["ArticleNo"]))
            {
                var row = AddRow(o, s.Article(added.Key), added.Sum(l => l.Dbl("Quantity")));
                foreach (var l in added)
                    l["RowNo"] = row["RowNo"];
            }

            foreach (var r in ServerState.RowsOf(o).Where(r => (bool?)r["IsTextRow"] != true))
            {
                var picked = rowsReported
                    ? (r["Picks"] as JArray)?.Sum(p => Num(p["Quantity"])) ?? 0
                    : lines.Where(l => l.Int("RowNo") == (int)r["RowNo"]).Sum(l => l.Dbl("Quantity"));
                r["PickedQuantity"] = picked;
                r.Remove("Picks");
                if (picked == 0)
                    continue;
                TakeFromStock(s, (string)r["ArticleNo"], picked);
                r["QuantityDelivered"] = Num(r["QuantityDelivered"]) + picked;
            }

            o["Packages"] = kolli.DeepClone();
            o["Status"] = "Picked";
            o["PickedBy"] = req.Str("Username") ?? "";
            o["LockedBy"] = "";
            o["SendDate"] = req.Date("SendDate");
            o["ShipmentPrinter"] = req.Str("Printername");
            return Ok();
        }

        /// <summary>Takes a quantity from the article's own stock place first, then from the others;
        /// what no place holds is taken from the own place (stock goes negative, as the business
        /// system allows). Articles that are not stock goods are not counted.</summary>
        static void TakeFromStock(ServerState s, string articleNo, double qty)
        {
            var a = s.Article(articleNo);
            if (a == null || (bool?)a["IsStockGoods"] == false)
                return;
            var place = (string)a["StockPlace"] ?? "";
            var rows = s.Items("stock").Where(q => ServerState.Same(q["ArticleNo"], articleNo))
                .OrderByDescending(q => ServerState.Same(q["StockPlace"], place)).ToList();
            foreach (var row in rows)
            {
                var take = Math.Min(qty, Math.Max(0, Num(row["Quantity"])));
                row["Quantity"] = Num(row["Quantity"]) - take;
                qty -= take;
            }
            if (qty > 0)
            {
                var own = rows.FirstOrDefault(q => ServerState.Same(q["StockPlace"], place));
                if (own == null)
                {
                    own = new JObject { ["ArticleNo"] = articleNo, ["StockPlace"] = place, ["Quantity"] = 0.0 };
                    s.List("stock").Add(own);
                }
                own["Quantity"] = Num(own["Quantity"]) - qty;
            }
        }

        /// <summary>GetDeliveryOrderRequest: OrderNo, UserId, Username. A picked order; the rows'
        /// QuantityDelivered is what the pick sent. Opening it for delivery locks it for the user.</summary>
        static JObject GetDeliveryOrder(ServerState s, JObject req)
        {
            var o = SalesOrder(s, req);
            if (o == null)
                return Fail($"Order {req.Str("OrderNo")} finns inte");
            if (!HasStatus(o, "Picked"))
                return Fail(HasStatus(o, "Open") ? $"Order {o["OrderNo"]} är inte plockad" : $"Order {o["OrderNo"]} är redan levererad");
            o["LockedBy"] = req.Str("Username") ?? "";

            var c = s.Customer((string)o["CustomerNo"]);
            var items = new JArray();
            foreach (var r in ServerState.RowsOf(o))
            {
                var textRow = (bool?)r["IsTextRow"] == true;
                var a = textRow ? null : s.Article((string)r["ArticleNo"]);
                items.Add(new JObject
                {
                    ["RowNo"] = r["RowNo"],
                    ["RowType"] = textRow ? 1 : 0,
                    ["StructureArticleMode"] = (int?)r["RowType"] ?? 0,
                    ["Text"] = textRow ? r["Text"] : a?["Name"],
                    ["ConnectedTextLines"] = textRow ? "" : ConnectedText(o, r),
                    ["ArticleNo"] = r["ArticleNo"],
                    ["Barcode"] = a?["Barcode"],
                    ["StockPlace"] = a?["StockPlace"],
                    ["Unit"] = a?["UnitCode"],
                    ["QuantityOrdered"] = Num(r["QuantityOrdered"]),
                    ["QuantityDelivered"] = Num(r["PickedQuantity"]),
                    ["Remark1"] = a?["Remark1"],
                    ["Remark2"] = a?["Remark2"],
                    ["Weight"] = a == null ? null : Num(a["Weight"]) * Num(r["PickedQuantity"]),
                    ["Volume"] = a == null ? null : Num(a["Volume"]) * Num(r["PickedQuantity"]),
                });
            }

            return Ok(new JObject
            {
                ["OrderNo"] = o["OrderNo"],
                ["CustomerNo"] = o["CustomerNo"],
                ["Name"] = c?["Name"],
                ["YourRef"] = o["YourReference"],
                ["DeliveryDate"] = o["DeliveryDate"],
                ["Dispatcher"] = o["Dispatcher"],
                ["WayOfDelivery"] = o["WayOfDeliveryCode"],
                ["TotalAmount"] = OrderTotal(o),
                ["SuggestedEmail"] = c?["Email"],
                ["Header"] = Header(s, o),
                ["Footer"] = Footer(o),
                ["Items"] = items,
            });
        }

        /// <summary>The customer number the app sends to release an order it leaves undelivered.</summary>
        const string UnlockWithoutTrace = "***UnlockWithoutTrace***";

        /// <summary>ReportBackDeliveryRequest: OrderNo, CustomerNo, PrinterName, Items (RowNo,
        /// ArticleNo, Quantity). Answer: Success. The picked order is handed over to the customer:
        /// each item is what the customer got of the row (an item without a row of the order is an
        /// article added at delivery, negative when returned); what differs from the pick leaves or
        /// comes back to stock. With the customer number UnlockWithoutTrace the order is only
        /// released.</summary>
        static JObject ReportBackDelivery(ServerState s, JObject req)
        {
            var o = SalesOrder(s, req);
            if (o == null)
                return Fail($"Order {req.Str("OrderNo")} finns inte");
            if (req.Str("CustomerNo") == UnlockWithoutTrace)
            {
                o["LockedBy"] = "";
                return Ok(new { Success = true });
            }
            if (!ServerState.Same(o["CustomerNo"], req.Str("CustomerNo") ?? (string)o["CustomerNo"]))
                return Fail($"Order {o["OrderNo"]} hör inte till kund {req.Str("CustomerNo")}");
            if (!HasStatus(o, "Picked"))
                return Fail(HasStatus(o, "Open") ? $"Order {o["OrderNo"]} är inte plockad" : $"Order {o["OrderNo"]} är redan levererad");

            var rows = ServerState.RowsOf(o).ToList();
            var items = (req.Get("Items") as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            foreach (var item in items)
            {
                var row = rows.FirstOrDefault(r => (int?)r["RowNo"] == item.Int("RowNo") && (bool?)r["IsTextRow"] != true);
                if (row != null && !ServerState.Same(row["ArticleNo"], item.Str("ArticleNo") ?? ""))
                    return Fail($"Rad {row["RowNo"]} på order {o["OrderNo"]} gäller artikel {row["ArticleNo"]}, inte {item.Str("ArticleNo")}");
                if (row == null && s.Article(item.Str("ArticleNo")) == null)
                    return Fail($"Artikel {item.Str("ArticleNo")} finns inte");
            }

            foreach (var item in items)
            {
                var qty = item.Dbl("Quantity");
                var row = rows.FirstOrDefault(r => (int?)r["RowNo"] == item.Int("RowNo") && (bool?)r["IsTextRow"] != true);
                if (row == null)
                {
                    row = new JObject
                    {
                        ["RowNo"] = rows.Select(r => (int?)r["RowNo"] ?? 0).DefaultIfEmpty(0).Max() + 1,
                        ["ArticleNo"] = s.Article(item.Str("ArticleNo"))["ArticleNo"],
                        ["QuantityOrdered"] = 0.0,
                        ["QuantityDelivered"] = 0.0,
                        ["PickedQuantity"] = 0.0,
                        ["PriceEach"] = s.Article(item.Str("ArticleNo"))["Price"],
                        ["AddedAtDelivery"] = true,
                    };
                    ((JArray)o["Rows"]).Add(row);
                    rows.Add(row);
                }
                var difference = qty - Num(row["PickedQuantity"]);
                if (difference > 0)
                    TakeFromStock(s, (string)row["ArticleNo"], difference);
                else if (difference < 0)
                    PutInStock(s, (string)row["ArticleNo"], -difference);
                row["QuantityDelivered"] = Num(row["QuantityDelivered"]) + difference;
                row["PickedQuantity"] = qty;
            }

            o["Status"] = "Delivered";
            o["LockedBy"] = "";
            o["DeliveredAt"] = DateTime.Now;
            o["DeliveredBy"] = req.Str("Username") ?? o["PickedBy"];
            o["DeliveryItems"] = req.Get("Items")?.DeepClone();
            if (!string.IsNullOrEmpty(req.Str("PrinterName")))
                PrintJob(s, req.Str("PrinterName"), "Följesedel", (long)o["OrderNo"]);
            return Ok(new { Success = true });
        }

        /// <summary>Goods back from a delivery go to the article's own stock place.</summary>
        static void PutInStock(ServerState s, string articleNo, double qty)
        {
            var a = s.Article(articleNo);
            if (a == null || (bool?)a["IsStockGoods"] == false)
                return;
            var place = (string)a["StockPlace"] ?? "";
            var own = s.Items("stock").FirstOrDefault(q => ServerState.Same(q["ArticleNo"], articleNo) && ServerState.Same(q["StockPlace"], place));
            if (own == null)
            {
                own = new JObject { ["ArticleNo"] = articleNo, ["StockPlace"] = place, ["Quantity"] = 0.0 };
                s.List("stock").Add(own);
            }
            own["Quantity"] = Num(own["Quantity"]) + qty;
        }

        /// <summary>GetSignatureRequest: DocumentNo (order no.). Answer: B64Data, the image stored
        /// with StoreSignature.</summary>
        static JObject GetSignature(ServerState s, JObject req)
        {
            var o = SalesOrder(s, req);
            if (o == null)
                return Fail($"Dokument {req.Str("DocumentNo")} finns inte");
            if (string.IsNullOrEmpty((string)o["Signature"]))
                return Fail($"Order {o["OrderNo"]} har ingen signatur");
            return Ok(new { DocumentNo = (long)o["OrderNo"], B64Data = (string)o["Signature"] });
        }

        /// <summary>StoreSignatureRequest: DocumentNo (order no.), B64Data (image), UserId.</summary>
        static JObject StoreSignature(ServerState s, JObject req)
        {
            var o = SalesOrder(s, req);
            if (o == null)
                return Fail($"Dokument {req.Str("DocumentNo")} finns inte");
            var data = req.Str("B64Data") ?? "";
            try
            {
                if (Convert.FromBase64String(data).Length == 0)
                    return Fail("Signaturen är tom");
            }
            catch (FormatException)
            {
                return Fail("Signaturen är inte giltig base64");
            }
            o["Signature"] = data;
            o["SignedBy"] = req.Int("UserId");
            return Ok();
        }

        /// <summary>SetDispatcherForOrder (DispatcherCode) / SetOrderWayOfDelivery (WayOfDeliveryCode):
        /// OrderNo, the code, UserId, Username. The code must be in the register.</summary>
        static JObject SetOrderCode(ServerState s, JObject req, string field, string register, string orderField, string what)
        {
            var o = SalesOrder(s, req);
            if (o == null)
                return Fail($"Order {req.Str("OrderNo")} finns inte");
            if (HasStatus(o, "Delivered"))
                return Fail($"Order {o["OrderNo"]} är redan levererad");
            var code = (req.Str(field) ?? "").Trim();
            if (code.Length > 0 && s.FindBy(register, "Code", code) == null)
                return Fail($"{what} {code} finns inte");
            o[orderField] = code;
            return Ok();
        }

        /// <summary>A document sent to a printer of the printer register.</summary>
        static void PrintJob(ServerState s, string printer, string document, long documentNo)
        {
            s.List("printJobs").Add(new JObject
            {
                ["Printer"] = printer,
                ["Document"] = document,
                ["DocumentNo"] = documentNo,
                ["Time"] = DateTime.Now,
            });
        }
    }
}

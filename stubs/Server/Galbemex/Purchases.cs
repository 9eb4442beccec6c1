// Business-server stand-in: the Galbemex "Logistik" purchasing and stock-movement methods
// (supplier search, purchase orders, goods receipt on a delivery note, new purchase orders, manual
// delivery in and out, customer lookup).
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Galbemex
{
    public static partial class GalbemexApi
    {
        /// <summary>
        /// Registers the purchasing and stock-movement routes in the shared Handlers table, where
        /// each handler takes the ServerState and the request JObject, checks the request, and
        /// answers through Ok or Fail. Purchase orders live in the "purchaseOrders" list:
        /// GetBookings lists only those not closed, and CreateBooking splits its items by supplier
        /// (compared ignoring case) into new orders numbered one above the highest existing
        /// BookingNo, so the first one is 7101. CreateDeliveryNote checks every item before
        /// changing anything, then adds the goods to stock and raises the delivered quantities. An
        /// order whose non-text rows have nothing left to deliver is marked Delivered, and the note
        /// is numbered 90001 plus the count of earlier notes. The two manual delivery routes share
        /// ManualDelivery, which moves stock in or out by the given sign and records the movement
        /// with a signed quantity.
        /// </summary>
        static void AddPurchases()
        {
            Handlers["Logistik/SearchSupplier"] = SearchSupplier;
            Handlers["Logistik/GetBookings"] = GetBookings;
            Handlers["Logistik/GetSingleBooking"] = GetSingleBooking;
            Handlers["Logistik/CreateDeliveryNote"] = CreateDeliveryNote;
            Handlers["Logistik/CreateBooking"] = CreateBooking;
            Handlers["Logistik/CreateManualDeliveryIn"] = (s, req) => ManualDelivery(s, req, +1);
            Handlers["Logistik/CreateManualDeliveryOut"] = (s, req) => ManualDelivery(s, req, -1);
            Handlers["Logistik/GetCustomer"] = LogistikGetCustomer;
        }

        /// <summary>SearchSupplierRequest: SearchField as TLevSokFalt (0 supplier no., 1 name
        /// contains), SearchValue (empty: all), UserId.</summary>
        static JObject SearchSupplier(ServerState s, JObject req)
        {
            var field = req.Int("SearchField");
            var value = (req.Str("SearchValue") ?? "").Trim();
            Func<JObject, bool> match = field switch
            {
                0 => q => value.Length == 0 || ServerState.Same(q["SupplierNo"], value),
                1 => q => Contains(q["SupplierName"], value),
                _ => null,
            };
            if (match == null)
                return Fail($"Okänt sökfält {field}");
            return Ok(new
            {
                Items = s.Items("suppliers").Where(match).Select(q => new
                {
                    SupplierNo = (string)q["SupplierNo"],
                    SupplierName = (string)q["SupplierName"],
                    Address = Address(new JObject(q.Properties()) { ["Name"] = q["SupplierName"] }),
                })
            });
        }

        static JObject Booking(ServerState s, long? no) => no == null ? null : s.Items("purchaseOrders").FirstOrDefault(o => (long?)o["BookingNo"] == no);

        static double Rest(JObject row) => Math.Max(0, Num(row["QuantityOrdered"]) - Num(row["QuantityDelivered"]));

        /// <summary>GetBookingsRequest: SearchField as TGetBookingsSearchFields (0 purchase order
        /// no., 1 supplier no., 2 supplier name contains, 3 supplier order no.), SearchValue (empty:
        /// all), UserId. The open purchase orders that match.</summary>
        static JObject GetBookings(ServerState s, JObject req)
        {
            var field = req.Int("SearchField");
            var value = (req.Str("SearchValue") ?? "").Trim();
            Func<JObject, bool> match = field switch
            {
                0 => o => value.Length == 0 || ServerState.Same(o["BookingNo"], value),
                1 => o => value.Length == 0 || ServerState.Same(o["SupplierNo"], value),
                2 => o => Contains(s.Supplier((string)o["SupplierNo"])?["SupplierName"], value),
                3 => o => value.Length == 0 || ServerState.Same(o["SupplierOrderNo"], value),
                _ => null,
            };
            if (match == null)
                return Fail($"Okänt sökfält {field}");
            return Ok(new
            {
                Items = s.Items("purchaseOrders").Where(o => !ServerState.IsClosed(o)).Where(match).OrderBy(o => (long)o["BookingNo"]).Select(o => new
                {
                    BookingNo = (long)o["BookingNo"],
                    SupplierNo = (string)o["SupplierNo"],
                    SupplierName = (string)s.Supplier((string)o["SupplierNo"])?["SupplierName"],
                    SupplierOrderNo = (string)o["SupplierOrderNo"],
                    BookingDate = (DateTime?)o["BookingDate"],
                    DeliveryDate = (DateTime?)o["DeliveryDate"],
                })
            });
        }

        /// <summary>GetSingleBookingRequest: BookingNo, UserId. QuantityExpected is what is still to come.</summary>
        static JObject GetSingleBooking(ServerState s, JObject req)
        {
            var o = Booking(s, (long?)req.Get("BookingNo"));
            if (o == null)
                return Fail($"Beställning {req.Str("BookingNo")} finns inte");
            var sup = s.Supplier((string)o["SupplierNo"]);
            var supAddress = sup == null ? null : Address(new JObject(sup.Properties()) { ["Name"] = sup["SupplierName"] });
            var company = s.Section("company");
            var delivery = o["DeliveryAddress"] as JObject;
            return Ok(new JObject
            {
                ["BookingNo"] = o["BookingNo"],
                ["BookingDate"] = o["BookingDate"],
                ["DeliveryDate"] = o["DeliveryDate"],
                ["SupplierNo"] = o["SupplierNo"],
                ["SupplierName"] = sup?["SupplierName"],
                ["SupplierOrderNo"] = o["SupplierOrderNo"],
                ["OurReference"] = o["OurReference"],
                ["YourReference"] = o["YourReference"],
                ["ContractNo"] = o["ContractNo"],
                ["IsDeliveryAddressChanged"] = delivery != null,
                ["InvoiceAddress"] = supAddress,
                ["DeliveryAddress"] = delivery?.DeepClone() ?? Address(new JObject(company.Properties()) { ["Name"] = company["CompanyName"] }),
                ["Items"] = new JArray(ServerState.RowsOf(o).Select(r =>
                {
                    var textRow = (bool?)r["IsTextRow"] == true;
                    var a = textRow ? null : s.Article((string)r["ArticleNo"]);
                    return new JObject
                    {
                        ["RowNo"] = r["RowNo"],
                        ["IsTextRow"] = textRow,
                        ["Text"] = textRow ? r["Text"] : a?["Name"],
                        ["ArticleNo"] = r["ArticleNo"],
                        ["ArticleName2"] = a?["Name2"],
                        ["Shortname"] = a?["Name"],
                        ["BarCode"] = a?["Barcode"],
                        ["UnitCode"] = r["UnitCode"] ?? a?["UnitCode"],
                        ["SupplierNo"] = o["SupplierNo"],
                        ["SupplierArticleNo"] = r["SupplierArticleNo"] ?? a?["SupplierArticleNo"],
                        ["DeliveryDate"] = r["DeliveryDate"] ?? o["DeliveryDate"],
                        ["QuantityOrdered"] = Num(r["QuantityOrdered"]),
                        ["QuantityDelivered"] = Num(r["QuantityDelivered"]),
                        ["QuantityExpected"] = textRow ? 0 : Rest(r),
                    };
                })),
            });
        }

        /// <summary>CreateDeliveryNoteRequest: SupplierNo, DeliveryNumber, ArrivalDate,
        /// DispatchNoteDate, Remark1-3, Project, ProfitCentre, UserId, Items (ArticleNo, BookingNo,
        /// OriginalRowNo, QuantityDelivered, QuantityBackOrder, IsTextRow, Barcode, Text, ...). The
        /// goods come into stock; rows on a purchase order get their delivered quantity, a row with
        /// no back order left is finished, and an order with every row finished is closed.
        /// Answer: DocumentNo of the new delivery note.</summary>
        static JObject CreateDeliveryNote(ServerState s, JObject req)
        {
            var supplierNo = req.Str("SupplierNo");
            if (s.Supplier(supplierNo) == null)
                return Fail($"Leverantör {supplierNo} finns inte");
            var items = (req.Get("Items") as JArray)?.OfType<JObject>().Where(i => !i.Bool("IsTextRow")).ToList() ?? new List<JObject>();
            if (items.Count == 0)
                return Fail("Följesedeln har inga rader");

            // Check everything before changing anything.
            foreach (var i in items)
            {
                if (s.Article(i.Str("ArticleNo")) == null)
                    return Fail($"Artikel {i.Str("ArticleNo")} finns inte");
                if (i.Dbl("QuantityDelivered") < 0)
                    return Fail($"Negativt antal för artikel {i.Str("ArticleNo")}");
                var bookingNo = (long?)i.Get("BookingNo");
                if (bookingNo == null)
                    continue;
                var o = Booking(s, bookingNo);
                if (o == null || ServerState.IsClosed(o))
                    return Fail($"Beställning {bookingNo} finns inte eller är redan levererad");
                if (!ServerState.Same(o["SupplierNo"], supplierNo))
                    return Fail($"Beställning {bookingNo} är lagd hos leverantör {o["SupplierNo"]}");
                if (FindBookingRow(o, i) == null)
                    return Fail($"Artikel {i.Str("ArticleNo")} finns inte på beställning {bookingNo}");
            }

            var touched = new HashSet<JObject>();
            foreach (var i in items)
            {
                var qty = i.Dbl("QuantityDelivered");
                var articleNo = (string)s.Article(i.Str("ArticleNo"))["ArticleNo"];
                AddToStock(s, articleNo, qty);
                var o = Booking(s, (long?)i.Get("BookingNo"));
                if (o == null)
                    continue;
                var row = FindBookingRow(o, i);
                row["QuantityDelivered"] = Num(row["QuantityDelivered"]) + qty;
                if (i.Get("QuantityBackOrder") != null && i.Dbl("QuantityBackOrder") <= 0)
                    row["QuantityOrdered"] = Math.Min(Num(row["QuantityOrdered"]), Num(row["QuantityDelivered"]));
                touched.Add(o);
            }
            foreach (var o in touched.Where(o => ServerState.RowsOf(o).All(r => (bool?)r["IsTextRow"] == true || Rest(r) <= 0)))
                o["Status"] = "Delivered";

            var notes = s.List("deliveryNotes");
            var docNo = 90001 + notes.Count;
            notes.Add(new JObject
            {
                ["DocumentNo"] = docNo,
                ["SupplierNo"] = supplierNo,
                ["DeliveryNumber"] = req.Str("DeliveryNumber"),
                ["ArrivalDate"] = req.Date("ArrivalDate"),
                ["DispatchNoteDate"] = req.Date("DispatchNoteDate"),
                ["Remark1"] = req.Str("Remark1"),
                ["Project"] = req.Str("Project"),
                ["ProfitCentre"] = req.Str("ProfitCentre"),
                ["UserId"] = req.Int("UserId"),
                ["Items"] = new JArray(items.Select(i => i.DeepClone())),
            });
            return Ok(new { DocumentNo = docNo });
        }

        static JObject FindBookingRow(JObject booking, JObject item)
        {
            var rows = ServerState.RowsOf(booking).Where(r => ServerState.Same(r["ArticleNo"], item.Str("ArticleNo") ?? "")).ToList();
            return rows.FirstOrDefault(r => (int?)r["RowNo"] == item.Int("OriginalRowNo", -1)) ?? rows.FirstOrDefault();
        }

        static void AddToStock(ServerState s, string articleNo, double qty)
        {
            var a = s.Article(articleNo);
            if (a == null || (bool?)a["IsStockGoods"] == false)
                return;
            var place = (string)a["StockPlace"] ?? "";
            var row = s.Items("stock").FirstOrDefault(q => ServerState.Same(q["ArticleNo"], articleNo) && ServerState.Same(q["StockPlace"], place));
            if (row == null)
            {
                row = new JObject { ["ArticleNo"] = articleNo, ["StockPlace"] = place, ["Quantity"] = 0.0 };
                s.List("stock").Add(row);
            }
            row["Quantity"] = Num(row["Quantity"]) + qty;
        }

        /// <summary>CreateBookingRequest: CreateMode, SupplierNo (empty: each article's main
        /// supplier), SupplierOrderNo, BookingDate, OurReference, YourReference, InvoiceAddress,
        /// DeliveryAddress, DeliveryAddressModified, Items (ArticleNo, RowType, Text,
        /// QuantityOrdered, UnitCode). One purchase order per supplier; answer Items: BookingNo, SupplierNo.</summary>
        static JObject CreateBooking(ServerState s, JObject req)
        {
            var items = (req.Get("Items") as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            var headSupplier = (req.Str("SupplierNo") ?? "").Trim();
            if (headSupplier.Length > 0 && s.Supplier(headSupplier) == null)
                return Fail($"Leverantör {headSupplier} finns inte");

            var groups = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
            foreach (var i in items)
            {
                var textRow = !string.IsNullOrEmpty(i.Str("Text")) && string.IsNullOrEmpty(i.Str("ArticleNo"));
                var a = textRow ? null : s.Article(i.Str("ArticleNo"));
                if (!textRow && a == null)
                    return Fail($"Artikel {i.Str("ArticleNo")} finns inte");
                if (!textRow && i.Dbl("QuantityOrdered") <= 0)
                    return Fail($"Antal saknas för artikel {i.Str("ArticleNo")}");
                var sup = headSupplier.Length > 0 ? headSupplier : (string)a?["MainSupplier"] ?? "";
                if (s.Supplier(sup) == null)
                    return Fail($"Artikel {i.Str("ArticleNo")} har ingen leverantör");
                if (!groups.TryGetValue(sup, out var list))
                    groups[sup] = list = new List<JObject>();
                list.Add(i);
            }
            if (groups.Count == 0)
                return Fail("Beställningen har inga rader");

            var created = new JArray();
            foreach (var g in groups)
            {
                var no = s.Items("purchaseOrders").Select(o => (long)o["BookingNo"]).DefaultIfEmpty(7100).Max() + 1;
                var rowNo = 0;
                s.List("purchaseOrders").Add(new JObject
                {
                    ["BookingNo"] = no,
                    ["SupplierNo"] = g.Key,
                    ["BookingDate"] = req.Date("BookingDate") ?? DateTime.Today,
                    ["DeliveryDate"] = req.Date("BookingDate") ?? DateTime.Today,
                    ["Status"] = "Open",
                    ["CreateMode"] = req.Int("CreateMode"),
                    ["OurReference"] = req.Str("OurReference"),
                    ["YourReference"] = req.Str("YourReference"),
                    ["SupplierOrderNo"] = req.Str("SupplierOrderNo"),
                    ["DeliveryAddress"] = req.Bool("DeliveryAddressModified") ? req.Get("DeliveryAddress")?.DeepClone() : null,
                    ["Rows"] = new JArray(g.Value.Select(i =>
                    {
                        var a = s.Article(i.Str("ArticleNo"));
                        return a == null
                            ? new JObject { ["RowNo"] = ++rowNo, ["IsTextRow"] = true, ["Text"] = i.Str("Text") }
                            : new JObject
                            {
                                ["RowNo"] = ++rowNo,
                                ["ArticleNo"] = a["ArticleNo"],
                                ["SupplierArticleNo"] = a["SupplierArticleNo"],
                                ["QuantityOrdered"] = i.Dbl("QuantityOrdered"),
                                ["QuantityDelivered"] = 0.0,
                                ["UnitCode"] = string.IsNullOrEmpty(i.Str("UnitCode")) ? a["UnitCode"] : i.Str("UnitCode"),
                            };
                    })),
                });
                created.Add(new JObject { ["BookingNo"] = no, ["SupplierNo"] = g.Key });
            }
            return Ok(new { Items = created });
        }

        /// <summary>CreateManualDeliveryIn/Out: ArticleNo, Quantity, Date, Comment, Account, Project,
        /// ProfitCentre, BatchNo, SerialNo, BestBefore, UserId (in: also Price, Cargo). The quantity
        /// goes into / out of stock and the movement is recorded.</summary>
        static JObject ManualDelivery(ServerState s, JObject req, int sign)
        {
            var a = s.Article(req.Str("ArticleNo"));
            if (a == null)
                return Fail($"Artikel {req.Str("ArticleNo")} finns inte");
            if ((bool?)a["IsStockGoods"] == false)
                return Fail($"Artikel {a["ArticleNo"]} är inte lagervara");
            var qty = req.Dbl("Quantity");
            if (qty <= 0)
                return Fail("Antalet måste vara större än noll");
            var project = req.Str("Project");
            if (!string.IsNullOrWhiteSpace(project) && s.FindBy("projects", "Code", project) == null)
                return Fail($"Projekt {project} finns inte");
            var pc = req.Str("ProfitCentre");
            if (!string.IsNullOrWhiteSpace(pc) && s.FindBy("profitCentres", "Code", pc) == null)
                return Fail($"Resultatenhet {pc} finns inte");
            var account = req.Str("Account");
            if (!string.IsNullOrWhiteSpace(account) && s.FindBy("accounts", "Id", account) == null)
                return Fail($"Konto {account} finns inte");

            var no = (string)a["ArticleNo"];
            if (sign > 0)
                AddToStock(s, no, qty);
            else
                TakeFromStock(s, no, qty);
            s.List("stockMovements").Add(new JObject
            {
                ["Type"] = sign > 0 ? "ManualIn" : "ManualOut",
                ["ArticleNo"] = no,
                ["Quantity"] = sign * qty,
                ["Date"] = req.Date("Date") ?? DateTime.Now,
                ["Comment"] = req.Str("Comment"),
                ["Account"] = account,
                ["Project"] = project,
                ["ProfitCentre"] = pc,
                ["BatchNo"] = req.Str("BatchNo"),
                ["SerialNo"] = req.Str("SerialNo"),
                ["BestBefore"] = req.Date("BestBefore"),
                ["Price"] = req.Get("Price")?.DeepClone(),
                ["UserId"] = req.Int("UserId"),
            });
            return Ok(new { Success = true });
        }

        /// <summary>GetCustomerRequest (Logistik): CustomerNo or Nr, UserId.</summary>
        static JObject LogistikGetCustomer(ServerState s, JObject req)
        {
            var no = req.Str("CustomerNo") ?? req.Str("Nr");
            var c = s.Customer(no);
            if (c == null)
                return Fail(string.IsNullOrEmpty(no) ? "Kundnummer saknas" : $"Kund {no} finns inte");
            return Ok(CustomerJson(c));
        }

        static JObject CustomerJson(JObject c)
        {
            var o = (JObject)c.DeepClone();
            o["Nr"] = c["CustomerNo"];
            return o;
        }
    }
}

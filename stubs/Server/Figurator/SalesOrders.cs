// Stands in for the Figurator ERP's sales-order REST API (the paths Dpab.Figurator.Libs calls:
// api/salesorders/search, {id}, {id}/lock, {id}/lines, {id}/posting, {id}/deliverynote, {id}/fraktexport): orders to pick,
// their lines, the lock a picker takes, the posting that takes the picked quantities from stock (with a
// delivery note of them when asked), and the printing of that delivery note. Orders live in
// seed["Figurator"].Companies[].SalesOrders and change in memory.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Figurator
{
    public static partial class FiguratorApi
    {
        private static void MapSalesOrders(WebApplication app, FiguratorState state)
        {
            // Open orders whose number or customer contains the search text.
            app.MapPost("/api/salesorders/search", async (HttpContext http) =>
            {
                var body = await ReadBody(http);
                return WithSalesOrder(http, state, null, (company, user, order) =>
                {
                    var text = (string)body?["SearchText"] ?? string.Empty;
                    var orders = Items(company, "SalesOrders").Where(o => (string)o["Status"] != "Delivered")
                        .Where(o => ((string)o["Id"]).Contains(text, StringComparison.OrdinalIgnoreCase) || ((string)o["CustomerName"] ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase));
                    return Json(Page(http, orders.Select(o => new
                    {
                        Id = (string)o["Id"],
                        CustomerId = (string)o["CustomerId"],
                        CustomerName = (string)o["CustomerName"],
                        DeliveryDate = (DateTime?)o["DeliveryDate"],
                        LockedBy = (string)o["LockedBy"] ?? string.Empty,
                    })));
                });
            });

            app.MapGet("/api/salesorders/{id}", (HttpContext http, string id) => WithSalesOrder(http, state, id, (company, user, order) =>
                Json(new { Id = (string)order["Id"], CustomerId = (string)order["CustomerId"], CustomerName = (string)order["CustomerName"], Status = (string)order["Status"], LockedBy = (string)order["LockedBy"] })));

            // The lock is taken when the order is free or already the user's.
            app.MapPost("/api/salesorders/{id}/lock", (HttpContext http, string id) => WithSalesOrder(http, state, id, (company, user, order) =>
            {
                var holder = (string)order["LockedBy"];
                var mine = string.IsNullOrEmpty(holder) || holder == user;
                if (mine)
                {
                    order["LockedBy"] = user;
                }

                return Json(new { LockAttemptSuccessful = mine, IsLockedByMe = mine });
            }));

            app.MapDelete("/api/salesorders/{id}/lock", (HttpContext http, string id) => WithSalesOrder(http, state, id, (company, user, order) =>
            {
                if ((string)order["LockedBy"] == user)
                {
                    order["LockedBy"] = string.Empty;
                }

                return Results.Ok();
            }));

            // The order's latest delivery note, printed on the company's default printer.
            app.MapPost("/api/salesorders/{id}/deliverynote", (HttpContext http, string id) => WithSalesOrder(http, state, id, (company, user, order) =>
                order["DeliveryNote"] is JArray note
                    ? Print(company, user, (string)company["DefaultPrinter"], "Följesedel", order, note.OfType<JObject>(), new JObject())
                    : Error(StatusCodes.Status409Conflict, $"Sales order {id} has no delivery note.")));

            // Freight export of a picked order: marked on the order.
            app.MapPost("/api/salesorders/{id}/fraktexport", (HttpContext http, string id) => WithSalesOrder(http, state, id, (company, user, order) =>
            {
                order["FraktExported"] = true;
                return Json(new JObject());
            }));

            app.MapGet("/api/salesorders/{id}/lines", (HttpContext http, string id) => WithSalesOrder(http, state, id, (company, user, order) =>
                Json(Page(http, Items(order, "Lines").Select(SalesOrderLine)))));

            app.MapGet("/api/salesorders/{id}/lines/{lineId}", (HttpContext http, string id, string lineId) => WithSalesOrder(http, state, id, (company, user, order) =>
            {
                var line = Items(order, "Lines").FirstOrDefault(l => (string)l["Id"] == lineId);
                return line == null ? Error(StatusCodes.Status404NotFound, $"Line {lineId} does not exist on order {id}.") : Json(SalesOrderLine(line));
            }));

            // A line added while picking: its quantity is what was picked.
            app.MapPost("/api/salesorders/{id}/lines", async (HttpContext http, string id) =>
            {
                var body = await ReadBody(http);
                return WithLockedSalesOrder(http, state, id, (company, user, order) =>
                {
                    var productId = (string)body?["OrderLine"]?["FK_ProductId"];
                    var product = FindProduct(company, productId);
                    if (product == null)
                    {
                        return Error(StatusCodes.Status400BadRequest, $"Product {productId} does not exist.");
                    }

                    var lines = order["Lines"] as JArray ?? (JArray)(order["Lines"] = new JArray());
                    var line = new JObject
                    {
                        ["Id"] = (lines.Select(l => int.TryParse((string)l["Id"], out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString(),
                        ["ProductId"] = (string)product["Id"],
                        ["LineText"] = (string)body["OrderLine"]["LineText"] ?? (string)product["Name"],
                        ["UnitId"] = (string)product["SalesUnit"] ?? (string)product["BaseUnit"],
                        ["Quantity"] = (decimal?)body["PickedQuantity"] ?? (decimal?)body["Quantity"] ?? 0,
                        ["DeliveredQuantity"] = 0m,
                    };
                    SetPick(line, body);
                    lines.Add(line);
                    return Json(SalesOrderLine(line));
                });
            });

            // The picked quantity of a line; no more than is left to deliver.
            app.MapPut("/api/salesorders/{id}/lines/{lineId}", async (HttpContext http, string id, string lineId) =>
            {
                var body = await ReadBody(http);
                return WithLockedSalesOrder(http, state, id, (company, user, order) =>
                {
                    var line = Items(order, "Lines").OfType<JObject>().FirstOrDefault(l => (string)l["Id"] == lineId);
                    if (line == null)
                    {
                        return Error(StatusCodes.Status404NotFound, $"Line {lineId} does not exist on order {id}.");
                    }

                    var rest = ((decimal?)line["Quantity"] ?? 0) - ((decimal?)line["DeliveredQuantity"] ?? 0);
                    if (((decimal?)body?["PickedQuantity"] ?? 0) > rest)
                    {
                        return Error(StatusCodes.Status400BadRequest, $"Line {lineId}: picked quantity is more than the {rest} left to deliver.");
                    }

                    SetPick(line, body);
                    return Json(SalesOrderLine(line));
                });
            });

            app.MapDelete("/api/salesorders/{id}/lines/{lineId}", (HttpContext http, string id, string lineId) => WithLockedSalesOrder(http, state, id, (company, user, order) =>
            {
                var line = Items(order, "Lines").FirstOrDefault(l => (string)l["Id"] == lineId);
                line?.Remove();
                return line == null ? Error(StatusCodes.Status404NotFound, $"Line {lineId} does not exist on order {id}.") : Results.Ok();
            }));

            // Posting delivers what is picked: it leaves the picked location (and batch or serial)
            // in the order's warehouse, and the order is delivered once nothing is left; the lock is
            // released. Nothing is posted when a place holds less than is picked from it. With
            // DeliveryNote, the delivered lines make the order's latest delivery note.
            app.MapPost("/api/salesorders/{id}/posting", async (HttpContext http, string id) =>
            {
                var body = await ReadBody(http);
                return WithLockedSalesOrder(http, state, id, (company, user, order) =>
                {
                    var picked = Items(order, "Lines").OfType<JObject>().Where(l => ((decimal?)l["PickedQuantity"] ?? 0) > 0).ToList();
                    foreach (var line in picked)
                    {
                        var onHand = PickedStock(company, order, line).Sum(s => (decimal?)s["OnHand"] ?? 0);
                        if (onHand < (decimal)line["PickedQuantity"])
                        {
                            return Error(StatusCodes.Status409Conflict, $"Only {onHand} of {(string)line["ProductId"]} in stock at {(string)line["LocationId"]}{((string)line["BatchId"] is { Length: > 0 } batch ? ", batch " + batch : string.Empty)}.");
                        }
                    }

                    var note = new JArray();
                    foreach (var line in picked)
                    {
                        var quantity = (decimal)line["PickedQuantity"];
                        var rest = quantity;
                        foreach (var stock in PickedStock(company, order, line))
                        {
                            var take = Math.Min(rest, (decimal?)stock["OnHand"] ?? 0);
                            stock["OnHand"] = ((decimal?)stock["OnHand"] ?? 0) - take;
                            rest -= take;
                        }

                        line["DeliveredQuantity"] = ((decimal?)line["DeliveredQuantity"] ?? 0) + quantity;
                        line["PickedQuantity"] = 0m;
                        note.Add(new JObject { ["ProductId"] = line["ProductId"], ["LineText"] = line["LineText"], ["Quantity"] = quantity, ["UnitId"] = line["UnitId"], ["LocationId"] = line["LocationId"], ["BatchId"] = line["BatchId"], ["SerialId"] = line["SerialId"] });
                    }

                    if ((bool?)body?["DeliveryNote"] == true && note.Count > 0)
                    {
                        order["DeliveryNote"] = note;
                    }

                    if (Items(order, "Lines").All(l => (decimal?)l["DeliveredQuantity"] >= (decimal?)l["Quantity"]))
                    {
                        order["Status"] = "Delivered";
                    }

                    order["LockedBy"] = string.Empty;
                    return Json(body ?? new JObject());
                });
            });
        }

        /// <summary>The stock rows the line is picked from: its location, batch and serial in the order's warehouse.</summary>
        private static IEnumerable<JObject> PickedStock(JObject company, JObject order, JObject line)
        {
            var place = new JObject { ["WarehouseId"] = order["WarehouseId"], ["LocationId"] = line["LocationId"], ["BatchId"] = line["BatchId"], ["SerialNumber"] = line["SerialId"] };
            return StockRows(FindProduct(company, (string)line["ProductId"]), place, "WarehouseId", "LocationId").ToList();
        }

        private static void SetPick(JObject line, JObject body)
        {
            line["PickedQuantity"] = (decimal?)body?["PickedQuantity"] ?? 0;
            var dimension = body?["OrderLine"]?["DpabProductDimension"];
            line["LocationId"] = (string)dimension?["DpabStorage"]?["LocationId"] ?? (string)line["LocationId"];
            line["BatchId"] = (string)dimension?["DpabTracking"]?["BatchId"] ?? (string)line["BatchId"];
            line["SerialId"] = (string)dimension?["DpabTracking"]?["SerialId"] ?? (string)line["SerialId"];
        }

        private static JObject SalesOrderLine(JToken line)
        {
            return new JObject
            {
                ["Id"] = (string)line["Id"],
                ["Quantity"] = (decimal?)line["Quantity"] ?? 0,
                ["DeliveredQuantity"] = (decimal?)line["DeliveredQuantity"] ?? 0,
                ["PickedQuantity"] = (decimal?)line["PickedQuantity"] ?? 0,
                ["OrderLine"] = new JObject
                {
                    ["FK_ProductId"] = (string)line["ProductId"],
                    ["FK_UnitId"] = (string)line["UnitId"],
                    ["LineText"] = (string)line["LineText"],
                    ["DpabProductDimension"] = new JObject
                    {
                        ["DpabStorage"] = new JObject { ["LocationId"] = (string)line["LocationId"] },
                        ["DpabTracking"] = new JObject { ["BatchId"] = (string)line["BatchId"], ["SerialId"] = (string)line["SerialId"] },
                    },
                },
            };
        }

        /// <summary>Runs the handler for the signed-in user's company and the order (null id: no order).</summary>
        private static IResult WithSalesOrder(HttpContext http, FiguratorState state, string id, Func<JObject, string, JObject, IResult> handler)
        {
            var user = state.Session(http.Request.Headers[TokenHeader].ToString())?.UserName;
            return WithCompany(http, state, company =>
            {
                if (id == null)
                {
                    return handler(company, user, null);
                }

                var order = Items(company, "SalesOrders").OfType<JObject>().FirstOrDefault(o => (string)o["Id"] == id);
                return order == null ? Error(StatusCodes.Status404NotFound, $"Sales order {id} does not exist.") : handler(company, user, order);
            });
        }

        /// <summary>As WithSalesOrder, for changes: the order must be locked by the user.</summary>
        private static IResult WithLockedSalesOrder(HttpContext http, FiguratorState state, string id, Func<JObject, string, JObject, IResult> handler)
        {
            return WithSalesOrder(http, state, id, (company, user, order) =>
                (string)order["LockedBy"] != user
                    ? Error(StatusCodes.Status409Conflict, $"Sales order {id} is not locked by {user}.")
                    : handler(company, user, order));
        }
    }
}

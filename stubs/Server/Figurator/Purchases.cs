// Stands in for the Figurator ERP's supplier API (one supplier by id, the list searched by name or
// id with paging) and purchase-order API (search, get, create, add and delete lines, lock/unlock,
// set a line's received quantity, posting), from seed["Figurator"].Companies[].{Suppliers|PurchaseOrders}.
// Posting brings each line's received quantity into stock at its location (one stock row per
// location, batch and serial) and takes it off the delivery remainder.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Figurator
{
    public static partial class FiguratorApi
    {
        private static void MapPurchases(WebApplication app, FiguratorState state)
        {
            app.MapGet("/api/suppliers/{supplierId}", (HttpContext http, string supplierId) => WithCompany(http, state, company =>
            {
                var supplier = Items(company, "Suppliers").FirstOrDefault(x => string.Equals((string)x["SupplierId"], supplierId, StringComparison.OrdinalIgnoreCase));
                return supplier == null
                    ? Error(StatusCodes.Status404NotFound, $"Supplier {supplierId} does not exist.")
                    : Json(new { SupplierId = (string)supplier["SupplierId"], Name = (string)supplier["Name"] });
            }));

            app.MapGet("/api/suppliers", (HttpContext http) => WithCompany(http, state, company =>
            {
                var query = http.Request.Query["query"].ToString();
                return Json(Page(http, Items(company, "Suppliers")
                    .Where(x => query.Length == 0
                        || ((string)x["Name"] ?? "").Contains(query, StringComparison.OrdinalIgnoreCase)
                        || ((string)x["SupplierId"] ?? "").Contains(query, StringComparison.OrdinalIgnoreCase))
                    .Select(x => new { SupplierId = (string)x["SupplierId"], Name = (string)x["Name"] })));
            }));

            app.MapPost("/api/purchaseorders/search", (HttpContext http) => WithCompany(http, state, company =>
            {
                var query = ReadJson(http);
                var supplier = Field(query, "SupplierId") ?? "";
                var supplierOrder = Field(query, "SupplierOrderId") ?? "";
                return Json(Page(http, Items(company, "PurchaseOrders").OfType<JObject>()
                    .Where(o => Items(o, "Lines").Any(l => (decimal)l["DeliveryRemainder"] > 0))
                    .Where(o => supplier.Length == 0 || string.Equals((string)o["SupplierId"], supplier, StringComparison.OrdinalIgnoreCase))
                    .Where(o => supplierOrder.Length == 0 || string.Equals((string)o["SupplierOrderId"], supplierOrder, StringComparison.OrdinalIgnoreCase))));
            }));

            app.MapGet("/api/purchaseorders/{id}", (HttpContext http, string id) => WithPurchaseOrder(http, state, id, (company, order) => Json(order)));

            // A new order of a known supplier, numbered after the highest PO-number so far, with no lines yet.
            app.MapPost("/api/purchaseorders", (HttpContext http) => WithCompany(http, state, company =>
            {
                var body = ReadJson(http);
                var supplierId = Field(body, "SupplierId");
                if (!Items(company, "Suppliers").Any(x => string.Equals((string)x["SupplierId"], supplierId, StringComparison.OrdinalIgnoreCase)))
                {
                    return Error(StatusCodes.Status400BadRequest, $"Supplier {supplierId} does not exist.");
                }

                var orders = (JArray)(company["PurchaseOrders"] ??= new JArray());
                var number = orders.Select(o => int.TryParse(((string)o["PurchaseOrderId"] ?? "").Replace("PO-", ""), out var n) ? n : 0).DefaultIfEmpty(1000).Max() + 1;
                var order = new JObject
                {
                    ["PurchaseOrderId"] = "PO-" + number,
                    ["SupplierId"] = supplierId,
                    ["OrderDate"] = (DateTime?)body.Properties().FirstOrDefault(p => p.Name.Equals("OrderDate", StringComparison.OrdinalIgnoreCase))?.Value ?? DateTime.Today,
                    ["Lines"] = new JArray(),
                };
                orders.Add(order);
                return Json(order);
            }));

            // A line of a known product; all of its quantity is still to be delivered.
            app.MapPost("/api/purchaseorders/{id}/lines", (HttpContext http, string id) => WithPurchaseOrder(http, state, id, (company, order) =>
            {
                var body = ReadJson(http);
                var product = FindProduct(company, Field(body, "ProductId"));
                var quantity = (decimal?)body.Properties().FirstOrDefault(p => p.Name.Equals("Quantity", StringComparison.OrdinalIgnoreCase))?.Value ?? 0;
                if (product == null || quantity <= 0)
                {
                    return Error(StatusCodes.Status400BadRequest, $"Unknown product {Field(body, "ProductId")} or quantity {quantity} not above 0.");
                }

                var lines = (JArray)(order["Lines"] ??= new JArray());
                var line = new JObject
                {
                    ["LineId"] = (lines.Select(l => int.TryParse((string)l["LineId"], out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString(),
                    ["ProductId"] = (string)product["Id"],
                    ["Description"] = (string)product["Name"],
                    ["Quantity"] = quantity,
                    ["DeliveryRemainder"] = quantity,
                    ["ReceivedQuantity"] = 0m,
                    ["LocationId"] = Field(body, "LocationId"),
                    ["BatchId"] = Field(body, "BatchId"),
                    ["SerialId"] = Field(body, "SerialId"),
                };
                lines.Add(line);
                return Json(line);
            }));

            app.MapDelete("/api/purchaseorders/{id}/lines/{lineId}", (HttpContext http, string id, string lineId) => WithPurchaseOrder(http, state, id, (company, order) =>
            {
                var line = Items(order, "Lines").FirstOrDefault(l => (string)l["LineId"] == lineId);
                if (line == null)
                {
                    return Error(StatusCodes.Status404NotFound, $"Line {lineId} does not exist on purchase order {id}.");
                }

                line.Remove();
                return Results.NoContent();
            }));

            // The lock is held per user: taking it succeeds when it is free or already the user's.
            app.MapPost("/api/purchaseorders/{id}/lock", (HttpContext http, string id) => WithPurchaseOrder(http, state, id, (company, order) =>
            {
                var user = state.Session(http.Request.Headers[TokenHeader].ToString()).UserName;
                var free = string.IsNullOrEmpty((string)order["LockedBy"]) || (string)order["LockedBy"] == user;
                if (free)
                {
                    order["LockedBy"] = user;
                }

                return Json(new { LockAttemptSuccessful = free, IsLockedByMe = free });
            }));

            app.MapDelete("/api/purchaseorders/{id}/lock", (HttpContext http, string id) => WithPurchaseOrder(http, state, id, (company, order) =>
            {
                order.Remove("LockedBy");
                return Results.NoContent();
            }));

            app.MapPut("/api/purchaseorders/{id}/lines/{lineId}", (HttpContext http, string id, string lineId) => WithPurchaseOrder(http, state, id, (company, order) =>
            {
                var line = Items(order, "Lines").FirstOrDefault(l => (string)l["LineId"] == lineId) as JObject;
                if (line == null)
                {
                    return Error(StatusCodes.Status404NotFound, $"Line {lineId} does not exist on purchase order {id}.");
                }

                var body = ReadJson(http);
                var quantity = (decimal?)body.Properties().FirstOrDefault(p => p.Name.Equals("ReceivedQuantity", StringComparison.OrdinalIgnoreCase))?.Value ?? 0;
                if (quantity < 0 || quantity > (decimal)line["DeliveryRemainder"])
                {
                    return Error(StatusCodes.Status400BadRequest, $"Received quantity {quantity} is outside 0..{line["DeliveryRemainder"]}.");
                }

                line["ReceivedQuantity"] = quantity;
                line["LocationId"] = Field(body, "LocationId");
                line["BatchId"] = Field(body, "BatchId");
                line["SerialId"] = Field(body, "SerialId");
                return Json(line);
            }));

            app.MapPost("/api/purchaseorders/{id}/posting", (HttpContext http, string id) => WithPurchaseOrder(http, state, id, (company, order) =>
            {
                foreach (var line in Items(order, "Lines").OfType<JObject>().Where(l => (decimal)l["ReceivedQuantity"] > 0))
                {
                    var product = FindProduct(company, (string)line["ProductId"]);
                    var locationId = (string)line["LocationId"] ?? "";
                    var warehouseId = (string)Items(company, "Warehouses").FirstOrDefault(w => WarehouseLocation(company, (string)w["WarehouseId"], locationId) != null)?["WarehouseId"];
                    if (product == null || warehouseId == null)
                    {
                        return Error(StatusCodes.Status400BadRequest, $"Line {line["LineId"]}: unknown product or location {locationId}.");
                    }

                    var place = new JObject { ["WarehouseId"] = warehouseId, ["LocationId"] = locationId, ["BatchId"] = line["BatchId"], ["SerialNumber"] = line["SerialId"] };
                    var stock = StockRows(product, place, "WarehouseId", "LocationId").FirstOrDefault() ?? AddStockRow(product, place, "WarehouseId", "LocationId");
                    stock["OnHand"] = ((decimal?)stock["OnHand"] ?? 0) + (decimal)line["ReceivedQuantity"];
                    line["DeliveryRemainder"] = (decimal)line["DeliveryRemainder"] - (decimal)line["ReceivedQuantity"];
                    line["ReceivedQuantity"] = 0m;
                }

                return Json(new { });
            }));
        }

        private static JObject ReadJson(HttpContext http)
        {
            using var reader = new StreamReader(http.Request.Body);
            var text = reader.ReadToEndAsync().GetAwaiter().GetResult();
            return string.IsNullOrWhiteSpace(text) || text.Trim() == "null" ? new JObject() : JObject.Parse(text);
        }

        private static IResult WithPurchaseOrder(HttpContext http, FiguratorState state, string id, Func<JObject, JObject, IResult> handler) => WithCompany(http, state, company =>
        {
            var order = Items(company, "PurchaseOrders").FirstOrDefault(o => string.Equals((string)o["PurchaseOrderId"], id, StringComparison.OrdinalIgnoreCase)) as JObject;
            return order == null ? Error(StatusCodes.Status404NotFound, $"Purchase order {id} does not exist.") : handler(company, order);
        });
    }
}

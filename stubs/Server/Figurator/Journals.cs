// Stands in for the Figurator ERP's stock-journal API: stock-take and transfer journals (list with
// paging, get, create, lock/unlock, add/update/remove lines, commit) and the batches and serials of
// a product. Journals live in seed["Figurator"].Companies[].{StockTakeJournals|TransferJournals};
// committing a stock take sets the stock to the counted quantities, committing a transfer moves the
// quantities from the source to the target location.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Figurator
{
    public static partial class FiguratorApi
    {
        private static readonly Dictionary<string, string> JournalKinds = new Dictionary<string, string>
        {
            ["stocktake"] = "StockTakeJournals",
            ["transfer"] = "TransferJournals",
        };

        private static void MapJournals(WebApplication app, FiguratorState state)
        {
            app.MapGet("/api/journals/{kind}", (HttpContext http, string kind) => WithJournals(http, state, kind, (company, user, journals) =>
            {
                var posted = bool.TryParse(http.Request.Query["posted"].ToString(), out var p) && p;
                return Json(Page(http, journals.OfType<JObject>().Where(j => ((bool?)j["Posted"] ?? false) == posted).Select(j => new JObject
                {
                    ["JournalId"] = j["JournalId"],
                    ["Name"] = j["Name"],
                    ["Posted"] = j["Posted"] ?? false,
                    ["ChangeTracking"] = j["ChangeTracking"],
                })));
            }));

            app.MapGet("/api/journals/{kind}/{journalId}", (HttpContext http, string kind, string journalId) => WithJournal(http, state, kind, journalId, (company, user, journal) =>
                Json(JournalOut(company, kind, journal))));

            app.MapPost("/api/journals/{kind}", async (HttpContext http, string kind) =>
            {
                var body = await ReadBody(http);
                return WithJournals(http, state, kind, (company, user, journals) =>
                {
                    if (body == null)
                    {
                        return Error(StatusCodes.Status400BadRequest, "The journal is not valid JSON.");
                    }

                    var journalId = (string)body["JournalId"];
                    if (string.IsNullOrWhiteSpace(journalId))
                    {
                        journalId = $"{kind.ToUpperInvariant()}-{journals.Count + 1}";
                    }

                    if (FindJournal(journals, journalId) != null)
                    {
                        return Error(StatusCodes.Status409Conflict, $"Journal {journalId} already exists.");
                    }

                    var journal = new JObject
                    {
                        ["Id"] = string.IsNullOrEmpty((string)body["Id"]) ? journalId : (string)body["Id"],
                        ["JournalId"] = journalId,
                        ["Name"] = body["Name"],
                        ["Posted"] = false,
                        ["ChangeTracking"] = Changed(null, user),
                        ["Lines"] = new JArray(),
                    };
                    journals.Add(journal);
                    return Json(JournalOut(company, kind, journal), StatusCodes.Status201Created);
                });
            });

            // The lock is held per user: taking it succeeds when it is free or already the user's.
            app.MapPost("/api/journals/{kind}/{journalId}/lock", (HttpContext http, string kind, string journalId) => WithJournal(http, state, kind, journalId, (company, user, journal) =>
            {
                var holder = (string)journal["LockedBy"];
                var free = string.IsNullOrEmpty(holder) || holder == user;
                if (free)
                {
                    journal["LockedBy"] = user;
                }

                return Json(new { LockAttemptSuccessful = free, IsLockedByMe = free });
            }));

            // Releasing needs no ownership: the app takes over a journal by unlocking and locking again.
            app.MapDelete("/api/journals/{kind}/{journalId}/lock", (HttpContext http, string kind, string journalId) => WithJournal(http, state, kind, journalId, (company, user, journal) =>
            {
                journal.Remove("LockedBy");
                return Results.NoContent();
            }));

            app.MapPost("/api/journals/{kind}/{journalId}/lines", async (HttpContext http, string kind, string journalId) =>
            {
                var body = await ReadBody(http);
                return WithEditableJournal(http, state, kind, journalId, (company, user, journal, lines) =>
                {
                    if (body == null || FindProduct(company, (string)body["ProductId"]) == null)
                    {
                        return Error(StatusCodes.Status400BadRequest, $"Product {(string)body?["ProductId"]} does not exist.");
                    }

                    var line = LineIn(body);
                    line["Id"] = Guid.NewGuid().ToString();
                    line["JournalId"] = journal["JournalId"];
                    lines.Add(line);
                    journal["ChangeTracking"] = Changed(journal, user);
                    return Json(LineOut(company, kind, line), StatusCodes.Status201Created);
                });
            });

            app.MapPut("/api/journals/{kind}/{journalId}/lines/{lineId}", async (HttpContext http, string kind, string journalId, string lineId) =>
            {
                var body = await ReadBody(http);
                return WithEditableJournal(http, state, kind, journalId, (company, user, journal, lines) =>
                {
                    var line = lines.OfType<JObject>().FirstOrDefault(l => (string)l["Id"] == lineId);
                    if (line == null)
                    {
                        return Error(StatusCodes.Status404NotFound, $"Line {lineId} does not exist.");
                    }

                    if (body == null)
                    {
                        return Error(StatusCodes.Status400BadRequest, "The line is not valid JSON.");
                    }

                    var updated = LineIn(body);
                    updated["Id"] = lineId;
                    updated["JournalId"] = journal["JournalId"];
                    line.Replace(updated);
                    journal["ChangeTracking"] = Changed(journal, user);
                    return Json(LineOut(company, kind, updated));
                });
            });

            app.MapDelete("/api/journals/{kind}/{journalId}/lines/{lineId}", (HttpContext http, string kind, string journalId, string lineId) =>
                WithEditableJournal(http, state, kind, journalId, (company, user, journal, lines) =>
                {
                    var line = lines.FirstOrDefault(l => (string)l["Id"] == lineId);
                    if (line == null)
                    {
                        return Error(StatusCodes.Status404NotFound, $"Line {lineId} does not exist.");
                    }

                    line.Remove();
                    journal["ChangeTracking"] = Changed(journal, user);
                    return Results.NoContent();
                }));

            app.MapPost("/api/journals/{kind}/{journalId}/commit", (HttpContext http, string kind, string journalId) =>
                WithEditableJournal(http, state, kind, journalId, (company, user, journal, lines) =>
                {
                    var error = kind == "stocktake" ? CommitStockTake(company, lines) : CommitTransfer(company, lines);
                    if (error != null)
                    {
                        return Error(StatusCodes.Status422UnprocessableEntity, error);
                    }

                    journal["Posted"] = true;
                    journal.Remove("LockedBy");
                    journal["ChangeTracking"] = Changed(journal, user);
                    return Json(JournalOut(company, kind, journal));
                }));

            app.MapGet("/api/products/{productId}/batches", (HttpContext http, string productId) => WithCompany(http, state, company =>
                Tracking(http, company, productId, "Batches", "BatchId", "BatchId")));

            app.MapPost("/api/products/{productId}/batches", async (HttpContext http, string productId) =>
            {
                var body = await ReadBody(http);
                return WithCompany(http, state, company => AddTracking(company, productId, "Batches", (string)body?["BatchId"], "BatchId"));
            });

            app.MapGet("/api/products/{productId}/serials", (HttpContext http, string productId) => WithCompany(http, state, company =>
                Tracking(http, company, productId, "Serials", "SerialId", "Serial")));

            app.MapPost("/api/products/{productId}/serials", async (HttpContext http, string productId) =>
            {
                var body = await ReadBody(http);
                return WithCompany(http, state, company => AddTracking(company, productId, "Serials", (string)body?["Serial"], "Serial"));
            });
        }

        /// <summary>
        /// Sets each counted location (and batch/serial) to the counted quantity. A product tracked
        /// by batch or serial is counted per batch or serial, so a line without one is refused.
        /// </summary>
        private static string CommitStockTake(JObject company, JArray lines)
        {
            var counted = lines.Where(l => l["Counted"] != null && l["Counted"].Type != JTokenType.Null).ToList();
            var untracked = counted.FirstOrDefault(l => Untracked(FindProduct(company, (string)l["ProductId"]), l));
            if (untracked != null)
            {
                return $"Product {(string)untracked["ProductId"]} needs a batch or serial number.";
            }

            foreach (var line in counted)
            {
                var product = FindProduct(company, (string)line["ProductId"]);
                var rows = StockRows(product, line, "WarehouseId", "LocationId").ToList();
                var row = rows.FirstOrDefault() ?? AddStockRow(product, line, "WarehouseId", "LocationId");
                rows.Skip(1).ToList().ForEach(r => r.Remove());
                row["OnHand"] = (decimal)line["Counted"];
            }

            return null;
        }

        /// <summary>Moves each line's quantity; nothing moves when a source holds too little.</summary>
        private static string CommitTransfer(JObject company, JArray lines)
        {
            foreach (var line in lines)
            {
                var product = FindProduct(company, (string)line["ProductId"]);
                if (Untracked(product, line))
                {
                    return $"Product {(string)line["ProductId"]} needs a batch or serial number.";
                }

                var available = StockRows(product, line, "WarehouseId", "LocationId").Sum(Available);
                if ((decimal?)line["Quantity"] > available)
                {
                    return $"Only {available} of {(string)line["ProductId"]} available at {(string)line["LocationId"]}.";
                }
            }

            foreach (var line in lines)
            {
                var product = FindProduct(company, (string)line["ProductId"]);
                var quantity = (decimal?)line["Quantity"] ?? 0;
                var source = StockRows(product, line, "WarehouseId", "LocationId").First();
                source["OnHand"] = ((decimal?)source["OnHand"] ?? 0) - quantity;
                var target = StockRows(product, line, "ToWarehouseId", "ToLocationId").FirstOrDefault() ?? AddStockRow(product, line, "ToWarehouseId", "ToLocationId");
                target["OnHand"] = ((decimal?)target["OnHand"] ?? 0) + quantity;
            }

            return null;
        }

        /// <summary>The product's stock rows at the line's warehouse/location, batch and serial.</summary>
        private static IEnumerable<JObject> StockRows(JToken product, JToken line, string warehouseField, string locationField)
        {
            return Items(product, "Stock").OfType<JObject>().Where(s =>
                (string)s["WarehouseId"] == (string)line[warehouseField]
                && (string)s["LocationId"] == (string)line[locationField]
                && Same((string)s["BatchId"], (string)line["BatchId"])
                && Same((string)s["SerialId"], (string)line["SerialNumber"]));
        }

        private static JObject AddStockRow(JToken product, JToken line, string warehouseField, string locationField)
        {
            if (product["Stock"] is not JArray stock)
            {
                product["Stock"] = stock = new JArray();
            }

            var row = new JObject { ["WarehouseId"] = line[warehouseField], ["LocationId"] = line[locationField], ["OnHand"] = 0m };
            if (!string.IsNullOrEmpty((string)line["BatchId"]))
            {
                row["BatchId"] = line["BatchId"];
            }

            if (!string.IsNullOrEmpty((string)line["SerialNumber"]))
            {
                row["SerialId"] = line["SerialNumber"];
            }

            stock.Add(row);
            return row;
        }

        private static bool Untracked(JToken product, JToken line)
        {
            return ((bool?)product?["BatchTracked"] == true && string.IsNullOrEmpty((string)line["BatchId"]))
                || ((bool?)product?["SerialTracked"] == true && string.IsNullOrEmpty((string)line["SerialNumber"]));
        }

        private static bool Same(string a, string b) => (a ?? string.Empty) == (b ?? string.Empty);

        /// <summary>The batches (or serials) of a product: those in its stock and those registered.</summary>
        private static IResult Tracking(HttpContext http, JObject company, string productId, string listName, string stockField, string field)
        {
            var product = FindProduct(company, productId);
            if (product == null)
            {
                return Error(StatusCodes.Status404NotFound, $"Product {productId} does not exist.");
            }

            var ids = Items(product, "Stock").Select(s => (string)s[stockField]).Concat(Items(product, listName).Select(t => (string)t))
                .Where(id => !string.IsNullOrEmpty(id)).Distinct();
            return Json(Page(http, ids.Select(id => new JObject { [field] = id })));
        }

        private static IResult AddTracking(JObject company, string productId, string listName, string id, string field)
        {
            var product = FindProduct(company, productId);
            if (product == null)
            {
                return Error(StatusCodes.Status404NotFound, $"Product {productId} does not exist.");
            }

            if (string.IsNullOrWhiteSpace(id) || Items(product, listName).Any(t => (string)t == id))
            {
                return Error(StatusCodes.Status400BadRequest, $"{field} missing or already registered.");
            }

            if (product[listName] is not JArray list)
            {
                product[listName] = list = new JArray();
            }

            list.Add(id);
            return Json(new JObject { [field] = id }, StatusCodes.Status201Created);
        }

        private static JObject JournalOut(JObject company, string kind, JObject journal)
        {
            var result = (JObject)journal.DeepClone();
            result.Remove("LockedBy");
            result["Lines"] = new JArray(Items(journal, "Lines").Select(l => LineOut(company, kind, l)));
            return result;
        }

        /// <summary>
        /// A line as the API returns it: text and unit from the product, the order-line dimensions
        /// from the line, and for a stock take the quantity on hand where it is counted.
        /// </summary>
        private static JObject LineOut(JObject company, string kind, JToken line)
        {
            var result = (JObject)line.DeepClone();
            var product = FindProduct(company, (string)line["ProductId"]);
            result["Text"] ??= product?["Name"];
            if (kind == "stocktake")
            {
                result["Quantity"] = StockRows(product, line, "WarehouseId", "LocationId").Sum(s => (decimal?)s["OnHand"] ?? 0);
            }

            result["OrderLine"] = new JObject
            {
                ["FK_ProductId"] = line["ProductId"],
                ["FK_UnitId"] = product?["StockUnit"] ?? product?["BaseUnit"],
                ["LineText"] = result["Text"],
                ["DpabProductDimension"] = new JObject
                {
                    ["DpabStorage"] = new JObject { ["LocationId"] = line["LocationId"] },
                    ["DpabTracking"] = new JObject { ["BatchId"] = line["BatchId"], ["SerialId"] = line["SerialNumber"] },
                },
            };
            return result;
        }

        /// <summary>The fields of a line the client may set.</summary>
        private static JObject LineIn(JObject body)
        {
            var line = new JObject();
            foreach (var name in new[] { "ProductId", "Text", "WarehouseId", "LocationId", "BatchId", "SerialNumber", "WorkOrderID", "Quantity", "Counted", "ToWarehouseId", "ToLocationId" })
            {
                var value = body.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
                if (value != null && value.Type != JTokenType.Null)
                {
                    line[name] = value;
                }
            }

            return line;
        }

        private static JObject Changed(JToken journal, string user)
        {
            var now = DateTime.UtcNow;
            return new JObject
            {
                ["CreatedBy"] = journal?["ChangeTracking"]?["CreatedBy"] ?? user,
                ["CreatedDate"] = journal?["ChangeTracking"]?["CreatedDate"] ?? now,
                ["ChangedBy"] = user,
                ["ChangedDate"] = now,
            };
        }

        private static JObject FindJournal(JArray journals, string journalId)
        {
            return journals.OfType<JObject>().FirstOrDefault(j => (string)j["JournalId"] == journalId);
        }

        private static async Task<JObject> ReadBody(HttpContext http)
        {
            try
            {
                using var reader = new StreamReader(http.Request.Body);
                return JObject.Parse(await reader.ReadToEndAsync());
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        /// <summary>Runs the handler with the company's journals of the kind, and the signed-in user.</summary>
        private static IResult WithJournals(HttpContext http, FiguratorState state, string kind, Func<JObject, string, JArray, IResult> handler)
        {
            if (!JournalKinds.TryGetValue(kind, out var listName))
            {
                return Error(StatusCodes.Status404NotFound, $"No journals of kind {kind}.");
            }

            var user = state.Session(http.Request.Headers[TokenHeader].ToString())?.UserName;
            return WithCompany(http, state, company =>
            {
                if (company[listName] is not JArray journals)
                {
                    company[listName] = journals = new JArray();
                }

                // Lines are identified by a Guid, which the server gives each line it holds.
                foreach (var line in journals.SelectMany(j => Items(j, "Lines")).OfType<JObject>().Where(l => !Guid.TryParse((string)l["Id"], out _)))
                {
                    line["Id"] = Guid.NewGuid().ToString();
                }

                return handler(company, user, journals);
            });
        }

        private static IResult WithJournal(HttpContext http, FiguratorState state, string kind, string journalId, Func<JObject, string, JObject, IResult> handler)
        {
            return WithJournals(http, state, kind, (company, user, journals) =>
            {
                var journal = FindJournal(journals, journalId);
                return journal == null
                    ? Error(StatusCodes.Status404NotFound, $"Journal {journalId} does not exist.")
                    : handler(company, user, journal);
            });
        }

        /// <summary>A posted journal, or one another user holds locked, cannot be changed.</summary>
        private static IResult WithEditableJournal(HttpContext http, FiguratorState state, string kind, string journalId, Func<JObject, string, JObject, JArray, IResult> handler)
        {
            return WithJournal(http, state, kind, journalId, (company, user, journal) =>
            {
                if ((bool?)journal["Posted"] == true)
                {
                    return Error(StatusCodes.Status409Conflict, $"Journal {journalId} is posted.");
                }

                var holder = (string)journal["LockedBy"];
                if (!string.IsNullOrEmpty(holder) && holder != user)
                {
                    return Error(StatusCodes.Status409Conflict, $"Journal {journalId} is locked by {holder}.");
                }

                if (journal["Lines"] is not JArray lines)
                {
                    journal["Lines"] = lines = new JArray();
                }

                return handler(company, user, journal, lines);
            });
        }
    }
}

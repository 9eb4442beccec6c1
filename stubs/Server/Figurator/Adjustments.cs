// Stands in for the Figurator ERP's product causes and adjustment journals: the causes a stock
// adjustment is booked with (seed Companies[].ProductCauses) and adjustment journals, created with
// their lines and then committed, which changes the stock at each line's warehouse, location,
// batch and serial by the line's quantity (negative takes out; nothing changes when a place holds
// too little).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Figurator
{
    public static partial class FiguratorApi
    {
        private static void MapAdjustments(WebApplication app, FiguratorState state)
        {
            app.MapGet("/api/productcauses", (HttpContext http) => WithCompany(http, state, company =>
                Json(Page(http, Items(company, "ProductCauses").Select(c => new JObject
                {
                    ["ProductCauseId"] = c["ProductCauseId"],
                    ["ProductCauseDescription"] = c["Description"],
                })))));

            app.MapPost("/api/journals/adjustment", async (HttpContext http) =>
            {
                var body = await ReadBody(http);
                return WithCompany(http, state, company =>
                {
                    if (body == null)
                    {
                        return Error(StatusCodes.Status400BadRequest, "The journal is not valid JSON.");
                    }

                    var missing = Items(body, "Lines").Select(l => (string)l["ProductId"]).FirstOrDefault(id => FindProduct(company, id) == null);
                    if (missing != null || !Items(body, "Lines").Any())
                    {
                        return Error(StatusCodes.Status400BadRequest, missing == null ? "The journal has no lines." : $"Product {missing} does not exist.");
                    }

                    if (company["AdjustmentJournals"] is not JArray journals)
                    {
                        company["AdjustmentJournals"] = journals = new JArray();
                    }

                    var journal = (JObject)body.DeepClone();
                    journal["JournalId"] = $"ADJUSTMENT-{journals.Count + 1}";
                    journal["Posted"] = false;
                    journals.Add(journal);
                    return Json(journal, StatusCodes.Status201Created);
                });
            });

            app.MapPost("/api/journals/adjustment/{journalId}/commit", (HttpContext http, string journalId) => WithCompany(http, state, company =>
            {
                var journal = Items(company, "AdjustmentJournals").OfType<JObject>().FirstOrDefault(j => (string)j["JournalId"] == journalId);
                if (journal == null)
                {
                    return Error(StatusCodes.Status404NotFound, $"Journal {journalId} does not exist.");
                }

                if ((bool?)journal["Posted"] == true)
                {
                    return Error(StatusCodes.Status409Conflict, $"Journal {journalId} is already posted.");
                }

                var lines = Items(journal, "Lines").ToList();
                foreach (var line in lines)
                {
                    var quantity = (decimal?)line["Quantity"] ?? 0;
                    var available = StockRows(FindProduct(company, (string)line["ProductId"]), line, "WarehouseId", "LocationId").Sum(Available);
                    if (quantity < 0 && available < -quantity)
                    {
                        return Error(StatusCodes.Status422UnprocessableEntity, $"Only {available} of {(string)line["ProductId"]} available at {(string)line["LocationId"]}.");
                    }
                }

                foreach (var line in lines)
                {
                    var product = FindProduct(company, (string)line["ProductId"]);
                    var row = StockRows(product, line, "WarehouseId", "LocationId").FirstOrDefault() ?? AddStockRow(product, line, "WarehouseId", "LocationId");
                    row["OnHand"] = ((decimal?)row["OnHand"] ?? 0) + ((decimal?)line["Quantity"] ?? 0);
                }

                journal["Posted"] = true;
                return Json(journal);
            }));
        }
    }
}

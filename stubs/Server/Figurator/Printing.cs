// Stands in for the Figurator ERP's printing (the paths Dpab.Figurator.Libs calls: api/printers,
// api/printing/labels): the company's printers (seed Companies[].Printers) and the print jobs sent to
// them, kept in the company's PrintJobs. api/printing/jobs, the stand-in's own path, reads the jobs back.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Figurator
{
    public static partial class FiguratorApi
    {
        private static void MapPrinting(WebApplication app, FiguratorState state)
        {
            app.MapGet("/api/printers", (HttpContext http) => WithCompany(http, state, company =>
                Json(Items(company, "Printers").Select(p => (string)p))));

            // A label of a sales order is its pick list: what is left to deliver on each line.
            app.MapPost("/api/printing/labels", async (HttpContext http) =>
            {
                var body = await ReadBody(http);
                return WithSalesOrder(http, state, (string)body?["SalesOrderId"] ?? string.Empty, (company, user, order) =>
                    Print(company, user, (string)body["PrinterName"], "Plocklista", order, Items(order, "Lines").Select(l => new JObject
                    {
                        ["ProductId"] = l["ProductId"],
                        ["LineText"] = l["LineText"],
                        ["Quantity"] = ((decimal?)l["Quantity"] ?? 0) - ((decimal?)l["DeliveredQuantity"] ?? 0),
                        ["UnitId"] = l["UnitId"],
                        ["LocationId"] = l["LocationId"],
                    }).Where(l => (decimal)l["Quantity"] > 0), body));
            });

            app.MapGet("/api/printing/jobs", (HttpContext http) => WithCompany(http, state, company =>
                Json(Items(company, "PrintJobs"))));
        }

        /// <summary>Sends the document of the order, with its lines, to one of the company's printers.</summary>
        private static IResult Print(JObject company, string user, string printer, string document, JToken order, IEnumerable<JObject> lines, JObject answer)
        {
            if (!Items(company, "Printers").Any(p => (string)p == printer))
            {
                return Error(StatusCodes.Status400BadRequest, $"Printer {printer} does not exist.");
            }

            if (company["PrintJobs"] is not JArray jobs)
            {
                company["PrintJobs"] = jobs = new JArray();
            }

            jobs.Add(new JObject
            {
                ["Printer"] = printer,
                ["Document"] = document,
                ["SalesOrderId"] = order["Id"],
                ["CustomerName"] = order["CustomerName"],
                ["Lines"] = new JArray(lines),
                ["User"] = user,
                ["Time"] = DateTime.Now,
            });
            return Json(answer);
        }
    }
}

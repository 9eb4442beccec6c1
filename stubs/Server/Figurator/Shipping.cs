// Stands in for the Figurator ERP's shipping REST API (the paths Dpab.Figurator.Libs calls:
// api/shipping/freightforwarders, api/shipping/deliverymethods, api/salesorders/shippinginfo): the
// company's freight forwarders and delivery methods, and the one of each set on a sales order.
// They live in seed["Figurator"].Companies[].FreightForwarders / DeliveryMethods; the orders change
// in memory.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Figurator
{
    public static partial class FiguratorApi
    {
        private static void MapShipping(WebApplication app, FiguratorState state)
        {
            app.MapGet("/api/shipping/freightforwarders", (HttpContext http) => WithCompany(http, state, company =>
                Json(Page(http, Items(company, "FreightForwarders").Select(f => new
                {
                    FreightForwarderID = (string)f["FreightForwarderID"],
                    Description = (string)f["Description"],
                })))));

            app.MapGet("/api/shipping/deliverymethods", (HttpContext http) => WithCompany(http, state, company =>
                Json(Page(http, Items(company, "DeliveryMethods").Select(d => new
                {
                    DeliveryMethodId = (string)d["DeliveryMethodId"],
                    Name = (string)d["Name"],
                })))));

            // The freight forwarder and/or delivery method given are set on the order (locked by the
            // user); each must be one of the company's. Answers the order's shipping info.
            app.MapPost("/api/salesorders/shippinginfo", async (HttpContext http) =>
            {
                var body = await ReadBody(http);
                var id = (string)body?["SalesOrder"]?["Id"];
                if (id == null)
                {
                    return Error(StatusCodes.Status400BadRequest, "The shipping info names no sales order.");
                }

                return WithLockedSalesOrder(http, state, id, (company, user, order) =>
                {
                    var info = body["ShippingInfo"] as JObject ?? new JObject();
                    var forwarder = (string)info["FreightForwarderID"];
                    var method = (string)info["DeliveryMethodId"];
                    if (forwarder != null && !Items(company, "FreightForwarders").Any(f => (string)f["FreightForwarderID"] == forwarder))
                    {
                        return Error(StatusCodes.Status400BadRequest, $"Freight forwarder {forwarder} does not exist.");
                    }

                    if (method != null && !Items(company, "DeliveryMethods").Any(d => (string)d["DeliveryMethodId"] == method))
                    {
                        return Error(StatusCodes.Status400BadRequest, $"Delivery method {method} does not exist.");
                    }

                    order["FreightForwarderID"] = forwarder ?? (string)order["FreightForwarderID"];
                    order["DeliveryMethodId"] = method ?? (string)order["DeliveryMethodId"];
                    return Json(new { FreightForwarderID = (string)order["FreightForwarderID"], DeliveryMethodId = (string)order["DeliveryMethodId"] });
                });
            });
        }
    }
}

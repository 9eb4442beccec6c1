// Stands in for the Figurator ERP's supplier API (one supplier by id, the list searched by name or
// id with paging), from seed["Figurator"].Companies[].Suppliers.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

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
        }
    }
}

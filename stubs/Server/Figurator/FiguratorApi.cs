// Stands in for the Figurator ERP's REST API (the server behind Dpab.Figurator.Libs): sign-in,
// companies, warehouses and their locations, pickable work orders, units, products with stock,
// computed from seed["Figurator"] and kept in memory.
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Figurator
{
    public static partial class FiguratorApi
    {
        private const string TokenHeader = "AuthorizationToken";

        /// <summary>
        /// Maps the routes. Paths are the SDK's ("/api/..."); a request under a prefix (the server
        /// row's suffix) reaches them through the host's rewrite. Every /api route except
        /// authenticate, companies and ping needs the token that authenticate handed out, and
        /// answers for the company the token was issued for.
        /// </summary>
        public static void Map(WebApplication app, JObject seed)
        {
            var state = new FiguratorState(seed?["Figurator"] as JObject ?? new JObject());

            app.MapPost("/authenticate", (HttpRequest request) => Authenticate(request, state));
            app.MapPost("/api/authenticate", (HttpRequest request) => Authenticate(request, state));

            app.MapGet("/api/ping", () => Results.Ok(new { Status = "OK" }));

            app.MapGet("/api/companies", () => Json(state.Companies.Select(c => new { NameId = (string)c["NameId"] })));

            app.MapGet("/api/warehouses", (HttpContext http) => WithCompany(http, state, company =>
                Json(Page(http, Items(company, "Warehouses").Select(w => new { WarehouseId = (string)w["WarehouseId"] })))));

            app.MapGet("/api/warehouses/{warehouseId}/locations", (HttpContext http, string warehouseId) => WithCompany(http, state, company =>
            {
                var warehouse = Items(company, "Warehouses").FirstOrDefault(w => (string)w["WarehouseId"] == warehouseId);
                if (warehouse == null)
                {
                    return Error(StatusCodes.Status404NotFound, $"Warehouse {warehouseId} does not exist.");
                }

                return Json(Page(http, Items(warehouse, "Locations").Select(l => Location(warehouseId, l))));
            }));

            // A work order can be picked against while it is released or started.
            app.MapGet("/api/workorders/pickable", (HttpContext http) => WithCompany(http, state, company =>
                Json(Page(http, Items(company, "WorkOrders")
                        .Where(w => PickableStatuses.Contains((string)w["Status"] ?? string.Empty, StringComparer.OrdinalIgnoreCase))
                        .Select(w => new { WorkOrderId = (string)w["WorkOrderId"] }))
                    .Data)));

            app.MapGet("/api/units", (HttpContext http) => WithCompany(http, state, company =>
                Json(Page(http, Items(company, "Units").Select(u => new
                {
                    UnitId = (string)u["UnitId"],
                    Description = (string)u["Description"],
                    NumberOfDecimals = (int?)u["NumberOfDecimals"],
                })))));

            app.MapGet("/api/products", (HttpContext http) => WithCompany(http, state, company =>
            {
                var field = http.Request.Query["searchField"].ToString();
                var query = http.Request.Query["query"].ToString();
                var products = Items(company, "Products").Where(p => Matches(p, field, query));
                return Json(Page(http, products.Select(p => Product(company, p, null, true, true, true))));
            }));

            app.MapGet("/api/products/{productId}", (HttpContext http, string productId) => WithCompany(http, state, company =>
            {
                var product = FindProduct(company, productId);
                if (product == null)
                {
                    return Error(StatusCodes.Status404NotFound, $"Product {productId} does not exist.");
                }

                var warehouse = http.Request.Query["warehouse"].ToString();
                return Json(Product(company, product, string.IsNullOrEmpty(warehouse) ? null : warehouse,
                    QueryBool(http, "withStandardLocations"), QueryBool(http, "withStockInformation"), QueryBool(http, "withActiveDimensions")));
            }));

            // The locations where the product has stock available, described as the warehouse names them.
            app.MapGet("/api/products/{productId}/locations", (HttpContext http, string productId) => WithCompany(http, state, company =>
            {
                var product = FindProduct(company, productId);
                if (product == null)
                {
                    return Error(StatusCodes.Status404NotFound, $"Product {productId} does not exist.");
                }

                var locations = Items(product, "Stock")
                    .GroupBy(s => ((string)s["WarehouseId"], (string)s["LocationId"]))
                    .Where(g => g.Sum(Available) > 0)
                    .Select(g => Location(g.Key.Item1, WarehouseLocation(company, g.Key.Item1, g.Key.Item2) ?? new JObject { ["LocationId"] = g.Key.Item2 }));
                return Json(Page(http, locations));
            }));

            MapJournals(app, state);
            MapSalesOrders(app, state);
            MapAdjustments(app, state);
            MapPurchases(app, state);
            MapShipping(app, state);
            MapPrinting(app, state);
        }

        private static readonly string[] PickableStatuses = { "Released", "Started" };

        private static async Task<IResult> Authenticate(HttpRequest request, FiguratorState state)
        {
            JObject body;
            try
            {
                using var reader = new StreamReader(request.Body);
                body = JObject.Parse(await reader.ReadToEndAsync());
            }
            catch (JsonException)
            {
                return Error(StatusCodes.Status400BadRequest, "The sign-in request is not valid JSON.");
            }

            var userName = Field(body, "UserName");
            var password = Field(body, "Password");
            var companyId = Field(body, "CompanyId");

            var user = state.Users.FirstOrDefault(u => string.Equals((string)u["UserName"], userName, StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user["Password"] != password)
            {
                return Error(StatusCodes.Status401Unauthorized, "Unknown user or wrong password.");
            }

            // Without a company the user's first company is used; a named one must be one of hers.
            var allowed = Items(user, "Companies").Select(c => (string)c).ToList();
            var company = string.IsNullOrEmpty(companyId) ? allowed.FirstOrDefault() : allowed.FirstOrDefault(c => c == companyId);
            if (company == null || state.Company(company) == null)
            {
                return Error(StatusCodes.Status401Unauthorized, $"The user has no access to company {companyId}.");
            }

            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            state.AddSession(token, (string)user["UserName"], company);
            return Json(new { Token = token });
        }

        /// <summary>Runs the handler for the company of the request's token, or answers 401.</summary>
        private static IResult WithCompany(HttpContext http, FiguratorState state, Func<JObject, IResult> handler)
        {
            var token = http.Request.Headers[TokenHeader].ToString();
            var session = state.Session(token);
            if (session == null)
            {
                return Error(StatusCodes.Status401Unauthorized, "Sign in first (AuthorizationToken missing or unknown).");
            }

            lock (state)
            {
                return handler(state.Company(session.CompanyId));
            }
        }

        private static JObject Location(string warehouseId, JToken location)
        {
            return new JObject
            {
                ["Id"] = (string)location["LocationId"],
                ["FK_WarehouseId"] = warehouseId,
                ["LocationId"] = (string)location["LocationId"],
                ["Description"] = (string)location["Description"],
            };
        }

        /// <summary>Page "page" (from 1) of "pageSize" items after "skip" items, with the full count.</summary>
        private static PageResult<T> Page<T>(HttpContext http, IEnumerable<T> items)
        {
            var all = items.ToList();
            var page = Math.Max(1, QueryInt(http, "page", 1));
            var pageSize = Math.Max(1, QueryInt(http, "pageSize", 50));
            var skip = Math.Max(0, QueryInt(http, "skip", 0));
            return new PageResult<T>
            {
                Data = all.Skip(skip).Skip((page - 1) * pageSize).Take(pageSize).ToList(),
                Meta = new PageMeta { TotalCount = all.Count },
            };
        }

        private static JToken FindProduct(JObject company, string productId)
        {
            return Items(company, "Products").FirstOrDefault(p => string.Equals((string)p["Id"], productId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Barcode search matches the barcode exactly; any other search the id or a part of the name.</summary>
        private static bool Matches(JToken product, string field, string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return true;
            }

            if (string.Equals(field, "Barcode", StringComparison.OrdinalIgnoreCase))
            {
                return (string)product["Barcode"] == query;
            }

            return string.Equals((string)product["Id"], query, StringComparison.OrdinalIgnoreCase)
                || ((string)product["Name"] ?? string.Empty).Contains(query, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>On hand less reserved.</summary>
        private static decimal Available(JToken stock)
        {
            return ((decimal?)stock["OnHand"] ?? 0) - ((decimal?)stock["Reserved"] ?? 0);
        }

        private static JToken WarehouseLocation(JObject company, string warehouseId, string locationId)
        {
            var warehouse = Items(company, "Warehouses").FirstOrDefault(w => (string)w["WarehouseId"] == warehouseId);
            return Items(warehouse, "Locations").FirstOrDefault(l => (string)l["LocationId"] == locationId);
        }

        /// <summary>The product as the API returns it; stock and standard locations of one warehouse when one is given.</summary>
        private static JObject Product(JObject company, JToken product, string warehouseId, bool withStandardLocations, bool withStock, bool withDimensions)
        {
            bool InWarehouse(JToken t) => warehouseId == null || (string)t["WarehouseId"] == warehouseId;
            JObject Setup(string name) => new JObject { ["FK_UnitId"] = (string)product[name] ?? (string)product["BaseUnit"] };

            var result = new JObject
            {
                ["Id"] = (string)product["Id"],
                ["Name"] = (string)product["Name"],
                ["Barcode"] = (string)product["Barcode"],
                ["BaseUnit"] = (string)product["BaseUnit"],
                ["StockSetup"] = Setup("StockUnit"),
                ["PurchaseSetup"] = Setup("PurchaseUnit"),
                ["SalesSetup"] = Setup("SalesUnit"),
            };

            if (withStandardLocations)
            {
                result["ProductStandardLocations"] = new JArray(Items(product, "StandardLocations").Where(InWarehouse)
                    .Select(l => new JObject { ["WarehouseId"] = (string)l["WarehouseId"], ["LocationId"] = (string)l["LocationId"] }));
            }

            if (withStock)
            {
                result["ProductStock"] = new JArray(Items(product, "Stock").Where(InWarehouse)
                    .GroupBy(s => ((string)s["WarehouseId"], (string)s["LocationId"], (string)s["BatchId"], (string)s["SerialId"]))
                    .Select(g => new JObject
                    {
                        ["WarehouseId"] = g.Key.Item1,
                        ["LocationId"] = g.Key.Item2,
                        // Empty, not null, without a batch / serial: the app matches stock rows against
                        // the (never null) batch and serial fields.
                        ["TrackingBatchId"] = g.Key.Item3 ?? string.Empty,
                        ["TrackingSerialId"] = g.Key.Item4 ?? string.Empty,
                        ["StockQuantity"] = g.Sum(s => (decimal?)s["OnHand"] ?? 0),
                        ["Available"] = g.Sum(Available),
                    }));
            }

            if (withDimensions)
            {
                result["ActiveTransactionDimensions"] = new JObject
                {
                    ["LocationIdDimensionActive"] = (bool?)product["LocationTracked"] ?? false,
                    ["BatchIdDimensionActive"] = (bool?)product["BatchTracked"] ?? false,
                    ["SerialIdDimensionActive"] = (bool?)product["SerialTracked"] ?? false,
                };
            }

            return result;
        }

        /// <summary>A with-flag of the product query; one that is not given counts as asked for.</summary>
        private static bool QueryBool(HttpContext http, string name)
        {
            return !bool.TryParse(http.Request.Query[name].ToString(), out var value) || value;
        }

        private static int QueryInt(HttpContext http, string name, int fallback)
        {
            return int.TryParse(http.Request.Query[name].ToString(), out var value) ? value : fallback;
        }

        private static IEnumerable<JToken> Items(JToken owner, string name)
        {
            return owner?[name] as JArray ?? new JArray();
        }

        private static string Field(JObject body, string name)
        {
            return (string)body.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        private static IResult Json(object value, int status = StatusCodes.Status200OK)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json", null, status);
        }

        private static IResult Error(int status, string message)
        {
            return Json(new { Message = message }, status);
        }

        private sealed class PageResult<T>
        {
            public List<T> Data { get; set; }
            public PageMeta Meta { get; set; }
        }

        private sealed class PageMeta
        {
            public int TotalCount { get; set; }
        }
    }

    /// <summary>The Figurator data of the seed, and the sessions handed out since start.</summary>
    internal sealed class FiguratorState
    {
        private readonly JObject _data;
        private readonly Dictionary<string, FiguratorSession> _sessions = new Dictionary<string, FiguratorSession>();

        public FiguratorState(JObject data)
        {
            _data = (JObject)data.DeepClone();
        }

        public IEnumerable<JObject> Companies => (_data["Companies"] as JArray ?? new JArray()).OfType<JObject>();

        public IEnumerable<JObject> Users => (_data["Users"] as JArray ?? new JArray()).OfType<JObject>();

        public JObject Company(string nameId) => Companies.FirstOrDefault(c => (string)c["NameId"] == nameId);

        public void AddSession(string token, string userName, string companyId)
        {
            lock (_sessions)
            {
                _sessions[token] = new FiguratorSession { UserName = userName, CompanyId = companyId };
            }
        }

        public FiguratorSession Session(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            lock (_sessions)
            {
                return _sessions.TryGetValue(token, out var session) ? session : null;
            }
        }
    }

    internal sealed class FiguratorSession
    {
        public string UserName { get; set; }
        public string CompanyId { get; set; }
    }
}

// Stands in for the Figurator ERP's REST API (the server behind Dpab.Figurator.Libs): sign-in,
// companies, warehouses and their locations, pickable work orders and units, computed from
// seed["Figurator"] and kept in memory.
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Figurator
{
    public static class FiguratorApi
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

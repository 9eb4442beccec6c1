// Business-server stand-in: the catch-all endpoint that stands in for the Galbemex JSON services
// (Logistik, OO4Svc, AuthService, MainService, PrintService). The app calls
// Protocol://Address:Port/Suffix + Service + "/" + Method, so the last two path segments choose the
// handler; any suffix and repeated slashes are tolerated.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logistik.Server.Galbemex
{
    public static partial class GalbemexApi
    {
        /// <summary>One handler per "Service/Method" (names compared without case: the app spells
        /// e.g. OO4Svc/Getarticle and AuthService/LogOut).</summary>
        static readonly Dictionary<string, Func<ServerState, JObject, JObject>> Handlers =
            new Dictionary<string, Func<ServerState, JObject, JObject>>(StringComparer.OrdinalIgnoreCase);

        static GalbemexApi()
        {
            AddMainService();
            AddAuthService();
            AddLogistik();
            AddOO4Svc();
            AddOrders();
            AddPurchases();
            AddPrinting();
            AddOrderEntry();
        }

        public static void Map(WebApplication app, ServerState state)
        {
            app.MapMethods("{**path}", new[] { "GET", "POST" }, async context =>
            {
                var segments = (context.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
                var key = segments.Length >= 2 ? segments[^2] + "/" + segments[^1] : "/" + string.Join("/", segments);

                if (!Handlers.TryGetValue(key, out var handler))
                {
                    app.Logger.LogWarning("{Method} {Key}: unknown", context.Request.Method, key);
                    await Write(context, 404, Fail($"Okänd tjänst eller metod: {key}"));
                    return;
                }

                JObject request;
                try
                {
                    using var reader = new StreamReader(context.Request.Body);
                    var text = await reader.ReadToEndAsync();
                    request = string.IsNullOrWhiteSpace(text) || text.Trim() == "null" ? new JObject() : SeedLoader.Parse(text);
                }
                catch (JsonException ex)
                {
                    await Write(context, 400, Fail($"{key}: felaktig JSON i anropet: {ex.Message}"));
                    return;
                }

                JObject response;
                try
                {
                    lock (state.Sync)
                        response = handler(state, request);
                }
                catch (Exception ex)
                {
                    app.Logger.LogError(ex, "{Key} failed", key);
                    await Write(context, 500, Fail($"{key}: {ex.Message}"));
                    return;
                }

                app.Logger.LogInformation("{Method} {Key}: State {State}", context.Request.Method, key, (int?)response["State"]);
                await Write(context, 200, response["__list"] ?? response);
            });
        }

        /// <summary>Writes the answer; a handler that must answer with a bare JSON list returns it
        /// as the "__list" member.</summary>
        static Task Write(HttpContext context, int status, JToken body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(body.ToString(Formatting.None));
        }

        // ---- response helpers ----

        /// <summary>A success answer: the body's members plus State 0.</summary>
        internal static JObject Ok(object body = null)
        {
            var o = body == null ? new JObject() : body as JObject ?? JObject.FromObject(body);
            o["State"] = 0;
            o["ErrorMessage"] = null;
            return o;
        }

        /// <summary>A failure answer: State -1 and the message.</summary>
        internal static JObject Fail(string message) => new JObject { ["State"] = -1, ["ErrorMessage"] = message };

        /// <summary>Copies the named members of a seed object (missing ones as null).</summary>
        internal static JObject Pick(JObject source, params string[] names)
        {
            var o = new JObject();
            foreach (var n in names)
                o[n] = source?[n]?.DeepClone();
            return o;
        }

        // ---- request readers (member names compared without case, as Newtonsoft does) ----

        internal static JToken Get(this JObject req, string name) => req.GetValue(name, StringComparison.OrdinalIgnoreCase);

        internal static string Str(this JObject req, string name)
        {
            var t = req.Get(name);
            return t == null || t.Type == JTokenType.Null ? null : (string)t;
        }

        internal static int Int(this JObject req, string name, int fallback = 0)
        {
            var t = req.Get(name);
            return t == null || t.Type == JTokenType.Null ? fallback : (int)t;
        }

        internal static double Dbl(this JObject req, string name)
        {
            var t = req.Get(name);
            return t == null || t.Type == JTokenType.Null ? 0 : (double)t;
        }

        internal static bool Bool(this JObject req, string name, bool fallback = false)
        {
            var t = req.Get(name);
            return t == null || t.Type == JTokenType.Null ? fallback : (bool)t;
        }

        internal static DateTime? Date(this JObject req, string name)
        {
            var t = req.Get(name);
            return t == null || t.Type == JTokenType.Null ? null : (DateTime?)t;
        }
    }
}

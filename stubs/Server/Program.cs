// Business-server stand-in: serves the Galbemex JSON services (POST .../{Service}/{Method}) and the
// Figurator REST API on loopback, computed from seed.json and from what the app reported before.
using Logistik.Server.Figurator;
using Logistik.Server.Galbemex;
using Newtonsoft.Json.Linq;

namespace Logistik.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = ServerHost.Build(args);
            app.Run();
        }
    }

    public static class ServerHost
    {
        /// <summary>Builds the server; tests start it on a free loopback port with --urls.
        /// <c>--seed PATH</c> chooses the seed file (default: seed.json beside the assembly).</summary>
        public static WebApplication Build(string[] args)
        {
            var seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
            var rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seed" && i + 1 < args.Length)
                    seedPath = args[++i];
                else
                    rest.Add(args[i]);
            }

            var seed = SeedLoader.Load(seedPath);

            var builder = WebApplication.CreateBuilder(rest.ToArray());
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            // The state is a service too, so a test can read what the app reported (print jobs, e-mails).
            var state = new ServerState(seed);
            builder.Services.AddSingleton(state);
            var app = builder.Build();

            // Figurator paths: the SDK's base URL can carry any suffix; the API is what follows "/api/",
            // and the login call is ".../authenticate".
            app.Use((context, next) =>
            {
                var path = context.Request.Path.Value ?? "/";
                var idx = path.IndexOf("/api/", StringComparison.OrdinalIgnoreCase);
                if (idx < 0 && path.EndsWith("/api", StringComparison.OrdinalIgnoreCase))
                    idx = path.Length - 4;
                if (idx > 0)
                    context.Request.Path = path.Substring(idx);
                else if (path.EndsWith("/authenticate", StringComparison.OrdinalIgnoreCase))
                    context.Request.Path = "/authenticate";
                return next(context);
            });

            app.UseRouting();

            FiguratorApi.Map(app, seed);
            GalbemexApi.Map(app, state);

            return app;
        }
    }
}

// Business-server stand-in: serves the Galbemex JSON services (POST .../{Service}/{Method}) and the
// Figurator REST API on loopback, computed from seed.json and from what the app reported before.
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
        /// <summary>Builds the server; tests start it on a free loopback port with --urls.</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            return app;
        }
    }
}

using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using Dpab.Figurator.Libs.Sdk.Features.Application.Context;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Logistik.Tests
{
    /// <summary>The server stand-in, started in-process on a free loopback port.</summary>
    public sealed class Server : IDisposable
    {
        readonly Microsoft.AspNetCore.Builder.WebApplication app;
        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/";
        /// <summary>A list of the server's state, e.g. its printJobs and sentEmails.</summary>
        public Newtonsoft.Json.Linq.JArray List(string name) => ((Logistik.Server.ServerState)app.Services.GetService(typeof(Logistik.Server.ServerState))).List(name);

        public Server(params string[] args)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            app = Logistik.Server.ServerHost.Build(new[] { "--urls", "http://127.0.0.1:" + Port, "--hostBuilder:reloadConfigOnChange=false" }.Concat(args).ToArray());
            app.StartAsync().GetAwaiter().GetResult();
        }

        public void Dispose() { app.StopAsync().GetAwaiter().GetResult(); app.DisposeAsync().AsTask().GetAwaiter().GetResult(); }
    }

    /// <summary>
    /// The app booted on the Device stand-in. Each phone loads the app and the stand-in into a
    /// load context of its own, so every test starts from a freshly installed app.
    /// </summary>
    public sealed class Phone
    {
        sealed class Context : AssemblyLoadContext
        {
            readonly string dir = AppContext.BaseDirectory;
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(dir, name.Name + ".dll");
                return name.Name != "Logistik.Tests" && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        readonly object device;
        readonly MethodInfo command;
        public string Data { get; }

        /// <param name="data">The data folder of an earlier phone, to start the same installed app again.</param>
        public Phone(string manufacturer = "unknown", string data = null)
        {
            Data = data ?? Path.Combine(Path.GetTempPath(), "logistik-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            Environment.SetEnvironmentVariable("DEVICE_DATA", Data);
            Environment.SetEnvironmentVariable("DEVICE_MANUFACTURER", manufacturer);
            var context = new Context();
            var app = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Logistik.dll"));
            var deviceType = context.LoadFromAssemblyName(new AssemblyName("Mono.Android")).GetType("Android.StandIn.Device");
            device = deviceType.GetMethod("Boot").Invoke(null, new object[] { app });
            command = deviceType.GetMethod("Command");
        }

        /// <summary>Runs one command of the Phone program and returns the screen after it.</summary>
        public string Do(string line) => (string)command.Invoke(device, new object[] { line });

        /// <summary>Runs the commands in turn and returns the last screen.</summary>
        public string Do(params string[] lines) => lines.Select(Do).ToList().Last();

        /// <summary>
        /// On a freshly installed app: answers the "no settings" dialog, adds a server row for
        /// 127.0.0.1 and the server's port in ServerSettings, saves it in GalbemexServerSettings and
        /// so restarts through Loading. Returns the screen after the restart (Login).
        /// </summary>
        public string Configure(Server server, bool figurator = false) => Do(
            "dialog positive", "click openLogistikaddressesBtn", "click addServerBtn",
            "select ServerTypeSpinner " + (figurator ? 1 : 0),
            "type addressEditText 127.0.0.1", "type PortOrderEntryEditText " + server.Port,
            "type PortROEditText " + server.Port, "type SuffixEditText DPServices",
            "type NameToShowEditText Test", "click SaveButton", "click btnSaveServerSettings");

        /// <summary>Logs in on the Login screen; returns the screen after (MainActivity, or Login with its message).</summary>
        public string LogIn(string user, string password) =>
            Do("type username " + user, "type password " + password, "click loginBtn");

        /// <summary>
        /// Configure for a Figurator server, then (logged in, so the app reaches the server) choose
        /// the first company and warehouse N of its lists for the row and log in again. Returns the
        /// screen after that login (MainActivity).
        /// </summary>
        public string ConfigureFigurator(Server server, string user, string password, int warehouse = 0)
        {
            Configure(server, figurator: true);
            LogIn(user, password);
            Do("menu menu_settings", "item UserSettingsListView 0", "click openLogistikaddressesBtn", "longclick SavedServersAddresses 0",
                "dialog positive", "select CompanySpinner 0", "select WarehouseSpinner " + warehouse, "click SaveButton", "click btnSaveServerSettings");
            return LogIn(user, password);
        }
    }

    /// <summary>The Figurator SDK (lib/) against the server stand-in, signed in as a Figurator user.</summary>
    internal static class FiguratorSdk
    {
        public static void SignIn(Server server, string user = "lager", string password = "lager1", string company = "Nordvik Trävaror AB")
        {
            CustomContext.Set("BaseUrl", server.Url);
            CustomContext.Set("Username", user);
            CustomContext.Set("Password", password);
            CustomContext.Set("CompanyId", company);
        }

        /// <summary>The server's available stock of the product at the location (of one batch when given).</summary>
        public static decimal Stock(Server server, string productId, string locationId, string batch = null)
        {
            SignIn(server);
            var product = CustomContext.Resolve<IProductProvider>().GetProductAsync(productId).GetAwaiter().GetResult();
            return product.ProductStock.Where(s => s.LocationId == locationId && (batch == null || s.TrackingBatchId == batch)).Sum(s => s.Available);
        }
    }
}

/*
 * Calls the app's own helpers and SQLite controller directly, with no phone or server involved.
 * The constructor points XDG_CONFIG_HOME at a new temporary folder. Because xUnit builds a fresh
 * class instance for each test, every test starts with an empty database. Row then saves server
 * rows and marks one of them active, and the tests read back the address built for each service
 * prefix.
 */
using Logistik.Common.Enums;
using Logistik.Controllers;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using Xunit;

namespace Logistik.Tests
{
    /// <summary>
    /// Service addresses and the active server, in-process: the app's own classes with the app's
    /// SQLite file in a fresh folder.
    /// </summary>
    public class CoreTests
    {
        public CoreTests()
        {
            var data = Path.Combine(Path.GetTempPath(), "logistik-core-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            // This is set before any app class is used, so the SQLite file lands in this folder.
            // That is why the first check in ActiveServerAddressPerServicePrefix finds no active
            // server.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", data);
        }

        static SettingsServerModel Row(string name, string port, bool active)
        {
            var row = new SettingsServerModel { Name = name, Protocol = "http", ServerAddress = "127.0.0.1", Port = port, Port1 = "8099", Suffix = "DPServices", ServerType = ServerType.Galbemex };
            // The saved row's id is kept on the model so that SetActiveServer can act on that row
            // later, as SettingsServicePicksTheActiveRow does with B.
            row.Id = SQLiteController.SaveServerAddress(row);
            if (active) SQLiteController.SetActiveServer(row);
            return row;
        }

        [Fact]
        public void MethodUrlIsBasePlusDescription()
        {
            Assert.Equal("http://127.0.0.1:8733/DPServices/Logistik/GetSettings",
                ServiceHelper.GetMethodUrl(LogistikMethods.GetSettings, "http://127.0.0.1:8733/DPServices/Logistik/").ToString());
            Assert.Equal("http://127.0.0.1:8733/DPServices/AuthService/Authorize",
                ServiceHelper.GetMethodUrl(AuthMethods.Authorize, "http://127.0.0.1:8733/DPServices/AuthService/").ToString());
            // An enum value with no defined method makes the lookup throw instead of producing a
            // URL.
            Assert.ThrowsAny<Exception>(() => ServiceHelper.GetMethodUrl((LogistikMethods)999, "http://127.0.0.1:8733/"));
        }

        [Fact]
        public void ActiveServerAddressPerServicePrefix()
        {
            Assert.Null(SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik));
            Row("A", "8733", true);
            // The address is built from protocol, host and Port, then the suffix and the prefix
            // name, each followed by a slash.
            Assert.Equal("http://127.0.0.1:8733/DPServices/Logistik/", SQLiteController.GetActiveServer(ServerStaticPrefix.Logistik).ServersFullAddress);
            Assert.Equal("http://127.0.0.1:8733/DPServices/OO4Svc/", SQLiteController.GetActiveServer(ServerStaticPrefix.OO4Svc).ServersFullAddress);
            Assert.Equal("http://127.0.0.1:8733/DPServices/AuthService/", SQLiteController.GetActiveServer(ServerStaticPrefix.AuthService).ServersFullAddress);
            // The read-only Logistik service is on the second port, under "json".
            Assert.Equal("http://127.0.0.1:8099/json/", SQLiteController.GetActiveServer(ServerStaticPrefix.LogistikRO).ServersFullAddress);
        }

        [Fact]
        public void SettingsServicePicksTheActiveRow()
        {
            Row("A", "8733", true);
            var b = Row("B", "9000", false);
            var service = new SettingsService();
            Assert.Equal("A", service.GetActiveSettingsServerModel(ServerStaticPrefix.Logistik).Name);
            SQLiteController.SetActiveServer(b);
            var active = service.GetActiveSettingsServerModel(ServerStaticPrefix.MainService);
            Assert.Equal("B", active.Name);
            Assert.Equal("http://127.0.0.1:9000/DPServices/MainService/", active.ServersFullAddress);
        }
    }
}

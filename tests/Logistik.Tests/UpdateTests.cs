/*
 * Each test serves an update at a chosen version, installs and configures the app in one phone,
 * then boots a second phone on the same data folder so the main menu created after login runs the
 * update check. The assertions read the returned screen text and, for a download, the file written
 * under the phone's data folder.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logistik.Tests
{
    /// <summary>The update check on the main menu (Galbemex), the download and the install hand-off.</summary>
    public class UpdateTests
    {
        /// <summary>The seed with the update served at the given version.</summary>
        static string Seed(int major, int minor, int build)
        {
            // Copies seed.json to a fresh temp file with the first update's Version replaced, so
            // Seed(4, 12, 4) serves version 4.12.4.0.
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            seed["updates"][0]["Version"] = new JObject { ["Major"] = major, ["Minor"] = minor, ["Build"] = build, ["Revision"] = 0 };
            var path = Path.Combine(Path.GetTempPath(), "logistik-seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, seed.ToString());
            return path;
        }

        /// <summary>An app set up for the server; the check runs when the main menu is next created, at the next start.</summary>
        static string Configured(Server server)
        {
            // Only this phone's data folder is kept, because the check runs at the next start of
            // the installed app, not during configuration.
            var phone = new Phone();
            phone.Configure(server);
            return phone.Data;
        }

        [Fact]
        public void ANewerVersionIsOfferedDownloadedAndHandedToTheInstaller()
        {
            using var server = new Server("--seed", Seed(4, 12, 4));
            var phone = new Phone(data: Configured(server));
            Assert.Contains("Det finns en ny version", phone.LogIn("anna", "Lager123"));

            var screen = phone.Do("dialog positive");
            var file = Path.Combine(phone.Data, "external", "Download", "se.nordlager.logistik.apk");
            // The expected bytes are the base64 Content of the first file of the first update in
            // the unchanged seed.json.
            var served = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))["updates"][0]["Files"][0]["Content"];
            Assert.Equal(Convert.FromBase64String((string)served), File.ReadAllBytes(file));
            Assert.Contains("installer:", screen);
            Assert.Contains("se.nordlager.logistik.apk", screen);
        }

        [Fact]
        public void AFailedDownloadIsShownAndTheProgressDialogCloses()
        {
            // No using here: the server is disposed by hand below, before the download starts.
            var server = new Server("--seed", Seed(4, 12, 4));
            var phone = new Phone(data: Configured(server));
            Assert.Contains("Det finns en ny version", phone.LogIn("anna", "Lager123"));

            server.Dispose();
            var screen = phone.Do("dialog positive");
            Assert.Contains("toast: Misslyckades att hämta del av fil", screen);
            Assert.DoesNotContain("Hämtar ny version", screen);
        }

        [Fact]
        public void TheInstalledVersionIsNotOffered()
        {
            // Without --seed the server starts from its own data, and the test expects that to
            // offer no update.
            using var server = new Server();
            var phone = new Phone(data: Configured(server));
            Assert.Contains("loggedUser", phone.LogIn("anna", "Lager123"));
            Assert.DoesNotContain("Det finns en ny version", phone.Do("screen"));
        }
    }
}

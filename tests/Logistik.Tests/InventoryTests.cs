/*
 * Counts stock through InventoryActivity on the phone and reads the server's stock with
 * ManualInOutTests.Stock. In online mode each report sets the server's stock at once. In offline
 * mode, which the Offline helper selects through SettingsInventoryModes, the activity first asks
 * to fetch the articles. Counts then stay on the device until a separate report button sends the
 * whole queue. Sync age and articles that cannot be counted are covered as well.
 */
using Xunit;

namespace Logistik.Tests
{
    /// <summary>Inventory count on Galbemex (InventoryActivity), online and offline.</summary>
    public class InventoryTests
    {
        static Phone LoggedIn(Server server)
        {
            var phone = new Phone();
            phone.Configure(server);
            phone.LogIn("anna", "Lager123");
            return phone;
        }

        /// <summary>
        /// Searches the article, types the counted quantity and reports it, returning the screen
        /// with the history list.
        /// </summary>
        static string Count(Phone phone, string articleNo, string quantity) =>
            phone.Do("type inventorySearchTxt " + articleNo, "click inventorySearchBtn", "type inventoryQty " + quantity, "click inventoryReportBtn");

        static Phone Offline(Server server)
        {
            var phone = LoggedIn(server);
            phone.Do("start SettingsInventoryModes", "check offlineradiobtn", "click savebtn");
            return phone;
        }

        [Fact]
        public void Online_CountedQuantityBecomesTheServersStock()
        {
            using var server = new Server();
            var phone = LoggedIn(server);

            Assert.Contains("Inventering online", phone.Do("start InventoryActivity"));
            var screen = Count(phone, "20120", "37");

            // The count replaces the stock rather than being added to it.
            Assert.Equal(37, ManualInOutTests.Stock(server, "20120"));
            Assert.Matches(@"inventoryHistoryList[\s\S]*20120[\s\S]*37[\s\S]*Onlineläge", screen);
        }

        [Fact]
        public void Offline_SyncCountTwoThenReportTheQueue()
        {
            using var server = new Server();
            var phone = Offline(server);

            var screen = phone.Do("start InventoryActivity");
            Assert.Contains("behöver hämtas", screen);
            // Confirming the dialog fetches the articles to the device; here 11 are fetched.
            Assert.Contains("Hämtade artiklar: 11", phone.Do("dialog positive"));

            Count(phone, "10011", "70");
            screen = Count(phone, "30210", "118");
            // Counted on the device only so far.
            Assert.Equal(75, ManualInOutTests.Stock(server, "10011"));
            Assert.Equal(120, ManualInOutTests.Stock(server, "30210"));
            Assert.Matches(@"inventoryHistoryList[\s\S]*10011[\s\S]*70[\s\S]*Offlineläge", screen);

            screen = phone.Do("click inventoryReportOfflineBtn");
            Assert.Contains("Alla inventerade artiklar är rapporterade", screen);
            // Once the queue is sent, the counted figures replace them: 75 becomes 70 and 120
            // becomes 118.
            Assert.Equal(70, ManualInOutTests.Stock(server, "10011"));
            Assert.Equal(118, ManualInOutTests.Stock(server, "30210"));
        }

        [Fact]
        public void Offline_ArticlesAreFetchedAgainWhenTheLastSyncIsOlderThanTheLimit()
        {
            using var server = new Server();
            var phone = Offline(server);
            phone.Do("start InventoryActivity", "dialog positive", "back");

            // Right after a fetch the articles are recent, so starting the activity again does not
            // ask for a fetch.
            Assert.DoesNotContain("behöver hämtas", phone.Do("start InventoryActivity", "back"));

            // The stored articles' sync time is moved back past Defs.offlineInventoryTimeSync (2 h).
            using (var db = new SQLite.SQLiteConnection(Path.Combine(phone.Data, "Logistik.db")))
                db.Execute("UPDATE InventoryOfflineModel SET SyncDate = ?", DateTime.Now.AddHours(-2).AddMinutes(-1).ToString());
            Assert.Contains("behöver hämtas", phone.Do("start InventoryActivity"));
        }

        [Fact]
        public void NonStockArticle_IsNotOfferedForCounting()
        {
            using var server = new Server();
            var phone = LoggedIn(server);

            var screen = phone.Do("start InventoryActivity", "type inventorySearchTxt 90001", "click inventorySearchBtn");
            Assert.Contains("Ingen artikel hittades: 90001", screen);
            // Reporting when no article was found asks for one to be chosen instead of sending the
            // quantity.
            Assert.Contains("Välj artikel", phone.Do("type inventoryQty 1", "click inventoryReportBtn"));

            phone.Do("back", "start SettingsInventoryModes", "check offlineradiobtn", "click savebtn");
            // After switching to offline mode and fetching, the article is still not found, so it
            // is not among the fetched articles.
            screen = phone.Do("start InventoryActivity", "dialog positive", "type inventorySearchTxt 90001", "click inventorySearchBtn");
            Assert.Contains("Ingen artikel hittades: 90001", screen);
        }
    }
}

/*
 * Walks a phone from first start through server settings, login, the main menu and logout,
 * checking the screen text each step returns. Configure stores a server named Test and ends on the
 * login screen. Several flows leave and come back to login, because saving server settings
 * restarts the app. Two tests use the back end selected with figurator: true, where the company,
 * warehouse and shipping lists come from the server.
 */
using Xunit;

namespace Logistik.Tests
{
    /// <summary>Start, server settings, login, main menu and logout, on the Device.</summary>
    public class StartLoginTests
    {
        [Fact]
        public void NoStoredServerOffersTheSettingsScreen()
        {
            // A phone with no stored server opens on the main screen with a dialog, and confirming
            // it leads to the server settings.
            var phone = new Phone();
            var screen = phone.Do("screen");
            Assert.Contains("== Logistik.MainActivity", screen);
            Assert.Contains("Det finns inga serverinställningar", screen);
            Assert.Contains("== Logistik.GalbemexServerSettings", phone.Do("dialog positive"));
        }

        [Fact]
        public void ConfigureSavesTheServerAndRestartsToLogin()
        {
            using var server = new Server();
            var phone = new Phone();
            Assert.Contains("== Logistik.Activities.Login", phone.Configure(server));
            Assert.Contains("addressesSpinner Spinner \"Test\"", phone.Do("click btn_settingsLogin"));
            // The stored address is the local server's port with the /DPServices/ path, listed
            // under the name Test.
            Assert.Contains("\"Test\\nhttp://127.0.0.1:" + server.Port + "/DPServices/\"", phone.Do("click openLogistikaddressesBtn"));

            // A row opened for editing and left with Klar stays as it is when a server is then added.
            phone.Do("longclick SavedServersAddresses 0", "dialog positive", "click doneButton", "click addServerBtn",
                "type addressEditText 127.0.0.1", "type NameToShowEditText Andra", "click SaveButton");
            // The added server is appended after the untouched Test row.
            var rows = phone.Do("click openLogistikaddressesBtn");
            Assert.Contains("[0] \"Test\\n", rows);
            Assert.Contains("[1] \"Andra\\n", rows);
        }

        [Fact]
        public void UnreachableServerStillGoesOnToLogin()
        {
            // Disposing the server before configuring leaves an address that no longer answers.
            // The app still reaches login and only toasts that the settings could not be fetched.
            var server = new Server();
            server.Dispose();
            var screen = new Phone().Configure(server);
            Assert.Contains("== Logistik.Activities.Login", screen);
            Assert.Contains("toast: Kunde inte hämta inställningarna från servern", screen);
        }

        [Fact]
        public void LogInWrongThenRightPassword()
        {
            using var server = new Server();
            var phone = new Phone();
            phone.Configure(server);
            // A password one character short is refused, and the login screen stays with its
            // failure text.
            var screen = phone.LogIn("anna", "Lager12");
            Assert.Contains("== Logistik.Activities.Login", screen);
            Assert.Contains("login_failed TextView \"Inloggningen misslyckades\"", screen);
            screen = phone.LogIn("anna", "Lager123");
            Assert.Contains("== Logistik.MainActivity", screen);
            Assert.Contains("loggedUser TextView \"anna\"", screen);
        }

        [Fact]
        public void RememberedUserIsFilledInAfterRestart()
        {
            using var server = new Server();
            var phone = new Phone();
            phone.Configure(server);
            phone.Do("type username erik", "type password Plock2026", "check login_remember_User", "click loginBtn");
            // Saving the server settings restarts the app through Loading.
            var screen = phone.Do("menu menu_settings", "item UserSettingsListView 0", "click btnSaveServerSettings");
            // The remembered user name and the ticked box are restored on the login screen after
            // the restart.
            Assert.Contains("username EditText \"erik\"", screen);
            Assert.Contains("login_remember_User CheckBox [x]", screen);
        }

        [Fact]
        public void LicenceRefusedKeepsModulesLocked()
        {
            using var server = new Server();
            var phone = new Phone();
            phone.Configure(server);
            phone.LogIn("maria", "Inlev!77");
            // This user's licence leaves these modules out: each button toasts and stays on the
            // main screen. The locked modules show the _negative icon before any of them is
            // clicked.
            var screen = phone.Do("click orderpickingBtn");
            Assert.Contains("== Logistik.MainActivity", screen);
            Assert.Contains("toast: Orderplock ingår inte i din licens", screen);
            Assert.Contains("toast: Inleverans ingår inte i din licens", phone.Do("click purchaseBtn"));
            Assert.Contains("orderEntryBtn ImageButton @orderentry_negative", screen);
            Assert.Contains("inventoryBtn ImageButton @inventory_negative", screen);
            screen = phone.Do("click orderEntryBtn");
            Assert.Contains("toast: Orderregistrering ingår inte i din licens", screen);
            Assert.Contains("== Logistik.MainActivity", screen);
            Assert.Contains("toast: Placera artikel ingår inte i din licens", phone.Do("click placeraarticle"));
            Assert.Contains("toast: Inventering ingår inte i din licens", phone.Do("click inventoryBtn"));
        }

        [Fact]
        public void SettingsFromTheMenuThenLogOut()
        {
            using var server = new Server();
            var phone = new Phone();
            phone.Configure(server);
            phone.LogIn("anna", "Lager123");
            Assert.Contains("== Logistik.UserSettings", phone.Do("menu menu_settings"));
            phone.Do("back");
            Assert.Contains("Är du säker?", phone.Do("menu menu_logout"));
            var screen = phone.Do("dialog positive");
            Assert.Contains("== Logistik.Activities.Login", screen);
            // After logout the user name field shows only its hint, with no text left in it.
            Assert.Contains("username EditText  hint=", screen);
        }

        [Fact]
        public void BackUpAndRestoreServerSettings()
        {
            using var server = new Server();
            var phone = new Phone();
            phone.Configure(server);
            phone.Do("click btn_settingsLogin");
            // Writes the backup first, then deletes the only server row through its long-click
            // dialogs. The login spinner lacks Test until import brings it back.
            Assert.Contains("toast: Din data är sparad", phone.Do("menu btnBackupConf"));
            phone.Do("click openLogistikaddressesBtn", "longclick SavedServersAddresses 0", "dialog negative", "dialog positive");
            Assert.DoesNotContain("addressesSpinner Spinner \"Test\"", phone.Do("back"));
            Assert.Contains("== Logistik.Activities.Login", phone.Do("menu btnImportData"));
            Assert.Contains("addressesSpinner Spinner \"Test\"", phone.Do("click btn_settingsLogin"));
        }

        [Fact]
        public void FiguratorRowGetsCompanyAndWarehouseFromTheServer()
        {
            using var server = new Server();
            var phone = new Phone();
            phone.Configure(server, figurator: true);
            Assert.Contains("loggedUser TextView \"lager\"", phone.LogIn("lager", "lager1"));
            // Editing the row fetches the company and warehouse lists from the server.
            var screen = phone.Do("menu menu_settings", "item UserSettingsListView 0", "click openLogistikaddressesBtn", "longclick SavedServersAddresses 0", "dialog positive");
            Assert.Contains("CompanySpinner Spinner \"Nordvik Trävaror AB\"", screen);
            Assert.Contains("WarehouseSpinner Spinner \"HUVUDLAGER\"", screen);
            // Choosing the second company and saving restarts to login, where another user then
            // signs in.
            screen = phone.Do("select CompanySpinner 1", "click SaveButton", "click btnSaveServerSettings");
            Assert.Contains("== Logistik.Activities.Login", screen);
            Assert.Contains("loggedUser TextView \"anna\"", phone.LogIn("anna", "anna2"));
        }

        [Fact]
        public void FiguratorLoginLoadsTheShippingListsAnOrderOffers()
        {
            using var server = new Server();
            var phone = new Phone();
            phone.ConfigureFigurator(server, "lager", "lager1");
            // About shows the company that the login resolved.
            Assert.Contains("Företag: Nordvik Trävaror AB", phone.Do("menu menu_about"));
            // The seed's freight forwarders and delivery methods, set on the order through its shipping info.
            var screen = phone.Do("back", "start Logistik.OrderList", "item orderListRecyclerView 0", "menu menu_change_dispatcher", "select orderCodeSpinner 2");
            // Index 2 of the dispatcher list is the own-vehicle entry, and confirming the dialog
            // updates the order.
            Assert.Contains("orderCodeSpinner Spinner \"EGEN Egen bil\"", screen);
            Assert.Contains("toast: Orderstatus uppdaterad", phone.Do("dialog positive"));
            screen = phone.Do("menu menu_change_way_of_delivery", "select orderCodeSpinner 1");
            Assert.Contains("orderCodeSpinner Spinner \"HAMT Kunden hämtar\"", screen);
            Assert.Contains("toast: Orderstatus uppdaterad", phone.Do("dialog positive"));
        }
    }
}

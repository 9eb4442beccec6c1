/*
 * Checks that choices made on the UserSettings screens last: a picklist option across a restart,
 * and a printer after it is tested and saved. It also covers the About and user-information
 * screens. A restart is a new Phone built on the first phone's Data, which keeps what was stored.
 * StoredOptionsTests runs the application's OnCreate directly to see how stored preferences reach
 * the global settings.
 */
using Xunit;

namespace Logistik.Tests
{
    /// <summary>Module options, the receipt printer, About and user information (reached from UserSettings).</summary>
    public class SettingsTests
    {
        const int Picklist = 3, Delivery = 4, About = 7; // rows of UserSettings on a Galbemex server

        static Phone LoggedIn(Server server, string data = null)
        {
            // A phone given existing data already has a server stored, so only a fresh phone is
            // configured.
            var phone = new Phone(data: data);
            if (data == null) phone.Configure(server);
            phone.LogIn("anna", "Lager123");
            return phone;
        }

        [Fact]
        public void PicklistOptionIsKeptAfterARestart()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            phone.Do("menu menu_settings", "item UserSettingsListView " + Picklist, "check writeToKolliRows", "check createKolliRadioAutomaticaly", "click chooseControlItem");

            // Same data on a new phone acts as an app restart, so both options must come back from
            // storage.
            var again = new Phone(data: phone.Data);
            again.LogIn("anna", "Lager123");
            var screen = again.Do("menu menu_settings", "item UserSettingsListView " + Picklist);
            Assert.Contains("writeToKolliRows RadioButton [x]", screen);
            Assert.Contains("createKolliRadioAutomaticaly RadioButton [x]", screen);
        }

        [Fact]
        public void PrinterIsFoundTestedAndSaved()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            phone.Do("menu menu_settings", "item UserSettingsListView " + Delivery, "click scanFornewBtn");
            // The printer found by the scan is connected to as a test before it is saved.
            Assert.Contains("Lyckades med att koppla skrivaren", phone.Do("click testBtn"));
            phone.Do("check usePrinterCheckbox", "click saveBtn");

            var screen = phone.Do("item UserSettingsListView " + Delivery);
            Assert.Contains("PrintersSpinner Spinner \"BT:Star mPOP\"", screen);
            Assert.Contains("usePrinterCheckbox CheckBox [x]", screen);
        }

        [Fact]
        public void AboutShowsTheServerVersionAndUserInformationTheUser()
        {
            using var server = new Server();
            var phone = LoggedIn(server);
            Assert.Contains("Serverversion: 4.12.0.3", phone.Do("menu menu_about"));
            Assert.Contains("Användare: anna", phone.Do("back", "menu menu_userAbout"));
        }
    }
}

namespace Logistik.Tests
{
    public class StoredOptionsTests
    {
        [Fact]
        public void AStoredModeThatDoesNotParseLeavesTheGlobalsValueAsItWas()
        {
            // Points device storage at a new temp folder, so the preferences this test writes do
            // not mix with other runs.
            Environment.SetEnvironmentVariable("DEVICE_DATA", Path.Combine(Path.GetTempPath(), "logistik-test-" + Guid.NewGuid().ToString("N")));
            var app = new OOApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(app).Edit()
                .PutString("OrderOnlineOrderMode", "Grupperat").PutString("PicklistSettingsWriteMode", Defs.PickListSettingsWritMode.WriteToKolliRows.ToString()).Commit();
            // Globals.Instance is shared, so the mode is set first; the assertion then shows that
            // OnCreate left it unchanged.
            Globals.Instance.OrderOnline_OrderMode = Defs.OrderOnlineOrderMode.GroupedMode;

            // "Grupperat" does not parse as an order mode, so OnCreate keeps GroupedMode, while
            // the valid picklist mode is applied.
            app.OnCreate();

            Assert.Equal(Defs.OrderOnlineOrderMode.GroupedMode, Globals.Instance.OrderOnline_OrderMode);
            Assert.Equal(Defs.PickListSettingsWritMode.WriteToKolliRows, Globals.Instance.PicklistSettingsWriteOrderRowMode);
        }
    }
}

using Android.App;
using Android.Preferences;
using LogistikService;
using Newtonsoft.Json;
using System.IO;

namespace Logistik.Controllers
{
    /// <summary>
    /// The server settings, licence and registers loaded for the session
    /// (Globals.Instance.ServerGeneralSettings), and the backup/restore of the local settings.
    /// </summary>
    public class SettingsController
    {
        private const string PreferencesBackupFileName = "preferences.json";

        public bool GotSettings { get; set; }

        public bool LogistikAppStatus { get; set; }

        public bool OrderOnlineAppStatus { get; set; }

        public bool MultipleOrderPicking { get; set; }

        public GetLicenseFeaturesResponse licenseResponse { get; set; }

        public TSettings ServerSettings { get; set; }

        public GetSettingsResponse LogistikSettings { get; set; }

        public DeliveryModuleSettingsModel DeliveryModuleSettings { get; set; }

        public GetSettingsResponseKolli KolliDefaultSettings { get; set; }

        public List<TDispatcher> Dispatchers { get; set; }

        public List<TPackageType> PackagesGalbemex { get; set; } = new List<TPackageType>();

        public List<TWayOfDeliveryItem> WayOfDeliveryItems { get; set; }

        public List<TProject> ListProjects { get; set; } = new List<TProject>();

        public List<TProfitCentre> ListProfitCenter { get; set; } = new List<TProfitCentre>();

        /// <summary>
        /// E-mail after a delivery report; SendEmailAfterRepporting holds an EmailRepport value.
        /// </summary>
        public class DeliveryModuleSettingsModel
        {
            public int SendEmailAfterRepporting { get; set; }

            public string DefaultEmailRecepient { get; set; }

            public string Email_BCC { get; set; }
        }

        private class PreferenceEntry
        {
            public string Key { get; set; }

            public string Type { get; set; }

            public string Value { get; set; }
        }

        /// <summary>
        /// Copies the app's SQLite database (server rows, printers, …) to the backup folder.
        /// </summary>
        public static void BackUpSqliteDatabaseSettings()
        {
            Directory.CreateDirectory(Defs.AndroidBackupFilesPath);
            File.Copy(SQLiteController.SqliteConnectionString(), Path.Combine(Defs.AndroidBackupFilesPath, Defs.Logistik_sqlite_db_name), true);
        }

        /// <summary>
        /// Puts the backed-up database back in place; throws when there is no backup.
        /// </summary>
        public static void RestoreSqliteDatabaseSettings()
        {
            File.Copy(Path.Combine(Defs.AndroidBackupFilesPath, Defs.Logistik_sqlite_db_name), SQLiteController.SqliteConnectionString(), true);
        }

        /// <summary>
        /// Writes every default shared preference (the app keeps strings, booleans and ints), with its type, to the backup folder.
        /// </summary>
        public static void BackupPreferences(Activity activity)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(activity);
            var entries = new List<PreferenceEntry>();
            foreach (var pref in prefs.All)
            {
                if (pref.Value == null)
                {
                    continue;
                }

                entries.Add(new PreferenceEntry
                {
                    Key = pref.Key,
                    Type = pref.Value switch
                    {
                        bool => "bool",
                        int => "int",
                        _ => "string"
                    },
                    Value = Convert.ToString(pref.Value, System.Globalization.CultureInfo.InvariantCulture)
                });
            }

            Directory.CreateDirectory(Defs.AndroidBackupFilesPath);
            File.WriteAllText(Path.Combine(Defs.AndroidBackupFilesPath, PreferencesBackupFileName), JsonConvert.SerializeObject(entries));
        }

        /// <summary>
        /// Reads the backed-up preferences into the default shared preferences; throws when there
        /// is no backup.
        /// </summary>
        public static void RestorePreferences(Activity activity)
        {
            var entries = JsonConvert.DeserializeObject<List<PreferenceEntry>>(File.ReadAllText(Path.Combine(Defs.AndroidBackupFilesPath, PreferencesBackupFileName)));
            var editor = PreferenceManager.GetDefaultSharedPreferences(activity).Edit();
            foreach (var entry in entries ?? new List<PreferenceEntry>())
            {
                var culture = System.Globalization.CultureInfo.InvariantCulture;
                switch (entry.Type)
                {
                    case "bool":
                        editor.PutBoolean(entry.Key, bool.Parse(entry.Value));
                        break;
                    case "int":
                        editor.PutInt(entry.Key, int.Parse(entry.Value, culture));
                        break;
                    default:
                        editor.PutString(entry.Key, entry.Value);
                        break;
                }
            }

            editor.Commit();
        }
    }
}

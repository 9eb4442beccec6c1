/*
 * Shows the sign-in screen, collects credentials and sends the user on to the next activity once
 * the server accepts them. OnCreate binds the controls, hooks the buttons and requests runtime
 * permissions. OnResume then refills the fields from a remembered user passed as JSON in the
 * "LoggedUser" intent extra, and reads the Android ID once phone-state permission is granted. A
 * login tap reads the active server settings and takes one of two paths. A Figurator connection
 * builds a base URL and HTTP client, authenticates and applies FiguratorSettings; any other
 * connection calls ApplicationController.LogIn and branches on the returned LogInState. Both paths
 * save the user through SQLiteController, start the next activity and finish this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Dpab.Figurator.Libs.Sdk.Features.Application.Context;
using Flurl;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Logistik.Feature.Settings;
using Logistik.Helpers;
using Logistik.Models;
using Newtonsoft.Json;

namespace Logistik.Activities
{
    [Activity(Label = "@string/LogIn")]
    public class Login : Activity
    {
        #region Fields
        private EditText usernameTxt;
        private EditText passwordTxt;
        private Button loginBtn;
        private TextView login_failed;
        /// <summary>
        /// The settings button.
        /// </summary>
        private Button btn_settings;
        private CheckBox login_remember_User;
        /// <summary>
        /// Raw JSON taken from the "LoggedUser" intent extra; null or empty means there is nothing
        /// to prefill.
        /// </summary>
        private string rememberedUser;
        /// <summary>
        /// Filled from the secure Android ID only when ReadPhoneState is granted, otherwise left
        /// unchanged. It is static, so it outlives this activity, and ProcessSuccessfulLogin copies
        /// it into the user's HandheldId.
        /// </summary>
        public static string DeviceID;
        /// <summary>
        /// Replaced with an empty UserData in every OnCreate, then with the signed-in user by
        /// either login path; static, so it outlives this activity.
        /// </summary>
        public static UserData currentLoggedInUser;
        /// <summary>
        /// Rebuilt on every CheckAppPermissions call, and OnRequestPermissionsResult looks up
        /// positions in it, so it always matches the last request sent.
        /// </summary>
        List<string> permissionsToRequest;
        /// <summary>
        /// Set to true just before RequestPermissions so SetDeviceIdFromTelephonyManager does not
        /// request again on each resume. It stays false below API 23, where CheckAppPermissions
        /// returns before reaching it.
        /// </summary>
        private bool permissionsRequested;
        private readonly SettingsService _settingsService;
#endregion

        public Login()
        {
            // Resolved once per instance; BtnLogin_Clicked reads the active server model from it.
            _settingsService = ServiceLocator.GetService<SettingsService>();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Login_Page);

            // Only stored here; RememberUserPopulate parses it in OnResume, after the controls
            // exist.
            rememberedUser = Intent.GetStringExtra("LoggedUser");

            #region Getting UI btns

            // Get our UI controls from the loaded layout
            usernameTxt = FindViewById<EditText>(Resource.Id.username);
            passwordTxt = FindViewById<EditText>(Resource.Id.password);
            loginBtn = FindViewById<Button>(Resource.Id.loginBtn);
            login_failed = FindViewById<TextView>(Resource.Id.login_failed);
            login_remember_User = FindViewById<CheckBox>(Resource.Id.login_remember_User);
            btn_settings = FindViewById<Button>(Resource.Id.btn_settingsLogin);
            #endregion

            #region Button clicked events
            // The async lambda awaits the login without blocking the UI thread; exceptions from
            // the server call are caught inside BtnLogin_Clicked.
            loginBtn.Click += async (sender, args) => await BtnLogin_Clicked(sender, args);
            btn_settings.Click += BtnSettings_Clicked;
            usernameTxt.FocusChange += UsernameTxt_FocusChange;
            #endregion

            // Reset on every creation, so a new Login instance drops the user from an earlier
            // session.
            currentLoggedInUser = new UserData();

            // Permissions are requested at creation; OnResume runs afterwards and tries the device
            // ID again.
            CheckAppPermissions();
        }

        protected override void OnResume()
        {
            try
            {
                // Both run on every resume, including the return from the permission dialog or the
                // settings screen, so the fields refill and the ID refreshes. An exception in the
                // first skips the second and is shown as a toast and logged.
                RememberUserPopulate();
                SetDeviceIdFromTelephonyManager();

            }
            catch (Exception exe)
            {
                RunOnUiThread(() => Toast.MakeText(this, exe.Message, ToastLength.Long).Show());
                Log.Error("OnResume-Login", exe.Message);
            }

            // The base call runs after the work, even when it failed.
            base.OnResume();

        }


        /// <summary>
        /// Forces a collection before finishing; any exception is swallowed so base.Finish is
        /// always reached.
        /// </summary>
        public override void Finish()
        {
            try
            {
                // Perform garbage collection
                GC.Collect();
            }
            catch { }

            base.Finish();
        }



        void RememberUserPopulate()
        {
            try
            {
                //Is empty because remember user wasnt checked when login action
                if (string.IsNullOrEmpty(rememberedUser))
                    return;

                // Expects a UserData JSON object; malformed JSON throws and is caught below,
                // leaving the fields as they were.
                var remberUserFromJson = JsonConvert.DeserializeObject<UserData>(rememberedUser);

                if (remberUserFromJson is null)
                    return;
                // Only users saved with RememberMe prefill the form; for example
                // {"Username":"a","RememberMe":false} leaves the fields blank.
                if (!remberUserFromJson.RememberMe)
                    return;

                usernameTxt.Text = remberUserFromJson.Username;
                passwordTxt.Text = remberUserFromJson.Password;
                login_remember_User.Checked = true;

            }
            catch (Exception exe)
            {
                RunOnUiThread(() => Toast.MakeText(this, exe.Message, ToastLength.Long).Show());
                Log.Error("OnResume-Login", exe.Message);
            }
        }

        void SetDeviceIdFromTelephonyManager()
        {
            // Reads the secure Android ID only once ReadPhoneState has been granted.
            if (PackageManager.CheckPermission(Manifest.Permission.ReadPhoneState, PackageName) == Permission.Granted)
            {
                DeviceID = Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                return;
            }
            else if (!permissionsRequested)
            {
                // Requests again only if this instance has not sent a request yet.
                CheckAppPermissions();
            }
        }

        void CheckAppPermissions()
        {
            try
            {
                permissionsToRequest = new List<string>();

                // Below API 23 permissions are granted at install time, so nothing is requested;
                // the list stays empty and permissionsRequested stays false.
                if ((int)Build.VERSION.SdkInt < 23)
                {
                    return;
                }
                // Each permission not yet granted is appended in check order; that order decides
                // the position OnRequestPermissionsResult reads for ReadPhoneState.
                if (PackageManager.CheckPermission(Manifest.Permission.ReadExternalStorage, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.ReadExternalStorage);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.WriteExternalStorage, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.WriteExternalStorage);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.ReadPhoneState, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.ReadPhoneState);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.Bluetooth, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.Bluetooth);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.BluetoothAdmin, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.BluetoothAdmin);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.Internet, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.Internet);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.InstallPackages, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.InstallPackages);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.DeletePackages, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.DeletePackages);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.MountUnmountFilesystems, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.MountUnmountFilesystems);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.Camera, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.Camera);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.Flashlight, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.Flashlight);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.Vibrate, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.Vibrate);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.AccessWifiState, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.AccessWifiState);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.ChangeWifiState, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.ChangeWifiState);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.AccessNetworkState, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.AccessNetworkState);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.BroadcastSticky, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.BroadcastSticky);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.RequestInstallPackages, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.RequestInstallPackages);
                }

                if (PackageManager.CheckPermission(Manifest.Permission.DeletePackages, PackageName) != Android.Content.PM.Permission.Granted)
                {
                    permissionsToRequest.Add(Manifest.Permission.DeletePackages);
                }

                permissionsRequested = true;
                // Request code 1; the answer arrives in OnRequestPermissionsResult.
                RequestPermissions(permissionsToRequest.ToArray(), 1);
            }
            catch (Exception exe)
            {
                RunOnUiThread(() => Toast.MakeText(this, exe.Message, ToastLength.Long).Show());
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                // The position is taken from the last request list. For example, if both storage
                // permissions were already granted and ReadPhoneState was the first missing one,
                // index is 0 and grantResults[0] is read; -1 means it was not requested.
                int index = permissionsToRequest.IndexOf(Android.Manifest.Permission.ReadPhoneState);

                // The length check covers an interrupted dialog, which returns empty results.
                if (index != -1 && grantResults.Length > 0 && grantResults[index] == Permission.Granted)
                {
                    SetDeviceIdFromTelephonyManager();
                }
            }
            catch (Exception exe)
            {
                RunOnUiThread(() => Toast.MakeText(this, " OnRequestPermisons: " + exe.Message, ToastLength.Long).Show());
            }
            // The base handler runs last, after the device ID has been set.
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Event called when the focus (cursor) of the user was changed on the username input
        /// </summary>
        private void UsernameTxt_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                // Clears the previous error text when the user returns to the username field.
                login_failed.Text = string.Empty;
            }
        }

        /// <summary>
        /// Opens the settings activity.
        /// </summary>
        private void BtnSettings_Clicked(object sender, EventArgs e)
        {
            var vc = new Intent(this, typeof(GalbemexServerSettings));
            StartActivity(vc);

        }


        /// <summary>
        /// Logs in the user into the server
        /// </summary>
        private async Task BtnLogin_Clicked(object sender, EventArgs e)
        {
            // Only the username must be non-empty; an empty password is passed on to the server.
            if (!string.IsNullOrEmpty(usernameTxt.Text))
            {
                try
                {
                    // The active server model under the Logistik prefix decides which path
                    // LogInToServer takes.
                    var settingsServerModel = _settingsService.GetActiveSettingsServerModel(ServerStaticPrefix.Logistik);
                   

                    await LogInToServer(settingsServerModel);

                }
                catch (Exception exe)
                {
                    RunOnUiThread(() => Toast.MakeText(this, exe.Message, ToastLength.Long).Show());
                }
            }
            else
            {
                // The white text sets this local check apart from the red server failure message;
                // the same string is also passed to ApplicationController.Announce.
                RunOnUiThread(() =>
                {
                    login_failed.SetTextColor(Android.Graphics.Color.White);
                    login_failed.Text = this.Resources.GetString(Resource.String.LoginFailedUserName);
                    ApplicationController.Announce(this.Resources.GetString(Resource.String.LoginFailedUserName));
                });
            }
        }

        private async Task LogInToServer(SettingsServerModel settingsServerModel)
        {
            // The Figurator path returns inside this block; any other server model falls through
            // to the overload that takes username and password.
            if (settingsServerModel.IsFiguratorConnection())
            {
                var url = new Url
                {
                    Host = settingsServerModel.ServerAddress,
                    Port = int.Parse(settingsServerModel.Port),
                    Scheme = settingsServerModel.Protocol,
                };

                // With fullyEncode false, slashes in the suffix stay as path separators.
                url.AppendPathSegment(settingsServerModel.Suffix, false);

                // The same URL string goes into the context and into the HttpClient base address,
                // so both point at one server.
                CustomContext.Set(key: "BaseUrl", url.ToString());

                FiguratorController.Client = new System.Net.Http.HttpClient
                {
                    BaseAddress = new Uri(url.ToString())
                };

                var user = new UserData
                {
                    Username = usernameTxt.Text,
                    Password = passwordTxt.Text,
                    IsCurrentUser = true,
                    RememberMe =login_remember_User.Checked,
                };
                // Set before authentication, so it holds the typed credentials even if
                // AuthenticateUser throws.
                currentLoggedInUser = user;
                // If this throws, loading settings, saving the user and navigation are all
                // skipped, and the caller shows the error as a toast.
                await FiguratorController.AuthenticateUser(
                   username: user.Username,
                   password: user.Password,
                   settingsServerModel.CompanyId,

                   context: this);

                // These four calls run only after AuthenticateUser has returned.
                FiguratorSettings.SetKolliSettings();
                FiguratorSettings.SetPackageType();
                FiguratorSettings.SetWayOfDelivery();
                FiguratorSettings.SetDispatchers();

                ApplicationController.CurrentUser.Username = user.Username;
                ApplicationController.CurrentUser.RememberMe = login_remember_User.Checked;


                // Saved before leaving; Finish then removes the login screen from the back stack.
                SQLiteController.SaveLoginUser(user, passwordTxt.Text, this);

                var nextActivity = new Intent(this, typeof(MainActivity));
                this.StartActivity(nextActivity);
                Finish();

                return;
            }

            await LogInToServer(usernameTxt.Text, passwordTxt.Text);
        }

        private async Task LogInToServer(string username, string pass)
        {
            // Clears an earlier failure message before the server call.
            login_failed.Text = string.Empty;
            // Sends the stored OO4Server AccessKey with the typed credentials; the returned
            // UserData carries the result code in LogInState.
            HandleLogin(await ApplicationController.LogIn(
            OOApplication.OOApplicationData.Instance.OO4Server.AccessKey, username, pass));
        }

        void HandleLogin(UserData user)
        {
            // A LogInState of zero or more counts as success; negative values are failure codes.
            if (user.LogInState >= 0)
            {
                ProcessSuccessfulLogin(user);
                LaunchNextActivityBasedOnSettings();
                return;
            }
            HandleLoginFailure(user.LogInState);
        }
        void ProcessSuccessfulLogin(UserData user)
        {
            currentLoggedInUser = user;
            // DeviceID is still null here if the phone-state permission was never granted.
            user.HandheldId = DeviceID;
            user.RememberMe = login_remember_User.Checked;
            user.IsCurrentUser = true;
            ApplicationController.CurrentUser.RememberMe = login_remember_User.Checked;
            SQLiteController.SaveLoginUser(user, passwordTxt.Text, this);
            // Marks the login as done in the shared OO4 settings.
            OOApplication.OOApplicationData.Instance.SettingsOO4.LogIn_Done = true;
        }

        void LaunchNextActivityBasedOnSettings()
        {
            // true opens MainActivity and false opens OrderEntryMainView.
            var checkType = Globals.Instance.ServerGeneralSettings.LogistikAppStatus;

            var nextActivity = new Intent(this, checkType ? typeof(MainActivity) : typeof(OrderEntryMainView));
            this.StartActivity(nextActivity);
            Finish();
        }

        void HandleLoginFailure(int loginState)
        {
            // login failed
            RunOnUiThread(() =>
            {
                // Red marks a server-side failure, unlike the white missing-username message.
                login_failed.SetTextColor(Android.Graphics.Color.Red);
                // -200 gets its own message and every other negative code gets the generic one;
                // for example -1 shows LoginFailed.
                var messageId = loginState == -200 ? Resource.String.LoginFailed_200 : Resource.String.LoginFailed;
                login_failed.Text = Resources.GetString(messageId);
                ApplicationController.Announce(Resources.GetString(messageId));
            });
        }

        /// <summary>
        /// The Home (up) item acts as Back, and the base handler still runs afterwards.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;

                default:
                    return base.OnOptionsItemSelected(item);
            }

            return base.OnOptionsItemSelected(item);
        }

    }
}

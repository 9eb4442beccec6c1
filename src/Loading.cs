/*
 * The launcher activity. It loads both stored server connections, sets the app status flags, and
 * either sends the user to MainActivity when no server is active or loads licences and, except for
 * a Figurator server, the settings, registers and company data under a progress dialog. It then
 * opens Login with the remembered user. Login opens even when loading failed; the failure is shown
 * as a toast.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Logistik.Activities;
using Logistik.Controllers;
using Logistik.Feature.Erp;
using Logistik.Helpers;
using Logistik.WS;
using Newtonsoft.Json;
using static Logistik.OOApplication;

namespace Logistik
{
    /// <summary>
    /// The launcher: loads the active server, its settings, licence and registers, then opens
    /// Login. With no server stored it opens MainActivity, which offers the settings screen.
    /// </summary>
    [Activity(Label = "LagerOrderLogistik", MainLauncher = true, Icon = "@drawable/icon")]
    public class Loading : Activity
    {
        private readonly ErpService _erpService;

        public Loading()
        {
            // ErpService is resolved once, when the activity is constructed.
            _erpService = ServiceLocator.GetService<ErpService>();
        }

        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Each app counts as set up when its server has a non-empty full address.
            OOApplicationData.Instance.LogistikServer = ServiceHelper.GetActiveLogistikServer();
            OOApplicationData.Instance.OO4Server = ServiceHelper.GetActiveOO4Server();
            var settings = Globals.Instance.ServerGeneralSettings;
            settings.LogistikAppStatus = !string.IsNullOrEmpty(OOApplicationData.Instance.LogistikServer.ServersFullAddress);
            settings.OrderOnlineAppStatus = !string.IsNullOrEmpty(OOApplicationData.Instance.OO4Server.ServersFullAddress);

            if (SQLiteController.GetActiveServer() == null)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                // Finishing here keeps the launcher out of the back stack.
                Finish();
                return;
            }

            // An indeterminate progress dialog stays up until every load has ended, whether it
            // succeeded or failed.
            var progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.Settings), Resources.GetString(Resource.String.LoadingSettings), true);
            try
            {
                settings.licenseResponse = await new LicenceHelper().GetLicences();
                // A Figurator server's lists are loaded at Login, once the user is signed in.
                if (!_erpService.IsActiveServerTypeFigurator())
                {
                    settings.LogistikSettings = await SettingsHelper.GetLogistikSettings();
                    // Kolli, ServerSettings and DeliveryModule are copied from LogistikSettings
                    // into their own fields.
                    settings.KolliDefaultSettings = settings.LogistikSettings.Kolli;
                    settings.ServerSettings = settings.LogistikSettings.ServerSettings;
                    settings.DeliveryModuleSettings = settings.LogistikSettings.DeliveryModule;
                    await ApplicationController.UpdateOrderRegistries1();
                    settings.ListProjects = (await ProjectHelper.GetProjects()).Items;
                    settings.ListProfitCenter = (await ProfitCentreHelper.GetProfitCentres()).Items;
                    Globals.Instance.AccountPlanModel = await ApplicationController.InitAccountingModelAsync();

                    OOApplicationData.Instance.CompanyInfo = await ApplicationController.GetCompanyInfo();
                    await ApplicationController.PopulateUnitRegister();
                    OOApplicationData.Instance.SellersReference = await ApplicationController.GetSellers();
                    await ApplicationController.UpdateSettingsOO4(OOApplicationData.Instance.OO4Server.AccessKey);
                }
                // GotSettings is set only when every awaited load before it succeeded; an
                // exception skips this line.
                settings.GotSettings = true;
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.LoadingSettingsFailed) + ", " + ex.Message, ToastLength.Long).Show();
            }
            progressDialog.Dismiss();

            var login = new Intent(this, typeof(Login));
            // The remembered user goes to Login as JSON in "LoggedUser"; no remembered user
            // serializes as "null".
            login.PutExtra("LoggedUser", JsonConvert.SerializeObject(SQLiteController.GetRememberedUser()));
            StartActivity(login);
            Finish();
        }
    }
}

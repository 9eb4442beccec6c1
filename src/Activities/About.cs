/*
 * Shows one text block on the about screen: app version, server version, company, device and
 * connection status. OnCreate is async, so the layout appears right away, and the text is only
 * filled in after the server version (and, on Figurator, the company list) have been awaited.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Logistik.Barcode;
using Logistik.Common.Helpers;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Logistik.Helpers;
using static Logistik.OOApplication;

namespace Logistik.Activities
{
    /// <summary>
    /// App version, server version, company and device, as one info text.
    /// </summary>
    [Activity(Label = "@string/about_title")]
    public class About : Activity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AboutLayout);

            var app = PackageManager.GetPackageInfo(PackageName, 0);
            // A null result is shown as "-" instead of a version number.
            var server = await ServiceHelper.GetServerVersion(null);
            // On Figurator the row's company, as the server's company list names it.
            var company = ErpHelper.IsFiguratorActive
                ? (await FiguratorController.GetCompaniesAsync()).FirstOrDefault(c => c.NameId == SQLiteController.GetCompanyNameFromServerSettings())?.NameId
                : OOApplicationData.Instance.CompanyInfo?.CompanyName;

            // Revision of the server version fills the Release field. If no company matches,
            // company is null, and the concatenation prints the company label with nothing after
            // it.
            FindViewById<TextView>(Resource.Id.aboutText).Text = string.Join("\n",
                Resources.GetString(Resource.String.about_app_version) + app.VersionName,
                Resources.GetString(Resource.String.about_server_version) + (server == null ? "-" : ServiceHelper.GetFriendlyVersion(new Models.OrderEntry.Version { Major = server.Major, Minor = server.Minor, Build = server.Build, Release = server.Revision })),
                Resources.GetString(Resource.String.about_company) + company,
                Resources.GetString(Resource.String.about_device) + BarcodeActivity.deviceManufacturer + " " + BarcodeActivity.deviceName,
                NetHelper.ConnectionStatus(this));
        }
    }
}

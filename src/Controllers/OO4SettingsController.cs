using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using LogistikService;
using Logistik.Helpers;
using Android.Util;
using Javax.Net.Ssl;
using System.Net.Http;
using System.Text;

namespace Logistik.Controllers
{
    public class OO4SettingsController : AsyncTask
    {
        ProgressDialog _progressDialog;
        Context _context;

        //custom constructor to get reference to activity context
        public OO4SettingsController(Context context)
        {
            _context = context;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();

            //starts progress dialog and sets the constructors context as the current context
            _progressDialog = ProgressDialog.Show(_context, "Jobbar", "Vänlingen vänta..");
        }

        /// <summary>
        /// Expects params[0] as the target URL and params[1] as the JSON body; both are turned into
        /// strings.
        /// </summary>
        protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
        {
            try
            {
                //establish connection
                var url = new Uri(@params[0].ToString());
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    var stringContent = new StringContent(@params[1].ToString(), Encoding.UTF8, "application/json");
                    // Blocks on the post, which is allowed because this runs on the background
                    // thread rather than the UI thread.
                    var response = client.PostAsync(url, stringContent).GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        return new Java.Lang.String(content);
                    }

                    Log.Error("ServiceHelper.PostRequestAsync", $"Server returned: {response.StatusCode}");
                    // Any non-success status ends up as the same exception, handled by the
                    // catch below, so the caller sees one generic error.
                    throw new Java.Lang.Exception("The operation could not be performed.");
                }
            }
            catch (Exception e)
            {
                Log.Error("ServiceHelper.PostRequestAsync", e.Message);
                return null;
            }
        }

        protected override void OnPostExecute(Java.Lang.Object result)
        {
            base.OnPostExecute(result);

            // Hides the dialog without dismissing it; the success alert is shown for every non-null
            // result, and an error alert otherwise.
            _progressDialog.Hide();

            if (result == null)
            {
                new AlertDialog.Builder(_context)
                    .SetTitle("Error")
                    .SetMessage("The operation could not be performed.")
                    .Show();
                return;
            }

            // dialog box
            new AlertDialog.Builder(_context)
                .SetTitle("Login Successful")
                .SetMessage("Great success!")
                .Show();
        }
    }
}

/*
 * Builds the "about" text for the logged-in user when the screen is created: one line per stored
 * field, each a label from the string resources followed by the value from
 * SQLiteController.GetCurrentUser.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Logistik.Controllers;

namespace Logistik.Activities
{
    /// <summary>
    /// The logged-in user's data, as one info text.
    /// </summary>
    [Activity(Label = "@string/userabout_title")]
    public class UserAbout : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AboutLayout);

            // With no stored user the text view is set to empty, so nothing below reads a null
            // user; labels and values are joined with no separator, so each label resource has to
            // carry its own spacing.
            var user = SQLiteController.GetCurrentUser();
            FindViewById<TextView>(Resource.Id.aboutText).Text = user == null ? "" : string.Join("\n",
                Resources.GetString(Resource.String.userabout_username) + user.Username,
                Resources.GetString(Resource.String.userabout_email) + user.Email,
                Resources.GetString(Resource.String.userabout_salesman) + user.Salesman_User,
                Resources.GetString(Resource.String.userabout_ourreference) + user.Ourreference_User,
                Resources.GetString(Resource.String.userabout_handheld) + user.HandheldId,
                Resources.GetString(Resource.String.userabout_printer) + user.ShipmentStandardPrinter,
                Resources.GetString(Resource.String.userabout_template) + user.PrintServiceStandardTemplate);
        }
    }
}

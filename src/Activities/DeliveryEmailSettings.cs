/*
 * Lets the user decide, after a delivery, whether a delivery claim is emailed and to whom, and
 * whether a receipt is printed locally or on the server. OnCreate fills the checkboxes and text
 * fields from the launching intent's extras. The save button packs the current values into a
 * result intent. The Up button returns Canceled with no data, so the caller gets nothing to read
 * and keeps what it had.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using OO4Service;

namespace Logistik.Activities
{
    /// <summary>
    /// Email and printing after a delivery. Extras: DeliveryCustomerEmail, DeliverySettings (JSON
    /// PrintDeliveryClaimRequest, may be "null"), PrintReceipt, PrintOnServer. Result Ok:
    /// DeliveryClaimRequest (JSON PrintDeliveryClaimRequest with SendEmail, MailTo, Bcc),
    /// PrintReceipt and PrintOnServer.
    /// </summary>
    [Activity(Label = "@string/DeliveryEmailSettings")]
    public class DeliveryEmailSettings : Activity
    {
        private CheckBox sendEmailChk, printReceiptChk, printOnServerChk;
        private EditText mailToTxt, bccTxt;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DeliveryEmailSettings);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            sendEmailChk = FindViewById<CheckBox>(Resource.Id.sendEmailChk);
            mailToTxt = FindViewById<EditText>(Resource.Id.mailToTxt);
            bccTxt = FindViewById<EditText>(Resource.Id.bccTxt);
            printReceiptChk = FindViewById<CheckBox>(Resource.Id.printReceiptChk);
            printOnServerChk = FindViewById<CheckBox>(Resource.Id.printOnServerChk);

            // Without an address from the delivery screen the customer's address is proposed.
            var request = JsonConvert.DeserializeObject<PrintDeliveryClaimRequest>(Intent.GetStringExtra("DeliverySettings") ?? "null");
            // An absent extra and the literal "null" both deserialize to a null request. The ?.
            // accesses then fall back to an unchecked box, the customer email and no BCC.
            sendEmailChk.Checked = request?.SendEmail ?? false;
            mailToTxt.Text = string.IsNullOrEmpty(request?.MailTo) ? Intent.GetStringExtra("DeliveryCustomerEmail") : request.MailTo;
            bccTxt.Text = request?.Bcc;
            printReceiptChk.Checked = Intent.GetBooleanExtra("PrintReceipt", false);
            printOnServerChk.Checked = Intent.GetBooleanExtra("PrintOnServer", false);

            FindViewById<Button>(Resource.Id.saveEmailSettingsBtn).Click += delegate
            {
                // The result always carries all three settings as shown on screen, so the caller
                // receives the whole set rather than a change. MailTo and Bcc are trimmed, so
                // spaces typed around addresses are not passed on.
                var result = new PrintDeliveryClaimRequest
                {
                    SendEmail = sendEmailChk.Checked,
                    MailTo = mailToTxt.Text.Trim(),
                    Bcc = bccTxt.Text.Trim()
                };
                var intent = new Intent();
                intent.PutExtra("DeliveryClaimRequest", JsonConvert.SerializeObject(result));
                intent.PutExtra("PrintReceipt", printReceiptChk.Checked);
                intent.PutExtra("PrintOnServer", printOnServerChk.Checked);
                SetResult(Result.Ok, intent);
                Finish();
            };
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Up finishes with Canceled and no intent, so the caller's OnActivityResult sees null
            // data for this request.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                SetResult(Result.Canceled);
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

/*
 * Screen that collects a journal id and name, then builds a new, empty and unposted product
 * transfer journal. OnCreate wires the views and the save handler, and takes the journal type from
 * the starting intent. On save, the journal goes to FiguratorController.TransferProducts. It is
 * then returned to the calling activity as JSON before the screen closes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Dpab.Figurator.Libs.Shared.Features.Common.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Newtonsoft.Json;

namespace Logistik.Erp.Figurator.Modules
{
    [Activity(Label = "Create Journal")]
    public class CreateJournalActivity : Activity
    {
        EditText JournalNameText;
        EditText JournalIdText;

        Button saveJournal;

        public ProductJournalType productJournalType { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(Android.Views.WindowFeatures.ActionBar);

            SetContentView(Resource.Layout.ProductTransfer_Create);
            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            JournalIdText = FindViewById<EditText>(Resource.Id.CreateTransferJournal_JournalId);
            JournalNameText = FindViewById<EditText>(Resource.Id.CreateTransferJournal_Name);
            saveJournal = FindViewById<Button>(Resource.Id.CreateTransferJournal_Save);

            // The type is set to Movement only when the extra is exactly "Transfer"; otherwise it
            // keeps the enum's default value.
            if (Intent.GetStringExtra("ProductJournalType") == "Transfer")
            {
                productJournalType = ProductJournalType.Movement;
            }

            saveJournal.Click += SaveJournal_Click;
        }

        private async void SaveJournal_Click(object sender, System.EventArgs e)
        {
            // Both fields must be non-empty; input made only of spaces still passes this check.
            if (string.IsNullOrEmpty(JournalNameText.Text) || string.IsNullOrEmpty(JournalIdText.Text))
            {
                Toast.MakeText(this, "Please enter value", ToastLength.Short).Show();
            }
            else
            {
                // The journal gets a fresh GUID as its internal id, blank creator and changer
                // names, and created and changed times taken from the current UTC clock.
                var journal = new ProductTransferJournal
                {
                    JournalId = JournalIdText.Text,
                    Name = JournalNameText.Text,
                    Id = Guid.NewGuid().ToString(),
                    JournalType = productJournalType,
                    ChangeTracking = new ChangeTracking
                    {
                        CreatedDate = DateTime.UtcNow,
                        CreatedBy = string.Empty,
                        ChangedDate = DateTime.UtcNow,
                        ChangedBy = string.Empty
                    },
                    Posted = false,
                    Lines = new List<ProductTransferJournalLine>()
                };

                // The caller receives the model type name and the serialized journal as extras on
                // the result intent.
                var result = new Intent();
                result.PutExtra("model", nameof(ProductTransferJournal));
                result.PutExtra("modelData", JsonConvert.SerializeObject(journal));

                // A result is set and the activity finished only after this call completes, so an
                // exception here leaves the screen open with no result.
                await FiguratorController.TransferProducts(journal);
                SetResult(Result.Ok, result);
                Finish();
            }
        }
    }
}

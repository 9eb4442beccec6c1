/*
 * Shows one product stock journal, either a transfer or a stock take, so it can be viewed and
 * edited on a scanner device. On creation it reads the journal id and type from the intent and
 * asks the server for a lock. Only after the lock is held does it wire up the views and load the
 * journal into a RecyclerView; if someone else holds the lock, the user is offered a take-over.
 * Scanned barcodes and list taps open an edit screen for a line, and OnActivityResult routes the
 * JSON each child screen returns into server saves or updates and changes to the adapter's list.
 * Saving commits the journal on the server, and the Finish override releases the lock and unhooks
 * the handlers.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Enums;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductStockTakeJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Logistik.Activities;
using Logistik.Activities.Picklist;
using Logistik.Adapters;
using Logistik.Barcode;
using Logistik.Common;
using Logistik.Common.Enums;
using Logistik.Controllers;
using Logistik.Erp.Figurator;
using Logistik.Erp.Figurator.Adapters;
using Logistik.Erp.Figurator.Modules.StockTake.Adapters;
using Logistik.Erp.Figurator.Modules.Transfer;
using Logistik.Extensions;
using Logistik.Models.OrderEntry.View;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ProductJournalLineCommon = Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models.ProductJournalLineCommon;
using ProductJournalCommon = Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models.ProductJournalCommon;
using ProductJournalType = Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models.ProductJournalType;



namespace Logistik
{
    /// <summary>
    /// SingleTop makes a relaunch while this screen is on top reuse this instance instead of
    /// stacking a new one, and the screen is fixed to portrait.
    /// </summary>
    [Activity(Label = "Lagerjournal", Icon = "@drawable/save", FinishOnTaskLaunch = true, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProductJournalDetails : BarcodeActivity
    {
        #region Private variables

        /// <summary>
        /// Set once from the intent by GetProductJournalType, and read by every branch that depends
        /// on journal kind: lock, load, edit, result handling, save and unlock. The lock, load and
        /// commit switches act only on Transfer and StockTake.
        /// </summary>
        private ProductJournalType _productJournalType;
        private TextView _journalIdTxt;
        private TextView _journalNameTxt;
        /// <summary>
        /// Bound to the JournalId1 view; PopulateProductJournalData writes the same journal id into
        /// both this view and _journalIdTxt.
        /// </summary>
        private TextView _JournalIdTxt;
        private Button SaveOrderBtn;
        /// <summary>
        /// Server id from the JournalId intent extra, passed to every lock, load, line save, commit
        /// and unlock call made by this screen.
        /// </summary>
        private string _journalId = null;
        /// <summary>
        /// Set to true after any line is added or updated through UpdateStockTakeJournalLine or
        /// UpdateProductTransferJournalLine. LeaveActivityDialog reads it to decide whether leaving
        /// needs a confirmation, and nothing in this class sets it back to false.
        /// </summary>
        private bool _hasChanges = false;
        private string _barcode;
        private Button getSorting;
        /// <summary>
        /// Header row that InitComponentsAndView hides for transfers and shows for stock takes.
        /// </summary>
        private RelativeLayout PlockatAndAntalHeaderText;

        /// <summary>
        /// Shared by ShowProgressDialog and DismissProgressDialog, which only ever see the dialog
        /// stored here most recently.
        /// </summary>
        private ProgressDialog progressDialog;
        /// <summary>
        /// Reused by the save, unlock and leave confirmations; the button handlers dismiss
        /// whichever dialog was stored last.
        /// </summary>
        private Dialog _myDialog;
        /// <summary>
        /// Holds the take-over prompt that OnCreate shows when the lock attempt does not leave this
        /// user holding the journal.
        /// </summary>
        private Dialog _lockDialog;
        /// <summary>
        /// Chooser shown when a scanned product matches more than one journal line.
        /// </summary>
        private Dialog dialogList;
        /// <summary>
        /// Rows of the chooser in display order, so a clicked position maps straight back to its
        /// row and, through ExternalId, to its journal line.
        /// </summary>
        private List<ProductsListAdapterModelHolder> dialogItems;
        /// <summary>
        /// The loaded journal, seen through its common base type. It is null until
        /// PopulateProductJournalData finishes, and the barcode handler, EditJournalLine and the
        /// save button all read it.
        /// </summary>
        private ProductJournalCommon _current;

        private RecyclerView mRecyclerView;
        private RecyclerView.LayoutManager mLayoutManager;
        /// <summary>
        /// Created on the first load. Its DataSource holds ProductJournalLineModel wrappers whose
        /// productStockTakeJournalLine property carries either kind of line, and the add, update
        /// and remove paths change that list in place and then notify the adapter.
        /// </summary>
        private ProductJournalLinesListAdapter mAdapter;
        /// <summary>
        /// Lets only one barcode lookup run at a time; both the success path and the error path
        /// clear it again.
        /// </summary>
        private bool alreadyWorking;

        #endregion

        #region Override Methods
        /// <summary>
        /// The order of steps matters: the journal type must be read before the lock call, because
        /// LockJournalAsync switches on it, and views are wired and data loaded only once the lock
        /// is held.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.ActionBar);

            SetContentView(Resource.Layout.ProductJournalDetailsLayout);

            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            try
            {
                _journalId = Intent.GetStringExtra("JournalId");

                // Must run before LockJournalAsync, which picks the lock endpoint from
                // _productJournalType.
                GetProductJournalType();

                // The layout is already inflated at this point, but no click or barcode handler is
                // attached yet, so input during the await does nothing here.
                var response = await LockJournalAsync(_journalId);

                // Goes ahead only when the server accepted the attempt and reports this user as
                // the holder. A null response, which LockJournalAsync returns for any type other
                // than Transfer or StockTake, falls through to the take-over prompt, as does any
                // other lock state.
                if (response != null && response.LockAttemptSuccessful == true && response.IsLockedByMe == true)
                {
                    // 1.) Skapa en progress dialog
                    ShowProgressDialog(Resources.GetString(Resource.String.Loading), Resources.GetString(Resource.String.PleaseWait));

                    // 2.) Initiera MainActivity mellan komponenter
                    InitComponentsAndView();

                    // 3.) Hämta och populera alla tillhörande data
                    PopulateProductJournalData(_journalId);

                    // 4.) Dölj ProgressDialog
                    DismissProgressDialog();
                    // Returning here skips the take-over prompt built below.
                    return;
                }

                if (_lockDialog != null)
                {
                    _lockDialog = null;
                }

                _lockDialog = new Dialog(this);

                // The prompt asks whether to take control of the journal: Continue forces the lock
                // over to this user, and Cancel leaves the screen.
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(Resources.GetString(Resource.String.Journal_Is_Locked));
                alert.SetMessage(Resources.GetString(Resource.String.Do_You_Want_To_Take_Control_Over_The_Journal));
                // UnlockJournal releases and re-takes the lock, then wires the views and loads the
                // journal.
                alert.SetPositiveButton(Resource.String.Continue, async (senderAlert, args) =>
                {
                    await UnlockJournal();
                });

                alert.SetNegativeButton(Resource.String.Cancel, (senderAlert, args) =>
                {
                    // Calls the base back handling directly, so this class's OnBackPressed and its
                    // unsaved-changes prompt are bypassed; _hasChanges is still false at this
                    // point anyway.
                    base.OnBackPressed();
                });

                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);

                _lockDialog = alert.Create();
                _lockDialog.Show();
            }
            catch (Exception e)
            {
                // Any exception while reading the extras, locking or building the prompt ends in a
                // long toast, and the screen stays open without loaded data.
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Misslyckades att visa fönster: " + e.Message, ToastLength.Long).Show();
                });
            }
        }

        /// <summary>
        /// Chooses the lock endpoint by journal type. It passes the _journalId field rather than
        /// its journalId parameter; OnCreate supplies the same value for both. Any other type
        /// returns null, which OnCreate treats as not locked.
        /// </summary>
        private async Task<Dpab.Figurator.Libs.Shared.Features.Cache.Models.EntityLockStatus> LockJournalAsync(string journalId)
        {
            switch (_productJournalType)
            {
                case ProductJournalType.Transfer:
                    return await FiguratorController.LockProductTransferJournalAsync(_journalId);
                case ProductJournalType.StockTake:
                    return await FiguratorController.LockStockTakeJournalAsync(_journalId);
            }
            return null;
        }

        /// <summary>
        /// Maps the ProductJournalType intent extra onto the enum. A missing or unmatched string
        /// leaves the field unchanged, so it keeps the enum's default value.
        /// </summary>
        private void GetProductJournalType()
        {
            string journalType = Intent.GetStringExtra("ProductJournalType");

            switch (journalType)
            {
                case "Adjustment":
                    _productJournalType = ProductJournalType.Adjustment;
                    break;
                case "StockTake":
                    _productJournalType = ProductJournalType.StockTake;
                    break;
                case "Transfer":
                    _productJournalType = ProductJournalType.Transfer;
                    break;
            }
        }

        /// <summary>
        /// Takes over a journal that is locked elsewhere by releasing the lock and then locking it
        /// again for this user. It then wires the views and loads the data the same way the
        /// successful path in OnCreate does, but without a progress dialog.
        /// </summary>
        private async Task UnlockJournal()
        {
            switch (_productJournalType)
            {
                case ProductJournalType.Transfer:
                    await FiguratorController.UnlockProductTransferJournalAsync(_journalId);
                    // The unlock comes first so that the following lock request can be granted to
                    // this user.
                    await FiguratorController.LockProductTransferJournalAsync(_journalId);
                    break;
                case ProductJournalType.StockTake:

                    await FiguratorController.UnlockStockTakeJournalAsync(_journalId);
                    await FiguratorController.LockStockTakeJournalAsync(_journalId);
                    break;
            }
            InitComponentsAndView();

            PopulateProductJournalData(_journalId);
        }

        /// <summary>
        /// Binds the views and subscribes the click and barcode handlers. It must run only once per
        /// instance, because each call adds the handlers again and every event would then fire them
        /// twice.
        /// </summary>
        private void InitComponentsAndView()
        {
            _journalIdTxt = FindViewById<TextView>(Resource.Id.JournalId);
            _JournalIdTxt = FindViewById<TextView>(Resource.Id.JournalId1);
            _journalNameTxt = FindViewById<TextView>(Resource.Id.JournalName);
            SaveOrderBtn = FindViewById<Button>(Resource.Id.savingOrderBtn);
            getSorting = FindViewById<Button>(Resource.Id.getsortingBtn);
            mRecyclerView = FindViewById<RecyclerView>(Resource.Id.productinfolines);
            PlockatAndAntalHeaderText = FindViewById<RelativeLayout>(Resource.Id.PLockatAntal);

            // A LinearLayoutManager lays the journal lines out as a single vertical list.
            mLayoutManager = new LinearLayoutManager(this);
            mRecyclerView.SetLayoutManager(mLayoutManager);

            SaveOrderBtn.Click += SaveOrderBtnClicked;
            getSorting.Click += GetSorting_Click;

            // Scans reach JournalDetailReadBarCode only after this subscription, that is, once the
            // lock is held; Finish removes it again.
            OnBarcode += JournalDetailReadBarCode;

            // Transfers hide the header row. Stock takes show it and relabel the save button,
            // which matches SaveProductJournal committing a stock take and closing the screen.
            if (_productJournalType == ProductJournalType.Transfer)
            {
                PlockatAndAntalHeaderText.Visibility = ViewStates.Gone;
            }
            else if (_productJournalType == ProductJournalType.StockTake)
            {
                PlockatAndAntalHeaderText.Visibility = ViewStates.Visible;
                SaveOrderBtn.Text = GetString(Resource.String.SaveAndComplete);
            }
        }

        /// <summary>
        /// Looks the scanned code up on the server as a product barcode, then finds the journal
        /// lines carrying that product id. Several matches open a chooser, one match opens that
        /// line's editor, and none opens the article search with the code filled in. For example, a
        /// code whose product appears on two lines shows a chooser with two rows.
        /// </summary>
        private async void JournalDetailReadBarCode(object sender, BarcodeEventArgs e)
        {
            // A scan that arrives while a lookup is still running gets the fail sound and a toast
            // instead of starting a second lookup.
            if (alreadyWorking == false)
            {
                try
                {
                    alreadyWorking = true;
                    String SearchProducts = Resources.GetString(Resource.String.SearchForProducts);
                    StopScannerAfterButtonClick();

                    // Trimmed so that leading or trailing whitespace reaches neither the server
                    // query nor the search screen.
                    string barcode = e.Barcode.Trim();

                    // Returnerar en matchande artikel
                    var product = await FiguratorController.GetProductsAsync(new Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Models.ProductListQuery() { SearchField = ProductSearchField.Barcode, Query = barcode });
                    // First() throws if the server returns no products; the catch below then shows
                    // a toast and clears alreadyWorking.
                    var productId = product.First().Id;

                    // Needs _current to be loaded already; a scan that arrives before the load
                    // finishes throws here and ends in the catch.
                    var orderlines = _current.Lines.Where(x => x.ProductId == productId).ToList();

                    // Matchar fler ordrarar på samma artikelnummer
                    if (orderlines.Count() > 1)
                    {
                        // PopulateDialogListView builds the chooser, and a click on one of its
                        // rows later opens that line.
                        PopulateDialogListView(orderlines.ToList());
                    }
                    else if (orderlines.Count() == 1)
                    {
                        // EditJournalLine refuses posted journals, so a single match on a posted
                        // journal only shows a toast.
                        EditJournalLine(orderlines.FirstOrDefault());
                    }
                    else
                    {
                        // No line has this product, so the search screen opens with the barcode,
                        // and its result comes back through OnActivityResult.
                        StartSearchActivity(barcode);
                    }
                    // Cleared as soon as the follow-up screen or dialog has been started; it does
                    // not wait for that screen to close.
                    alreadyWorking = false;
                }
                catch (Exception exc)
                {
                    alreadyWorking = false;
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "OnBarcode error: " + exc.Message, ToastLength.Short).Show();
                    });
                    Log.Error("ScaningEX", exc.Message);
                }
            }
            else
            {
                PlaySoundFail();
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Redan påbörjat sökningen...\nVängligen vänta!", ToastLength.Short).Show();
                });
            }
        }

        /// <summary>
        /// Puts the prepared ListView inside an alert titled for choosing an article and shows it;
        /// a cancel dismisses it through dialogList_CancelEvent.
        /// </summary>
        private void CreateDialog(ListView modeList)
        {
            // This dialog is replaced on the next lines by the one the builder creates, so only
            // the built dialog is shown.
            dialogList = new Dialog(this);

            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Välj artikel");
            alert.SetView(modeList);

            dialogList = alert.Create();
            dialogList.CancelEvent += dialogList_CancelEvent;
            dialogList.Show();
        }

        private void dialogList_CancelEvent(object sender, EventArgs e)
        {
            dialogList.Dismiss();
        }

        /// <summary>
        /// Turns each matching line into a chooser row and uses the line id as ExternalId so that a
        /// click can find the line again in _current.Lines. The row fields are read through
        /// OrderLine.DpabProductDimension.DpabStorage, so a line missing any of these nested
        /// objects throws here.
        /// </summary>
        private void PopulateDialogListView(List<ProductJournalLineCommon> lines)
        {
            dialogItems = new List<ProductsListAdapterModelHolder>();

            ListView modeList = new ListView(this);

            foreach (var orderLine in lines)
            {
                dialogItems.Add(new ProductsListAdapterModelHolder()
                {
                    ArtNo = orderLine.OrderLine.FK_ProductId,
                    StockPlace = orderLine.OrderLine.DpabProductDimension.DpabStorage.LocationId,
                    Name = orderLine.OrderLine.LineText,
                    ExternalId = orderLine.Id.ToString()
                });
            }

            if (modeList.Adapter == null)
            {
                modeList.Adapter = new ProductsListAdapterHolder(this, dialogItems);
            }
            else
            {
                var headerAdapter = (modeList.Adapter as ProductsListAdapterHolder);
                headerAdapter.DataSource = dialogItems;
            }

            RunOnUiThread(() =>
            {
                CreateDialog(modeList);
            });

            // The click position indexes dialogItems, which is in the same order as the adapter
            // rows. The line is then found by comparing its id string with ExternalId, and the
            // chooser closes once the editor has been started.
            modeList.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>((object sender, AdapterView.ItemClickEventArgs eventclick) =>
            {
                var model = dialogItems[eventclick.Position];

                var line = _current.Lines.Where(x => x.Id.ToString() == model.ExternalId).FirstOrDefault();

                EditJournalLine(line);
                dialogList.Dismiss();
            });
        }

        /// <summary>
        /// Opens the article search with request code 1 and passes the journal kind along. The
        /// barcode extra is added only when a code was scanned, so the menu search opens the screen
        /// empty. When the reply carries no known model name, OnActivityResult reads it as an
        /// Article.
        /// </summary>
        private void StartSearchActivity(string barcode = null)
        {
            var intent = new Intent(this, typeof(SearchArticleLogistik));
            intent.PutExtra("requestCode", 1);
            intent.PutExtra("parentActivity", "ProductJournalDetails");
            if (_productJournalType == ProductJournalType.Transfer)
            {
                intent.PutExtra("ProductJournalType", "Transfer");
            }
            else if (_productJournalType == ProductJournalType.StockTake)
            {
                intent.PutExtra("ProductJournalType", "StockTake");
            }

            if (!string.IsNullOrEmpty(barcode))
            {
                intent.PutExtra("barcode", barcode);
            }

            StartActivityForResult(intent, 1);
        }

        #endregion

        #region Extra Methods

        #region Load data methods

        /// <summary>
        /// Shows an indeterminate progress dialog and keeps it in progressDialog for
        /// DismissProgressDialog.
        /// </summary>
        private void ShowProgressDialog(string title, string message)
        {
            progressDialog = null;

            progressDialog = ProgressDialog.Show(this, title, message, true);
        }

        /// <summary>
        /// Dismisses only a dialog that exists and is showing. The dismiss is queued from a
        /// background task back onto the UI thread, so it happens after this method returns, and
        /// the catch only covers failures before that hand-off.
        /// </summary>
        private void DismissProgressDialog()
        {
            try
            {
                if (progressDialog != null)
                {
                    if (progressDialog.IsShowing == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            RunOnUiThread(() =>
                            {
                                progressDialog.Dismiss();

                            });

                        });
                    }
                }
            }
            catch (Exception e)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Misslyckades att stänga dialogen: " + e.Message, ToastLength.Long).Show();
                });
            }
        }

        /// <summary>
        /// Loads the journal through GetSelectedJournal, shows its id and name, and fills the list.
        /// The adapter is built on the first load, and later loads only replace its DataSource. Any
        /// error, including the null journal returned for a type other than Transfer or StockTake,
        /// ends in a toast.
        /// </summary>
        private async void PopulateProductJournalData(string id)
        {
            try
            {
                _current = await GetSelectedJournal(id);

                _journalIdTxt.Text = _current.JournalId;
                _journalNameTxt.Text = _current.Name;
                _JournalIdTxt.Text = _current.JournalId;

                if (mAdapter == null)
                {
                    mAdapter = new ProductJournalLinesListAdapter(_current.Lines.Select(x => new ProductJournalLineModel { productStockTakeJournalLine = x }).ToList(), _productJournalType);
                    mRecyclerView.SetAdapter(mAdapter);
                    // ItemClick is subscribed only when the adapter is created, so repeated loads
                    // do not stack handlers; Finish unsubscribes it.
                    mAdapter.ItemClick += MAdapter_ItemClick;
                }
                else
                {
                    mAdapter.DataSource = _current.Lines.Select(x => new ProductJournalLineModel { productStockTakeJournalLine = x }).ToList();
                }
                mRecyclerView.Selected = true;
            }
            catch (Exception e)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, string.Format(GetString(Resource.String.ErrorPopulatingProductTransferData), e.Message), ToastLength.Long).Show();
                });
            }
        }

        /// <summary>
        /// Fetches the concrete journal for the current type and sets its Lines, through the
        /// ProductJournalCommon view, to the fetched lines cast to the common line type, so that
        /// callers get one shape for both kinds. Any other type returns null.
        /// </summary>
        private async Task<ProductJournalCommon> GetSelectedJournal(string id)
        {
            switch (_productJournalType)
            {
                case ProductJournalType.Transfer:
                    var transferJournal = await FiguratorController.GetProductTransferJournalAsync(id);
                    // This is the same reference as transferJournal, so the Lines assignment below
                    // is visible through it.
                    var productTransferJournal = transferJournal;
                    ((ProductJournalCommon)transferJournal).Lines = transferJournal.Lines.Select(x => x as ProductJournalLineCommon).ToList();
                    return productTransferJournal;
                case ProductJournalType.StockTake:
                    var stockJournal = await FiguratorController.GetStockTakeProductJournalAsync(id);
                    var productStockTakeJournal = stockJournal;
                    ((ProductJournalCommon)stockJournal).Lines = stockJournal.Lines.Select(x => x as ProductJournalLineCommon).ToList();
                    return productStockTakeJournal;
            }
            return null;
        }

        /// <summary>
        /// e is the tapped row's position in the adapter's DataSource, and that row's line is
        /// handed to EditJournalLine.
        /// </summary>
        private void MAdapter_ItemClick(object sender, int e)
        {
            var selectedItem = mAdapter.DataSource[e];
            EditJournalLine(selectedItem.productStockTakeJournalLine);
        }

        /// <summary>
        /// Refuses any edit on a posted journal with a toast, and otherwise dispatches to the
        /// overload for the journal type. The as casts choose the overload at compile time, and a
        /// line of the other concrete type would arrive there as null.
        /// </summary>
        private void EditJournalLine(ProductJournalLineCommon line)
        {
            if (_current.Posted == true)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, GetString(Resource.String.YouCantChange), ToastLength.Short).Show();
                });
                return;
            }

            if (_productJournalType == ProductJournalType.StockTake)
            {
                EditJournalLine(line as ProductStockTakeJournalLine);
            }
            else if (_productJournalType == ProductJournalType.Transfer)
            {
                EditJournalLine(line as ProductTransferJournalLine);
            }
        }

        /// <summary>
        /// Stock-take lines open ProductJournalItemEdit with the line wrapped in a model and sent
        /// as JSON; newLine false marks it as an edit of an existing line. The reply returns to
        /// OnActivityResult under request code 1.
        /// </summary>
        private void EditJournalLine(ProductStockTakeJournalLine line)
        {
            var model = new ProductStockTakeJournalLineModel { productStockTakeJournalLine = line };
            var intent = new Intent(this, typeof(ProductJournalItemEdit));
            string json = JsonConvert.SerializeObject(model);
            intent.PutExtra("ProductJournalItem", json);
            intent.PutExtra("newLine", false);

            StartActivityForResult(intent, 1);
        }

        /// <summary>
        /// Transfer lines open TransferProductToOtherLocationActivity, and the model extra names
        /// the type of the JSON so that the reply handler can tell a line apart from an Article.
        /// </summary>
        private void EditJournalLine(ProductTransferJournalLine line)
        {
            var intent = new Intent(this, typeof(TransferProductToOtherLocationActivity));
            string json = JsonConvert.SerializeObject(line);
            intent.PutExtra("model", "ProductTransferJournalLine");
            intent.PutExtra("modelData", json);
            intent.PutExtra("ProductJournalType", "Transfer");

            StartActivityForResult(intent, 1);
        }

        /// <summary>
        /// Every child screen is started with request code 1, so replies are told apart by their
        /// extras instead. A remove flag deletes a row. A model name of ProductStockTakeJournalLine
        /// or ProductTransferJournalLine means an edited line is stored under that same key.
        /// Otherwise, for transfers and stock takes, the reply is an Article picked in search,
        /// which opens the matching edit screen for a new line. Stock-take lines collected along
        /// the way are saved at the end.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Only OK replies are handled; any other result, such as leaving the child screen with
            // back, changes nothing.
            if (resultCode != Result.Ok)
            {
                return;
            }
            string name = data.GetStringExtra("model");

            // Removal is checked before the model name and returns early, so a removed line is
            // never also saved.
            if (data.GetBooleanExtra("remove", false) == true)
            {
                RemoveItem(data);
                return;
            }

            // Collects stock-take lines for UpdateStockTakeJournalLine. The branches that only
            // start another screen leave it empty, and the update at the end then only sets
            // _hasChanges.
            List<ProductStockTakeJournalLine> journalStockTakeLineList = new();
            if (name == "ProductStockTakeJournalLine")
            {
                // The JSON is stored under the same key as the model name.
                var modelData = data.GetStringExtra(name);
                var journalLine = JsonConvert.DeserializeObject<ProductStockTakeJournalLineModel>(modelData);

                journalStockTakeLineList.Add(journalLine.productStockTakeJournalLine);
            }
            else if (name == "ProductTransferJournalLine")
            {
                var modelData = data.GetStringExtra(name);
                var journalLine = JsonConvert.DeserializeObject<ProductTransferJournalLine>(modelData);

                // Transfer lines are saved right away; this list stays empty, and the stock-take
                // update at the end does not run for a transfer journal.
                await UpdateProductTransferJournalLine(journalLine);
            }
            else if (_productJournalType == ProductJournalType.Transfer)
            {
                // A transfer journal whose reply has no known model name: the Article from search
                // is sent on to the transfer screen so that a line can be created from it.
                var modelData = data.GetStringExtra("modelData");
                var articleInfo = JsonConvert.DeserializeObject<Article>(modelData);
                var intent = new Intent(this, typeof(TransferProductToOtherLocationActivity));
                string json = JsonConvert.SerializeObject(articleInfo);
                intent.PutExtra("model", "Article");
                intent.PutExtra("modelData", json);
                intent.PutExtra("ProductJournalType", "Transfer");

                StartActivityForResult(intent, 1);
            }
            else if (_productJournalType == ProductJournalType.StockTake)
            {
                // A stock-take journal whose reply has no known model name: the Article is
                // converted to a line model and opened in ProductJournalItemEdit with newLine
                // true. The save waits for a later reply that carries a
                // ProductStockTakeJournalLine.
                var json = data.GetStringExtra("modelData");
                var articleInfo = JsonConvert.DeserializeObject<Article>(json);

                var modelData = articleInfo.ConvetToProductStockTakeJournalLineModel();
                var intent = new Intent(this, typeof(ProductJournalItemEdit));
                string modelString = JsonConvert.SerializeObject(modelData);
                intent.PutExtra("model", "ProductStockTakeJournalLineModel");
                intent.PutExtra("ProductJournalItem", modelString);
                intent.PutExtra("newLine", true);
                intent.PutExtra("ProductJournalType", "StockTake");

                StartActivityForResult(intent, 1);
            }
            else
            {
                // Any other journal type: the first Article in the articleInfo list is converted
                // straight into a stock-take line, and an empty list or a null result adds
                // nothing.
                var jsonString = data.GetStringExtra("articleInfo");
                var articles = JsonConvert.DeserializeObject<List<Article>>(jsonString);
                var article = articles?.FirstOrDefault();

                if (article != null)
                {
                    journalStockTakeLineList.Add(article.ConvetToProductStockTakeJournalLine());
                }
            }

            // Runs for stock-take journals only, even when the list is empty.
            if (_productJournalType == ProductJournalType.StockTake)
            {
                await UpdateStockTakeJournalLine(journalStockTakeLineList);
            }

        }

        /// <summary>
        /// Removes the matching row from the adapter's list and refreshes the view. Transfer
        /// replies carry the whole line under the model name and are matched by id; stock-take
        /// replies carry only the id, as a string under Id. A reply whose id is not in the list
        /// changes nothing.
        /// </summary>
        private void RemoveItem(Intent data)
        {
            var name = data.GetStringExtra("model");

            if (name == "ProductTransferJournalLine")
            {
                var modelData = data.GetStringExtra(name);
                var journalLine = JsonConvert.DeserializeObject<ProductTransferJournalLine>(modelData);

                var existing = mAdapter.DataSource.FirstOrDefault(x => x.productStockTakeJournalLine.Id == journalLine.Id);

                if (existing != null)
                {
                    mAdapter.DataSource.Remove(existing);
                    mAdapter.NotifyDataSetChanged();
                }
            }
            else if (name == "ProductStockTakeJournalLine")
            {
                var idModel = data.GetStringExtra("Id");
                // The ids are compared as strings because the extra is read as a string.
                var existing = mAdapter.DataSource.FirstOrDefault(x => x.productStockTakeJournalLine.Id.ToString() == idModel);
                if (existing != null)
                {
                    mAdapter.DataSource.Remove(existing);
                    mAdapter.NotifyDataSetChanged();

                }
            }
        }

        /// <summary>
        /// Each line is matched against the rows by both product id and line id. With no match it
        /// is a new line: it gets the active Figurator server's warehouse, is saved on the server,
        /// and the saved line the server returns is appended. With a match the row is updated in
        /// place (counted, serial number, batch and work order, plus the warehouse only when
        /// blank), refreshed, and then updated on the server.
        /// </summary>
        private async Task UpdateStockTakeJournalLine(List<ProductStockTakeJournalLine> productStockTakeJournalLines)
        {
            foreach (var newLine in productStockTakeJournalLines)
            {
                var existingLine = mAdapter.DataSource.FirstOrDefault(a => a.productStockTakeJournalLine.ProductId == newLine.ProductId &&
                                                                        a.productStockTakeJournalLine.Id == newLine.Id);

                // Read through SQLiteController for the active Figurator server; the same value
                // fills new lines and existing lines whose warehouse is blank.
                var serverWarehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;

                if (existingLine == null)
                {
                    newLine.WarehouseId = serverWarehouseId;
                    // The line returned by the server, not newLine, is what goes into the list, so
                    // later edits are matched against the server's copy.
                    var transferJournalLine = await FiguratorController.SaveJournalLine(_journalId, newLine);
                    var addedLine = new ProductJournalLineModel { productStockTakeJournalLine = transferJournalLine };
                    mAdapter.DataSource.Add(addedLine);
                    // IndexOf is given the same model object that was added, so its position is
                    // found by reference.
                    mAdapter.NotifyItemChanged(mAdapter.DataSource.IndexOf(addedLine));
                }
                else
                {
                    (existingLine.productStockTakeJournalLine as ProductStockTakeJournalLine).Counted = newLine.Counted;
                    // Flags this wrapper as edited on this screen.
                    existingLine.Changed = true;
                    if (string.IsNullOrEmpty(existingLine.productStockTakeJournalLine.WarehouseId))
                    {
                        existingLine.productStockTakeJournalLine.WarehouseId = serverWarehouseId;
                    }

                    existingLine.productStockTakeJournalLine.SerialNumber = newLine.SerialNumber;
                    existingLine.productStockTakeJournalLine.BatchId = newLine.BatchId;
                    existingLine.productStockTakeJournalLine.WorkOrderID = newLine.WorkOrderID;

                    // The row is refreshed before the server call, so the list already shows the
                    // new values even if the update that follows fails.
                    mAdapter.NotifyItemChanged(mAdapter.DataSource.IndexOf(existingLine));

                    await FiguratorController.UpdateJournalLine(_journalId, existingLine.productStockTakeJournalLine.Id.ToString(), existingLine.productStockTakeJournalLine as ProductStockTakeJournalLine);
                }
            }

            // Set only after the loop, so an exception partway through leaves it unchanged.
            _hasChanges = true;
        }

        /// <summary>
        /// Uses the same product id and line id match as the stock-take path. A new line is added
        /// on the server and the line it returns is appended. An existing row gets quantity, from
        /// and to locations, serial number and batch copied in, is refreshed, and is then sent to
        /// the server as an update.
        /// </summary>
        private async Task UpdateProductTransferJournalLine(ProductTransferJournalLine transferJournalLine)
        {
            var existingLine = mAdapter.DataSource.FirstOrDefault(a => a.productStockTakeJournalLine.ProductId == transferJournalLine.ProductId &&
                                                                    a.productStockTakeJournalLine.Id == transferJournalLine.Id);

            if (existingLine == null)
            {
                var productTransferJournalLine = await FiguratorController.AddProductTransferJournalLineAsync(_journalId, transferJournalLine);
                var line = new ProductJournalLineModel { productStockTakeJournalLine = productTransferJournalLine };
                mAdapter.DataSource.Add(line);
                mAdapter.NotifyItemChanged(mAdapter.DataSource.IndexOf(line));
            }
            else
            {
                existingLine.productStockTakeJournalLine.Quantity = transferJournalLine.Quantity;
                existingLine.productStockTakeJournalLine.LocationId = transferJournalLine.LocationId;
                (existingLine.productStockTakeJournalLine as ProductTransferJournalLine).ToLocationId = transferJournalLine.ToLocationId;
                existingLine.productStockTakeJournalLine.SerialNumber = transferJournalLine.SerialNumber;
                existingLine.productStockTakeJournalLine.BatchId = transferJournalLine.BatchId;

                mAdapter.NotifyItemChanged(mAdapter.DataSource.IndexOf(existingLine));

                await FiguratorController.UpdateProductTransferJournalLineAsync(_journalId, existingLine.productStockTakeJournalLine.Id.ToString(), (existingLine.productStockTakeJournalLine) as ProductTransferJournalLine);


            }
            _hasChanges = true;
        }


        #endregion


        #region Actions button handlers

        /// <summary>
        /// Only shows the ShowSortingProductNotReady message as a toast; nothing else changes.
        /// </summary>
        private void GetSorting_Click(object sender, EventArgs e)
        {
            Debug.WriteLine("Log4");

            RunOnUiThread(() =>
            {
                Toast.MakeText(this, GetString(Resource.String.ShowSortingProductNotReady), ToastLength.Short).Show();
            });


        }


        /// <summary>
        /// Inflates the shared menu resource, and OnPrepareOptionsMenu then hides its home entry.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            MenuInflater.Inflate(Resource.Menu.menu, menu);

            return true;
        }

        /// <summary>
        /// The base call's result is ignored and true is returned for every item, so every
        /// selection counts as handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {
                case Resource.Id.menu_home: //  Hemskärmen.

                    var response = new Intent(this, typeof(MainActivity));
                    StartActivity(response);
                    break;

                case Resource.Id.menu_settings:
                    var intent = new Intent(this, typeof(UserSettings));
                    StartActivity(intent);
                    break;

                // The action bar's up arrow goes through OnBackPressed, so it gets the same
                // unsaved-changes check as the back key.
                case Android.Resource.Id.Home:

                    OnBackPressed();
                    break;

                case Resource.Id.menu_sort_settings:

                    var sortSettings = new Intent(this, typeof(SortPicklistSettings));
                    StartActivity(sortSettings);
                    break;

                case Resource.Id.menu_search:

                    StartSearchActivity();

                    break;
            }
            return true;
        }

        /// <summary>
        /// The menu resource must contain menu_home, since FindItem returns null for a missing id
        /// and this line would then throw.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            menu.FindItem(Resource.Id.menu_home).SetVisible(false);

            return base.OnPrepareOptionsMenu(menu);
        }



        /// <summary>
        /// Disables the button at once so that repeated taps cannot open several confirmations. It
        /// is enabled again by the posted check below, by the dialog's negative button, or by the
        /// finally block in SaveProductJournal.
        /// </summary>
        private void SaveOrderBtnClicked(object sender, EventArgs e)
        {
            SaveOrderBtn.Enabled = false;

            if (_current.Posted == true)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, GetString(Resource.String.SpecifikationAlreadyPosted), ToastLength.Short).Show();
                });

                SaveOrderBtn.Enabled = true;
                return;
            }

            CreateSaveOrderAlertDialog(Resources.GetString(Resource.String.SupplyLabelSave), Resources.GetString(Resource.String.StartingToSave));
        }

        /// <summary>
        /// Builds a confirmation that cannot be cancelled, so it closes only through its buttons:
        /// positive starts SaveProductJournal, and negative closes it and turns the save button
        /// back on.
        /// </summary>
        private void CreateSaveOrderAlertDialog(string title, string message)
        {
            if (_myDialog != null)
            {
                _myDialog = null;
            }

            _myDialog = new Dialog(this);

            var alert = new AlertDialog.Builder(this);
            alert.SetTitle(title);
            alert.SetMessage(message);

            alert.SetPositiveButton(Resources.GetString(Resource.String.SavePositive), (obj, args) =>
            {
                SaveProductJournal();
            });

            alert.SetNegativeButton(Resources.GetString(Resource.String.SaveNegative), (a, c) =>
            {
                _myDialog.Dismiss();
                SaveOrderBtn.Enabled = true;
            });

            alert.SetCancelable(false);
            alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);

            _myDialog = alert.Create();
            _myDialog.Show();
        }

        /// <summary>
        /// Has the same dialog shape and handlers as CreateSaveOrderAlertDialog with the caller's
        /// title and message, so its positive button also saves the journal.
        /// </summary>
        private void CreateUnlockAlertDialog(string title, string message)
        {
            if (_myDialog != null)
            {
                _myDialog = null;
            }

            _myDialog = new Dialog(this);

            var alert = new AlertDialog.Builder(this);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton(Resources.GetString(Resource.String.SavePositive), (obj, args) =>
            {
                SaveProductJournal();
            });

            alert.SetNegativeButton(Resources.GetString(Resource.String.SaveNegative), (a, c) =>
            {
                _myDialog.Dismiss();
                SaveOrderBtn.Enabled = true;
            });

            alert.SetCancelable(false);
            alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);

            _myDialog = alert.Create();
            _myDialog.Show();
        }

        /// <summary>
        /// A transfer is marked posted and committed on the server, and then the screen is
        /// finished, which releases the lock. A stock take has already saved each line as it was
        /// edited, so here it is only committed ("save and complete") and finishes. The finally
        /// block turns the button back on if the commit throws.
        /// </summary>
        private async void SaveProductJournal()
        {
            try
            {
                switch (_productJournalType)
                {
                    case ProductJournalType.Transfer:
                        ShowProgressDialog("Save transfer", "Please wait");

                        // Posted is set on the local copy before the commit. If the commit then
                        // throws, it stays true, so later edits and saves on this screen are
                        // refused as already posted.
                        _current.Posted = true;
                        var json = Newtonsoft.Json.JsonConvert.SerializeObject(_current as ProductTransferJournal);
                        await FiguratorController.CommitTransferJournalAsync(_journalId);
                        DismissProgressDialog();
                        // The Finish override releases the journal lock and unhooks the handlers
                        // before closing.
                        Finish();
                        break;
                    case ProductJournalType.StockTake:
                        await FiguratorController.CommitStockTakeJournalAsync(_journalId);
                        DismissProgressDialog();
                        Finish();
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error("SaveProductJournal", e.ToString());

                DismissProgressDialog();
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                });
            }
            finally
            {
                SaveOrderBtn.Enabled = true;
            }
        }

        #endregion

        #region  OnCreate CreateDialog RequestDialog OnStart OkListener override methods

        /// <summary>
        /// Every back press goes through the unsaved-changes check.
        /// </summary>
        public override void OnBackPressed()
        {
            LeaveActivityDialog();
        }

        /// <summary>
        /// With no changes the screen closes at once. Otherwise a prompt asks what to do: the
        /// positive button only closes the prompt and stays, and the negative button leaves through
        /// the base back handling followed by Finish, whose override releases the lock.
        /// </summary>
        private void LeaveActivityDialog()
        {
            if (_hasChanges == false)
            {
                // Calling base here skips the override above, so this does not loop back into the
                // same dialog.
                base.OnBackPressed();
            }
            else
            {
                try
                {
                    _myDialog = new Dialog(this);

                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle(Resources.GetString(Resource.String.UnsavedChanges));
                    alert.SetMessage(Resources.GetString(Resource.String.DoYouWantToQuit));
                    alert.SetPositiveButton(Resources.GetString(Resource.String.RestartCount), (senderAlert, args) =>
                    {
                        _myDialog.Dismiss();
                    });
                    alert.SetNegativeButton(Resources.GetString(Resource.String.Quit), (senderAlert, args) =>
                    {
                        base.OnBackPressed();
                        Finish();
                    });
                    _myDialog = alert.Create();
                    _myDialog.Show();
                }
                catch (Exception e)
                {
                    Log.Error("LeaveActivityDialog", e.Message);
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Releases the server lock and unhooks the handlers, then calls the base Finish. A
        /// transfer gets the transfer unlock and every other type gets the stock-take unlock. Both
        /// steps swallow exceptions so that closing still goes ahead, for example when mAdapter was
        /// never created because the lock was refused.
        /// </summary>
        public override async void Finish()
        {
            try
            {
                FindViewById<Button>(Resource.Id.savingOrderBtn).Click -= SaveOrderBtnClicked;
                if (_productJournalType == ProductJournalType.Transfer)
                    await FiguratorController.UnlockProductTransferJournalAsync(_journalId);
                else
                    await FiguratorController.UnlockStockTakeJournalAsync(_journalId);
            }
            catch
            {
            }
            try
            {
                mAdapter.ItemClick -= MAdapter_ItemClick;
            }
            catch
            {
            }

            OnBarcode -= JournalDetailReadBarCode;
            // Because the awaits come first, the base Finish runs only after the unlock call has
            // returned or failed.
            base.Finish();
        }

        #endregion
        #endregion
    }
}

/*
 * Lets a user report a stock withdrawal for one product that arrives as JSON intent extras,
 * together with the scanner buffer of the scan that opened the screen. OnCreate binds views and
 * restores remembered values. OnResume loads locations, causes and work orders when
 * ErpHelper.IsFiguratorActive, then replays the buffered scan into the form. Later scans arrive
 * through OnBarcode, and the five lookup dialogs share one ListView, SearchView and _dialogType.
 * SaveBtn_Click builds a ProductDeliveryModel and either commits an adjustment journal through
 * FiguratorController or passes it to ApplicationController.ReportDeliveryOut.
 */
using Logistik.Models;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Logistik.Barcode;
using Logistik.Adapters;
using Logistik.Services;
using Flurl.Util;
using Logistik.Validator;
using Logistik.Erp.Figurator;
using Logistik.Erp.Figurator.Exceptions;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.WS;
using Nito.AsyncEx;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Logistik.Common.Enums;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductLocation;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductCauses.Models;
using Logistik.Common.Helpers;
using Logistik.Feature.Account.Models;
using Android.Preferences;
using Logistik.Erp.Figurator.Fragments;
using Dpab.Figurator.Libs.Shared.Features.WorkOrders.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.JournalCommons.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductAdjustmentJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Common.OrderLine;

namespace Logistik.Activities
{
    /// <summary>
    /// Activity behind the manual delivery-out screen. It implements QuantityChangeListener so the
    /// batch/serial fragment can push an available quantity into AvailableQuantity through
    /// OnQuantityChange. Back and Home both go to a confirmation dialog, and only its leave button
    /// closes the screen.
    /// </summary>
    [Activity(Label = "@string/ManualOutDashArticle", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DeliveryOutProduct : BarcodeActivity, QuantityChangeListener
    {
        private TextView artNo, artName, artUnit, artComment, AvailableQuantity;
        private EditText datumEditText, artQuantity, artAccount, projectsTxt, profCenterTxt, batchNrTxt, serialNrTxt, bestBeforeTxt, productLocationTxt, productCausesTxt;
        private DateTime _date;
        private Button _DeliveryOutSelectAccountButton, projectsBtn, profitCenterBtn, productLocationsBtn, productCausesBtn;
        private TableRow tableRowBatch, tableRowSerial, tableRowBestBefore, tableRowAccountDeliveryOut, tableRowProfitCenterDeliveryOut, tableRowProjectDeliveryOut, tableRowProductLocationsDeliveryOut, tableRowProductCausesDeliveryOut, tableRowPickableWorkOrder;
        private Button SaveBtn, CancelBtn;
        /// <summary>
        /// Starts as a detached view built on the application context and is replaced in OnCreate
        /// by the view from the layout. Its handlers are attached only after that replacement.
        /// </summary>
        public AutoCompleteTextView pickableWorkOrderAC = new AutoCompleteTextView(Application.Context);
        /// <summary>
        /// Set when a work order is picked from the dropdown. The journal line built on save reads
        /// pickableWorkOrderAC.Text instead.
        /// </summary>
        private string _selectedPickableWorkOrders;
        /// <summary>
        /// Products passed in the ProductsDelivery extra. A single entry fills the form directly,
        /// while several entries open a product picker first.
        /// </summary>
        private List<ProductDeliveryModel> products;
        /// <summary>
        /// Rows of the product picker, added in the same order as products, so a picker position
        /// indexes both lists (Item1 is the product number, Item2 the name).
        /// </summary>
        private List<Tuple<string, string, string>> items;
        /// <summary>
        /// Filled by RefreshView. When it holds any entry, saving requires a work order to be
        /// entered.
        /// </summary>
        private List<DpabPickableWorkOrders> _pickableWorkOrders = new List<DpabPickableWorkOrders>();
        /// <summary>
        /// Built in RefreshView from the product's stock rows in the active warehouse. Scans, the
        /// location dialog and PopulateView search it by LocationId.
        /// </summary>
        private List<ProductLocationListResponse> _productLocations = new List<ProductLocationListResponse>();
        /// <summary>
        /// Loaded in RefreshView under Figurator and listed by ProductCausesBtn_Click; the list
        /// order equals the dialog's row order.
        /// </summary>
        private List<DpabProductCause> _productCauses = new List<DpabProductCause>();
        /// <summary>
        /// Product picker created by CreateDialog. Cancelling it finishes the activity, because the
        /// form cannot be used without a product.
        /// </summary>
        private Dialog dialog;
        /// <summary>
        /// Last model built by CreateFormModel. SaveBtn_Click declares a local of the same name and
        /// works on the returned reference.
        /// </summary>
        private ProductDeliveryModel productToReport;
        /// <summary>
        /// The product the form describes. Its article decimal count formats every quantity that
        /// the scan handlers write back into artQuantity.
        /// </summary>
        private ProductDeliveryModel currentProd;
        /// <summary>
        /// Scan that opened the screen. Its OriginalParsedBarcode is the reference every later scan
        /// is compared against. Its QUANTITY item is kept in step with the field by the GS1 and
        /// weight paths.
        /// </summary>
        private ScannerBuffer scannerBuffer;
        /// <summary>
        /// Filled as an out parameter when BarcodeHelper verifies an EAN scan, and read right after
        /// by OnBarcode.
        /// </summary>
        private EANParser ep;
        /// <summary>
        /// Filled as an out parameter by the GS1 verification. The GS1 handlers and VerifyBCType
        /// read their AI codes from it afterwards.
        /// </summary>
        private AiParser ai;
        /// <summary>
        /// Product record fetched from FiguratorController. It supplies the stock rows, barcode,
        /// units, standard locations and the id used when posting new serial or batch numbers.
        /// </summary>
        private Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product.DpabProduct _product;
        private ProgressDialog progressDialog;
        /// <summary>
        /// Read once in OnCreate. These flags control both the restore at start and the writes in
        /// StoreValuesTilNextTime.
        /// </summary>
        private bool _rememberProject, _rememberProfitCentre, _rememberComments, _rememberAccount;
        private List<AccountModel> _accountSpinnerList;
        private int nr_of_clicks_count = 0;
        /// <summary>
        /// Accounts for the year of the chosen date. They are kept so the account dialog can filter
        /// its rows and preselect the current account.
        /// </summary>
        private List<AccountModel> currentAccountModel;
        private AccountModel currentAccount;
        /// <summary>
        /// Assigned in RefreshView from the active Logistik server and in PopulateView from the
        /// active Figurator server. Stock lookups and the journal line use whichever assignment ran
        /// last.
        /// </summary>
        private string _warehouseId;
        private TableRow tableRowBatchManOut, tableRowSerialManOut, tableRowBestBeforeManOut, tableRowDatumOut, artCommentDeliveryOutArea, AvailableQuantityRow;
        /// <summary>
        /// Available quantity for the chosen warehouse and location. On save it is recomputed with
        /// batch and serial before the entered quantity is checked against it.
        /// </summary>
        private decimal _currentStock;
        private BatchAndSerialNumberFragment batchAndSerialfragment;
        /// <summary>
        /// Resolves ArticleService when the activity object is constructed, before OnCreate runs,
        /// so ShowarticleInfo can use it at any time.
        /// </summary>
        public DeliveryOutProduct()
        {
            _articleService = ServiceLocator.GetService<ArticleService>();
        }

        private readonly ArticleService _articleService;
        Dialog myDialog;
        /// <summary>
        /// Tells which list the shared dialog currently shows. FilterDialogListView and
        /// ListView_Projects_ProfitCenter_ItemClick both switch on it, so it must be set before the
        /// dialog is shown.
        /// </summary>
        private Defs.DialogType _dialogType;
        private ListView listViewDialog;
        private SearchView searchView;
        private List<Tuple<string, string, string, string>> DialogItems;
        private TProject currentProject;
        private TProfitCentre currentProfitCenter;
        /// <summary>
        /// ListView inside the product picker. Finish detaches ItemClicked from it.
        /// </summary>
        private ListView modeList;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.DeliveryOutProduct);
            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // When a key is absent, project and profit centre default to being remembered, and
            // comments and account default to not being remembered.
            ISharedPreferences settings = PreferenceManager.GetDefaultSharedPreferences(this);
            _rememberProject = settings.GetBoolean("ManualDeliveryOut_RememberProject", true);
            _rememberProfitCentre = settings.GetBoolean("ManualDeliveryOut_RememberProfitCentre", true);
            _rememberComments = settings.GetBoolean("ManualDeliveryOut_RememberComments", false);
            _rememberAccount = settings.GetBoolean("ManualDeliveryOut_RememberAccount", false);


            SaveBtn = FindViewById<Button>(Resource.Id.saveReportDeliveryOutBtn);
            CancelBtn = FindViewById<Button>(Resource.Id.cancelReportDeliveryOutBtn);
            projectsBtn = FindViewById<Button>(Resource.Id.projectsLookUpBtn);
            profitCenterBtn = FindViewById<Button>(Resource.Id.dProfCenterBtn);
            artNo = FindViewById<TextView>(Resource.Id.vdDeliveryArtno);
            artName = FindViewById<TextView>(Resource.Id.vdDeliveryArtname);
            artUnit = FindViewById<TextView>(Resource.Id.vdDeliveryUnit);
            AvailableQuantity = FindViewById<TextView>(Resource.Id.vdDeliveryCurrentStockText);
            AvailableQuantityRow = FindViewById<TableRow>(Resource.Id.vdDeliveryCurrentStockRow);
            artQuantity = FindViewById<EditText>(Resource.Id.vdDeliveryQty);
            projectsTxt = FindViewById<EditText>(Resource.Id.projectsTxt);
            profCenterTxt = FindViewById<EditText>(Resource.Id.profCenterTxt);
            artComment = FindViewById<EditText>(Resource.Id.vdDeliveryComment);
            artAccount = FindViewById<EditText>(Resource.Id.vDDeliveryAccount);
            datumEditText = FindViewById<EditText>(Resource.Id.vdDate_EditText);
            _DeliveryOutSelectAccountButton = FindViewById<Button>(Resource.Id.DeliveryOutSelectAccountButton);
            bestBeforeTxt = FindViewById<EditText>(Resource.Id.vdBestBefore);
            tableRowPickableWorkOrder = FindViewById<TableRow>(Resource.Id.vdPickableWorkOrderRow);
            tableRowProductCausesDeliveryOut = FindViewById<TableRow>(Resource.Id.vdProdCausesRow);

            // The layout view replaces the placeholder created at field initialisation before any
            // handler is attached.
            pickableWorkOrderAC = FindViewById<AutoCompleteTextView>(Resource.Id.vdPickableWorkOrder);
            tableRowBestBefore = FindViewById<TableRow>(Resource.Id.vdBestBeforeRow);
            tableRowAccountDeliveryOut = FindViewById<TableRow>(Resource.Id.vdDeliveryAccountRow);
            tableRowProfitCenterDeliveryOut = FindViewById<TableRow>(Resource.Id.vdDeliveryProfCenterRow);
            tableRowProjectDeliveryOut = FindViewById<TableRow>(Resource.Id.vdDeliveryProjectRow);
            tableRowProductLocationsDeliveryOut = FindViewById<TableRow>(Resource.Id.vdProdLocationsRow);
            productLocationTxt = FindViewById<EditText>(Resource.Id.prodLocationsTxt);
            productLocationsBtn = FindViewById<Button>(Resource.Id.prodLocationsBtn);
            productCausesTxt=FindViewById<EditText>(Resource.Id.prodCausesTxt);
            productCausesBtn=FindViewById<Button>(Resource.Id.prodCausesBtn);
            tableRowDatumOut = FindViewById<TableRow>(Resource.Id.vdDateRow);
            artCommentDeliveryOutArea = FindViewById<TableRow>(Resource.Id.vdDeliveryCommentRow);
            tableRowBatch = FindViewById<TableRow>(Resource.Id.vdBatchRow);
            tableRowSerial = FindViewById<TableRow>(Resource.Id.vdSerialRow);
            batchNrTxt = FindViewById<EditText>(Resource.Id.vdBatch);
            serialNrTxt = FindViewById<EditText>(Resource.Id.vdSerial);
            // The date starts as today in yyyy-MM-dd, the same format the account dialog parses
            // and HandleDateSet writes.
            datumEditText.Text = DateTime.Now.ToString("yyyy-MM-dd");
            datumEditText.Click += datumEditText_Click;
            datumEditText.FocusChange += datumEditText_FocusChange;
            datumEditText.ClearFocus();

            _DeliveryOutSelectAccountButton.Click += _DeliveryOutSelectAccountButton_Click;

            bestBeforeTxt.Click += BestBeforeTxt_Click;
            SaveBtn.Click += SaveBtn_Click;
            CancelBtn.Click += CancelBtn_Click;
            OnBarcode += new OnBarcodeHandler(DeliveryOutProduct_OnBarcode);
            projectsBtn.Click += ProjectBtn_Click;
            profitCenterBtn.Click += ProfitCenterBtn_Click;
            productLocationsBtn.Click += ProductLocationsBtn_Click;
            productCausesBtn.Click+=ProductCausesBtn_Click;
            pickableWorkOrderAC.Click += PickableWorkOrderAC_Click;
            pickableWorkOrderAC.FocusChange += PickableWorkOrderAC_FocusChange;
            pickableWorkOrderAC.ItemClick += PickableWorkOrderAC_ItemClick;
            products = new List<ProductDeliveryModel>();
            Newtonsoft.Json.JsonSerializerSettings dateTimeConverter = new Newtonsoft.Json.JsonSerializerSettings() { DateFormatHandling = Newtonsoft.Json.DateFormatHandling.MicrosoftDateFormat };
            // The ProductsDelivery extra must hold products. PopulateView reads this list, and the
            // Figurator fragment set-up below reads the batch and serial of its first entry.
            products = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ProductDeliveryModel>>(Intent.GetStringExtra("ProductsDelivery"), dateTimeConverter);
            // The buffer may be absent. In that case OnBarcode ignores every scan and VerifyBCType
            // changes nothing.
            scannerBuffer = Newtonsoft.Json.JsonConvert.DeserializeObject<ScannerBuffer>(Intent.GetStringExtra("ScannerBuffer"));
            // PopulateView runs before the fragment exists, so its fragment update is skipped
            // here. The fragment is then created with whatever _product PopulateView fetched,
            // which is null while several products wait in the picker.
            PopulateView(products);
            if (ErpHelper.IsFiguratorActive)
            {
                // Batch and serial of the first incoming product seed the fragment's fields.
                SetBatchAndSerialFragment(_product, products.FirstOrDefault().BatchNr, products.FirstOrDefault().SerialNr);
                // Registering this activity lets the fragment report available quantities through
                // OnQuantityChange.
                batchAndSerialfragment.quantityChangeListener = this;
            }

            // Only the non-Figurator batch, serial and best-before rows are toggled from settings
            // here.
            SetVisibilityBatchSerialBestBeforeFromSettings();
            // Restores the project and profit centre before the comment and the account.
            PopulateSpinner(settings);
            PopulatecommentFieldFromHistory(settings);
            if (_rememberAccount)
            {
                // StoreValuesTilNextTime saves only the code part, so the field shows just the
                // upper-cased code, such as 4010. The account dialog still preselects it, because
                // it takes the text before the first bar.
                string account1 = (settings.GetString("ManualDeliveryOut_LastAccount", string.Empty)
                         ?? string.Empty).ToUpper();
                if (!string.IsNullOrWhiteSpace(account1))
                {
                    artAccount.Text = account1;
                }
            }
            // Figurator hides comment, date, batch, serial and best-before rows in favour of the
            // batch/serial fragment; Galbemex hides available stock.
            if (ErpHelper.IsFiguratorActive)
            {
                SetFiguratorViews();
            }
            else
            {
                SetGalbemexViews();
            }
        }

        /// <summary>
        /// Reads the chosen text from the adapter at the clicked position. RefreshView built that
        /// adapter from distinct work order ids as strings.
        /// </summary>
        private void PickableWorkOrderAC_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            int index = e.Position;
            _selectedPickableWorkOrders = (pickableWorkOrderAC.Adapter as ArrayAdapter<string>).GetItem(e.Position);
        }

        /// <summary>
        /// Opens the dropdown on any focus change, whether focus is gained or lost, so the list
        /// appears without typing.
        /// </summary>
        private void PickableWorkOrderAC_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            (sender as AutoCompleteTextView).ShowDropDown();
        }

        /// <summary>
        /// Clicking also opens the dropdown, which covers a field that already had focus.
        /// </summary>
        private void PickableWorkOrderAC_Click(object sender, EventArgs e)
        {
            (sender as AutoCompleteTextView).ShowDropDown();
        }

        /// <summary>
        /// Adds the fragment to the BatchSerialFragnemtView container under a fixed tag.
        /// newInstance receives the serial before the batch, which is the reverse of this method's
        /// parameter order. The transaction is committed asynchronously, so the fragment's views
        /// are built later.
        /// </summary>
        private void SetBatchAndSerialFragment(DpabProduct product, string batch = "", string serail = "")
        {
            var transaction = SupportFragmentManager.BeginTransaction();
            batchAndSerialfragment = BatchAndSerialNumberFragment.newInstance(product, serail, batch, "");
            transaction.Add(Resource.Id.BatchSerialFragnemtView, batchAndSerialfragment, "BatchAndSerialNumberFragment");
            transaction.Commit();
        }

        /// <summary>
        /// Shows an indeterminate progress dialog. The previous reference is replaced, and
        /// DismissProgressDialog closes whichever dialog is current.
        /// </summary>
        private void ShowProgressDialog(string title, string message)
        {
            if (progressDialog != null)
            {
                progressDialog = null;
            }

            progressDialog = ProgressDialog.Show(this, title, message, true);
        }

        /// <summary>
        /// Does nothing when no dialog is showing. Otherwise dismissal is posted from a pool task
        /// back to the UI thread, so it happens after this method returns. An error while
        /// scheduling shows a long toast.
        /// </summary>
        private void DismissProgressDialog()
        {
            try
            {
                if (progressDialog != null && progressDialog.IsShowing)
                {
                    Task.Factory.StartNew(() =>
                    {
                        RunOnUiThread(() => { progressDialog.Dismiss(); });
                    });
                }
            }
            catch (Exception e)
            {
                RunOnUiThread(() => Toast.MakeText(this, GetString(Resource.String.DismishProgressDialogerr) + " " + e.Message, ToastLength.Long).Show());
            }
        }

        private void SetFiguratorViews()
        {
            artCommentDeliveryOutArea.Visibility = ViewStates.Gone;
            tableRowBestBefore.Visibility = ViewStates.Gone;
            tableRowDatumOut.Visibility = ViewStates.Gone;
            tableRowBatch.Visibility = ViewStates.Gone;
            tableRowSerial.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Available stock is shown only on the Figurator path, where the fragment reports it.
        /// </summary>
        private void SetGalbemexViews()
        {
            AvailableQuantityRow.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// RefreshView is async void and returns at its first await that does not complete at once.
        /// VerifyBCType therefore runs before locations, causes and work orders are loaded, and
        /// they arrive later on the UI thread.
        /// </summary>
        protected override void OnResume()
        {
            RefreshView();
            // Replays the buffered scan on every resume, so returning to this screen rewrites
            // artQuantity from the buffer.
            VerifyBCType(scannerBuffer);
            base.OnResume();
        }

        /// <summary>
        /// Detaches handlers attached elsewhere and disposes both dialogs before finishing. Any
        /// exception during this clean-up is swallowed, so base.Finish runs in every case.
        /// </summary>
        public override void Finish()
        {
            try
            {
                if (modeList != null)
                {
                    modeList.ItemClick -= ItemClicked;
                }

                if (listViewDialog != null)
                {
                    listViewDialog.ItemClick -= ListView_Projects_ProfitCenter_ItemClick;
                }

                if (searchView != null)
                {
                    searchView.QueryTextChange -= SearchView_QueryTextChange;
                    searchView.QueryTextFocusChange -= SearchView_QueryTextFocusChange;
                }

                if (datumEditText != null)
                {
                    datumEditText.FocusChange -= datumEditText_FocusChange;
                    datumEditText.Click -= datumEditText_Click;
                }

                if (dialog != null)
                {
                    dialog.CancelEvent -= dialog_CancelEvent;
                    dialog.Dispose();
                }

                if (myDialog != null)
                {
                    myDialog.Dispose();
                }

                SaveBtn.Click -= SaveBtn_Click;
                CancelBtn.Click -= CancelBtn_Click;
                projectsBtn.Click -= ProjectBtn_Click;
                profitCenterBtn.Click -= ProfitCenterBtn_Click;
                _DeliveryOutSelectAccountButton.Click -= _DeliveryOutSelectAccountButton_Click;
                bestBeforeTxt.Click -= BestBeforeTxt_Click;
                // A new delegate wrapping the same method removes the earlier subscription,
                // because delegate equality compares target and method.
                OnBarcode -= new OnBarcodeHandler(DeliveryOutProduct_OnBarcode);
                productLocationsBtn.Click -= ProductLocationsBtn_Click;

            }
            catch
            {
            }
            finally
            {
                // A full garbage collection is forced after the clean-up, whether or not the
                // clean-up succeeded.
                GC.Collect();
            }
            base.Finish();
        }

        /// <summary>
        /// Fills the comment only when remembering comments is on and a non-blank comment was
        /// stored.
        /// </summary>
        private void PopulatecommentFieldFromHistory(ISharedPreferences prefs)
        {
            if (_rememberComments)
            {
                var lastComment = prefs.GetString("ManualDeliveryOut_LastComment", string.Empty);
                if (!string.IsNullOrWhiteSpace(lastComment))
                {
                    RunOnUiThread(() => artComment.Text = lastComment);
                }
            }
        }

        /// <summary>
        /// Builds rows of label, code, label and name from the server project list in list order.
        /// That order keeps dialog rows equal to ListProjects indices for preselection. A null list
        /// shows a toast, and any exception is swallowed.
        /// </summary>
        private void ProjectBtn_Click(object sender, EventArgs e)
        {
            try
            {
                List<Tuple<string, string, string, string>> items = new List<Tuple<string, string, string, string>>();
                if (Globals.Instance.ServerGeneralSettings.ListProjects != null)
                {
                    foreach (var project in Globals.Instance.ServerGeneralSettings.ListProjects)
                    {
                        items.Add(new Tuple<string, string, string, string>(Resources.GetString(Resource.String.Project) + " ", project.Code, Resources.GetString(Resource.String.displayname) + " ", project.Name));
                    }
                    Create_Project_ProfitCenter_Dialog(items, Defs.DialogType.project);
                }
                else
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.NoProjectsInSettings), ToastLength.Long).Show();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does the same as the project button, using the server profit-centre list and its own
        /// title and toast.
        /// </summary>
        private void ProfitCenterBtn_Click(object sender, EventArgs e)
        {
            try
            {
                List<Tuple<string, string, string, string>> items = new List<Tuple<string, string, string, string>>();
                if (Globals.Instance.ServerGeneralSettings.ListProfitCenter != null)
                {
                    foreach (var profit in Globals.Instance.ServerGeneralSettings.ListProfitCenter)
                    {
                        items.Add(new Tuple<string, string, string, string>(Resources.GetString(Resource.String.profitcentre) + " ", profit.Code, Resources.GetString(Resource.String.displayname) + " ", profit.Name));
                    }
                    Create_Project_ProfitCenter_Dialog(items, Defs.DialogType.profitcenter);
                }
                else
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.NoProfitCenterInSettings), ToastLength.Long).Show();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dispatch follows the type of the scan that opened the screen, not the type of the new
        /// scan. GS1 buffers parse the new scan as GS1, weight buffers parse it as EAN, and all
        /// other types treat it as a simple code.
        /// </summary>
        private void DeliveryOutProduct_OnBarcode(object sender, BarcodeEventArgs e)
        {


            try
            {
                if (scannerBuffer == null)
                    return;

                switch (scannerBuffer.BCType)
                {
                    case BCType.GS1:

                        // A scan that fails GS1 verification is ignored without a message.
                        if (Helpers.BarcodeHelper.AiParserVerifyBarcode(e, out ai))
                        {
                            GS1_VerifyExisting_ScannerBuffer(e, scannerBuffer);
                        }
                        break;
                    case BCType.EAN_WEIGHT:
                        if (Helpers.BarcodeHelper.EANParserVerifyBarcode(e.Barcode, out ep))
                        {
                            EanBarcode eanScannedNow = ep.GetBarcode(e.Barcode);
                            // A variable-amount EAN-13 adds its embedded quantity. Any other EAN
                            // is first tried as a location code and otherwise falls through to the
                            // plus-one path.
                            if (eanScannedNow.TypeOfBarcode == EanBarcode.BarcodeType.EAN13_VariableAmount)
                            {


                                EANP_VerifyAndPopulateView(e, eanScannedNow);
                            }
                            else
                            {
                                if(SetProductLocationIfNotProductBarcode(e))
                                {
                                    return;
                                }
                                SimpleBarcode_IncreaseQuantity(e);
                            }
                        }
                        else
                        {
                            RunOnUiThread(() => Toast.MakeText(this, Resources.GetString(Resource.String.NotValidSEBarcode), ToastLength.Short).Show());
                        }
                        break;
                    default:
                        // A scan that matches a LocationId only sets the location. Any other scan
                        // is handled by SimpleBarcode_IncreaseQuantity as a count, batch, serial
                        // or partial location match.
                        if (SetProductLocationIfNotProductBarcode(e))
                        {
                            return;
                        }
                        SimpleBarcode_IncreaseQuantity(e);
                        break;
                }
            }
            catch (Exception ex)
            {
                // An error from any handler ends here as a short toast with the exception message.
                Toast.MakeText(this, Resources.GetString(Resource.String.Scannerr) + " " + ex.Message, ToastLength.Short).Show();
            }
        }

        public override void OnBackPressed()
        {
            CreateInfoDialog();
        }

        /// <summary>
        /// Accounts belong to the year of the chosen date. A blank or unparsable date falls back to
        /// today.
        /// </summary>
        private void _DeliveryOutSelectAccountButton_Click(object sender, EventArgs e)
        {
            ListView listView1 = new ListView(this);
            string dateString = datumEditText.Text;
            DateTime date = DateTime.Today;

            if (!string.IsNullOrWhiteSpace(dateString))
            {
                try
                {
                    date = DateTime.ParseExact(dateString, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    // fallback to today if invalid format
                }
            }

            // GetYearId returns null when no year matches the date. The method then stops with a
            // toast and opens no dialog.
            string yearId = Globals.Instance.AccountPlanModel.GetYearId(date);
            if (yearId == null)
            {
                RunOnUiThread(() => Toast.MakeText(this, Resources.GetString(Resource.String.DzYearTxt), ToastLength.Short).Show());
                return;
            }

            var accounts = Globals.Instance.AccountPlanModel.GetAccountsForYear(date, true);
            if (accounts != null)
            {
                // Kept for filtering and for preselecting the current account in the dialog.
                currentAccountModel = accounts.ToList();
                try
                {
                    List<Tuple<string, string, string, string>> items = new List<Tuple<string, string, string, string>>();
                    // An empty account list shows the same year toast instead of an empty dialog.
                    if (accounts.Count() > 0)
                    {
                        foreach (var account in accounts)
                        {
                            items.Add(new Tuple<string, string, string, string>(Resources.GetString(Resource.String.Account), account.Code, "Benämning: ", account.Name));
                        }
                        Create_Project_ProfitCenter_Dialog(items, Defs.DialogType.account);
                    }
                    else
                    {
                        Toast.MakeText(this, Resources.GetString(Resource.String.DzYearTxt), ToastLength.Long).Show();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The positive button keeps the user on this screen, and the negative button leaves
        /// through Finish.
        /// </summary>
        private void CreateInfoDialog()
        {
            myDialog = new Dialog(this);
            var alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle(Resources.GetString(Resource.String.dsPopupExitCaption));
            alert.SetMessage(Resources.GetString(Resource.String.ExitMessageTxt));
            alert.SetPositiveButton(Resources.GetString(Resource.String.dsPopupContinueButton), StayOnThisActivity);
            alert.SetNegativeButton(Resources.GetString(Resource.String.ExitMessageTxt), LeaveThisActivity);
            myDialog = alert.Create();
            myDialog.Show();
        }

        private void StayOnThisActivity(object sender, DialogClickEventArgs e)
        {
            myDialog.Dismiss();
        }

        /// <summary>
        /// Dismisses the confirmation first so Finish does not close the activity with the dialog
        /// still attached.
        /// </summary>
        private void LeaveThisActivity(object sender, DialogClickEventArgs e)
        {
            if (myDialog != null)
            {
                myDialog.Dismiss();
            }


            Finish();
        }

        /// <summary>
        /// One dialog serves projects, profit centres, accounts, product locations and product
        /// causes. _dialogType is set first because the search and click handlers read it. When the
        /// matching field already holds a value, the code before the first bar is looked up in the
        /// source list and the list scrolls to that index; for example, 'P100 | Main' gives 'P100'.
        /// </summary>
        private void Create_Project_ProfitCenter_Dialog(List<Tuple<string, string, string, string>> items, Defs.DialogType dialogT)
        {

            _dialogType = dialogT;
            if (myDialog != null)
            {
                myDialog = null;
            }

            myDialog = new Dialog(this);
            myDialog.SetContentView(Resource.Layout.Project_ProfitCentre_listDialog);
            searchView = myDialog.FindViewById<SearchView>(Resource.Id.pc_searchView);
            // Expands the search field at once so typing filters the rows right away.
            searchView.OnActionViewExpanded();

            listViewDialog = myDialog.FindViewById<ListView>(Resource.Id.listViewDialog);
            // The adapter holds the only copy of the visible rows. Filtering replaces its
            // DataSource, and clicks read from it.
            listViewDialog.Adapter = new Project_ProfCenter_Adapter(this, items);
            listViewDialog.ItemClick += ListView_Projects_ProfitCenter_ItemClick;
            if (_dialogType == Defs.DialogType.project)
            {
                myDialog.SetTitle(Resources.GetString(Resource.String.PopUpProjects));
                if (!String.IsNullOrEmpty(projectsTxt.Text))
                {
                    string[] projects = projectsTxt.Text.Split("|");
                    string proj = projects[0].Trim();
                    if (Globals.Instance.ServerGeneralSettings.ListProjects != null && Globals.Instance.ServerGeneralSettings.ListProjects.Count > 0)
                    {
                        // The trimmed code from the field is compared with each project code
                        // trimmed and upper-cased. Its index in ListProjects equals the adapter
                        // row because ProjectBtn_Click adds rows in list order.
                        TProject ProjectSelected = Globals.Instance.ServerGeneralSettings.ListProjects.Where(x => x.Code.Trim().ToUpper() == proj).FirstOrDefault();
                        int selectedPosition = Globals.Instance.ServerGeneralSettings.ListProjects.IndexOf(ProjectSelected);
                        listViewDialog.SetSelection(selectedPosition);
                        listViewDialog.SmoothScrollToPosition(selectedPosition);
                    }
                }
            }
            else if (_dialogType == Defs.DialogType.account)
            {
                myDialog.SetTitle(Resources.GetString(Resource.String.TitleAccount));
                if (!String.IsNullOrEmpty(artAccount.Text))
                {
                    string[] account = artAccount.Text.Split("|");
                    string name = account[0].Trim();
                    if (currentAccountModel != null && currentAccountModel.Count > 0)
                    {
                        // Matches against the account list kept by the account button, so its
                        // index equals the dialog row built from the same list.
                        AccountModel accountSelected = currentAccountModel.Where(x => x.Code.Trim().ToUpper() == name).FirstOrDefault();
                        int selectedPosition = currentAccountModel.IndexOf(accountSelected);
                        listViewDialog.SmoothScrollToPosition(selectedPosition);
                        listViewDialog.SetSelection(selectedPosition);
                    }
                }
            }
            else if (_dialogType == Defs.DialogType.profitcenter)
            {
                myDialog.SetTitle(Resources.GetString(Resource.String.ProfitCentreTxt));
                if (!String.IsNullOrEmpty(profCenterTxt.Text))
                {
                    string[] profitCenter = profCenterTxt.Text.Split("|");
                    string profitC = profitCenter[0].Trim();
                    if (Globals.Instance.ServerGeneralSettings.ListProfitCenter != null && Globals.Instance.ServerGeneralSettings.ListProfitCenter.Count > 0)
                    {
                        // Both sides are upper-cased here, so 'p100' in the field matches code
                        // 'P100'.
                        TProfitCentre PofCenterSelected = Globals.Instance.ServerGeneralSettings.ListProfitCenter.Where(x => x.Code.ToUpper() == profitC.ToUpper()).FirstOrDefault();
                        int selectedPosition = Globals.Instance.ServerGeneralSettings.ListProfitCenter.IndexOf(PofCenterSelected);
                        listViewDialog.SetSelection(selectedPosition);
                        listViewDialog.SmoothScrollToPosition(selectedPosition);
                    }
                }
            }
            else if (_dialogType == Defs.DialogType.productlocation)
            {
                myDialog.SetTitle(Resource.String.PopUpProductLocaton);
                if (!string.IsNullOrEmpty(productLocationTxt.Text))
                {
                    var productLocArray = productLocationTxt.Text.Split("|");
                    string productLocation = productLocArray.First().Trim();
                    // Looks up the index in _productLocations. ProductLocationsBtn_Click keeps
                    // only the first entry for each LocationId, so this index equals the adapter
                    // row when every location appears once.
                    var productlocationSelected = _productLocations.FindIndex(x => x.LocationId.Equals(productLocation));
                    listViewDialog.SetSelection(productlocationSelected);
                    listViewDialog.SmoothScrollToPosition(productlocationSelected);
                }
            }
            else if (_dialogType == Defs.DialogType.productCauses)
            {
                myDialog.SetTitle(Resource.String.PopUpProdcutCauses);
                if (!string.IsNullOrEmpty(productCausesTxt.Text))
                {
                    var productLocArray = productCausesTxt.Text.Split("|");
                    string productCause = productLocArray.First().Trim();
                    // Causes are listed in _productCauses order, so the found index is the dialog
                    // row.
                    var productlocationSelected = _productCauses.FindIndex(x => x.ProductCauseId.Equals(productCause));
                    listViewDialog.SetSelection(productlocationSelected);
                    listViewDialog.SmoothScrollToPosition(productlocationSelected);
                }
            }
            

            // The search handlers are attached after the content is set. Finish detaches them from
            // the last searchView only.
            searchView.QueryTextChange += SearchView_QueryTextChange;
            searchView.QueryTextFocusChange += SearchView_QueryTextFocusChange;
            myDialog.Show();
        }

        private void SearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Every keystroke rebuilds the visible rows for the current dialog type.
            FilterDialogListView(e.NewText, listViewDialog);
        }

        /// <summary>
        /// Leaving the search field closes the whole dialog, not just the keyboard.
        /// </summary>
        private void SearchView_QueryTextFocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
                myDialog.Dismiss();
        }

        /// <summary>
        /// e.Position indexes the adapter's current DataSource, which is the filtered list after a
        /// search, so rows are read from the adapter and not from the source lists. Each case
        /// writes 'code | name' into its field, and an empty code clears it. The dialog is
        /// dismissed after every case, and errors show their message.
        /// </summary>
        private void ListView_Projects_ProfitCenter_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var selectedPosition = e.Position;


                switch (_dialogType)
                {
                    case Defs.DialogType.project:
                        var adapter1 = listViewDialog.Adapter as Project_ProfCenter_Adapter;

                        Tuple<string, string, string, string> data1 = adapter1.DataSource[e.Position];
                        {

                            // A new TProject is created on each pick, and only its code and name
                            // are set.
                            currentProject = new TProject();
                            if (!string.IsNullOrEmpty(data1.Item2))
                            {
                                projectsTxt.Text = data1.Item2 + " | " + data1.Item4;
                                currentProject.Code = data1.Item2;
                                currentProject.Name = data1.Item4;
                            }
                            else
                            {
                                projectsTxt.Text = "";
                                currentProject.Code = "";
                                currentProject.Name = "";
                            }
                        }
                        break;
                    case Defs.DialogType.profitcenter:
                        var adapter2 = listViewDialog.Adapter as Project_ProfCenter_Adapter;

                        Tuple<string, string, string, string> data2 = adapter2.DataSource[e.Position];
                        {
                            // Mirrors the project case for the profit centre: the field and
                            // currentProfitCenter get the same code and name.
                            currentProfitCenter = new TProfitCentre();
                            if (!string.IsNullOrEmpty(data2.Item2))
                            {
                                currentProfitCenter.Code = data2.Item2;
                                currentProfitCenter.Name = data2.Item4;
                                profCenterTxt.Text = data2.Item2 + " | " + data2.Item4;
                            }
                            else
                            {
                                currentProfitCenter.Code = "";
                                currentProfitCenter.Name = "";
                                profCenterTxt.Text = "";
                            }
                        }
                        break;
                    case Defs.DialogType.account:
                        var adapter = listViewDialog.Adapter as Project_ProfCenter_Adapter;

                        Tuple<string, string, string, string> data = adapter.DataSource[e.Position];
                        {
                            // The account pick fills currentAccount and the field, which
                            // CreateFormModel splits again on save.
                            currentAccount = new AccountModel();
                            if (!string.IsNullOrEmpty(data.Item2))
                            {
                                currentAccount.Code = data.Item2;
                                currentAccount.Name = data.Item4;
                                artAccount.Text = data.Item2 + " | " + data.Item4;
                            }
                            else
                            {
                                currentAccount.Code = "";
                                currentAccount.Name = "";
                                artAccount.Text = "";
                            }
                        }
                        break;
                    case Defs.DialogType.productlocation:
                        var adapter3= listViewDialog.Adapter as Project_ProfCenter_Adapter;

                        Tuple<string, string, string, string> data3 = adapter3.DataSource[e.Position];
                        // Refetches the product and blocks until the call completes. _currentStock
                        // becomes the Available value of the first stock row for the warehouse and
                        // the picked location, or 0 when no row matches.
                        _product = AsyncContext.Run(async () => await FiguratorController.GetProductsAsync(currentProd.ProdNo));
                        _currentStock = _product.ProductStock.FirstOrDefault(s => s.WarehouseId == _warehouseId && s.LocationId == data3.Item2)?.Available ?? 0;
                        // The fragment gets the product only when it has none yet, as when the
                        // screen started from the multi-product picker.
                        if (batchAndSerialfragment.Product == null)
                        {
                            batchAndSerialfragment.Product = _product;
                            batchAndSerialfragment.RefresView();
                        }

                        if (!string.IsNullOrEmpty(data3.Item2))
                        {
                            productLocationTxt.Text = data3.Item2 + " | " + data3.Item4;
                            // The fragment receives the plain location code, or an empty string
                            // when the pick has no code.
                            batchAndSerialfragment.SetLocation(data3.Item2);
                        }
                        else
                        {
                            productLocationTxt.Text = string.Empty;
                            batchAndSerialfragment.SetLocation(string.Empty);
                        }

                        break;
                    case Defs.DialogType.productCauses:
                        var adapter4= listViewDialog.Adapter as Project_ProfCenter_Adapter;

                        Tuple<string, string, string, string> data4 = adapter4.DataSource[e.Position];

                        // A cause pick only sets the text, and a row with an empty code leaves the
                        // previous cause in place.
                        if (!string.IsNullOrEmpty(data4.Item2))
                        {
                            productCausesTxt.Text= data4.Item2 + " | " + data4.Item4;
                           
                        }
                        break;
                }

                myDialog.Dismiss();
            }
            catch (Exception ex)
            {
                RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Long).Show());

            }
        }

        /// <summary>
        /// Rebuilds the rows from the full source on every keystroke, so deleting text restores all
        /// rows (an empty search is contained in every string). Projects, profit centres and
        /// accounts compare upper-cased strings, while locations and causes use a culture-aware
        /// ignore-case match. For example, 'ab' keeps code 'AB12' and name 'Slab'.
        /// </summary>
        private void FilterDialogListView(string newText, ListView listview)
        {
            DialogItems = new List<Tuple<string, string, string, string>>();

            switch (_dialogType)
            {
                case Defs.DialogType.project:
                    foreach (var item in Globals.Instance.ServerGeneralSettings.ListProjects.Where(x => x.Name.ToUpper().Contains(newText.ToUpper()) || x.Code.ToUpper().Contains(newText.ToUpper())).ToList())
                    {
                        DialogItems.Add(new Tuple<string, string, string, string>(Resources.GetString(Resource.String.Project), item.Code, Resources.GetString(Resource.String.displayname), item.Name));
                    }
                    break;
                case Defs.DialogType.profitcenter:
                    foreach (var item in Globals.Instance.ServerGeneralSettings.ListProfitCenter.Where(x => x.Name.ToUpper().Contains(newText.ToUpper()) || x.Code.ToUpper().Contains(newText.ToUpper())).ToList())
                    {
                        DialogItems.Add(new Tuple<string, string, string, string>(Resources.GetString(Resource.String.profitcentre), item.Code, Resources.GetString(Resource.String.displayname), item.Name));
                    }
                    break;
                case Defs.DialogType.account:
                    foreach (var item in currentAccountModel.Where(x => x.Name.ToUpper().Contains(newText.ToUpper()) || x.Code.ToUpper().Contains(newText.ToUpper())).ToList())
                    {
                        DialogItems.Add(new Tuple<string, string, string, string>(Resources.GetString(Resource.String.Account), item.Code, Resources.GetString(Resource.String.ShowAccountPlanName), item.Name));
                    }
                    break;
                case Defs.DialogType.productlocation:
                    // A null description is treated as empty for both matching and display.
                    DialogItems = _productLocations.Where(x => x.LocationId.ToString().Contains(newText, StringComparison.CurrentCultureIgnoreCase) || (x.Description ?? string.Empty).ToString().Contains(newText, StringComparison.CurrentCultureIgnoreCase)).Select(x => new Tuple<string, string, string, string>(Resources.GetString(Resource.String.productLocGetText), x.LocationId, Resources.GetString(Resource.String.productLocDesctription), x.Description ?? string.Empty)).ToList();
                    break;
                case Defs.DialogType.productCauses:
                    DialogItems = _productCauses.Where(x => x.ProductCauseId.ToString().Contains(newText, StringComparison.CurrentCultureIgnoreCase) || (x.ProductCauseDescription ?? string.Empty).ToString().Contains(newText, StringComparison.CurrentCultureIgnoreCase)).Select(x => new Tuple<string, string, string, string>(Resources.GetString(Resource.String.ProductCausesIdTitle), x.ProductCauseId, Resources.GetString(Resource.String.ProductCausesDescription), x.ProductCauseDescription ?? string.Empty)).ToList();
                    break;
            }
            // The new list is swapped into the adapter on the UI thread.
            RunOnUiThread(() =>
            {
                (listview.Adapter as Project_ProfCenter_Adapter).DataSource = DialogItems;
            });
        }

        /// <summary>
        /// Fills the project and profit-centre texts from codes stored by StoreValuesTilNextTime,
        /// but only when the matching remember flag is on. Stored and list codes are both
        /// upper-cased, so a saved 'p100' matches 'P100'. A code that is no longer in the list
        /// clears the field.
        /// </summary>
        private void PopulateSpinner(ISharedPreferences _prefs)
        {

            var defproj = (_prefs.GetString("ManualDeliveryOut_LastProject", string.Empty) ?? string.Empty).ToUpper();
            var defprofit = (_prefs.GetString("ManualDeliveryOut_LastProfitCentre", string.Empty) ?? string.Empty).ToUpper();

            // An empty server list leaves the project field untouched.
            if (Globals.Instance.ServerGeneralSettings.ListProjects.Count > 0)
            {

                List<TProject> projects = Globals.Instance.ServerGeneralSettings.ListProjects.ToList();

                if (_rememberProject)
                {
                    var selected = projects.Where(q => (q.Code ?? string.Empty).ToUpper() == defproj).FirstOrDefault();
                    if (selected != null && !string.IsNullOrEmpty(selected.Code))
                    {
                        projectsTxt.Text = selected.Code + " | " + selected.Name;
                    }
                    else
                    {
                        projectsTxt.Text = "";
                    }
                }
            }
            if (Globals.Instance.ServerGeneralSettings.ListProfitCenter.Count > 0)
            {

                List<string> profitcenter = new List<string>();
                List<TProfitCentre> ProfitCentre = Globals.Instance.ServerGeneralSettings.ListProfitCenter.ToList();

                if (_rememberProfitCentre)
                {
                    var selected = ProfitCentre.Where(q => (q.Code ?? string.Empty).ToUpper() == defprofit).FirstOrDefault();
                    if (selected != null && !string.IsNullOrEmpty(selected.Code))
                    {
                        profCenterTxt.Text = selected.Code + " | " + selected.Name;
                    }
                    else
                    {
                        profCenterTxt.Text = "";
                    }
                }
            }
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Disables the button while saving, and each failed check shows a toast and re-enables it.
        /// Figurator checks, in order, the location, the fragment's batch/serial choice, a work
        /// order when any exist, a non-negative quantity and enough stock. It then posts new serial
        /// or batch ids and commits a one-line adjustment journal. Other ERPs go through
        /// ReportToGalbemexDeliveryOut.
        /// </summary>
        private async void SaveBtn_Click(object sender, EventArgs e)
        {
            try
            {
                SaveBtn.Enabled = false;
                // A null model means the quantity field was empty, and CreateFormModel has already
                // shown the toast.
                var productToReport = CreateFormModel();
                if (productToReport == null)
                {
                    SaveBtn.Enabled = true;
                    return;
                }

                if (ErpHelper.IsFiguratorActive)
                {
                    if (productLocationTxt.Text == "")
                    {
                        Toast.MakeText(this, Resources.GetString(Resource.String.SelectProductLocation), ToastLength.Short).Show();
                        SaveBtn.Enabled = true;
                        return;
                    }
                    // The empty case returned above, so location is the trimmed code before the
                    // first bar; for example, 'A-01 | Shelf' gives 'A-01'.
                    string location = productLocationTxt.Text == "" ? null : productLocationTxt.Text.Split("|")[0];
                    location = location.Trim();

                    // The fragment decides whether its batch and serial entries are acceptable,
                    // and saving stops until they are.
                    if (!batchAndSerialfragment.IsSelectedValid())
                    {
                        Toast.MakeText(this, GetString(Resource.String.BatchSeriaSelectValid), ToastLength.Short).Show();
                        SaveBtn.Enabled = true;
                        return;
                    }
                    // A work order is required only when RefreshView found pickable work orders.
                    if (_pickableWorkOrders.Any())
                    {
                        if (string.IsNullOrEmpty(pickableWorkOrderAC?.Text))
                        {
                            Toast.MakeText(this, GetString(Resource.String.SelectSellableOrder), ToastLength.Short).Show();
                            SaveBtn.Enabled = true;
                            return;
                        }
                    }

                    // Zero passes this check, and only negative quantities are refused.
                    if (productToReport.Quantity < 0)
                    {
                        Toast.MakeText(this, this.GetString(Resource.String.minquantity), ToastLength.Short).Show();
                        SaveBtn.Enabled = true;
                        return;
                    }

                    // The stock row must match the warehouse, the location and the exact batch and
                    // serial texts from the fragment. When no row matches, availability is 0 and
                    // any positive quantity is refused. For example, 5 requested against a row
                    // with 4 available stops here.
                    _currentStock = _product.ProductStock.FirstOrDefault(s => s.WarehouseId == _warehouseId && s.LocationId == location
                            && s.TrackingSerialId == batchAndSerialfragment?.serialNumberAC?.Text
                            && s.TrackingBatchId == batchAndSerialfragment?.batchNumberAC?.Text
                        )?.Available ?? 0;

                    if ((decimal)productToReport.Quantity > _currentStock)
                    {
                        RunOnUiThread(() => Toast.MakeText(this, Resources.GetString(Resource.String.CurentStockNotEnough), ToastLength.Short).Show());
                        SaveBtn.Enabled = true;
                        return;
                    }

                    // The progress dialog appears only after every check has passed.
                    ShowProgressDialog(Resources.GetString(Resource.String.savingTitle), Resources.GetString(Resource.String.savingMessage));
                    // New serial and batch ids are created before the journal that refers to them.
                    // Their errors only show a toast and do not stop the save.
                    await SaveSerialNumber();
                    await SaveBatchNumber();


                    // The single line carries the entered quantity negated, so 3 becomes -3. It
                    // also carries the product id, comment, cost price, batch, serial, location,
                    // cause, warehouse and work order text. The unit is the stock setup unit when
                    // that is set, otherwise the base unit.
                    var s = new ProductAdjustmentJournal
                    {
                        Name = "Name",
                        Lines = new List<ProductAdjustmentJournalLine>
                        {
                            new()
                            {
                                ProductId = productToReport.ProdNo,
                                Text = productToReport.Comment,
                                Quantity = (decimal)productToReport.Quantity * -1,
                                CostPrice = (decimal)productToReport.Price,
                                SerialNumber = productToReport.SerialNr,
                                BatchId = productToReport.BatchNr,
                                LocationId = productLocationTxt.Text == "" ? null : productLocationTxt.Text.Split("|").First().Trim(),
                                ProductCauseId = productCausesTxt.Text == "" ? null : productCausesTxt.Text.Split("|").First().Trim(),
                                WarehouseId = _warehouseId,
                                WorkOrderID = pickableWorkOrderAC?.Text ?? string.Empty,
                                OrderLine = new DpabOrderLine
                                {
                                    FK_UnitId = !string.IsNullOrWhiteSpace(_product.StockSetup?.FK_UnitId) ? _product.StockSetup?.FK_UnitId
                                    : _product.BaseUnit
                                }
                            }
                        }
                    };
                    // A failed validation throws ValidationFailedException, which the first catch
                    // shows as a toast.
                    JournalValidator.ValidateAndThrow(s);

                    // AdjustmentAsync returns the journal carrying the JournalId that the commit
                    // needs, so these two calls cannot swap order.
                    s = await FiguratorController.AdjustmentAsync(s);
                    await FiguratorController.CommitAdjustmentJournalAsync(s.JournalId);
                    DismissProgressDialog();
                    // Shows success, stores the model in SQLite and finishes the activity.
                    FinishSavingModel(productToReport);
                }
                else
                {
                    // ReportToGalbemexDeliveryOut handles its own failures and returns normally,
                    // so this path also continues to the remembered values.
                    await ReportToGalbemexDeliveryOut(productToReport);
                }


                // Reached only when no exception was thrown. On the Galbemex path that includes a
                // report that returned false, so remembered values are stored even then.
                StoreValuesTilNextTime();
            }
            catch (ValidationFailedException ex)
            {
                // The message of a validation failure is shown as it is, and saving is enabled
                // again.
                Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                SaveBtn.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any other error dismisses the progress dialog, re-enables saving, shows the
                // message and logs it.
                DismissProgressDialog();
                SaveBtn.Enabled = true;
                Toast.MakeText(this, Resources.GetString(Resource.String.ErrorDeliveryOut) + "\r\n" + ex.Message, ToastLength.Short).Show();
                Android.Util.Log.Error("ReportDeliveryInEx", ex.Message);
            }
        }

        /// <summary>
        /// Posts the fragment's serial as new only when it is non-empty and not among the adapter's
        /// existing entries, where GetPosition returns a negative value. Failures show a toast on
        /// the UI thread and are swallowed.
        /// </summary>
        private async Task SaveSerialNumber()
        {
            try
            {
                var serialNr = batchAndSerialfragment.serialNumberAC.Text;
                if (!string.IsNullOrEmpty(serialNr) && (batchAndSerialfragment.serialNumberAC.Adapter as ArrayAdapter<string>).GetPosition(serialNr) < 0)

                    await FiguratorController.PostProductSerialAsync(_product.Id, new CreateProductSerial()
                    {
                        Serial = serialNr
                    });
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                });
            }
        }
        /// <summary>
        /// Uses the same rule for the batch id: it is posted only when it is non-empty and absent
        /// from the batch adapter, and errors are shown and swallowed.
        /// </summary>
        private async Task SaveBatchNumber()
        {
            try
            {
                var batchId = batchAndSerialfragment.batchNumberAC.Text;
                if (!string.IsNullOrEmpty(batchId) && (batchAndSerialfragment.batchNumberAC.Adapter as ArrayAdapter<string>).GetPosition(batchId) < 0)
                await FiguratorController.PostProductBatchAsync(_product.Id, new CreateProductBatch() { BatchId = batchId });
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Short).Show();
                });
            }
        }
        /// <summary>
        /// Keeps only the code before the first bar for the project, profit centre and account, so
        /// 'P100 | Main' is saved as 'P100'. The comment is saved as typed. Each value is written
        /// only when its remember flag is on, and Commit writes synchronously.
        /// </summary>
        private void StoreValuesTilNextTime()
        {
            string project_lastSaved = "";
            string profitcenter_lastSaved = "";
            string account_lastSaved = "";
            if (!String.IsNullOrEmpty(projectsTxt.Text))
            {
                project_lastSaved = projectsTxt.Text.Split("|")[0].Trim();
            }
            if (!String.IsNullOrEmpty(profCenterTxt.Text))
            {
                profitcenter_lastSaved = profCenterTxt.Text.Split("|")[0].Trim();
            }
            if (!String.IsNullOrEmpty(artAccount.Text))
            {
                account_lastSaved = artAccount.Text.Split("|")[0].Trim();
            }
            string comment_lastSaved = artComment.Text ?? string.Empty;

            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            ISharedPreferencesEditor editor = prefs.Edit();

            if (_rememberProject)
            {
                editor.PutString("ManualDeliveryOut_LastProject", project_lastSaved ?? string.Empty);
            }
            if (_rememberProfitCentre)
            {
                editor.PutString("ManualDeliveryOut_LastProfitCentre", profitcenter_lastSaved ?? string.Empty);
            }

            if (_rememberComments)
            {
                editor.PutString("ManualDeliveryOut_LastComment", comment_lastSaved ?? string.Empty);
            }

            if (_rememberAccount)
            {
                editor.PutString("ManualDeliveryOut_LastAccount", account_lastSaved ?? string.Empty);
            }

            editor.Commit();
        }

        /// <summary>
        /// A false result shows the error and re-enables saving. An exception is logged and shown
        /// but not rethrown, so SaveBtn_Click carries on in both cases. Success hands the model to
        /// FinishSavingModel.
        /// </summary>
        private async Task ReportToGalbemexDeliveryOut(ProductDeliveryModel model)
        {
            try
            {
                ApplicationController applicationController = new ApplicationController();

                // The controller gets the activity as well as the model for the report.
                bool reported = await applicationController.ReportDeliveryOut(model, this);
                if (reported)
                {
                    FinishSavingModel(model);
                }
                else
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.ErrorDeliveryOut) ?? "", ToastLength.Short).Show();
                    nr_of_clicks_count = 0;
                    SaveBtn.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.ErrorDeliveryOut) + "\r\n" + ex.Message, ToastLength.Short).Show();
                Android.Util.Log.Error("ReportDeliveryOutEx", ex.Message);
                nr_of_clicks_count = 0;
            }
        }

        /// <summary>
        /// An empty list does nothing. Several products open a picker, whose ItemClicked calls back
        /// here with a single product. A single product fills the form; under Figurator it is
        /// fetched, its unit resolved, and the fragment and standard location set when still empty.
        /// </summary>
        private void PopulateView(List<ProductDeliveryModel> products)
        {
            if (products.Count > 0)
            {
                items = new List<Tuple<string, string, string>>();
                modeList = new ListView(this);
                if (products.Count > 1)
                {
                    foreach (var s in products)
                    {
                        items.Add(new Tuple<string, string, string>(s.ProdNo, s.ProdName, string.Empty));
                    }
                    if (modeList.Adapter == null)
                    {
                        modeList.Adapter = new InventoryAdapter(this, items);
                    }
                    else
                    {
                        (modeList.Adapter as InventoryAdapter).DataSource = items;
                    }
                    // The picker is shown on the UI thread, and its click handler is attached
                    // right after.
                    RunOnUiThread(() => { CreateDialog(modeList); });
                    modeList.ItemClick += ItemClicked;
                }
                else
                {
                    currentProd = products.First();
                    artName.Text = currentProd.ProdName;
                    if (ErpHelper.IsFiguratorActive)
                    {
                        // AsyncContext.Run blocks the calling thread until the product call
                        // completes.
                        _product = AsyncContext.Run(async () => await FiguratorController.GetProductsAsync(currentProd.ProdNo));
                        // This is the Available value of the first stock row for _warehouseId, or
                        // 0 when no row matches.
                        _currentStock = _product.ProductStock.FirstOrDefault(s => s.WarehouseId == _warehouseId)?.Available ?? 0;
                        artNo.Text = _product.Id.ToString();
                        // The stock setup unit wins when it is set, and otherwise the base unit is
                        // used. The same rule is used for the journal line on save.
                        currentProd.Unit = !string.IsNullOrWhiteSpace(_product.StockSetup?.FK_UnitId) ? _product.StockSetup?.FK_UnitId
                                : _product.BaseUnit;
                        artUnit.Text = currentProd.Unit;

                        // The fragment is only given the product when it exists and has none, so a
                        // product set earlier is kept.
                        if (batchAndSerialfragment != null && batchAndSerialfragment.Product == null)
                        {
                            batchAndSerialfragment.Product = _product;
                            batchAndSerialfragment.RefresView();
                        }

                        // Here the warehouse comes from the active server of type Figurator.
                        // RefreshView sets it again from the active Logistik server.
                        _warehouseId = SQLiteController.GetActiveServerByServerType(ServerType.Figurator).WarehouseId;
                        var standardLocation = _product.ProductStandardLocations.FirstOrDefault(x => x.WarehouseId == _warehouseId);
                        // The standard location is applied only when the location field is empty
                        // and the location also appears in _productLocations, which RefreshView
                        // fills. On the first call from OnCreate that list still holds its empty
                        // initial value.
                        if (standardLocation != null && string.IsNullOrEmpty(productLocationTxt.Text))
                        {
                            var location = _productLocations.FirstOrDefault(x => x.LocationId == standardLocation.LocationId);
                            if (location != null)
                            {
                                productLocationTxt.Text = location.LocationId + " | " + location.Description;
                                batchAndSerialfragment.SetLocation(location.LocationId);
                            }

                        }


                    }
                    else
                    {
                        // Non-Figurator products take their unit and number straight from the
                        // incoming model.
                        currentProd = products.FirstOrDefault();
                        artUnit.Text = currentProd.Unit;
                        artNo.Text = currentProd.ProdNo;
                    }
                }
            }
        }

        private void PopulateViewFromScannerBuffer(ScannerBuffer scannerBuffer)
        {
            if (ErpHelper.IsFiguratorActive)
            {
                PopulateViewFromScannerBufferFigurator(scannerBuffer);
                return;

            }
            PopulateViewFromScannerBufferGalbemex(scannerBuffer);
        }

        /// <summary>
        /// Only GS1 buffers carry batch, serial and best-before values. With LogistikSettings
        /// loaded, a value is copied only when its ManualDeliveryOut flag equals 1. Without
        /// settings, every non-empty value is copied.
        /// </summary>
        private void PopulateViewFromScannerBufferGalbemex(ScannerBuffer scannerBuffer)
        {
            try
            {
                if (scannerBuffer != null)
                {
                    if (scannerBuffer.BCType == BCType.GS1)
                    {
                        if (Globals.Instance.ServerGeneralSettings.LogistikSettings != null)
                        {
                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.BATCHNR].Value) && Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseBatchNr == 1)
                            {
                                batchNrTxt.Text = scannerBuffer.Items[DataType.BATCHNR].Value;
                            }

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.SERIALNR].Value) && Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseSerialNr == 1)
                            {
                                serialNrTxt.Text = scannerBuffer.Items[DataType.SERIALNR].Value;
                            }

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.BESTBEFORE].Value) && Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseBestBefore == 1)
                            {
                                bestBeforeTxt.Text = scannerBuffer.Items[DataType.BESTBEFORE].Value;
                            }
                        }
                        else
                        {

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.BATCHNR].Value))
                            {
                                batchNrTxt.Text = scannerBuffer.Items[DataType.BATCHNR].Value;
                            }

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.SERIALNR].Value))
                            {
                                serialNrTxt.Text = scannerBuffer.Items[DataType.SERIALNR].Value;
                            }

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.BESTBEFORE].Value))
                            {
                                bestBeforeTxt.Text = scannerBuffer.Items[DataType.BESTBEFORE].Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Short).Show());

            }
        }

        /// <summary>
        /// Follows the same rules as the Galbemex variant, but batch and serial go into the
        /// fragment's autocomplete fields.
        /// </summary>
        private void PopulateViewFromScannerBufferFigurator(ScannerBuffer scannerBuffer)
        {
            try
            {
                if (scannerBuffer != null)
                {
                    if (scannerBuffer.BCType == BCType.GS1)
                    {
                        if (Globals.Instance.ServerGeneralSettings.LogistikSettings != null)
                        {
                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.BATCHNR].Value) && Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseBatchNr == 1)
                            {
                                batchAndSerialfragment.batchNumberAC.Text = scannerBuffer.Items[DataType.BATCHNR].Value;
                            }

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.SERIALNR].Value) && Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseSerialNr == 1)
                            {
                                batchAndSerialfragment.serialNumberAC.Text = scannerBuffer.Items[DataType.SERIALNR].Value;
                            }

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.BESTBEFORE].Value) && Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseBestBefore == 1)
                            {
                                bestBeforeTxt.Text = scannerBuffer.Items[DataType.BESTBEFORE].Value;
                            }
                        }
                        else
                        {

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.BATCHNR].Value))
                            {
                                batchAndSerialfragment.batchNumberAC.Text = scannerBuffer.Items[DataType.BATCHNR].Value;
                            }

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.SERIALNR].Value))
                            {
                                batchAndSerialfragment.serialNumberAC.Text = scannerBuffer.Items[DataType.SERIALNR].Value;
                            }

                            if (!string.IsNullOrEmpty(scannerBuffer.Items[DataType.BESTBEFORE].Value))
                            {
                                bestBeforeTxt.Text = scannerBuffer.Items[DataType.BESTBEFORE].Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Short).Show());

            }
        }

        /// <summary>
        /// Returns true when the scan is not the product's own barcode and equals a known
        /// LocationId exactly. The location text and the fragment are then updated, and the caller
        /// skips quantity handling.
        /// </summary>
        private bool SetProductLocationIfNotProductBarcode(BarcodeEventArgs e)
        {
            if (_product.Barcode != e.Barcode)
            {
                var productLocationsMatchingBarcode = _productLocations.FirstOrDefault(x => x.LocationId == e.Barcode);
                if (productLocationsMatchingBarcode != null)
                {
                    productLocationTxt.Text = productLocationsMatchingBarcode.LocationId + " | " + productLocationsMatchingBarcode.Description;
                    // Moving the dialog's list selection is attempted, but any error is ignored,
                    // for example when no dialog has been opened yet.
                    try
                    {
                        var productlocationSelected = _productLocations.FindIndex(x => x.LocationId.Equals(productLocationsMatchingBarcode.LocationId));
                        listViewDialog.SetSelection(productlocationSelected);
                        listViewDialog.SmoothScrollToPosition(productlocationSelected);
                    }
                    catch { }
                    batchAndSerialfragment.SetLocation(productLocationsMatchingBarcode.LocationId);
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Under Figurator nothing is toggled here.
        /// </summary>
        private void SetVisibilityBatchSerialBestBeforeFromSettings()
        {
            if (!ErpHelper.IsFiguratorActive)
            {
                SetVisibilityBatchSerialBestBeforeFromSettingsGalbemex();
            };
        }
        private void SetVisibilityBatchSerialBestBeforeFromSettingsFigurator()
        {
            try
            {
                if (Globals.Instance.ServerGeneralSettings.LogistikSettings != null)
                {
                    if (Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseBatchNr == 1)
                    {
                        if (batchAndSerialfragment != null && batchAndSerialfragment.batchNumberRow != null)
                        {
                            batchAndSerialfragment.batchNumberRow.Visibility = ViewStates.Visible;
                        }
                    }
                    else
                    {
                        if (batchAndSerialfragment != null && batchAndSerialfragment.batchNumberRow != null)
                        {
                            batchAndSerialfragment.batchNumberRow.Visibility = ViewStates.Gone;
                        }
                    }


                    if (Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseSerialNr == 1)
                    {
                        if (batchAndSerialfragment != null && batchAndSerialfragment.serilaNumberRow != null)
                        {
                            batchAndSerialfragment.serilaNumberRow.Visibility = ViewStates.Visible;
                        }
                    }
                    else
                    {
                        if (batchAndSerialfragment != null && batchAndSerialfragment.serilaNumberRow != null)
                        {
                            batchAndSerialfragment.serilaNumberRow.Visibility = ViewStates.Visible;
                        }
                    }

                    if (Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseBestBefore == 1)
                    {
                        tableRowBestBefore.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        tableRowBestBefore.Visibility = ViewStates.Gone;
                    }
                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Short).Show());

            }
        }
        /// <summary>
        /// A flag value of 1 shows the batch, serial or best-before row, and any other value hides
        /// it. Without loaded settings it only awaits SettingsHelper.GetLogistikSettings and leaves
        /// the rows unchanged. The method is async void, so OnCreate does not wait for it.
        /// </summary>
        private async void SetVisibilityBatchSerialBestBeforeFromSettingsGalbemex()
        {
            try
            {
                if (Globals.Instance.ServerGeneralSettings.LogistikSettings != null)
                {
                    if (Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseBatchNr == 1)
                    {
                        tableRowBatch.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        tableRowBatch.Visibility = ViewStates.Gone;
                    }


                    if (Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseSerialNr == 1)
                    {
                        tableRowSerial.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        tableRowSerial.Visibility = ViewStates.Gone;
                    }

                    if (Globals.Instance.ServerGeneralSettings.LogistikSettings.ManualDeliveryOut.UseBestBefore == 1)
                    {
                        tableRowBestBefore.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        tableRowBestBefore.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    await SettingsHelper.GetLogistikSettings();

                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Short).Show());

            }
        }

        /// <summary>
        /// items and products share their order, so the picked row's product number finds its
        /// model. A new current product is built from the row and the current form values.
        /// PopulateView then runs with that product alone to fill the form.
        /// </summary>
        private void ItemClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            Tuple<string, string, string> item = items[e.Position];
            artNo.Text = item.Item1;
            artName.Text = item.Item2;
            var prod = products.Where(x => x.ProdNo == item.Item1).FirstOrDefault();
            artUnit.Text = prod.Unit;
            // The picker closes before the form is filled.
            dialog.Dismiss();
            currentProd = new ProductDeliveryModel();
            currentProd.ProdNo = artNo.Text;
            currentProd.ProdName = artName.Text;
            currentProd.DateDelivery = datumEditText.Text;
            if (ErpHelper.IsFiguratorActive)
            {
                // Under Figurator the unit comes from the product fetched synchronously by number,
                // using the stock setup unit first.
                _product = FiguratorController.GetSync(artNo.Text);
                artUnit.Text = !string.IsNullOrWhiteSpace(_product.StockSetup?.FK_UnitId) ? _product.StockSetup?.FK_UnitId
                                : _product.BaseUnit;
            }
            else
            {
                artUnit.Text = prod.Unit;
            }

            currentProd.Quantity = artQuantity.Text.ConvertToDouble();
            currentProd.Comment = artComment.Text;
            currentProd.Account = artAccount.Text;

            PopulateView(new List<ProductDeliveryModel>() { currentProd });
        }

        /// <summary>
        /// Wraps the picker list in an alert dialog. Cancelling it finishes the whole activity.
        /// </summary>
        private void CreateDialog(ListView modeList)
        {
            if (dialog != null)
            {
                dialog = null;
            }

            dialog = new Dialog(this);
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle(Resources.GetString(Resource.String.TitleProduct));
            alert.SetView(modeList);
            dialog = alert.Create();
            dialog.CancelEvent += dialog_CancelEvent;
            dialog.Show();
        }

        private void dialog_CancelEvent(object sender, EventArgs e)
        {
            dialog.Dismiss();
            Finish();
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            MenuInflater.Inflate(Resource.Menu.deliveryout_article_menu, menu);

            return true;
        }

        /// <summary>
        /// The article info item blocks the calling thread until ShowarticleInfo completes. Home
        /// goes through the same confirmation as Back, and every item reports the event as handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {

                case Resource.Id.menu_mainmenu:
                    Intent mainActivity1 = new Intent(this, typeof(MainActivity));
                    this.StartActivity(mainActivity1);
                    break;
                case Resource.Id.menu_serversettings:
                    Intent serverSettings1 = new Intent(this, typeof(UserSettings));
                    this.StartActivity(serverSettings1);
                    break;
                case Resource.Id.menu_articleinfo:
                    Task.Run(async () =>
                    {
                        await ShowarticleInfo();
                    }).GetAwaiter().GetResult();
                    break;
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;

            }

            return true;
        }

        /// <summary>
        /// Gaining focus or clicking opens the date picker through the managed dialog with id 0.
        /// </summary>
        private void datumEditText_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                ShowDialog(0);
            }
        }

        private void datumEditText_Click(object sender, EventArgs e)
        {
            ShowDialog(0);
        }

        /// <summary>
        /// The id is ignored. The picker opens on today's date, passing Month - 1 because the
        /// Android date picker counts months from zero.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            return new DatePickerDialog(this, HandleDateSet, DateTime.Now.Year, DateTime.Now.Month - 1, DateTime.Now.Day);
        }

        /// <summary>
        /// Writes the date as yyyy-MM-dd, the format the account lookup parses, then moves focus to
        /// the comment.
        /// </summary>
        private void HandleDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            _date = e.Date;
            datumEditText.Text = _date.ToString("yyyy-MM-dd");
            artComment.RequestFocus();
        }

        /// <summary>
        /// Looks the article up by the exact number in artNo and opens ArticleInformation with the
        /// first match. Booking details are added only under Galbemex, when SEARCH_ARTICLE_BOOKINGS
        /// is 1 and the call returns text. Errors are only logged.
        /// </summary>
        private async Task ShowarticleInfo()
        {
            try
            {
                List<ProductInfoModel> items = new List<ProductInfoModel>();
                items = await _articleService.GetArticleFromProductInfoModel(artNo.Text, this, TLogArtikelsokFalt.artnr_exakt);
                ProductInfoModel product = new ProductInfoModel();
                product = items.FirstOrDefault();
                Intent intent = new Intent(this, typeof(ArticleInformation));

                if (ErpHelper.IsGalbemexActive)
                {
                    string oo4BookingsInfo = null;
                    if (OOApplication.OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS != null)
                    {
                        if (OOApplication.OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS == 1)
                        {
                            var req = new OO4Service.GetArticleBookingsRequest { ArticleNo = product.ProdNo };
                            req.AccessKey = ServiceHelper.GetActiveOO4Server().AccessKey;
                            oo4BookingsInfo = await OO4Helper.GetArticleBookingDetails(req);
                            if (!string.IsNullOrWhiteSpace(oo4BookingsInfo))
                            {
                                intent.PutExtra("BookingInfo", oo4BookingsInfo);
                            }
                        }
                    }
                }

                intent.PutExtra("Application", "Logistik");
                intent.PutExtra("Product", product);
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("GetartInfoInventory", ex.Message);
            }
        }

        /// <summary>
        /// GS1 buffers are re-parsed from the full scanned code, or from the original parsed code
        /// when the full one is empty. The quantity from settings is formatted with the article
        /// decimals and stored back before batch, serial and best-before are copied. Weight buffers
        /// only copy their stored quantity, and other types change nothing.
        /// </summary>
        private void VerifyBCType(ScannerBuffer scannerBuffer)
        {
            if (scannerBuffer != null)
            {
                switch (scannerBuffer.BCType)
                {
                    case BCType.GS1:
                        {
                            if (Helpers.BarcodeHelper.AiParserVerifyBarcode(new BarcodeEventArgs() { Barcode = string.IsNullOrEmpty(scannerBuffer.FullScannedBarcode) ? scannerBuffer.OriginalParsedBarcode : scannerBuffer.FullScannedBarcode, Symbology = string.Empty }, out ai))
                            {
                                var aiCode = ai.GetAiCode();

                                scannerBuffer.Items[DataType.QUANTITY].Value = Helpers.SVCultureInvaraint.ToString_With_Predefinied_Decimals(Helpers.OrderHelper.Set_GS1_Quantity_By_Settings(aiCode, currentProd), currentProd.NrOfDecimalsFromArticle());
                            }

                            PopulateViewFromScannerBuffer(scannerBuffer);
                            // The buffer's quantity is written even when re-parsing failed, so the
                            // field then shows what the buffer already held.
                            artQuantity.Text = scannerBuffer.Items[DataType.QUANTITY].Value;
                        }
                        break;
                    case BCType.EAN_WEIGHT:
                        {
                            artQuantity.Text = scannerBuffer.Items[DataType.QUANTITY].Value;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Routes the plain-code handling to the Figurator or Galbemex variant.
        /// </summary>
        private void SimpleBarcode_IncreaseQuantity(BarcodeEventArgs e)
        {
            if (ErpHelper.IsFiguratorActive)
            {
                SimpleBarcode_IncreaseQuantityFigurator(e);
                return;
            }
            SimpleBarcode_IncreaseQuantityGalbemex(e);
        }

        /// <summary>
        /// A scan equal to the buffer's original code adds one to the quantity.
        /// </summary>
        private void SimpleBarcode_IncreaseQuantityFigurator(BarcodeEventArgs e)
        {
            if (scannerBuffer.OriginalParsedBarcode == e.Barcode)
            {
                var FormatedQty = IncreaseQuantityByOne();
                RunOnUiThread(() =>
                {
                    artQuantity.Text = FormatedQty;
                    // Selecting the whole text lets the next typed value replace it.
                    artQuantity.SetSelection(0, FormatedQty.Length);
                });

            }
            else
            {
                if(!ErpHelper.IsFiguratorActive && tableRowBatch.Visibility == ViewStates.Visible)
                {
                    batchAndSerialfragment.batchNumberAC.Text = e.Barcode;
                }
                else if(!ErpHelper.IsFiguratorActive && tableRowSerial.Visibility == ViewStates.Visible) 
                {
                    batchAndSerialfragment.serialNumberAC.Text = e.Barcode;
                }
                else
                {
                    // Matching uses Contains, so a scanned 'A1' also matches 'A12', and the first
                    // such entry wins. When nothing matches, a fixed mismatch toast is shown. The
                    // fragment receives the scanned text itself, while the field shows the matched
                    // entry.
                    var vBarcodes = _productLocations.FindIndex(x => x.LocationId.Contains(e.Barcode));
                    if (vBarcodes < 0)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Det är inte samma streckkod som är på artikeln", ToastLength.Short).Show();
                        });
                    }
                    else
                    {
                        productLocationTxt.Text = _productLocations[vBarcodes].LocationId + " | " + _productLocations[vBarcodes].Description;
                        batchAndSerialfragment.SetLocation(e.Barcode);
                    }
                }
            }
        }

        /// <summary>
        /// Counts a matching scan up by one. Other scans go to the batch field when its row is
        /// visible, else to the serial field when that row is visible, and only if that field has
        /// focus. A visible batch row without focus ignores the scan. With neither row visible, a
        /// fixed mismatch toast is shown.
        /// </summary>
        private void SimpleBarcode_IncreaseQuantityGalbemex(BarcodeEventArgs e)
        {
            if (scannerBuffer.OriginalParsedBarcode == e.Barcode)
            {
                var FormatedQty = IncreaseQuantityByOne();
                RunOnUiThread(() =>
                {
                    artQuantity.Text = FormatedQty;
                    artQuantity.SetSelection(0, FormatedQty.Length);
                });

            }
            else if (tableRowBatch.Visibility == ViewStates.Visible)
            {
                if (batchNrTxt.HasFocus)
                {
                    batchNrTxt.Text = e.Barcode;
                }
            }
            else if (tableRowSerial.Visibility == ViewStates.Visible)
            {
                if (serialNrTxt.HasFocus)
                {
                    serialNrTxt.Text = e.Barcode;
                }
            }
            else
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Det är inte samma streckkod som är på artikeln", ToastLength.Short).Show();
                });
            }
        }

        /// <summary>
        /// Compares the original buffered code with '20', the scan's CompositeArtno and '00000'
        /// joined together. On a match the scanned quantity is added to the field, so 1.5 plus 0.75
        /// gives 2.25, and the buffer's quantity follows. Otherwise a fixed toast is shown.
        /// </summary>
        private void EANP_VerifyAndPopulateView(BarcodeEventArgs e, EanBarcode eanScannedNow)
        {
            if (scannerBuffer.OriginalParsedBarcode == "20" + eanScannedNow.CompositeArtno + "00000")
            {

                decimal qty = artQuantity.Text.ConvertToDecimalCultureInfo();
                qty = qty + Convert.ToDecimal(eanScannedNow.Quantity);
                scannerBuffer.Items[DataType.QUANTITY].Value = Helpers.SVCultureInvaraint.ToString_With_Predefinied_Decimals(qty, currentProd.NrOfDecimalsFromArticle());
                RunOnUiThread(() =>
                {
                    artQuantity.Text = scannerBuffer.Items[DataType.QUANTITY].Value;
                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Det är inte samma streckkod typ som är på artikeln", ToastLength.Short).Show();
                });
            }
        }

        /// <summary>
        /// Routes the GS1 handling to the Figurator or Galbemex variant.
        /// </summary>
        private void GS1_VerifyExisting_ScannerBuffer(BarcodeEventArgs e, ScannerBuffer scannerBuffer)
        {
            if (ErpHelper.IsFiguratorActive)
            {
                GS1_VerifyExisting_ScannerBufferFiguratot(e, scannerBuffer);
                return;
            }
            GS1_VerifyExisting_ScannerBufferGalbemex(e, scannerBuffer);
        }

        /// <summary>
        /// The quantity comes from the AI codes through the settings helper. When a GTIN is present
        /// (GTIN before GTINorContent), it must equal the buffer's original code, or a toast is
        /// shown and nothing changes. On a match only the quantity is added. Without a GTIN the
        /// quantity is added, and batch, serial and best-before are filled where their rows are
        /// visible.
        /// </summary>
        private void GS1_VerifyExisting_ScannerBufferFiguratot(BarcodeEventArgs e, ScannerBuffer scannerBuffer)
        {
            try
            {
                var aiCode = ai.GetAiCode();
                decimal? quantity = Helpers.OrderHelper.Set_GS1_Quantity_By_Settings(aiCode, currentProd);

                if (!String.IsNullOrEmpty(aiCode.GTIN) || !String.IsNullOrEmpty(aiCode.GTINorContent))
                {
                    string _prodNo = String.IsNullOrEmpty(aiCode.GTIN) ? aiCode.GTINorContent : aiCode.GTIN;
                    if (scannerBuffer.OriginalParsedBarcode != _prodNo)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Det är inte samma GTIN som är på artikeln", ToastLength.Short).Show();
                        });
                    }
                    else
                    {
                        if (quantity != null)
                        {
                            quantity = PopulateViewWithQuantityGS1(scannerBuffer, quantity);
                        }
                    }
                }
                else
                {
                    if (quantity != null)
                    {
                        quantity = PopulateViewWithQuantityGS1(scannerBuffer, quantity);
                    }
                    if (!string.IsNullOrEmpty(aiCode.Batchnr))
                    {
                        if (tableRowBatch.Visibility == ViewStates.Visible)
                        {
                            batchAndSerialfragment.batchNumberAC.Text = aiCode.Batchnr;

                        }
                    }
                    if (!string.IsNullOrEmpty(aiCode.Serial))
                    {
                        if (tableRowSerial.Visibility == ViewStates.Visible)
                        {
                            batchAndSerialfragment.serialNumberAC.Text = aiCode.Serial;
                        }
                    }
                    // Best-before takes BestByDate and falls back to ExpireDate.
                    var thebestbefore = String.IsNullOrEmpty(aiCode.BestByDate) ? aiCode.ExpireDate : aiCode.BestByDate;
                    if (!string.IsNullOrEmpty(thebestbefore))
                    {
                        if (tableRowBestBefore.Visibility == ViewStates.Visible)
                        {
                            bestBeforeTxt.Text = DatePickerFragment.GetDateByFormat(thebestbefore);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Short).Show());
            }
        }
        /// <summary>
        /// Follows the same flow as the Figurator variant, but writes batch and serial into the
        /// plain text fields.
        /// </summary>
        private void GS1_VerifyExisting_ScannerBufferGalbemex(BarcodeEventArgs e, ScannerBuffer scannerBuffer)
        {
            try
            {
                var aiCode = ai.GetAiCode();
                decimal? quantity = Helpers.OrderHelper.Set_GS1_Quantity_By_Settings(aiCode, currentProd);

                if (!String.IsNullOrEmpty(aiCode.GTIN) || !String.IsNullOrEmpty(aiCode.GTINorContent))
                {
                    string _prodNo = String.IsNullOrEmpty(aiCode.GTIN) ? aiCode.GTINorContent : aiCode.GTIN;
                    if (scannerBuffer.OriginalParsedBarcode != _prodNo)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Det är inte samma GTIN som är på artikeln", ToastLength.Short).Show();
                        });
                    }
                    else
                    {
                        if (quantity != null)
                        {
                            quantity = PopulateViewWithQuantityGS1(scannerBuffer, quantity);
                        }
                    }
                }
                else
                {
                    if (quantity != null)
                    {
                        quantity = PopulateViewWithQuantityGS1(scannerBuffer, quantity);
                    }
                    if (!string.IsNullOrEmpty(aiCode.Batchnr))
                    {
                        if (tableRowBatch.Visibility == ViewStates.Visible)
                        {
                            batchNrTxt.Text = aiCode.Batchnr;

                        }
                    }
                    if (!string.IsNullOrEmpty(aiCode.Serial))
                    {
                        if (tableRowSerial.Visibility == ViewStates.Visible)
                        {
                            serialNrTxt.Text = aiCode.Serial;
                        }
                    }
                    var thebestbefore = String.IsNullOrEmpty(aiCode.BestByDate) ? aiCode.ExpireDate : aiCode.BestByDate;
                    if (!string.IsNullOrEmpty(thebestbefore))
                    {
                        if (tableRowBestBefore.Visibility == ViewStates.Visible)
                        {
                            bestBeforeTxt.Text = DatePickerFragment.GetDateByFormat(thebestbefore);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                this.RunOnUiThread(() => Toast.MakeText(this, ex.Message, ToastLength.Short).Show());
            }
        }
        /// <summary>
        /// Adds the scanned quantity to the field's value, so 2 plus 10 gives 12. The sum is
        /// formatted with the article decimals, stored in the buffer and shown. Callers only pass
        /// non-null quantities.
        /// </summary>
        private decimal? PopulateViewWithQuantityGS1(ScannerBuffer scannerBuffer, decimal? quantity)
        {
            var ogCurrentQuantity = artQuantity.Text.ConvertToDecimalCultureInfo();
            quantity = quantity + ogCurrentQuantity;
            scannerBuffer.Items[DataType.QUANTITY].Value = Helpers.SVCultureInvaraint.ToString_With_Predefinied_Decimals(quantity, currentProd.NrOfDecimalsFromArticle());
            RunOnUiThread(() =>
            {
                artQuantity.Text = scannerBuffer.Items[DataType.QUANTITY].Value;
            });
            return quantity;
        }

        /// <summary>
        /// Aligns the decimal separator with the current culture before parsing. In '.' cultures
        /// commas become dots, otherwise dots become commas, so '1,5' and '1.5' both read as one
        /// and a half. Text that still fails to parse counts as 0, so an empty field becomes 1.
        /// </summary>
        private string IncreaseQuantityByOne()
        {
            double outNumber = 0;
            string qty = artQuantity.Text;
            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
            {
                qty = qty.Replace(",", ".");
            }
            else
            {
                qty = qty.Replace(".", ",");
            }

            double.TryParse(qty, out outNumber);
            outNumber++;
            qty = Helpers.SVCultureInvaraint.ToString_With_Predefinied_Decimals(outNumber, currentProd.NrOfDecimalsFromArticle());
            return qty;
        }

        private void BestBeforeTxt_Click(object sender, EventArgs e)
        {

            ShowDateTimeFragment();
        }

        /// <summary>
        /// The chosen date is written as yyyy-MM-dd, which CreateFormModel later parses with
        /// DateTime.TryParse. Focus then moves to the save button.
        /// </summary>
        private void ShowDateTimeFragment()
        {
            DatePickerFragment.NewInstance(delegate (DateTime date)
            {
                bestBeforeTxt.Text = date.ToString("yyyy-MM-dd");
                SaveBtn.RequestFocus();
            })
            .Show(SupportFragmentManager, DatePickerFragment.TAG);
        }

        private void ProductLocationsBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Keeps the first entry for each LocationId, so a location appears once even when
                // several stock rows share it, such as two batches on one shelf. Any error while
                // building the rows gives the no-locations toast.
                List<Tuple<string, string, string, string>> items = _productLocations.GroupBy(x => x.LocationId).Select(y => y.First()).ToList().Select(x => new Tuple<string, string, string, string>(Resources.GetString(Resource.String.productLocGetText), x.LocationId, Resources.GetString(Resource.String.productLocDesctription), x.Description)).ToList();
                Create_Project_ProfitCenter_Dialog(items, Defs.DialogType.productlocation);
            }
            catch (Exception)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.NoProductLocations), ToastLength.Long).Show();
            }
        }
        private void ProductCausesBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Lists causes in _productCauses order, with the id as code and the description as
                // name.
                List<Tuple<string, string, string, string>> items = _productCauses.Select(x => new Tuple<string, string, string, string>(Resources.GetString(Resource.String.ProductCausesIdTitle), x.ProductCauseId, Resources.GetString(Resource.String.ProductCausesDescription), x.ProductCauseDescription)).ToList();
                Create_Project_ProfitCenter_Dialog(items, Defs.DialogType.productCauses);
            }
            catch (Exception)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.NoProductCauses), ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Under Figurator it reads the warehouse from the active Logistik server and, when one is
        /// set, builds locations from the product's stock rows there and loads causes. Work orders
        /// load either way, and an empty result hides their row and drops the save-time
        /// requirement. Other ERPs clear the Figurator lists and show account, profit centre and
        /// project instead.
        /// </summary>
        private async void RefreshView()
        {
            if (ErpHelper.IsFiguratorActive)
            {
                _warehouseId = SQLiteController.GetActiveServer(Helpers.ServerStaticPrefix.Logistik).WarehouseId;
                if (string.IsNullOrWhiteSpace(_warehouseId))
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.WarehouseLocationNotFoundFromSettings), ToastLength.Short).Show();
                }
                else
                {
                    // Stock rows come from the first incoming product, not from a later picker
                    // choice.
                    var product = await FiguratorController.GetProductsAsync(products.First().ProdNo);
                    // Id and LocationId both take the stock row's location, and Description is
                    // left unset, so lists show the code followed by an empty name.
                    _productLocations = product.ProductStock.Where(x => x.WarehouseId == _warehouseId).Select(x => new ProductLocationListResponse()
                    {
                        Id = x.LocationId,
                        LocationId = x.LocationId,
                        FK_WarehouseId = x.WarehouseId
                    }).ToList()!
                    .ToList()!;

                    _productCauses = await FiguratorController.GetProductCausesAsync();
                }
                _pickableWorkOrders = await FiguratorController.GetPickableWorkOrders();
                if (!_pickableWorkOrders.Any())
                {
                    tableRowPickableWorkOrder.Visibility = ViewStates.Gone;
                }
                else
                {
                    // Ids are turned into strings and made distinct, so a repeated work order id
                    // appears once.
                    ArrayAdapter<string> adapter_pickableWorkOrders = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleDropDownItem1Line, _pickableWorkOrders.Select(x => x.WorkOrderId.ToString()).Distinct().ToArray());
                    pickableWorkOrderAC.Adapter = adapter_pickableWorkOrders;
                }



                // Figurator saves through the journal, which carries no account, profit centre or
                // project, so those rows are hidden.
                tableRowAccountDeliveryOut.Visibility = ViewStates.Gone;
                tableRowProfitCenterDeliveryOut.Visibility = ViewStates.Gone;
                tableRowProjectDeliveryOut.Visibility = ViewStates.Gone;
                tableRowProductLocationsDeliveryOut.Visibility = ViewStates.Visible;

            }
            else
            {
                _warehouseId = string.Empty;
                _productLocations = new List<ProductLocationListResponse>();
                _pickableWorkOrders = new List<DpabPickableWorkOrders>();
                tableRowPickableWorkOrder.Visibility = ViewStates.Gone;
                tableRowProductLocationsDeliveryOut.Visibility = ViewStates.Gone;
                tableRowProductCausesDeliveryOut.Visibility = ViewStates.Gone;
                tableRowAccountDeliveryOut.Visibility = ViewStates.Visible;
                tableRowProfitCenterDeliveryOut.Visibility = ViewStates.Visible;
                tableRowProjectDeliveryOut.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Returns null after a toast when the quantity text is empty. The project, profit centre
        /// and account keep only the code before the first bar. Batch and serial come from the
        /// fragment under Figurator and from the text fields otherwise.
        /// </summary>
        private ProductDeliveryModel CreateFormModel()
        {
            if (!string.IsNullOrEmpty(artQuantity.Text))
            {
                string project = "";
                string profitcenter = "";
                string account = "";

                if (!String.IsNullOrEmpty(projectsTxt.Text))
                {
                    project = projectsTxt.Text.Split("|")[0].Trim();
                }

                if (!String.IsNullOrEmpty(profCenterTxt.Text))
                {
                    profitcenter = profCenterTxt.Text.Split("|")[0].Trim();
                }
                if (!String.IsNullOrEmpty(artAccount.Text))
                {
                    account = artAccount.Text.Split("|")[0].Trim();
                }


                // The comment fills both Comment and LineText, and the model is also kept in the
                // productToReport field.
                productToReport = new ProductDeliveryModel()
                {
                    ProdNo = artNo.Text,
                    ProdName = artName.Text,
                    DateDelivery = datumEditText.Text,
                    Unit = artUnit.Text,
                    Quantity = artQuantity.Text.ConvertToDouble(),
                    Comment = artComment.Text,
                    LineText = artComment.Text,
                    Account = account,
                    Resenh = profitcenter,
                    Project = project,
                };


                if(ErpHelper.IsFiguratorActive)
                {
                    productToReport.BatchNr = batchAndSerialfragment.batchNumberAC.Text;
                    productToReport.SerialNr = batchAndSerialfragment.serialNumberAC.Text;
                }
                else
                {
                    productToReport.BatchNr = batchNrTxt.Text;
                    productToReport.SerialNr = serialNrTxt.Text;
                }

                // BestBefore is set only when the text parses as a date, so an empty or odd value
                // leaves it unset.
                if (DateTime.TryParse(bestBeforeTxt.Text, out var parsedBestBefore))
                {
                    productToReport.BestBefore = parsedBestBefore;
                }


                return productToReport;
            }
            else
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.quantityvalidation), ToastLength.Short).Show();
                return null;
            }
        }

        /// <summary>
        /// The local SQLite copy is written only after the ERP accepted the report, and then the
        /// screen closes.
        /// </summary>
        private void FinishSavingModel(ProductDeliveryModel model)
        {
            Toast.MakeText(this, Resources.GetString(Resource.String.SuccessfulReportedTxt), ToastLength.Long).Show();
            SQLiteController.ReporDeliveryOutSQLite(model);
            Finish();
        }

        /// <summary>
        /// Called by the fragment. Without a product the value is shown with two decimals,
        /// otherwise with the decimal count of the stock unit.
        /// </summary>
        public void OnQuantityChange(decimal quantity)
        {
            if (_product == null)
            {
                AvailableQuantity.Text = quantity.ToString("0.00");
                return;
            }
            AvailableQuantity.Text = Helpers.SVCultureInvaraint.ToString_With_Predefinied_Decimals(quantity, _product.NrOfDecimalsFromArticle(TypeOfUnit.Stock));
        }

        private void byp()
        {
            Toast.MakeText(this, Resources.GetString(Resource.String.CurentStockNotEnough), ToastLength.Short).Show();
        }
    }
}

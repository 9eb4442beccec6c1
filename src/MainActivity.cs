/*
 * Runs the app's main menu screen, where each module button opens its activity only for a
 * logged-in user whose license flag allows it. OnCreate wires the buttons, sets up Intermec
 * scanning on matching devices, subscribes to barcode reads, and may offer an app update and a
 * settings prompt. OnResume checks OO4 settings and login status, which may send the user to
 * Login, and then redraws the button images from the license flags. Barcode reads and the manual
 * search dialog each build a SearchQueryProducts for SearchArticlesAsync, which opens the article
 * detail screen for one hit or a picker for several. The progressDialog and dialog fields are
 * shared by these flows, so each new dialog replaces the previous reference. Warning CS0618 for
 * obsolete members is silenced for the whole file.
 */
#pragma warning disable 0618
namespace Logistik
{
  using Activities;
  using Android.App;
  using Android.Content;
  using Android.Content.PM;
  using Android.OS;
  using Android.Preferences;
  using Android.Runtime;
  using Android.Util;
  using Android.Views;
  using Android.Widget;
  using AuthService;
  using Barcode;
  using Common.Enums;
  using Common.Helpers;
  using Controllers;
  using Erp.Figurator;
  using Erp.Figurator.Modules.Transfer.ChangeStockPlace;
  using Feature.ApplicationUpdater;
  using Feature.ApplicationUpdater.Models;
  using Feature.DeliverIn;
  using Feature.Erp;
  using Feature.Settings;
  using Helpers;
  using Models;
  using Models.OrderEntry;
  using Newtonsoft.Json;
  using OO4Service;
  using static Logistik.OOApplication;
  using Services;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Logistik.Adapters;
  using System.Threading.Tasks;

  using Logistik.WS;

  /// <summary>
  /// SingleInstance allows only one instance of this activity, in a task of its own, so returning
  /// to the menu brings that instance forward and OnResume does the refresh for each visit.
  /// </summary>
  [Activity(Label = "LagerOrderLogistik", LaunchMode = LaunchMode.SingleInstance, Icon = "@drawable/icon")]
  public class MainActivity : BarcodeActivity
  {
    #region Private fields

    /// <summary>
    /// Holds the trimmed text of the latest scan. Helper_OnBarcode sets it together with Symbology.
    /// </summary>
    public string BarcodeData;
    public string Symbology;
    /// <summary>
    /// Holds the results of the latest search. SearchArticlesAsync resets and refills it, and
    /// ItemClicked reads it to turn a tapped row back into a product.
    /// </summary>
    private List<ProductInfoModel> _products;
    /// <summary>
    /// The one progress dialog in use. StartProgressDialog dismisses any dialog held here before it
    /// shows a new one.
    /// </summary>
    private ProgressDialog progressDialog;
    private AlertDialog alertdialog;
    /// <summary>
    /// Set by CheckForUpdates and handed to UpdateController.Update when the user accepts the
    /// update.
    /// </summary>
    private UpdateModel updateModel;
    /// <summary>
    /// Rows of the article picker. A row's index equals its ListView position, and that position is
    /// what ItemClicked receives.
    /// </summary>
    private List<Tuple<string, string, string>> items;
    public static EditText editTextdialog;
    /// <summary>
    /// The manual article search dialog. InitializeSpinnerDialog builds a new one each time it
    /// runs.
    /// </summary>
    private Dialog myDialog;
    private Spinner spinner;
    private EditText spinnerText;
    private FrameLayout frame4;
    private FrameLayout frame5;
    private LinearLayout layout4;
    private TextView loggedUser;
    /// <summary>
    /// Holds the settings prompt from ValidateSettingsOk, so that the prompt's No button can
    /// dismiss it.
    /// </summary>
    public Dialog _dialog;

    private ImageButton orderpickingBtn;
    private ImageButton inventoryBtn;
    private ImageButton deliveryInBtn;
    private ImageButton deliveryOutBtn;
    private ImageButton deliveryandSignatureBtn;
    private ImageButton purchaseBtn;
    private ImageButton mainPurchaseBtn;
    private ImageButton deliveryNoteBtn;
    private ImageButton orderEntryBtn;
    private ImageButton placeraarticle;
    private ImageButton stockTakeBtn;
    private ImageButton changeProductLocationBtn;
    private GridLayout gridLayout;

    /// <summary>
    /// Both services are resolved in the constructor, so they exist before any lifecycle callback
    /// runs.
    /// </summary>
    private readonly ErpService _erpService;
    private readonly SettingsService _settingsService;

    /// <summary>
    /// These are out targets for the parser checks in Helper_OnBarcode, and they keep the last
    /// successful parse.
    /// </summary>
    private AiParser _ai = null;
    private EANParser _ep = null;

    #endregion Private fields

    #region Public fields
    /// <summary>
    /// Shared by the logout prompt, the article picker and the update prompt. Each flow overwrites
    /// it, and the button handlers dismiss whichever dialog was created last.
    /// </summary>
    public Dialog dialog;

    #endregion Public fields

    #region Overriden Methods

    /// <summary>
    /// Set only by PopulateSpinnerDialog. SaveSpinnerSelection uses it, so the search dialog must
    /// have been built first.
    /// </summary>
    private ISharedPreferences _prefs;

    private ISharedPreferencesEditor _editor;
    private ArticleService _articleService;

    /// <summary>
    /// Android constructs the activity before OnCreate, so the ErpService, SettingsService and
    /// ArticleService lookups happen at that point.
    /// </summary>
    public MainActivity()
    {
      _erpService = ServiceLocator.GetService<ErpService>();
      _settingsService = ServiceLocator.GetService<SettingsService>();
      _articleService = ServiceLocator.GetService<ArticleService>();
    }

    /// <summary>
    /// async void: the steps after the awaited update check run once the check finishes. Any
    /// exception in the try block stops the remaining setup and is shown as a toast.
    /// </summary>
    protected override async void OnCreate(Bundle bundle)
    {
      try
      {
        base.OnCreate(bundle);
        // Android requires window features to be requested before SetContentView.
        RequestWindowFeature(WindowFeatures.ActionBar);
        SetContentView(Resource.Layout.MainActivity);
        ActionBar.NavigationMode = ActionBarNavigationMode.Standard;

        // These IDs must exist in the MainActivity layout. A missing one gives null, and the Click
        // += below then throws into the outer catch.
        orderpickingBtn = FindViewById<ImageButton>(Resource.Id.orderpickingBtn);
        inventoryBtn = FindViewById<ImageButton>(Resource.Id.inventoryBtn);
        deliveryInBtn = FindViewById<ImageButton>(Resource.Id.deliveryInBtn);
        deliveryOutBtn = FindViewById<ImageButton>(Resource.Id.deliveryOutBtn);
        deliveryandSignatureBtn = FindViewById<ImageButton>(Resource.Id.deliveryandSignatureBtn);
        purchaseBtn = FindViewById<ImageButton>(Resource.Id.purchaseBtn);
        mainPurchaseBtn = FindViewById<ImageButton>(Resource.Id.mainPurchaseBtn);
        deliveryNoteBtn = FindViewById<ImageButton>(Resource.Id.deliveryNoteBtn);
        orderEntryBtn = FindViewById<ImageButton>(Resource.Id.orderEntryBtn);
        placeraarticle = FindViewById<ImageButton>(Resource.Id.placeraarticle);

        frame4 = FindViewById<FrameLayout>(Resource.Id.frameLayout4);
        frame5 = FindViewById<FrameLayout>(Resource.Id.frameLayout5);
        layout4 = FindViewById<LinearLayout>(Resource.Id.Layout4);
        loggedUser = FindViewById<TextView>(Resource.Id.loggedUser);

        // Builds the search dialog now, so spinner and spinnerText are non-null before
        // SearchArticlesAsync reads spinnerText in its not-found toast, scan searches included.
        InitializeSpinnerDialog();

        //	Adding Clickhandlers.
        orderpickingBtn.Click += GetOrders_Click;
        inventoryBtn.Click += Inventory_Click;
        deliveryInBtn.Click += DeliveryIn_Click;
        deliveryOutBtn.Click += DeliveryOut_Click;
        deliveryandSignatureBtn.Click += DeliveryAndSignature_Click;
        purchaseBtn.Click += PurchaseBtn_Click;
        mainPurchaseBtn.Click += MainPurchaseBtn_Click;
        deliveryNoteBtn.Click += DeliveryNoteBtn_Click;
        orderEntryBtn.Click += OrderEntryBtn_Click;
        placeraarticle.Click += Place_Article_Click;

        deviceName = Build.Model;
        deviceManufacturer = Build.Manufacturer;
        // The manufacturer name is upper-cased before it is compared with the known scanner vendor
        // lists. Other devices get no hardware scanner set up.
        // CipherLab is set up by OnResume (InitScanners) alone: a second receiver registered here
        // was never unregistered and delivered every read twice.
        if (CN51Manufacturors.Contains(deviceManufacturer.ToUpper()))
        {
            InitIntermec();
        }

        // Finish removes this same handler. Delegate removal matches on target and method, so a
        // new delegate instance there removes the one added here.
        OnBarcode += new OnBarcodeHandler(Helper_OnBarcode);
        // The update check runs only for Galbemex servers, and only after settings were fetched.
        if (_erpService.IsActiveServerTypeGalbemex())
        {
          var controller = Globals.Instance.ServerGeneralSettings;
          if (controller != null)
          {
            if (controller.GotSettings)
            {
              var hasUpdate = await CheckForUpdates();
              // CheckForUpdates returns true whenever its call did not throw, so the non-null
              // updateModel decides whether the dialog appears.
              if (hasUpdate && updateModel != null)
              {
                RunOnUiThread(CreateUpdateDialog);
              }
            }
          }
        }

        // This runs after the update check has finished, so a settings prompt can follow an update
        // prompt.
        ValidateSettingsOk();
      }
      catch (System.Exception e)
      {
        // Setup errors are shown to the user and also logged under a fixed tag.
        RunOnUiThread(() =>
        {
          Toast.MakeText(this, e.Message, ToastLength.Long).Show();
        });
        Android.Util.Log.Error("MainActivityEx", e.Message);
      }
    }

    /// <summary>
    /// Returns without showing anything when the Logistik settings hold a server address. A
    /// Figurator server also passes when it has both CompanyId and WarehouseId, e.g. an empty
    /// address with both IDs set. Otherwise the user is asked whether to open the server settings
    /// screen.
    /// </summary>
    private void ValidateSettingsOk()
    {
      var settingsModel = _settingsService.GetActiveSettingsServerModel(ServerStaticPrefix.Logistik);
      if (settingsModel != null && !string.IsNullOrEmpty(settingsModel.ServerAddress)) { return; }
      if (settingsModel != null && _erpService.IsActiveServerTypeFigurator() && (!string.IsNullOrEmpty(settingsModel.CompanyId) && !string.IsNullOrEmpty(settingsModel.WarehouseId)))
      {
        return;
      }
      var dialogBuilder = new AlertDialog.Builder(this);
      TextView title = new TextView(this);
      title.Text = Resources.GetString(Resource.String.ID_SETTINGS);
      title.SetTextSize(ComplexUnitType.Dip, 18);
      dialogBuilder.SetCustomTitle(title);

      dialogBuilder.SetMessage(Resources.GetString(Resource.String.DisplayConnectionErrorMessage));
      // Yes opens GalbemexServerSettings whatever the active server type is.
      dialogBuilder.SetPositiveButton(Resources.GetString(Resource.String.ID_YES), (s, args) =>
      {
        RunOnUiThread(() =>
        {
          var settings = new Intent(this, typeof(GalbemexServerSettings));
          StartActivity(settings);
        });
      });
      // This closes over the _dialog field, which is assigned below before any button can be
      // tapped.
      dialogBuilder.SetNegativeButton(Resources.GetString(Resource.String.ID_NO), (s, args) => { _dialog.Dismiss(); });
      _dialog = dialogBuilder.Create();
      _dialog.Show();
    }

    /// <summary>
    /// When no user is logged in, opens Login and finishes this activity. Every caller must stop
    /// when this returns false.
    /// </summary>
    private bool EnsureLoggedIn()
    {
      if (Login.currentLoggedInUser != null) { return true; }
      var searchActivity = new Intent(this, typeof(Login));
      StartActivity(searchActivity);
      Finish();
      return false;
    }

    /// <summary>
    /// Opens supplier search in dispatch-note mode only when InleveransMixad is 1. A missing
    /// license response also gives the refusal toast.
    /// </summary>
    private void DeliveryNoteBtn_Click(object sender, System.EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }
      if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.InleveransMixad == 1)
      {
        var searchSupliersActivity = new Intent(this, typeof(SearchSupliers));
        // SearchSupliers receives the purchase kind as the enum name string under "CreateType".
        // MainPurchaseBtn_Click sends NewPurchase the same way.
        searchSupliersActivity.PutExtra("CreateType", Defs.PurchaseTypes.DispatchNote.ToString());
        StartActivity(searchSupliersActivity);
      }
      else { Toast.MakeText(this, Resources.GetString(Resource.String.DispatchNotDisallowed), ToastLength.Long).Show(); }
    }

    private void MainPurchaseBtn_Click(object sender, EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }
      if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.Bestallning == 1)
      {
        var searchSupliersActivity = new Intent(this, typeof(SearchSupliers));
        searchSupliersActivity.PutExtra("CreateType", Defs.PurchaseTypes.NewPurchase.ToString());
        StartActivity(searchSupliersActivity);
      }
      else { Toast.MakeText(this, Resources.GetString(Resource.String.MainPurchaseDisallowed), ToastLength.Long).Show(); }
    }

    private void Place_Article_Click(object sender, System.EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }
      // Unlike most buttons, this one is blocked only when PlaceraArtikel is exactly 0. A missing
      // license response or any other value lets the user through.
      if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.PlaceraArtikel == 0)
      {
        RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.PlaceArticleDisallowed), ToastLength.Long).Show(); }); return;
      }

      // The relocation screen depends on the backend: articleChangeStockPlace for Galbemex,
      // ArticleChangeItemList for Figurator.
      var serverType = _erpService.ActiveServerType();
      switch (serverType)
      {
        case ServerType.Galbemex:
          {
            var artikelFlytta = new Intent(this, typeof(articleChangeStockPlace));
            StartActivity(artikelFlytta);
            break;
          }

        case ServerType.Figurator:
          {
            var artikelFlytta = new Intent(this, typeof(ArticleChangeItemList));
            StartActivity(artikelFlytta);
            break;
          }

        // Only Galbemex and Figurator support relocation. Any other server type throws here.
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Like article placement, order entry is blocked only when OrderOnline is exactly 0. Registers
    /// and OO4 settings are loaded as needed before OrderEntryMainView opens.
    /// </summary>
    private async void OrderEntryBtn_Click(object sender, System.EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }
      if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.OrderOnline == 0)
      {
        Toast.MakeText(this, Resources.GetString(Resource.String.OrderEntryDisallowed), ToastLength.Long).Show();
        return;
      }

      try
      {
        // Reloads the registers when the delivery-method list is null or empty, so order entry has
        // them available.
        if (OOApplicationData.Instance.OOWayOfDelivery == null || OOApplicationData.Instance.OOWayOfDelivery.Count == 0)
        {
          await ApplicationController.PopulateRegisters();
        }

        // With no OO4 settings cached, the settings are fetched first. The activity opens only if
        // that block completes without an exception.
        if (OOApplicationData.Instance.SettingsOO4 == null)
        {
          try
          {
            var server = ServiceHelper.GetActiveOO4Server();
            RunOnUiThread(() => { StartProgressDialog(Resources.GetString(Resource.String.GetSettingsOrderEntry)); });
            // Only Galbemex refreshes OO4 settings here. Figurator opens order entry straight away
            // without them.
            if (_erpService.IsActiveServerTypeGalbemex())
            {
              await ApplicationController.UpdateSettingsOO4(server.AccessKey);
            }
            // The outer finally dismisses again. DismissProgressDialog does nothing when no dialog
            // is showing, so the repeat is harmless.
            DismissProgressDialog();
            var activity = new Intent(this, typeof(OrderEntryMainView));
            StartActivity(activity);
          }
          catch (Exception ex)
          {
            // On failure the toast uses the application context, and order entry is not opened.
            Toast.MakeText(Application.Context, Resources.GetString(Resource.String.ErrorGetSettingsOrderEntry) + ", " + ex.Message,
                ToastLength.Long)
                .Show();
          }
        }
        else
        {
          var activity = new Intent(this, typeof(OrderEntryMainView));
          StartActivity(activity);
        }
      }
      catch (Exception error)
      {
        Toast.MakeText(this, error.Message, ToastLength.Long).Show();
      }
      finally { DismissProgressDialog(); }
    }

    /// <summary>
    /// Order matters here: the login and settings check may redirect to Login and finish this
    /// activity, and only then are the buttons redrawn and the user name shown.
    /// </summary>
    protected override async void OnResume()
    {
      try
      {
        base.OnResume();

        await VerifySettingsAndLoginStatus();

        RecreateViewByLicense();

        if (Login.currentLoggedInUser != null)
        {
          // If VerifySettingsAndLoginStatus did not redirect, this shows the user name stored on
          // Login.
          RunOnUiThread(() => { loggedUser.Text = Login.currentLoggedInUser.Username; });
        }
      }
      catch (Exception e)
      {
        RunOnUiThread(() => { Toast.MakeText(this, e.Message, ToastLength.Long).Show(); });
      }
    }

    /// <summary>
    /// Cleanup errors are swallowed, so base.Finish runs every time. GC.Collect forces a garbage
    /// collection before the activity closes.
    /// </summary>
    public override void Finish()
    {
      try
      {
        OnBarcode -= new OnBarcodeHandler(Helper_OnBarcode);
        GC.Collect();
      }
      catch { }
      base.Finish();
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
      //using global settings because orderthread is overwriting global orderpickdata object and forsing userlogout after battery replacement
      outState.PutString("GlobalSettings", JsonConvert.SerializeObject(Globals.Instance.ServerGeneralSettings));
      // The OO4 settings are saved next to the general settings, both as JSON strings under fixed
      // keys.
      outState.PutString("OO4Settings", JsonConvert.SerializeObject(OOApplicationData.Instance.SettingsOO4));
      base.OnSaveInstanceState(outState);
    }

    /// <summary>
    /// Overwrites both global settings objects with the saved copies. A null saved as JSON "null"
    /// comes back as null and clears the global.
    /// </summary>
    protected override void OnRestoreInstanceState(Bundle savedInstanceState)
    {
      base.OnRestoreInstanceState(savedInstanceState);

      var generalSettingsAsStringForRestoringIfLosingBattery = savedInstanceState.GetString("GlobalSettings");
      var oo4Settings = savedInstanceState.GetString("OO4Settings");
      Globals.Instance.ServerGeneralSettings = JsonConvert.DeserializeObject<SettingsController>(generalSettingsAsStringForRestoringIfLosingBattery);
      OOApplicationData.Instance.SettingsOO4 = JsonConvert.DeserializeObject<SettingsModel>(oo4Settings);
    }

    #endregion Overriden Methods

    #region Methods

    /// <summary>
    /// Uses the license flags once server settings have been fetched. Otherwise it locks every
    /// module and reports the connection status. With no settings controller at all, the buttons
    /// stay as they are.
    /// </summary>
    private void RecreateViewByLicense()
    {
      try
      {
        var controller = Globals.Instance.ServerGeneralSettings;
        if (controller != null)
        {
          if (controller.GotSettings)
          {
            // On Figurator with an agri or demo setup, OrderPlock and Inleverans are forced on
            // before drawing. The click gates read the same license object, so order picking and
            // purchase are opened as well.
            if (_erpService.IsActiveServerTypeFigurator() && ErpHelper.IsAgriOrDemo()) { ChangeLicenseForSpecialFigurator(); }
            PopulateViewByLicences();
          }
          else
          {
            RunOnUiThread(() =>
              {
                LockAllModules();

                try
                {
                  DisplayConnectionStatus();
                }
                catch (System.Exception e)
                {
                  Android.Util.Log.Error("DisplayConnectionStatus", e.Message);
                }
              });
          }
        }
      }
      catch (System.Exception e)
      {
        Android.Util.Log.Error("ChangingBtnImagesByLicense", e.Message);
      }
    }

    /// <summary>
    /// Changes the shared license response in place, so the change lasts for as long as that object
    /// stays in Globals.
    /// </summary>
    private void ChangeLicenseForSpecialFigurator()
    {
      Globals.Instance.ServerGeneralSettings.licenseResponse.OrderPlock = 1;
      Globals.Instance.ServerGeneralSettings.licenseResponse.Inleverans = 1;
    }

    /// <summary>
    /// Changes only the images. Each click handler still checks the license flags itself.
    /// </summary>
    private void LockAllModules()
    {
      orderpickingBtn.SetImageResource(Resource.Drawable.orderplockorderpicking);
      inventoryBtn.SetImageResource(Resource.Drawable.inventorylock);
      deliveryInBtn.SetImageResource(Resource.Drawable.deliveryinlock);
      deliveryOutBtn.SetImageResource(Resource.Drawable.deliveryoutlock);
      purchaseBtn.SetImageResource(Resource.Drawable.purchaselock);
      mainPurchaseBtn.SetImageResource(Resource.Drawable.mainpurchaselock);
      deliveryNoteBtn.SetImageResource(Resource.Drawable.deliverynotelock);
      orderEntryBtn.SetImageResource(Resource.Drawable.orderentrylock);
      placeraarticle.SetImageResource(Resource.Drawable.changelocationlock);
      deliveryandSignatureBtn.SetImageResource(Resource.Drawable.signaturelock);
    }

    /// <summary>
    /// Nothing is shown when there is no server address, since ValidateSettingsOk already prompts
    /// for that, or for a Figurator server. Otherwise the status text from NetHelper is shown in a
    /// dialog. An exception here is logged by RecreateViewByLicense.
    /// </summary>
    private void DisplayConnectionStatus()
    {
      var settings = _settingsService.GetActiveSettingsServerModel(ServerStaticPrefix.Logistik);

      if (string.IsNullOrEmpty(settings.ServerAddress)) return;

      if (settings.ServerType == ServerType.Figurator) return;

      var verifyResult = NetHelper.ConnectionStatus(this, false);

      RunOnUiThread(() =>
      {
        DisplayAlertDialog(Resources.GetString(Resource.String.ID_SETTINGS), verifyResult);
      });
    }

    /// <summary>
    /// The OK handler casts the sender with as and ?., so a sender that is not an AlertDialog is
    /// ignored instead of throwing.
    /// </summary>
    private void DisplayAlertDialog(string title, string message)
    {
      var dialogBuilder = new AlertDialog.Builder(this);

      TextView titleView = new TextView(this);
      titleView.Text = title;
      titleView.SetTextSize(ComplexUnitType.Dip, 18);
      dialogBuilder.SetCustomTitle(titleView);
      dialogBuilder.SetMessage(message);
      dialogBuilder.SetPositiveButton(Resources.GetString(Resource.String.ID_OK), (s, args) =>
      {
        (s as AlertDialog)?.Dismiss();
      });

      dialogBuilder.Create().Show();
    }

    /// <summary>
    /// Each flag equal to 0 gives the negative image, and any other value gives the normal image.
    /// When licenseResponse is null, ?. yields null, null == 0 is false, and every button shows its
    /// normal image. The flags match the click gates: purchaseBtn follows Inleverans and
    /// deliveryInBtn follows ManuellInleverans.
    /// </summary>
    private void PopulateViewByLicences()
    {
      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.OrderPlock == 0)
      { orderpickingBtn.SetImageResource(Resource.Drawable.orderpick_negative); }
      else
      { orderpickingBtn.SetImageResource(Resource.Drawable.orderpick); }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.Inventering == 0)
      { inventoryBtn.SetImageResource(Resource.Drawable.inventory_negative); }
      else
      { inventoryBtn.SetImageResource(Resource.Drawable.inventory); }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.ManuellInleverans == 0)
      { deliveryInBtn.SetImageResource(Resource.Drawable.deliveryin_negative); }
      else
      { deliveryInBtn.SetImageResource(Resource.Drawable.deliveryin); }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.ManuellUtleverans == 0)
      { deliveryOutBtn.SetImageResource(Resource.Drawable.deliveryout_negative); }
      else
      { deliveryOutBtn.SetImageResource(Resource.Drawable.deliveryout); }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.Inleverans == 0)
      { purchaseBtn.SetImageResource(Resource.Drawable.purchase_negative); }
      else
      { purchaseBtn.SetImageResource(Resource.Drawable.purchase); }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.OrderOnline == 0)
      { orderEntryBtn.SetImageResource(Resource.Drawable.orderentry_negative); }
      else
      { orderEntryBtn.SetImageResource(Resource.Drawable.orderentry); }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.PlaceraArtikel == 0)
      { placeraarticle.SetImageResource(Resource.Drawable.changelocation_negative); }
      else
      { placeraarticle.SetImageResource(Resource.Drawable.changelocation); }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.OrderLeverans == 0)
      { deliveryandSignatureBtn.SetImageResource(Resource.Drawable.signature_negative); }
      else
      { deliveryandSignatureBtn.SetImageResource(Resource.Drawable.signature); }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.Bestallning == 0)
      { mainPurchaseBtn.SetImageResource(Resource.Drawable.mainpurchase_negative); }
      else
      { mainPurchaseBtn.SetImageResource(Resource.Drawable.mainpurchase); }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse?.InleveransMixad == 0)
      { deliveryNoteBtn.SetImageResource(Resource.Drawable.deliverynote_negative); }
      else
      { deliveryNoteBtn.SetImageResource(Resource.Drawable.deliverynote); }
    }

    /// <summary>
    /// Turns one scan into a product search. The scanner is stopped, the barcode trimmed and sent
    /// through a symbology-specific parser to build the query, and the search then runs off the UI
    /// thread if there is a connection.
    /// </summary>
    protected async void Helper_OnBarcode(object sender, BarcodeEventArgs e)
    {
      try
      {
        StopScannerAfterButtonClick();

        var scanning = Resources.GetString(Resource.String.ID_SCANNING);

        BarcodeData = e.Barcode.Trim();
        Symbology = e.Symbology;
        var search = new SearchQueryProducts();

        // For GS1 symbologies with AI codes enabled, the AI parse result builds the query. If the
        // parse fails, the default empty query from above is kept. Missing server settings or AI
        // codes disabled fall through to a plain barcode query.
        if (Defs.GS1_Symbology.Contains(e.Symbology))
        {
          if (Globals.Instance.ServerGeneralSettings?.ServerSettings != null &&
          Globals.Instance.ServerGeneralSettings.ServerSettings.artinfo_settings.BarcodeTypesAllowed.AiCodeEnabled)
          {
            if (BarcodeHelper.AiParserVerifyBarcode(e, out _ai))
            {
              search = BarcodeHelper.GS1_Read_Create_SearchQuery(e, _ai, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            }
          }
          else
          {
            search = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
          }
        }
        else if (Defs.EANSymbology.Contains(e.Symbology, StringComparer.OrdinalIgnoreCase))
        {
          if (!e.Symbology.Equals("EAN8"))
          {
            if (Globals.Instance.ServerGeneralSettings?.ServerSettings != null &&
            Globals.Instance.ServerGeneralSettings.ServerSettings.artinfo_settings.BarcodeTypesAllowed.EANEnabled)
            {
              // When the EAN check fails, search keeps its empty default.
              if (BarcodeHelper.EANParserVerifyBarcode(e.Barcode, out _ep))
              {
                search = BarcodeHelper.EAN_Read_Create_SearchQuery(_ep, e.Barcode, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
              }
            }
            else
            {
              search = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            }
          }
          else
          {
            search = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
          }
        }
        else
        {
          //All other barcodes without symbology tag
          search = NoSymbologyBarcodeSearch(e, scanning);
        }

        // Task.Run moves the search to the thread pool. SearchArticlesAsync sends its toasts and
        // list dialog to the UI thread itself.
        if (WifiHelper.VerifyConnectionState(this))
        {
          await System.Threading.Tasks.Task.Run(async () =>
          {
            await SearchArticlesAsync(search);
          });
        }
        else
        {
          RunOnUiThread(() => {
            Toast.MakeText(this, Resources.GetString(Resource.String.ID_NoConnection), ToastLength.Short).Show(); });
        }
      }
      catch (System.Exception error)
      {
        // Scan errors are only logged, and the user sees nothing.
        Android.Util.Log.Error("ScaningEX", error.Message);
      }
    }

    /// <summary>
    /// Tries EAN first, then GS1 AI, and falls back to a plain query. A code that passes the EAN
    /// check is treated as EAN even if it would also parse as AI. The settings flags only choose
    /// between the parsed query and the plain one.
    /// </summary>
    private SearchQueryProducts NoSymbologyBarcodeSearch(BarcodeEventArgs e, string message)
    {
      var search = new SearchQueryProducts();
      try
      {
        if (BarcodeHelper.EANParserVerifyBarcode(e.Barcode, out var ep))
        {
          // There is no ?. on ServerGeneralSettings here. If it is null this throws, the catch
          // shows the message, and the default empty query is returned with no progress dialog.
          if (Globals.Instance.ServerGeneralSettings.ServerSettings != null &&
                                      Globals.Instance.ServerGeneralSettings.ServerSettings.artinfo_settings.BarcodeTypesAllowed.EANEnabled)
          {
            search = BarcodeHelper.EAN_Read_Create_SearchQuery(ep, e.Barcode, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
          }
          else
          {
            search = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
          }
        }
        else if (BarcodeHelper.AiParserVerifyBarcode(e, out var ai))
        {
          if (Globals.Instance.ServerGeneralSettings.ServerSettings != null &&
                                      Globals.Instance.ServerGeneralSettings.ServerSettings.artinfo_settings.BarcodeTypesAllowed.AiCodeEnabled)
          {
            search = BarcodeHelper.GS1_Read_Create_SearchQuery(e, ai, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
          }
          else
          {
            search = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
          }
        }
        else
        {
          search = BarcodeHelper.SimpleBarcodes_Read_CreateSearchQuery(e, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
        }

        // The progress dialog opens only after a query was built without error.
        // SearchArticlesAsync later dismisses it.
        RunOnUiThread(() =>
        {
          StartProgressDialog(message);
        });
      }
      catch (System.Exception err)
      {
        RunOnUiThread(() =>
        {
          Toast.MakeText(this, err.Message, ToastLength.Long).Show();
        });
      }
      return search;
    }

    /// <summary>
    /// Builds a fresh search dialog each time it runs, once in OnCreate and again each time the
    /// search menu item is chosen. Any previous dialog has its button handlers removed and is
    /// dismissed first.
    /// </summary>
    private void InitializeSpinnerDialog()
    {
      if (myDialog != null)
      {
        try
        {
          // Failures while tearing down the old dialog are ignored, so a new dialog is always
          // built.
          myDialog.FindViewById<Button>(Resource.Id.button1).Click -= spinnerOk_Click;
          myDialog.FindViewById<Button>(Resource.Id.button2).Click -= spinnerCancel_Click;
          myDialog.Dismiss();
        }
        catch { }
        myDialog = null;
      }

      myDialog = new Dialog(this);
      myDialog.SetTitle(Resources.GetString(Resource.String.ID_SEARCHARTICLE));
      myDialog.SetContentView(Resource.Layout.CustomDialog);

      spinner = myDialog.FindViewById<Spinner>(Resource.Id.spinner1);
      spinnerText = myDialog.FindViewById<EditText>(Resource.Id.edit1);
      var ok = myDialog.FindViewById<Button>(Resource.Id.button1);
      var cancel = myDialog.FindViewById<Button>(Resource.Id.button2);

      spinnerText.EditorAction += SpinnerText_EditorAction;
      ok.Click += spinnerOk_Click;
      cancel.Click += spinnerCancel_Click;
      PopulateSpinnerDialog();
    }

    /// <summary>
    /// Fills the field picker from the resource array and restores the last choice. The choice is
    /// stored as the item text, so it is found again by a text lookup in the adapter.
    /// </summary>
    private void PopulateSpinnerDialog()
    {
      var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.Spinner_Item_Array, Resource.Layout.SpinnerLayout);
      adapter.SetDropDownViewResource(Resource.Layout.SpinnerDialogLayout);
      spinner.Adapter = adapter;

      // Sets _prefs, which SaveSpinnerSelection depends on.
      _prefs = PreferenceManager.GetDefaultSharedPreferences(this);

      var savedSpinnerPosition = _prefs.GetString("searchArticleInfo", string.Empty);

      if (string.IsNullOrEmpty(savedSpinnerPosition)) { return; }

      var spinnerPosition = adapter.GetPosition(savedSpinnerPosition);
      spinner.SetSelection(spinnerPosition);
    }

    /// <summary>
    /// Stores the selected item's text under the key PopulateSpinnerDialog reads. Commit writes it
    /// synchronously.
    /// </summary>
    private void SaveSpinnerSelection()
    {
      _editor = _prefs.Edit();
      _editor.PutString("searchArticleInfo", (spinner.SelectedItem).ToString());
      _editor.Commit();
    }

    /// <summary>
    /// Searches on the keyboard Search action, or on Enter key-down, which arrives as ImeNull with
    /// a key event. Unlike the OK button, this path does not save the spinner selection.
    /// </summary>
    private async void SpinnerText_EditorAction(object sender, TextView.EditorActionEventArgs e)
    {
      switch (e.ActionId)
      {
        case Android.Views.InputMethods.ImeAction.Search:
        case Android.Views.InputMethods.ImeAction.ImeNull when e.Event.Action.Equals(KeyEventActions.Down):
          await SearchArticle();
          break;
      }
    }

    private void spinnerCancel_Click(object sender, EventArgs e)
    {
      ShowHideKeyboard.HideKeyboard(spinnerText, this);
      myDialog.Dismiss();
    }

    /// <summary>
    /// The selection is saved before the search, so it is remembered even if the search fails.
    /// </summary>
    private async void spinnerOk_Click(object sender, EventArgs e)
    {
      SaveSpinnerSelection();
      await SearchArticle();
    }

    /// <summary>
    /// Maps the spinner's text to a search field and runs the search on the calling thread. An item
    /// not matched below leaves SearchField at its default. The search dialog is dismissed in every
    /// case.
    /// </summary>
    private async Task SearchArticle()
    {
      try
      {
        RunOnUiThread(() => { ShowHideKeyboard.HideKeyboard(spinnerText, this); });

        var search = new SearchQueryProducts
        {
          SearchName = spinnerText.Text ?? string.Empty
        };
        // The case strings must match the Spinner_Item_Array entries exactly, because the item's
        // text is compared.
        switch ((spinner.SelectedItem)?.ToString())
        {
          case "Artnr":
            search.SearchField = TLogArtikelsokFalt.artnr_fuzzy;
            break;

          case "Benämning":
            search.SearchField = TLogArtikelsokFalt.ben;
            break;

          case "Streckkod":
            search.SearchField = TLogArtikelsokFalt.streckkod;
            break;
        }

        await SearchArticlesAsync(search);
        RunOnUiThread(() =>
       {
         StartProgressDialog(Resources.GetString(Resource.String.ID_SCANNING));
         DismissProgressDialog();
       });
      }
      catch (System.Exception error)
      {
        Android.Util.Log.Error("SearcharticleEx", error.Message);
      }
      finally { RunOnUiThread(myDialog.Dismiss); }
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
      base.OnCreateOptionsMenu(menu);
      MenuInflater.Inflate(Resource.Menu.settings_menu, menu);
      return true;
    }

    /// <summary>
    /// Returns true for every item, so the menu event is always treated as handled.
    /// </summary>
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      base.OnOptionsItemSelected(item);
      int id = item.ItemId;
      switch (id)
      {
        case Resource.Id.menu_about:
          var aboutActivity = new Intent(this, typeof(About));
          StartActivity(aboutActivity);
          break;

        case Resource.Id.menu_settings:
          var intent = new Intent(this, typeof(UserSettings));
          StartActivity(intent);
          break;

        case Resource.Id.menu_search:
          SearchArticleShowDialog();
          break;

        case Resource.Id.menu_userAbout:
          var userAbout = new Intent(this, typeof(UserAbout));
          StartActivity(userAbout);
          break;

        case Resource.Id.menu_logout:
          LogOut();
          break;
      }

      return true;
    }

    /// <summary>
    /// Asks for confirmation first. Only Yes calls LogOutUser.
    /// </summary>
    private void LogOut()
    {
      if (dialog != null) { dialog = null; }

      dialog = new Dialog(this);

      var dialogBuilder = new AlertDialog.Builder(this);
      dialogBuilder.SetTitle(Resources.GetString(Resource.String.ID_LOGOUT_TITLE));
      dialogBuilder.SetMessage(Resources.GetString(Resource.String.ID_ARE_YOU_SURE));
      dialogBuilder.SetIcon(Resource.Drawable.ic_popup_sync);
      dialogBuilder.SetPositiveButton(Resources.GetString(Resource.String.ID_YES), async (s, args) =>
      {
        await LogOutUser();
      });

      dialogBuilder.SetNegativeButton(Resources.GetString(Resource.String.ID_NO), (s, args) => { dialog.Dismiss(); });

      dialog = dialogBuilder.Create();
      dialog.Show();
    }

    /// <summary>
    /// Does nothing when no user is logged in. Figurator logs out locally with no server call.
    /// Other servers log out through AuthHelper first. Any exception ends the method with no
    /// message, and the user stays logged in.
    /// </summary>
    private async Task LogOutUser()
    {
      if (Login.currentLoggedInUser == null) { return; }
      try
      {
        var intent = new Intent(this, typeof(Login));
        if (_erpService.IsActiveServerTypeFigurator())
        {
          FiguratorController.LogOutUser();
          SQLiteController.LoggOutUser(this);
          Login.currentLoggedInUser = null;
          StartActivity(intent);
          Finish();
          return;
        }

        // The request carries the user name, the device ID and the OO4 server access key.
        var response =
            await AuthHelper.LogOut(new LogoutRequest
            {
              Username = Login.currentLoggedInUser.Username,
              DeviceId = Login.DeviceID,
              AccessKey = OOApplicationData.Instance.OO4Server.AccessKey
            });

        // A State of 0 or more counts as success, e.g. 0 clears the local user and opens Login,
        // while -1 only shows the server's error message.
        if (response.State >= 0)
        {
          SQLiteController.LoggOutUser(this);
          Login.currentLoggedInUser = null;
          StartActivity(intent);
          Finish();
        }
        else
        {
          RunOnUiThread(() =>
            {
              Toast.MakeText(this, $"{Resources.GetString(Resource.String.Logout_error)}: {response.ErrorMessage}",
                ToastLength.Long)
                .Show();
            });
        }
      }
      catch (System.Exception)
      {
      }
    }

    #region Search article dialog

    //	Searchs for product name by x.
    private void SearchArticleShowDialog()
    {
      try
      {
        // The dialog is rebuilt here, so its text is cleared and the saved spinner choice is
        // restored before it is shown.
        InitializeSpinnerDialog();
        spinnerText.Text = string.Empty;
        myDialog.Show();
        ShowHideKeyboard.ShowKeyboard(spinnerText, this);
      }
      catch (System.Exception e)
      {
        RunOnUiThread(() =>
        {
          Toast.MakeText(this, Resources.GetString(Resource.String.ID_ERRROR_SEARCH) + ": " + e.Message, ToastLength.Short).Show();
        });
      }
    }

    #endregion Search article dialog
    #region OrderList

    /// <summary>
    /// AutoUpdateOrderList is set before OrderList starts, so the list opens with auto update on.
    /// </summary>
    private void GetOrders_Click(object sender, EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }

      if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.OrderPlock == 1)
      {
        OOApplicationData.Instance.OrderPickData.AutoUpdateOrderList = true;
        var activity = new Intent(this, typeof(OrderList));
        StartActivity(activity);
      }
      else { RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.ID_FUNCTION_DISABLED), ToastLength.Long).Show(); }); }
    }

    /// <summary>
    /// Figurator opens StockTake and other servers open InventoryActivity. A toast appears only
    /// when Inventering is exactly 0. A missing license response or any value other than 0 or 1
    /// does nothing.
    /// </summary>
    private void Inventory_Click(object sender, EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }
      if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.Inventering == 1)
      {
        if (_erpService.IsActiveServerTypeFigurator())
        {
          var searchStockActivity = new Intent(this, typeof(StockTake));
          StartActivity(searchStockActivity);
          return;
        }
        var inventoryActivity = new Intent(this, typeof(InventoryActivity));
        StartActivity(inventoryActivity);
      }
      else if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.Inventering == 0)
      { RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.InventoryNotAllowed), ToastLength.Long).Show(); }); }
    }

    private void DeliveryIn_Click(object sender, EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }
      // Any value other than 1, or a missing license response, shows the refusal toast.
      // DeliveryOut_Click and DeliveryAndSignature_Click follow the same rule with their own
      // flags.
      if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.ManuellInleverans == 1)
      {
        var deliveryInActivity = new Intent(this, typeof(DeliveryIn));
        StartActivity(deliveryInActivity);
      }
      else
      { RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.ReceivingGoodsDisallowed), ToastLength.Short).Show(); }); }
    }

    private void DeliveryOut_Click(object sender, EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }
      if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.ManuellUtleverans == 1)
      {
        var manualOutletActivity = new Intent(this, typeof(DeliveryOut));
        StartActivity(manualOutletActivity);
      }
      else
      { RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.DeliveringGoodsDisallowed), ToastLength.Short).Show(); }); }
    }

    private void DeliveryAndSignature_Click(object sender, EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }
      if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.OrderLeverans == 1)
      {
        var deliveryAndSignatureActivity = new Intent(this, typeof(DeliverySignatureSearchOrdersList));
        StartActivity(deliveryAndSignatureActivity);
      }
      else
      {
        RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.OverviewInvoicingDisallowed), ToastLength.Short).Show(); }
        );
      }
    }

    /// <summary>
    /// Gated by Inleverans, one of the two flags ChangeLicenseForSpecialFigurator forces on.
    /// </summary>
    private void PurchaseBtn_Click(object sender, EventArgs e)
    {
      if (!EnsureLoggedIn()) { return; }
      try
      {
        if (Globals.Instance.ServerGeneralSettings?.licenseResponse != null && Globals.Instance.ServerGeneralSettings.licenseResponse.Inleverans == 1)
        {
          var purchaseActivity = new Intent(this, typeof(Purchase));
          StartActivity(purchaseActivity);
        }
        else
        { RunOnUiThread(() => { Toast.MakeText(this, Resources.GetString(Resource.String.PurchaseDisallowed), ToastLength.Long).Show(); }); }
      }
      catch (Exception error) { RunOnUiThread(() => { Toast.MakeText(this, error.Message, ToastLength.Long).Show(); }); }
    }

    #endregion OrderList

    #region Start dialogs

    /// <summary>
    /// Only one progress dialog is ever shown, because any current one is dismissed first.
    /// ProgressDialog.Show with true makes it indeterminate, and the key handler lets Back close
    /// it.
    /// </summary>
    private void StartProgressDialog(string message)
    {
      if (progressDialog != null) { progressDialog.Dismiss(); progressDialog = null; }

      progressDialog = new ProgressDialog(this, (int)ProgressDialogStyle.Horizontal);
      progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.ID_EN_MOMENT), message, true);
      progressDialog.KeyPress += ProgressDialog_KeyPress;
    }

    /// <summary>
    /// The IsShowing check runs on the calling thread, and the dismiss itself goes through
    /// RunOnUiThread, so background code can call this.
    /// </summary>
    private void DismissProgressDialog()
    {
      if (progressDialog != null && progressDialog.IsShowing)
      {
        RunOnUiThread(() => { progressDialog.Dismiss(); });
      }
    }

    private void ProgressDialog_KeyPress(object sender, DialogKeyEventArgs e)
    {
      // Back only closes the dialog; the running work goes on.
      if (e.KeyCode == Keycode.Back && progressDialog != null)
      {
        RunOnUiThread(() => { progressDialog.Dismiss(); });
      }
    }

    /// <summary>
    /// Fetches matching articles and branches on the count. Zero gives a toast, one opens
    /// ArticleInformation directly, and more than one opens the picker. Errors are only logged, and
    /// any progress dialog then stays open.
    /// </summary>
    private async Task SearchArticlesAsync(SearchQueryProducts search)
    {
      try
      {
        _products = await _articleService.GetArticleFromProductInfoModel(search.SearchName, this, search.SearchField);
        var res = new SearchBarcodeResults
        {
          items = _products.Cast<object>().ToList(),
          buffer = search.buffer
        };
        // Clearing _products here prevents a stale list from an earlier search from staying. Only
        // the one-hit and many-hit branches fill it again.
        _products = new List<ProductInfoModel>();
        if (res.items.Cast<ProductInfoModel>().ToList().Count == 0)
        {
          RunOnUiThread(() =>
          {
            // The toast appends the search dialog's current text, even when the search came from a
            // scan.
            Toast.MakeText(this, Resources.GetString(Resource.String.ID_NO_SUCH_ARTICLE) + " " + spinnerText.Text, ToastLength.Short).Show();
            DismissProgressDialog();
          });
        }
        else if (res.items.Cast<ProductInfoModel>().ToList().Count == 1)
        {
          _products = res.items.Cast<ProductInfoModel>().ToList();
          var model = _products.First();
          var intent = new Intent(this, typeof(ArticleInformation));

          // Bookings are fetched only when SEARCH_ARTICLE_BOOKINGS has the value 1. A blank or
          // whitespace reply adds no BookingInfo extra.
          if (OOApplicationData.Instance.SettingsOO4 != null)
          {
            if (OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS != null)
            {
              if (OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS.Value == 1)
              {
                //get bookings for the article and send with the intent
                var request = new GetArticleBookingsRequest
                {
                  ArticleNo = model.ProdNo,
                  AccessKey = ServiceHelper.GetActiveOO4Server().AccessKey
                };

                var bookings = await OO4Helper.GetArticleBookingDetails(request);
                if (!string.IsNullOrWhiteSpace(bookings))
                {
                  intent.PutExtra("BookingInfo", bookings);
                }
              }
            }
          }

          // ArticleInformation receives the calling application name, the product, and its stock
          // list as JSON.
          intent.PutExtra("Application", "Logistik");
          intent.PutExtra("Product", model);
          intent.PutExtra("Stocks", JsonConvert.SerializeObject(model.Stocks));
          DismissProgressDialog();
          StartActivity(intent);
        }
        else if (res.items.Cast<ProductInfoModel>().ToList().Count > 1)
        {
          // Picker setup runs on the UI thread because this method may be running on the thread
          // pool.
          RunOnUiThread(() =>
          {
            DismissProgressDialog();
            _products = res.items.Cast<ProductInfoModel>().ToList();
            PopulateView(_products);
          });
        }
      }
      catch (System.Exception e)
      {
        Android.Util.Log.Error("StartEx", e.Message);
      }
    }

    //	Displays a list of the articles found by the search.
    private void PopulateView(List<ProductInfoModel> products)
    {
      // Clear the existing list, if it exists.
      items = new List<Tuple<string, string, string>>();

      // A new ListView is created for every picker, so its Adapter is always null when checked
      // below.
      var modeList = new ListView(this);

      // Fewer than two products shows no picker. SearchArticlesAsync calls this only when there is
      // more than one.
      if (products.Count <= 1) { return; }

      // Each row holds (ProdNo, ProdName, StockPlace) in product order, which ItemClicked relies
      // on.
      foreach (var product in products)
      {
        items.Add(new Tuple<string, string, string>(product.ProdNo, product.ProdName, product.StockPlace));
      }

      // Check to see if the adapter exists.
      if (modeList.Adapter == null)
      {
        modeList.Adapter = new InventoryAdapter(this, items);
      }
      else
      {
        (modeList.Adapter as InventoryAdapter).DataSource = items;
      }

      // Build and show the dialog box.
      CreateDialog(modeList);
      // CreateDialog has just put the picker in the dialog field, so this shows the picker.
      dialog.Show();

      // Do code upon item selected.
      modeList.ItemClick += async (sender, e) => { await ItemClicked(sender, e); };
    }

    //	Triggered when an item clicked.
    private async Task ItemClicked(object sender, AdapterView.ItemClickEventArgs e)
    {
      // The row is found by position, but the product is looked up by ProdNo with FirstOrDefault.
      // With rows A1, B2, A1, tapping the third row opens the first A1 product.
      var t = items[e.Position];
      var prod = new ProductInfoModel();

      prod = _products.Where(x => x.ProdNo == t.Item1).FirstOrDefault();

      //	Start a detailed view of the product.
      var intent = new Intent(this, typeof(ArticleInformation));
      if (OOApplicationData.Instance.SettingsOO4 != null)
      {
        if (OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS != null)
        {
          if (OOApplicationData.Instance.SettingsOO4.SEARCH_ARTICLE_BOOKINGS.Value == 1)
          {
            //get bookings for the article and send with the intent
            var request = new GetArticleBookingsRequest
            {
              ArticleNo = prod.ProdNo,
              AccessKey = ServiceHelper.GetActiveOO4Server().AccessKey
            };

            var bookings = await OO4Helper.GetArticleBookingDetails(request);
            if (!string.IsNullOrWhiteSpace(bookings))
            {
              intent.PutExtra("BookingInfo", bookings);
            }
          }
        }
      }
      // Unlike the single-hit path, no "Stocks" extra is added here.
      intent.PutExtra("Product", prod);
      intent.PutExtra("Application", "Logistik");
      StartActivity(intent);
      // The picker is dismissed after the detail screen has been started.
      dialog.Dismiss();
    }

    //	Creates the Dialog box, and adds the view to it.
    private void CreateDialog(ListView modeList)
    {
      // Whatever dialog the field held before is dropped here without being dismissed.
      if (dialog != null) { dialog = null; }
      dialog = new Dialog(this);

      var dialogBuilder = new AlertDialog.Builder(this);
      dialogBuilder.SetTitle(Resources.GetString(Resource.String.ID_SELECT_ARTICLE));
      dialogBuilder.SetView(modeList);
      dialog = dialogBuilder.Create();
    }

    #endregion Start dialogs

    #region Methods

    /// <summary>
    /// True means only that the check call did not throw, whether or not a newer version exists.
    /// updateModel holds what the check returned, and OnCreate tests it.
    /// </summary>
    private async Task<bool> CheckForUpdates()
    {
      try
      {
        updateModel = await UpdateController.CheckForUpdate();
        return true;
      }
      catch (System.Exception e)
      {
        Android.Util.Log.Error("CheckForUpdates", e.Message);
      }
      return false;
    }

    /// <summary>
    /// Yes starts the download and install. No only closes this prompt.
    /// </summary>
    private void CreateUpdateDialog()
    {
      var dialogBuilder = new AlertDialog.Builder(this);
      dialogBuilder.SetTitle(Resources.GetString(Resource.String.ID_UPDATES));
      dialogBuilder.SetMessage(Resources.GetString(Resource.String.ID_NEW_VERSION));
      dialogBuilder.SetPositiveButton(Resources.GetString(Resource.String.ID_YES), async (s, e) => { await PositiveButtonClicked(s, e); });
      dialogBuilder.SetNegativeButton(Resources.GetString(Resource.String.ID_NO), NegativeButtonClicked);

      dialog = dialogBuilder.Create();
      dialog.Show();
    }

    /// <summary>
    /// Shows a progress dialog, closes the prompt, and awaits the download. DownloadAndUpdateApk
    /// rethrows its errors, so failures land in this catch, which closes the progress dialog and
    /// shows the message.
    /// </summary>
    private async Task PositiveButtonClicked(object sender, DialogClickEventArgs e)
    {
      try
      {
        RunOnUiThread(() =>
        {
          // Assigned directly instead of through StartProgressDialog, so this progress dialog has
          // no Back-key handler.
          progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.ID_TWO_MOMENTS),
            "Hämtar ny version från servern...", true);
          if (dialog == null) { return; }
          dialog.Dismiss();
        });
        await DownloadAndUpdateApk();
      }
      catch (System.Exception error)
      {
        Android.Util.Log.Error("UppdatingError", error.Message);
        DismissProgressDialog();
        Toast.MakeText(this, error.Message, ToastLength.Long).Show();
      }
    }

    private void NegativeButtonClicked(object sender, DialogClickEventArgs e)
    {
      if (dialog == null) { return; }
      dialog.Dismiss();
    }

    /// <summary>
    /// Logs and then rethrows, so PositiveButtonClicked can show the error to the user.
    /// </summary>
    private async Task DownloadAndUpdateApk()
    {
      try
      {
        await UpdateController.Update(updateModel, this);
      }
      catch (System.Exception e)
      {
        Android.Util.Log.Error("DownloadAndUpdateAPK", e.Message);
        throw;
      }
    }

    /// <summary>
    /// Handles three cases. With OO4 settings loaded and login done, it returns early. With
    /// settings but no login, it opens Login with the stored user, or an empty string, and
    /// finishes. With no settings on a non-Figurator server, it fetches them and then opens Login.
    /// Code after a Finish call still runs.
    /// </summary>
    private async Task VerifySettingsAndLoginStatus()
    {
      try
      {
        // The user comes from local SQLite storage and is passed to Login as JSON.
        var user = SQLiteController.GetCurrentUser();

        if (OOApplicationData.Instance.SettingsOO4 != null && OOApplicationData.Instance.SettingsOO4.hasData)
        {
          // This early return also skips the register reload at the end of the method.
          if (OOApplicationData.Instance.SettingsOO4.LogIn_Done) { return; }
          var login = new Intent(this, typeof(Login));
          if (user == null) { login.PutExtra("LoggedUser", String.Empty); }

          else
          {
            var data = JsonConvert.SerializeObject(user);
            login.PutExtra("LoggedUser", data);
          }
          StartActivity(login);
          Finish();
        }
        else
        {
          try
          {
            // Figurator returns here, so it neither fetches settings nor reaches the register
            // reload.
            if (_erpService.IsActiveServerTypeFigurator()) return;
            RunOnUiThread(() => { StartProgressDialog(Resources.GetString(Resource.String.GetSettingsOrderEntry)); });

            // Once the settings are fetched, Login opens whether or not a user is stored.
            await ApplicationController.UpdateSettingsOO4(ServiceHelper.GetActiveOO4Server().AccessKey);
            DismissProgressDialog();

            RunOnUiThread(() => { progressDialog.SetMessage("Ok..."); });

            var login = new Intent(this, typeof(Login));
            login.PutExtra("LoggedUser", user == null ? String.Empty : JsonConvert.SerializeObject(user));
            StartActivity(login);
            Finish();
          }
          catch (Exception error)
          {
            // On failure there is no navigation, and the register check below still runs.
            RunOnUiThread(() =>
            {
              Toast.MakeText(this, Resources.GetString(Resource.String.ErrorGetSettingsOrderEntry) + " \n" + error.Message, ToastLength.Short).Show();
            });
          }
          finally { RunOnUiThread(DismissProgressDialog); }
        }
        // && binds tighter than ||, so a null delivery list is always reloaded, while an empty
        // list is reloaded only on a Galbemex server.
        if (OOApplicationData.Instance.OOWayOfDelivery == null || OOApplicationData.Instance.OOWayOfDelivery.Count == 0 && _erpService.IsActiveServerTypeGalbemex())
        {
          await ApplicationController.PopulateRegisters();
        }
      }
      catch (System.Exception error)
      {
        // Errors are only logged, so OnResume still goes on to redraw the buttons.
        Android.Util.Log.Error("verifyLoggingStatus", error.Message);
      }
    }

    #endregion Methods

    #endregion Methods
  }
}

#pragma warning restore 0618

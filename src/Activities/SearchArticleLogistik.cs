/*
 * Lets the user search articles by a field chosen in a spinner, either by typing in the search
 * view or by scanning a barcode, and hands the chosen article or articles back to the screen that
 * started it. PerformSearchWithSearchView checks the network, maps the spinner text to a search
 * field, shows a progress dialog, stores the spinner choice and calls SearchArticleAsync. That
 * method sends a single hit straight to GotoQuantityDialogActivity and puts several hits into the
 * list adapter. Tapping a line either opens a child activity, whose result OnActivityResult
 * forwards to this activity's caller, or, in multiple-selection mode, edits line quantities until
 * SaveArticlesSetResult returns the selected lines as JSON. lastClickPosition is the state shared
 * between item clicks, the quantity buttons and the quantity text handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Util;

using Java.Interop;
using Logistik.Adapters;
using Logistik.Barcode;
using Logistik.Common;
using Logistik.Common.Helpers;
using Logistik.Models.OrderEntry.View;
using Logistik.Models;
using Logistik.Services;
using Logistik.Helpers;

using MainService;


namespace Logistik.Activities
{
  /// <summary>
  /// Hosts the search screen, and inherits barcode scanning through the OnBarcode event of its base
  /// activity.
  /// </summary>
  [Activity(Label = "@string/SearchArticles")]
  public class SearchArticleLogistik : BarcodeActivity
  {
    SearchView mySearchView;

    EditText artQtyTxtEdit;
    /// <summary>
    /// Inner text field of the SearchView, found by its framework id in OnCreate; its editor
    /// actions start searches.
    /// </summary>
    EditText myEdittext;

    Spinner spinnerSearchView;

    ImageButton addQtyBtn;
    ImageButton removeQtyBtn;

    CheckBox favoriteDialogCheckBox;
    CheckBox favoriteEditLayoutCB;

    ListView listViewOrderEntrySearcharticlesResultList;

    TextView artNameTxtEdit;

    RelativeLayout lin1;
    public LinearLayout EditLayout;

    public TextView artNrTxtEdit;

    /// <summary>
    /// Gates item taps, the multiple-selection toggle and select-all; within this class only
    /// ShowAddToOrderAction assigns it.
    /// </summary>
    OrderEntryarticleSearch.ActionClickState actionClickState;
    /// <summary>
    /// Request code this activity was started with; it picks the OnActivityResult branch and is
    /// reused as the request code for child activities.
    /// </summary>
    Defs.ActivitiesIntentRequest activityRequest;
    /// <summary>
    /// Starting intent, kept so it can be returned on back and reused as the result in the picklist
    /// branch.
    /// </summary>
    Intent prevIntent;
    /// <summary>
    /// Caller name from the starting intent, compared against "OrderDetails" and
    /// "ProductJournalDetails" when routing results.
    /// </summary>
    string parentActivity;

    string productJournalType;
    ArticleService _articleService;

    ISharedPreferences _prefs;
    ISharedPreferencesEditor _editor;

    IMenuItem selectMultiple;
    IMenuItem selectAll;

    bool allSelected;
    bool multipleSelection;

    /// <summary>
    /// Filled by each search, then cleared before the results are handled; only a search with
    /// several hits refills it.
    /// </summary>
    List<ProductInfoModel> products;

    private ProgressDialog progressDialog;

    /// <summary>
    /// Index of the last tapped list line; the quantity buttons and the quantity text handler edit
    /// adapter.Lines at this index, so they rely on a tap on the current list.
    /// </summary>
    int lastClickPosition;

    /// <summary>
    /// The service is resolved when the activity object is constructed, before OnCreate runs.
    /// </summary>
    public SearchArticleLogistik()
    {
      _articleService = ServiceLocator.GetService<ArticleService>();
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.SearchArticleLogistikL);

      ActionBar.SetHomeButtonEnabled(true);
      ActionBar.SetDisplayHomeAsUpEnabled(true);

      // A missing extra yields 0, which is then cast to the enum.
      activityRequest = (Defs.ActivitiesIntentRequest)Intent.GetIntExtra("requestCode", 0);
      prevIntent = Intent;

      mySearchView = FindViewById<SearchView>(Resource.Id.orderEntrySearchResultLayout);
      spinnerSearchView = FindViewById<Spinner>(Resource.Id.spinnerSearchEntity);

      listViewOrderEntrySearcharticlesResultList = FindViewById<ListView>(Resource.Id.listViewOrderEntrySearcharticlesResultList);

      addQtyBtn = FindViewById<ImageButton>(Resource.Id.addQuantityOrderEntrySearchlayout);
      removeQtyBtn = FindViewById<ImageButton>(Resource.Id.removeQtyOrderEntrySearchlayout);
      favoriteEditLayoutCB = FindViewById<CheckBox>(Resource.Id.favoriteOrderEntrySearchlayout);

      EditLayout = FindViewById<LinearLayout>(Resource.Id.EditLayout);
      artNrTxtEdit = FindViewById<TextView>(Resource.Id.orderEntrySearchLayoutArtNr);
      artNameTxtEdit = FindViewById<TextView>(Resource.Id.orderEntrySearchLayoutArtDesc);
      artQtyTxtEdit = FindViewById<EditText>(Resource.Id.orderEntrySearchLayoutQty);

      lin1 = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutDataExists);

      favoriteEditLayoutCB.Visibility = ViewStates.Gone;

      // Resolves the id of the SearchView's internal EditText from the framework resource name, so
      // ImeOptions and editor actions can be set on it directly.
      int id = mySearchView.Context.Resources.GetIdentifier("android:id/search_src_text", null, null);
      myEdittext = FindViewById<EditText>(id);

      EditLayout.Visibility = ViewStates.Gone;
      lin1.Visibility = ViewStates.Gone;

      // Expands the search view so its text field is visible and usable at once.
      mySearchView.Iconified = false;

      myEdittext.ImeOptions = ImeAction.Search;
      // Must run before any search, because PerformSearchWithSearchView reads the spinner's
      // SelectedItem and SaveSpinnerSelection uses the _prefs set in PopulateSpinner.
      PopulateSpinner();

      myEdittext.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
      {
        if (e.ActionId == ImeAction.Search)
        {
           // Task.Run moves the search off the UI thread; the search code posts its UI work back
           // with RunOnUiThread.
           Task.Run(async () => await PerformSearchWithSearchView(mySearchView.Query));
        }
        else if (e.ActionId == Android.Views.InputMethods.ImeAction.ImeNull) // workaround for hardware key event on scanner
        {
          // Only the key-down event starts a search, so one key press gives one search rather than
          // one for down and one for up.
          if (e.Event.Action.Equals(KeyEventActions.Down))
          {
            Task.Run(async () => await PerformSearchWithSearchView(mySearchView.Query));
          }
        }
      };

      parentActivity = Intent.GetStringExtra("parentActivity");
      productJournalType = Intent.GetStringExtra("ProductJournalType");

      mySearchView.SearchClick += delegate
      {
        spinnerSearchView.Visibility = ViewStates.Visible;
      };

      listViewOrderEntrySearcharticlesResultList.ItemClick += ListViewOrderEntrySearcharticlesResultList_ItemClick;
      addQtyBtn.Click += addQuantityBtn_Click;
      removeQtyBtn.Click += removeQuantityBtn_Click;
      artQtyTxtEdit.AfterTextChanged += QuantityChanged_Txt;

      // Subscribed here and removed again in Finish.
      OnBarcode += SearchArticleLogistik_OnBarcode;
      
      // A barcode passed in the starting intent is handled as if it had just been scanned, so the
      // search starts as soon as the screen opens.
      String barcode = Intent.GetStringExtra("barcode");
      if (!string.IsNullOrEmpty(barcode))
      {
        SearchArticleLogistik_OnBarcode(new object(), new BarcodeEventArgs
        {
          Barcode = barcode
        });
      }
    }

    private void SearchArticleLogistik_OnBarcode(object sender, BarcodeEventArgs e)
    {
      var barcode = e.Barcode;

      // Forces spinner position 2, so the scan is searched with whatever field that entry maps to,
      // and that choice is then saved as the default by the search.
      spinnerSearchView.SetSelection(2);

      Task.Run(async () =>
      {
        await PerformSearchWithSearchView(barcode);
      });
    }

    public override void OnBackPressed()
    {
      // Back always returns Canceled together with the original starting intent.
      SetResult(Result.Canceled, prevIntent);
      base.OnBackPressed();
    }

    /// <summary>
    /// Forwards the result of the child activity started by GotoQuantityDialogActivity. The branch
    /// is chosen from activityRequest rather than requestCode; children are started with
    /// (int)activityRequest, so the two match. On Ok the child's articleInfo goes to this
    /// activity's caller and the screen finishes; otherwise the search screen stays open.
    /// </summary>
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);

      if (activityRequest == Defs.ActivitiesIntentRequest.PurchaseNewItem)
      {
        if (resultCode != Result.Canceled && resultCode == Result.Ok)
        {
          Intent intent = new Intent(this, typeof(PurchaseDetails));

          intent.PutExtra("articleInfo", data.GetStringExtra("articleInfo"));

          SetResult(Result.Ok, intent);
          Finish();
        }
      }
      else if (activityRequest == Defs.ActivitiesIntentRequest.DeliverySignature_NewItem)
      {
        if (resultCode == Result.Ok)
        {
          Intent intent = new Intent(this, typeof(DeliverySignatureOrderDetails));

          intent.PutExtra("articleInfo", data.GetStringExtra("articleInfo"));

          SetResult(Result.Ok, intent);
          Finish();
        }
      }
      else if (activityRequest == Defs.ActivitiesIntentRequest.Picklist_NewItem)
      {
        if (resultCode == Result.Ok)
        {
          var articleInfo = data.GetStringExtra("articleInfo");

          // In the figurator journal case a new intent carries only articleInfo; in every other
          // case the starting intent is returned with articleInfo and orderLineId added.
          if (parentActivity == "ProductJournalDetails" && ErpHelper.IsFiguratorActive)
          {
            Intent intent = new Intent(this, typeof(ProductJournalDetails));

            intent.PutExtra("articleInfo", articleInfo);

            SetResult(Result.Ok, intent);
          }
          else
          {
            prevIntent.PutExtra("articleInfo", articleInfo);
            prevIntent.PutExtra("orderLineId", data.GetStringExtra("orderLineId"));

            SetResult(Result.Ok, prevIntent);
          }

          Finish();
        }
      }
    }

    private void ListViewOrderEntrySearcharticlesResultList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
      // A fresh buffer with the OrderOnline setting is made for every tap.
      var buffer = ScannerBuffer.newInstance(BCType.NONE, Defs.Activity_Request_ScannerBuffer_Settings.OrderOnline);

      lastClickPosition = e.Position;

      // In multiple selection a tap marks the line selected, sets its quantity to 1 and shows the
      // edit panel for it, leaving the screen open; otherwise the tap opens the quantity step for
      // that single article.
      if (multipleSelection == true)
      {
        if (actionClickState == OrderEntryarticleSearch.ActionClickState.AddToOrder)
        {
          var openAdapter = (OrderEntrySearchArticleItemAdapter)listViewOrderEntrySearcharticlesResultList.Adapter;
          var selectedItem = openAdapter.Lines[e.Position];
          EditLayout.Visibility = ViewStates.Visible;
          artNrTxtEdit.Text = selectedItem.ArtNr;
          artNameTxtEdit.Text = selectedItem.Description;

          buffer.OriginalParsedBarcode = selectedItem.Barcode;
          buffer.FullScannedBarcode = selectedItem.Barcode;

          // Quantity is reset to 1 on every tap, so tapping a line again discards a quantity that
          // was edited before.
          selectedItem.Quantity = 1;

          artQtyTxtEdit.Text = selectedItem.Quantity.ToStringCultureInfoNonZero();
          artQtyTxtEdit.SetSelection(artQtyTxtEdit.Text.Length);

          selectedItem.IsSelected = true;
          openAdapter.Lines[e.Position].IsSelected = true;

          openAdapter.NotifyDataSetChanged();
        }
      }
      else
      {
        var selectedItem = (listViewOrderEntrySearcharticlesResultList.Adapter as OrderEntrySearchArticleItemAdapter).Lines[e.Position];
        buffer.OriginalParsedBarcode = selectedItem.Barcode;

        if (actionClickState == OrderEntryarticleSearch.ActionClickState.AddToOrder)
        {
          GotoQuantityDialogActivity(selectedItem, 0, buffer);
        }
      }
    }

    async Task PerformSearchWithSearchView(string query)
    {
      if (WifiHelper.VerifyConnectionState(this))
      {
        // The spinner texts must match the case labels exactly; for any other text SearchField
        // keeps whatever value SearchQueryProducts starts with.
        var selection = spinnerSearchView.SelectedItem.ToString();

        SearchQueryProducts search = new SearchQueryProducts();
        search.SearchName = query;

        switch (selection)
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

        // The dialog is started from a separate thread that posts to the UI thread, because this
        // method usually runs on a thread-pool thread.
        new System.Threading.Thread(new System.Threading.ThreadStart(() =>
        {
          RunOnUiThread(() =>
          {
            StartProgressDialog(this.Resources.GetString(Resource.String.ProgressDialogMessageLookupArticles));
          });
        })).Start();

        // The spinner choice is stored only when the network check passed and a search actually
        // starts.
        SaveSpinnerSelection();

        await SearchArticleAsync(search);
      }
      else
      {
        RunOnUiThread(() =>
        {
          Toast.MakeText(this, "Ingen nätverksanslutning aktiv!", ToastLength.Long).Show();
        });
      }
    }

    /// <summary>
    /// Fills the search-field spinner from a string array and restores the last used entry, which
    /// is stored by its text under the preference key "searchArticleLogistik".
    /// </summary>
    void PopulateSpinner()
    {
      // Create an ArrayAdapter using the string array and a default spinner layout
      var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.searchArticleOrderEntry, Resource.Layout.support_simple_spinner_dropdown_item);

      adapter.SetDropDownViewResource(Resource.Layout.spinnerItemDropDown);

      // Apply the adapter to the spinner
      spinnerSearchView.Adapter = adapter;

      // _prefs is first set here; SaveSpinnerSelection depends on it.
      _prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
      string defaultSelection = _prefs.GetString("searchArticleLogistik", string.Empty);

      if (!string.IsNullOrEmpty(defaultSelection))
      {
        var position = adapter.GetPosition(defaultSelection);
        spinnerSearchView.SetSelection(position);
      }
    }

    private void SaveSpinnerSelection()
    {
      _editor = _prefs.Edit();

      _editor.PutString("searchArticleLogistik", spinnerSearchView.SelectedItem.ToString());

      // Commit writes the preference synchronously before the search begins.
      _editor.Commit();
    }

    /// <summary>
    /// Runs on the UI thread. The first search creates the adapter and later searches replace its
    /// Lines; the select-multiple menu item, taken in OnPrepareOptionsMenu, becomes visible once
    /// any result exists.
    /// </summary>
    void PopulateList(Article[] result)
    {
      RunOnUiThread(() =>
      {
        if (result.Count() > 0)
        {
          selectMultiple.SetVisible(true);
        }

        if (listViewOrderEntrySearcharticlesResultList.Adapter == null)
        {
          var adapter = new OrderEntrySearchArticleItemAdapter(this, Resource.Layout.SearchArticleLogistikLayout, new List<Article>(result));
          listViewOrderEntrySearcharticlesResultList.Adapter = adapter;
        }
        else
        {
          var adapter = listViewOrderEntrySearcharticlesResultList.Adapter as OrderEntrySearchArticleItemAdapter;
          adapter.Lines = result;
        }
      });
    }

    /// <summary>
    /// Adds 1 to the quantity of the line at lastClickPosition, shows it formatted with the
    /// article's number of decimals, then parses that text back into the line. For example 2
    /// becomes 3. Setting the text also fires QuantityChanged_Txt, which stores the same value.
    /// </summary>
    void addQuantityBtn_Click(object sender, EventArgs e)
    {
      decimal increasVal = 1;

      var adapter = listViewOrderEntrySearcharticlesResultList.Adapter as OrderEntrySearchArticleItemAdapter;
      var openAdapter = adapter.Lines[lastClickPosition];

      var quantity = (openAdapter.Quantity + increasVal);

      if (quantity != null)
      {
        artQtyTxtEdit.Text = SVCultureInvaraint.ToString_With_Predefinied_Decimals(quantity, openAdapter.NrOfDecimalsFromArticle());
      }

      if (!string.IsNullOrEmpty(artQtyTxtEdit.Text))
      {
        openAdapter.Quantity = SVCultureInvaraint.ConvertToDecimalCultureInfo(artQtyTxtEdit.Text);
        adapter.Lines[lastClickPosition] = openAdapter;
        adapter.NotifyDataSetChanged();
      }
    }

    /// <summary>
    /// Subtracts 1 from the tapped line's quantity and clamps the result at zero, so 0.5 gives -0.5
    /// and then 0, before formatting and storing it as in the add button.
    /// </summary>
    void removeQuantityBtn_Click(object sender, EventArgs e)
    {
      var adapter = listViewOrderEntrySearcharticlesResultList.Adapter as OrderEntrySearchArticleItemAdapter;
      var openAdapter = adapter.Lines[lastClickPosition];

      var quantity = (openAdapter.Quantity - 1);

      if (quantity < Convert.ToDecimal(0))
      {
        quantity = 0;
      }

      artQtyTxtEdit.Text = SVCultureInvaraint.ToString_With_Predefinied_Decimals(quantity, openAdapter.NrOfDecimalsFromArticle());

      if (!string.IsNullOrEmpty(artQtyTxtEdit.Text))
      {
        openAdapter.Quantity = SVCultureInvaraint.ConvertToDecimalCultureInfo(artQtyTxtEdit.Text);
        adapter.Lines[lastClickPosition] = openAdapter;
        adapter.NotifyDataSetChanged();
      }
    }

    /// <summary>
    /// Parses the typed quantity into the tapped line. Empty text leaves the stored quantity as it
    /// was, and any exception, for example from parsing, is logged and swallowed.
    /// </summary>
    void QuantityChanged_Txt(object sender, EventArgs e)
    {
      try
      {
        var adapter = listViewOrderEntrySearcharticlesResultList.Adapter as OrderEntrySearchArticleItemAdapter;
        var openAdapter = adapter.Lines[lastClickPosition];

        if (!string.IsNullOrEmpty(artQtyTxtEdit.Text))
        {
          openAdapter.Quantity = SVCultureInvaraint.ConvertToDecimalCultureInfo(artQtyTxtEdit.Text);
          adapter.Lines[lastClickPosition] = openAdapter;
          adapter.NotifyDataSetChanged();
        }
      }
      catch (Exception ex)
      {
        Log.Error("QuantityEditTextChanged ", ex.Message);
      }
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
      base.OnCreateOptionsMenu(menu);
      MenuInflater.Inflate(Resource.Menu.menu_order_entry_search, menu);

      return true;
    }

    /// <summary>
    /// Keeps references to both menu items for PopulateList and OnOptionsItemSelected, hides them
    /// while the list is empty, and switches the title to match the selection mode.
    /// </summary>
    public override bool OnPrepareOptionsMenu(IMenu menu)
    {
      var item = menu.FindItem(Resource.Id.selectMultipleMenu);
      selectMultiple = item;

      selectAll = menu.FindItem(Resource.Id.selectAllMenu);

      if (listViewOrderEntrySearcharticlesResultList.Count == 0)
      {
        selectMultiple.SetVisible(false);
        selectAll.SetVisible(false);
      }

      if (multipleSelection == true)
      {
        selectMultiple.SetTitle(this.Resources.GetString(Resource.String.DeselectMultipleMenu));
        selectAll.SetVisible(true);
      }
      else
      {
        selectMultiple.SetTitle(this.Resources.GetString(Resource.String.SelectMultipleMenu));
      }

      return base.OnPrepareOptionsMenu(menu);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      base.OnOptionsItemSelected(item);

      switch (item.ItemId)
      {
        case Resource.Id.selectMultipleMenu:
          // The first press enters multiple selection, which is switched on only in the AddToOrder
          // state; a later press returns the selected lines through SaveArticlesSetResult.
          if (multipleSelection == false)
          {
            item.SetTitle(this.Resources.GetString(Resource.String.DeselectMultipleMenu));
            selectAll.SetVisible(true);
            if (actionClickState == OrderEntryarticleSearch.ActionClickState.AddToOrder)
            {
              ShowAddToOrderAction();
              multipleSelection = true;
            }
          }
          else
          {
            SaveArticlesSetResult();
          }
          break;

        case Resource.Id.selectAllMenu:
          var adapter = listViewOrderEntrySearcharticlesResultList.Adapter as OrderEntrySearchArticleItemAdapter;
          var openAdapter = adapter.Lines;

          // Toggles between selecting every line, with quantity 1 and only in the AddToOrder
          // state, and clearing both selection and Favorite on every line. Either way
          // multipleSelection ends up true.
          if (!allSelected)
          {
            allSelected = true;

            foreach (var article in openAdapter)
            {
              if (actionClickState == OrderEntryarticleSearch.ActionClickState.AddToOrder)
              {
                article.IsSelected = true;
                article.Quantity = 1;
                favoriteEditLayoutCB.Checked = true;
              }
            }
          }
          else
          {
            allSelected = false;

            foreach (var article in openAdapter)
            {
              article.IsSelected = false;
              favoriteEditLayoutCB.Checked = false;
              article.Favorite = false;
            }
          }
          adapter.Lines = openAdapter;
          ((BaseAdapter)adapter).NotifyDataSetChanged();
          listViewOrderEntrySearcharticlesResultList.InvalidateViews();
          multipleSelection = true;
          break;

        case Android.Resource.Id.Home:
          OnBackPressed();
          break;
      }

      return true;
    }

    /// <summary>
    /// Serializes the selected lines as one JSON array into articleInfo and finishes with Ok. With
    /// nothing selected it does nothing, and multiple selection stays on.
    /// </summary>
    void SaveArticlesSetResult()
    {
      var setItems = (listViewOrderEntrySearcharticlesResultList.Adapter as OrderEntrySearchArticleItemAdapter).Lines.Where(x => x.IsSelected == true).ToList();

      if (setItems.Any())
      {
        var json = JsonConvert.SerializeObject(setItems);

        Intent intent = new Intent(this, typeof(PurchaseDetails));

        intent.PutExtra("articleInfo", json);

        SetResult(Result.Ok, intent);

        multipleSelection = false;
        Finish();
      }
    }

    /// <summary>
    /// Sets the AddToOrder state and switches the adapter to the matching display mode, then
    /// redraws the list; it needs an adapter, so it expects a search to have run.
    /// </summary>
    void ShowAddToOrderAction()
    {
      actionClickState = OrderEntryarticleSearch.ActionClickState.AddToOrder;

      var adapter = listViewOrderEntrySearcharticlesResultList.Adapter as OrderEntrySearchArticleItemAdapter;

      adapter.ActionMode = OrderEntrySearchArticleItemAdapter.ActionModes.AddToOrder;

      adapter.NotifyDataSetChanged();
      listViewOrderEntrySearcharticlesResultList.InvalidateViews();
    }

    /// <summary>
    /// Switches the adapter back to the Click display mode and redraws the list.
    /// </summary>
    void ShowToClickAction()
    {
      var adapter = listViewOrderEntrySearcharticlesResultList.Adapter as OrderEntrySearchArticleItemAdapter;
      adapter.ActionMode = OrderEntrySearchArticleItemAdapter.ActionModes.Click;

      listViewOrderEntrySearcharticlesResultList.InvalidateViews();
    }

    /// <summary>
    /// Fetches products for the query and branches on the hit count. A null result or a service
    /// exception gives a server-error toast, no hits give a not-found toast with the typed text,
    /// one hit goes straight to the quantity step with a Logistik buffer, and several hits fill the
    /// list. The progress dialog is dismissed on every branch, and the outer catch logs anything
    /// the inner blocks let through.
    /// </summary>
    private async Task SearchArticleAsync(SearchQueryProducts search)
    {
      SearchBarcodeResults res = null;

      try
      {
        try
        {
          products = await _articleService.GetArticleFromProductInfoModel(search.SearchName, this, search.SearchField);

          if (products != null)
          {
            res =
              new SearchBarcodeResults
              {
                items = products.Cast<object>().ToList(),
                buffer = search.buffer
              };
          }
        }
        catch (Exception ex)
        {
          Log.Error("BackgroundWorkerProducts exception", ex.Message);
        }

        try
        {
          // Cleared before the result is checked, so after a failed, empty or single-hit search
          // the field holds an empty list.
          products = new List<ProductInfoModel>();

          if (res == null)
          {
            RunOnUiThread(() =>
            {
              Toast.MakeText(this, "Kommunikationen med servern fungerar inte", ToastLength.Short).Show();
              DismissProgressDialog();
            });
            return;
          }
          else
          {
            if (res.items.Cast<ProductInfoModel>().ToList().Count == 0)
            {
              RunOnUiThread(() =>
              {
                Toast.MakeText(this, this.Resources.GetString(Resource.String.ProductNotFoundMessage) + "  " + myEdittext.Text, ToastLength.Short).Show();
                DismissProgressDialog();
              });
              return;
            }
            else if (res.items.Cast<ProductInfoModel>().ToList().Count == 1)
            {
              DismissProgressDialog();

              var convertedProduct = ConvertArticleModel(res.items.Cast<ProductInfoModel>().ToList());

              var result = convertedProduct.FirstOrDefault();

              var buffer = ScannerBuffer.newInstance(BCType.NONE, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
              GotoQuantityDialogActivity(result, 0, buffer);
            }
            else if (res.items.Cast<ProductInfoModel>().ToList().Count > 1)
            {
              DismissProgressDialog();

              products = res.items.Cast<ProductInfoModel>().ToList();
              List<Article> convertedProduct = ConvertArticleModel(products);

              PopulateList(convertedProduct.ToArray());

            }
          }
        }
        catch (Exception ex)
        {
          Log.Error("BackgroundWorkerProductsEX", ex.Message);
        }
      }
      catch (Exception ex)
      {
        Log.Error("StartBackgroundWorkerEx", ex.Message);
      }
    }

    /// <summary>
    /// Maps each product to an Article, converting the stock figures with
    /// ConvertToDecimalCultureInfo; Article members not listed here keep their defaults.
    /// </summary>
    private List<Article> ConvertArticleModel(List<ProductInfoModel> products)
    {
      List<Article> artList = new List<Article>();

      foreach (ProductInfoModel prod in products)
      {
        artList.Add(new Article
        {
          ArtNr = prod.ProdNo,
          Description = prod.ProdName,
          Barcode = prod.Barcode,
          Unit = prod.Unit,
          ExtraDescription = prod.ExtraDescription,
          QuantityInStock = prod.QuantityInStock.ConvertToDecimalCultureInfo(),
          QuantityAvailable = prod.AvailableInStock.ConvertToDecimalCultureInfo(),
          StockPlace = prod.StockPlace,
          MainSupplier = prod.MainSupplier
        });
      }
      return artList;
    }

    /// <summary>
    /// Routes one chosen article by figurator state, parent screen, journal type and request code.
    /// The Transfer and StockTake journals finish at once with the article as JSON; the other paths
    /// start a child activity for a result, which OnActivityResult then forwards.
    /// </summary>
    private void GotoQuantityDialogActivity(Article article, int ordernr, ScannerBuffer buffer)
    {
      if (ErpHelper.IsFiguratorActive)
      {
        if (parentActivity == "OrderDetails")
        {
          var intent = new Intent(this, typeof(PickUpArticleActivity));

          //Send modeldata and ordernr for valide check
          var modelData = JsonConvert.SerializeObject(article);

          intent.PutExtra("model", "Article");
          intent.PutExtra("orderNumber", prevIntent.GetStringExtra("orderNumber"));
          intent.PutExtra("modelData", modelData);

          StartActivityForResult(intent, (int)activityRequest);
        }
        else if (parentActivity == "ProductJournalDetails" && productJournalType == "Transfer")
        {
          var resIntent = new Intent(this, typeof(ProductJournalDetails));

          var modelData = JsonConvert.SerializeObject(article);

          resIntent.PutExtra("model", "Article");
          resIntent.PutExtra("modelData", modelData);
          resIntent.PutExtra("ProductJournalType", "Transfer");

          SetResult(Result.Ok, resIntent);
          Finish();
        }
        else if (parentActivity == "ProductJournalDetails" && productJournalType == "StockTake")
        {
          var resIntent = new Intent(this, typeof(ProductJournalDetails));

          var modelData = JsonConvert.SerializeObject(article);

          resIntent.PutExtra("model", "Article");
          resIntent.PutExtra("modelData", modelData);
          resIntent.PutExtra("ProductJournalType", "StockTake");

          SetResult(Result.Ok, resIntent);
          Finish();
        }
        else if (activityRequest == Defs.ActivitiesIntentRequest.PurchaseNewItem && ErpHelper.IsFiguratorActive) 
        {
          var resIntent = new Intent(this, typeof(Logistik.Erp.Figurator.Modules.FiguratorProductDetails));

          //Send modeldata and ordernr for valide check
          var modelData = JsonConvert.SerializeObject(article);

          resIntent.PutExtra("model", "Article");
          resIntent.PutExtra("orderNumber", prevIntent.GetStringExtra("orderNumber"));
          resIntent.PutExtra("modelData", modelData);
          resIntent.PutExtra("EnableNewBatch", true);
          resIntent.PutExtra("EnableNewSerial", true);
          resIntent.PutExtra("NewProduct", true);

          StartActivityForResult(resIntent, (int)activityRequest);
        }
        else
        {
          // Id is set to -1, and the barcode is copied into the buffer, before both are serialized
          // for the quantity activity.
          article.Id = -1;
          buffer.OriginalParsedBarcode = article.Barcode;

          var articleInfo = JsonConvert.SerializeObject(article);

          var intent = new Intent(this, typeof(SearchArticleInfoQuantityLogistik));

          intent.PutExtra("articleInfo", articleInfo);
          intent.PutExtra("ScannerBuffer", JsonConvert.SerializeObject(buffer));

          StartActivityForResult(intent, (int)activityRequest);
        }
      }
      else
      {
        article.Id = -1;
        buffer.OriginalParsedBarcode = article.Barcode;

        var articleInfo = JsonConvert.SerializeObject(article);

        var intent = new Intent(this, typeof(SearchArticleInfoQuantityLogistik));

        intent.PutExtra("articleInfo", articleInfo);
        intent.PutExtra("ScannerBuffer", JsonConvert.SerializeObject(buffer));

        StartActivityForResult(intent, (int)activityRequest);
      }
    }

    /// <summary>
    /// Dismisses the dialog on the UI thread, and only when one exists and is showing.
    /// </summary>
    private void DismissProgressDialog()
    {
      if (progressDialog != null)
      {
        if (progressDialog.IsShowing)
        {
          RunOnUiThread(() =>
          {
            progressDialog.Dismiss();
          });
        }
      }
    }

    /// <summary>
    /// Dismisses and replaces any earlier dialog, and the back key is
    /// hooked so the user can close the dialog while the search runs.
    /// </summary>
    private void StartProgressDialog(string message)
    {
      if (progressDialog != null)
      {
        progressDialog.Dismiss();
        progressDialog = null;
      }

      progressDialog = new ProgressDialog(this, 1);

      progressDialog = ProgressDialog.Show(this, this.Resources.GetString(Resource.String.ProgressDialogTitle), message, true);
      progressDialog.KeyPress += progressDialog_KeyPress;
    }

    /// <summary>
    /// Back in the dialog only closes the dialog, through a thread that posts to the UI thread; the
    /// running search continues.
    /// </summary>
    private void progressDialog_KeyPress(object sender, DialogKeyEventArgs e)
    {
      if (e.KeyCode == Keycode.Back)
      {
        if (progressDialog != null)
        {
          new System.Threading.Thread(new System.Threading.ThreadStart(() =>
          {
            RunOnUiThread(() =>
            {
              progressDialog.Dismiss();
            });
          })).Start();
        }
      }
    }

    /// <summary>
    /// Detaches the handlers attached in OnCreate, logs any error, forces a garbage collection, and
    /// still calls the base Finish.
    /// </summary>
    public override void Finish()
    {
      try
      {
        listViewOrderEntrySearcharticlesResultList.ItemClick -= ListViewOrderEntrySearcharticlesResultList_ItemClick;
        addQtyBtn.Click -= addQuantityBtn_Click;
        removeQtyBtn.Click -= removeQuantityBtn_Click;
        artQtyTxtEdit.AfterTextChanged -= QuantityChanged_Txt;
        OnBarcode -= SearchArticleLogistik_OnBarcode;
      }
      catch (System.Exception er)
      {
        Log.Error("SearchArticleFinish", er.Message);
      }
      finally
      {
        GC.Collect();
      }

      base.Finish();
    }
  }
}

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Logistik.Controllers;
using Logistik.Helpers;
using Logistik.Models;
using Logistik.Models.OrderEntry.View;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Logistik.Activities
{
    /// <summary>
    /// A new purchase order for the supplier chosen in SearchSupliers (or for each article's main
    /// supplier), or a dispatch note from that supplier. Lines are added through
    /// SearchArticleLogistik.
    /// </summary>
    [Activity(Label = "@string/PurchaseCreateNew_Title")]
    public class PurchaseCreateNew : Activity
    {
        private Defs.PurchaseTypes purchaseType;
        private Suppliers supplier;
        private EditText deliveryNoteTxt;
        private ListView linesList;
        private List<PurchaseLineModel> rows = new List<PurchaseLineModel>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PurchaseCreateNew);

            purchaseType = PurhcaseHelper.GetPurchaseType(Intent.GetStringExtra("CreateType"));
            string supplierJson = Intent.GetStringExtra("Supplier");
            supplier = string.IsNullOrEmpty(supplierJson) ? new Suppliers() : JsonConvert.DeserializeObject<Suppliers>(supplierJson);

            deliveryNoteTxt = FindViewById<EditText>(Resource.Id.purchaseCreateDeliveryNoteTxt);
            linesList = FindViewById<ListView>(Resource.Id.purchaseCreateLinesList);
            FindViewById<TextView>(Resource.Id.purchaseCreateSupplierTxt).Text = purchaseType == Defs.PurchaseTypes.NewPurchase_MainSupplier
                ? Resources.GetString(Resource.String.txt_mainSupplier)
                : supplier.ToString();
            FindViewById<LinearLayout>(Resource.Id.purchaseCreateDeliveryNoteRow).Visibility =
                purchaseType == Defs.PurchaseTypes.DispatchNote ? ViewStates.Visible : ViewStates.Gone;

            FindViewById<Button>(Resource.Id.purchaseCreateAddBtn).Click += AddBtn_Click;
            FindViewById<Button>(Resource.Id.purchaseCreateSendBtn).Click += async (s, e) => await SendAsync();
            PopulateList();
        }

        private void AddBtn_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(SearchArticleLogistik));
            intent.PutExtra("requestCode", (int)Defs.ActivitiesIntentRequest.PurchaseNewItem);
            StartActivityForResult(intent, (int)Defs.ActivitiesIntentRequest.PurchaseNewItem);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode != Result.Ok || data == null)
            {
                return;
            }
            var articles = JsonConvert.DeserializeObject<List<Article>>(data.GetStringExtra("articleInfo"));
            rows.AddRange(articles.Select(a => new PurchaseLineModel
            {
                ProductNo = a.ArtNr,
                ProductName = a.Description,
                Barcode = a.Barcode,
                Unit = a.Unit,
                MainSupplierNr = a.MainSupplier,
                PurchaseNo = -1,
                QuantityPicked = (double)a.Quantity
            }));
            PopulateList();
        }

        private void PopulateList()
        {
            linesList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
                rows.Select(x => x.ProductNo + " " + x.ProductName + " " + x.QuantityPicked).ToList());
        }

        private async Task SendAsync()
        {
            try
            {
                if (purchaseType == Defs.PurchaseTypes.DispatchNote)
                {
                    var head = new PurchaseModel { SupplierNr = supplier.SupplierNr, SupplierName = supplier.SupplierName, DeliveryNoteNr = deliveryNoteTxt.Text };
                    var resp = await new ApplicationController().CreateDeliveryNote_From_Purchases(rows.ToArray(), new[] { head });
                    Toast.MakeText(this, Resources.GetString(Resource.String.txt_deliveryNoteCreated) + " " + resp.DocumentNo, ToastLength.Long).Show();
                    Finish();
                }
                else
                {
                    var head = new PurchaseModel { SupplierNr = supplier.SupplierNr, SupplierName = supplier.SupplierName };
                    var mode = purchaseType == Defs.PurchaseTypes.NewPurchase_MainSupplier ? TCreateBestMode.BySupplierPerItem : TCreateBestMode.BySupplier;
                    var created = await new ApplicationController().CreateNewPurchase_RO(this, head, rows, mode);
                    if (created != null)
                    {
                        Toast.MakeText(this, Resources.GetString(Resource.String.txt_purchaseCreated) + " " + string.Join(", ", created.Select(x => x.bestnr)), ToastLength.Long).Show();
                        Finish();
                    }
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}

/*
 * Lets the user pick a batch and a serial number for one product on one stock location, and
 * reports the stock available for that choice. The pickers are filled from the product's stock
 * rows on the location. Each row is shown only when the product's active transaction dimensions
 * use batch or serial. The host sets location and preset values through newInstance or
 * SetLocation, then reads GetAvailableQuantity and IsSelectedValid. Quantity changes reach
 * quantityChangeListener after a location change or a pick from a list.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;

namespace Logistik.Erp.Figurator.Fragments
{
    /// <summary>
    /// Batch and serial number pickers for one product on one location. The choices come from the
    /// product's stock rows on the location; the available quantity is the stock matching the
    /// location and the chosen batch and serial.
    /// </summary>
    public class BatchAndSerialNumberFragment : AndroidX.Fragment.App.Fragment
    {
        public AutoCompleteTextView batchNumberAC;
        public AutoCompleteTextView serialNumberAC;
        public View batchNumberRow;
        public View serilaNumberRow;
        /// <summary>
        /// Set by the host; while it is null, quantity changes are not reported.
        /// </summary>
        public QuantityChangeListener quantityChangeListener;
        public DpabProduct Product { get; set; }
        /// <summary>
        /// These two let IsSelectedValid accept a batch or serial number that no stock row on the
        /// location has.
        /// </summary>
        public bool EnableNewBatch { get; set; }
        public bool EnableNewSerial { get; set; }
        /// <summary>
        /// These two only disable the pickers in RefresView; the text already in them is still read
        /// and validated.
        /// </summary>
        public bool DisabledBatch { get; set; }
        public bool DisabledSerial { get; set; }

        /// <summary>
        /// Hold the values before the view exists and after SetLocation. They are never null, since
        /// every setter turns null into an empty string.
        /// </summary>
        private string _locationId = "";
        private string _batchId = "";
        private string _serialId = "";

        /// <summary>
        /// Null arguments become empty strings, and an empty string matches every location, batch
        /// or serial.
        /// </summary>
        public static BatchAndSerialNumberFragment newInstance(DpabProduct product, string serialId, string batchId, string locationId)
        {
            return new BatchAndSerialNumberFragment
            {
                Product = product,
                _serialId = serialId ?? "",
                _batchId = batchId ?? "",
                _locationId = locationId ?? ""
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.batchandserialnumber_fragment, container, false);
            batchNumberRow = view.FindViewById(Resource.Id.batchNumberRow);
            serilaNumberRow = view.FindViewById(Resource.Id.serialNumberRow);
            batchNumberAC = view.FindViewById<AutoCompleteTextView>(Resource.Id.batchNumberAC);
            serialNumberAC = view.FindViewById<AutoCompleteTextView>(Resource.Id.serialNumberAC);
            batchNumberAC.ItemClick += (s, e) => Selection_Changed();
            serialNumberAC.ItemClick += (s, e) => Selection_Changed();
            RefresView();
            return view;
        }

        /// <summary>Shows the rows the product's dimensions need and fills the pickers for the location.</summary>
        public void RefresView()
        {
            // Calls made before OnCreateView only keep the values; the pickers are filled once the
            // view has been created.
            if (batchNumberAC == null)
            {
                return;
            }
            // A missing product or dimension set hides both rows.
            var dimensions = Product?.ActiveTransactionDimensions;
            batchNumberRow.Visibility = dimensions?.BatchIdDimensionActive == true ? ViewStates.Visible : ViewStates.Gone;
            serilaNumberRow.Visibility = dimensions?.SerialIdDimensionActive == true ? ViewStates.Visible : ViewStates.Gone;
            batchNumberAC.Enabled = !DisabledBatch;
            serialNumberAC.Enabled = !DisabledSerial;

            var stock = StockOnLocation().ToList();
            // Each list holds the distinct non-empty numbers from the location's stock; rows with
            // batches A, A and empty give the single choice A.
            batchNumberAC.Adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleListItem1,
                stock.Select(x => x.TrackingBatchId).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToArray());
            serialNumberAC.Adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleListItem1,
                stock.Select(x => x.TrackingSerialId).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToArray());
            // Passing false sets the text without filtering, so the drop-down does not open.
            batchNumberAC.SetText(_batchId, false);
            serialNumberAC.SetText(_serialId, false);
        }

        public void SetLocation(string locationId)
        {
            // When only the location changes, the batch and serial now in the pickers are kept, or
            // the stored ones if the view does not exist yet.
            SetLocation(locationId, SerialId, BatchId);
        }

        public void SetLocation(string locationId, string serialId, string batchId)
        {
            _locationId = locationId ?? "";
            _serialId = serialId ?? "";
            _batchId = batchId ?? "";
            RefresView();
            // The listener is told after the pickers are refreshed, so the quantity is taken from
            // the new location's stock.
            quantityChangeListener?.OnQuantityChange(GetAvailableQuantity());
        }

        /// <summary>The stock on the location for the chosen batch and serial (an empty choice matches all).</summary>
        public decimal GetAvailableQuantity()
        {
            // If the location has batch B1 with 5 available and B2 with 3, the result is 8 with no
            // batch chosen and 5 with B1; a batch matching no row gives 0.
            return StockOnLocation()
                .Where(x => string.IsNullOrEmpty(BatchId) || x.TrackingBatchId == BatchId)
                .Where(x => string.IsNullOrEmpty(SerialId) || x.TrackingSerialId == SerialId)
                .Sum(x => x.Available);
        }

        /// <summary>
        /// A batch or serial the product is booked with must be given, and must be one of the listed
        /// ones unless new numbers are allowed.
        /// </summary>
        public bool IsSelectedValid()
        {
            var dimensions = Product?.ActiveTransactionDimensions;
            var stock = StockOnLocation().ToList();
            // An empty choice fails whenever its dimension is active, even if new numbers are
            // allowed. A dimension that is not active is never checked.
            if (dimensions?.BatchIdDimensionActive == true
                && (string.IsNullOrEmpty(BatchId) || (!EnableNewBatch && !stock.Any(x => x.TrackingBatchId == BatchId))))
            {
                return false;
            }
            if (dimensions?.SerialIdDimensionActive == true
                && (string.IsNullOrEmpty(SerialId) || (!EnableNewSerial && !stock.Any(x => x.TrackingSerialId == SerialId))))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Once the view exists the picker text is used, even if it was typed rather than picked
        /// from the list; before that, the stored value is used.
        /// </summary>
        private string BatchId => batchNumberAC?.Text ?? _batchId;

        private string SerialId => serialNumberAC?.Text ?? _serialId;

        private IEnumerable<DpabProductStock> StockOnLocation()
        {
            // Without a product the stock is empty, so the lists are empty and the quantity is 0.
            // An empty location id takes the stock of every location.
            return (Product?.ProductStock ?? new List<DpabProductStock>())
                .Where(x => string.IsNullOrEmpty(_locationId) || x.LocationId == _locationId);
        }

        private void Selection_Changed()
        {
            // Runs only when an item is picked from a list; typing alone does not report a new
            // quantity.
            quantityChangeListener?.OnQuantityChange(GetAvailableQuantity());
        }
    }
}

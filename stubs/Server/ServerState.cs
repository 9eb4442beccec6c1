// Business-server stand-in: the in-memory business database of the Galbemex services (Logistik,
// OO4Svc, AuthService, MainService, PrintService), started from the seed and changed by the calls
// the app makes, for the life of the process.
using Newtonsoft.Json.Linq;

namespace Logistik.Server
{
    public class ServerState
    {
        /// <summary>Every handler runs under this lock, so a call sees and leaves a consistent state.</summary>
        public readonly object Sync = new object();

        public JObject Seed { get; }

        /// <summary>Logged-in users: username (lower case) → handheld id.</summary>
        public Dictionary<string, string> Sessions { get; } = new Dictionary<string, string>();

        public ServerState(JObject seed)
        {
            Seed = seed;
        }

        /// <summary>A list section of the seed (created empty when missing).</summary>
        public JArray List(string name)
        {
            if (Seed[name] is JArray a)
                return a;
            a = new JArray();
            Seed[name] = a;
            return a;
        }

        /// <summary>An object section of the seed (created empty when missing).</summary>
        public JObject Section(string name)
        {
            if (Seed[name] is JObject o)
                return o;
            o = new JObject();
            Seed[name] = o;
            return o;
        }

        public IEnumerable<JObject> Items(string name) => List(name).OfType<JObject>();

        public JObject FindBy(string list, string field, string value) =>
            value == null ? null : Items(list).FirstOrDefault(q => string.Equals((string)q[field], value.Trim(), StringComparison.OrdinalIgnoreCase));

        public JObject Article(string articleNo) => FindBy("articles", "ArticleNo", articleNo);

        public JObject ArticleByBarcode(string barcode) => FindBy("articles", "Barcode", barcode);

        public JObject Customer(string customerNo) => FindBy("customers", "CustomerNo", customerNo);

        public JObject Supplier(string supplierNo) => FindBy("suppliers", "SupplierNo", supplierNo);

        /// <summary>Quantity on hand over all stock places.</summary>
        public double InStock(string articleNo) =>
            Items("stock").Where(q => Same(q["ArticleNo"], articleNo)).Sum(q => (double?)q["Quantity"] ?? 0);

        /// <summary>Quantity still to deliver on open sales orders.</summary>
        public double Reserved(string articleNo) =>
            Items("salesOrders").Where(o => !IsClosed(o)).SelectMany(o => RowsOf(o))
                .Where(r => Same(r["ArticleNo"], articleNo))
                .Sum(r => Math.Max(0, ((double?)r["QuantityOrdered"] ?? 0) - ((double?)r["QuantityDelivered"] ?? 0)));

        /// <summary>Quantity still to come in on open purchase orders.</summary>
        public double OnOrder(string articleNo) =>
            Items("purchaseOrders").Where(o => !IsClosed(o)).SelectMany(o => RowsOf(o))
                .Where(r => Same(r["ArticleNo"], articleNo))
                .Sum(r => Math.Max(0, ((double?)r["QuantityOrdered"] ?? 0) - ((double?)r["QuantityDelivered"] ?? 0)));

        public static IEnumerable<JObject> RowsOf(JObject order) => (order["Rows"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();

        public static bool IsClosed(JObject order) =>
            string.Equals((string)order["Status"], "Delivered", StringComparison.OrdinalIgnoreCase)
            || string.Equals((string)order["Status"], "Cancelled", StringComparison.OrdinalIgnoreCase);

        public static bool Same(JToken token, string value) =>
            token != null && value != null && string.Equals(((string)token)?.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>Number of decimals of a unit (from the unit register), 0 when unknown.</summary>
        public int Decimals(string unitCode) => (int?)FindBy("units", "Code", unitCode)?["NrOfDecimals"] ?? 0;
    }
}

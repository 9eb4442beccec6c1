namespace Logistik.Helpers
{
    public static class PurhcaseHelper
    {
        /// <summary>
        /// The purchase type named by an intent extra (a Defs.PurchaseTypes name); None when the
        /// text names none.
        /// </summary>
        public static Defs.PurchaseTypes GetPurchaseType(string purchaseType)
        {
            return Enum.TryParse(purchaseType, out Defs.PurchaseTypes type) ? type : Defs.PurchaseTypes.None;
        }
    }
}

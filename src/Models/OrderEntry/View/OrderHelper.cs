/*
 * Search field choices for orders (ten members) and for orders to deliver (one member).
 */
namespace Logistik.Models.OrderEntry.View
{
    public enum SearchOrderFields
    {
        Ordernr,
        Kundnr,
        Kundnamn,
        Orgnr,
        Orderdatum,
        Levdatum,
        Fakturanr,
        Smart,
        Varref,
        Levnamn
    }

    public enum SearchOrdersToDeliveryFields
    {
        Speditör
    }
}

/*
 * Result codes for a port-based communication sequence, plus order sorting keys and a sort
 * direction.
 */
namespace Logistik.Controllers

{
    public enum StarMicronicsCommunicationResult
    {
        Success,
        UnknownError,
        GetPortError,
        BeginCheckedBlockError,
        EndCheckedBlockError,
        GetParsedStatusError,
        WritePortError
    }

    /// <summary>
    /// Values start at 1, so default(OrderSorting), which is 0, matches no member; None is 5.
    /// </summary>
    public enum OrderSorting
    {
        ProductNo = 1,
        StockPlace = 2,
        PickedItems = 3,
        ProductNoDesc = 4,
        None = 5,
        PickedItemsStockPlace = 6,
        PickedItemsArticleNo = 7
    }
    public enum OrderSortingMode
    {
        Asc,
        Desc
    }
}

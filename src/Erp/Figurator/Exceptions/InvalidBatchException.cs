namespace Logistik.Erp.Figurator.Exceptions
{
    /// <summary>
    /// The batch given for a product is not valid.
    /// </summary>
    public class InvalidBatchException : Exception
    {
    }
}

namespace Logistik.Erp.Figurator.Exceptions
{
    /// <summary>
    /// Input that fails a journal/batch check; the message is shown to the user.
    /// </summary>
    public class ValidationFailedException : Exception
    {
        public ValidationFailedException(string message) : base(message)
        {
        }
    }
}

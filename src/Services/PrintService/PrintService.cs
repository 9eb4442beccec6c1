namespace PrintService
{
    /// <summary>
    /// Request and response types of the PrintService web service (JSON, names as on the wire).
    /// </summary>
    public class Template
    {
    }

    public class PrintArticleRequest
    {
    }

    public class PrintResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
    }
}

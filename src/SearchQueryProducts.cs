namespace Logistik
{
    /// <summary>
    /// A product search built from a scan or typed text, with the scanner buffer that goes on to
    /// the next screen.
    /// </summary>
    public class SearchQueryProducts
    {
        public string SearchName { get; set; }

        public TLogArtikelsokFalt SearchField { get; set; }

        public ScannerBuffer buffer { get; set; }
    }
}

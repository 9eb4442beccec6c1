namespace Logistik
{
    /// <summary>
    /// A supplier search: the text and the field it is matched against.
    /// </summary>
    public class SearchQuerySuppliers
    {
        public string SearchName { get; set; }

        public TLevSokFalt SearchField { get; set; }
    }
}

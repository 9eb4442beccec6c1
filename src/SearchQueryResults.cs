using System.Collections.Generic;

namespace Logistik
{
    /// <summary>
    /// Result of a supplier search; the items are read back with Cast.
    /// </summary>
    public class SearchQueryResults
    {
        public List<object> items { get; set; }
    }
}

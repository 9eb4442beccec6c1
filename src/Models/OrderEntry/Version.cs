namespace Logistik.Models.OrderEntry
{
    /// <summary>
    /// The business server's version; Release carries the revision number.
    /// </summary>
    public class Version
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }

        public int Release { get; set; }
    }
}

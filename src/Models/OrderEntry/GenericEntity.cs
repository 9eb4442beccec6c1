using SQLite;

namespace Logistik.Models.OrderEntry
{
    /// <summary>
    /// Base of the order-entry tables: an auto-numbered key and a soft-delete flag that stays null
    /// until it is set.
    /// </summary>
    public class GenericEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public bool? Removed { get; set; }
    }
}

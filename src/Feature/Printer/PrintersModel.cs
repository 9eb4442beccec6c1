using SQLite;

namespace Logistik.Feature.Printer
{
    /// <summary>
    /// A printer stored in SQLite (table PrintersModel).
    /// </summary>
    public class PrintersModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string PrinterName { get; set; }
        public string MacAddress { get; set; }
        public bool DefaultPrinter { get; set; }
        public bool PrintInDeliveryModule { get; set; }
    }
}

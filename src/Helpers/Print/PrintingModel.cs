namespace Logistik.Helpers.Print
{
    /// <summary>
    /// Print and e-mail options for an order document (order acknowledgement, delivery note,
    /// pick list).
    /// </summary>
    public class PrintingModel
    {
        public string AccessKey { get; set; }
        public string DocumentNo { get; set; }
        public bool OrderAckPrintDocument { get; set; }
        public string OrderAckPrinterName { get; set; }
        public string OrderAckMailTo { get; set; }
        public string OrderAckBcc { get; set; }
        public bool DeliveryNotePrintDocument { get; set; }
        public string DeliveryNotePrinterName { get; set; }
        public string DeliveryNoteMailTo { get; set; }
        public string DeliveryNoteBcc { get; set; }
        public bool PickListPrintDocument { get; set; }
        public string PickListPrinterName { get; set; }
        public string PickListMailTo { get; set; }
        public string PickListBcc { get; set; }
    }
}

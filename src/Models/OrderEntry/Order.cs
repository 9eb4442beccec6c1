using System;
using System.Collections.Generic;
using Logistik.Helpers;
using SQLite;

namespace Logistik.Models.OrderEntry
{
    /// <summary>
    /// An order kept on the device while it is entered. The head and the rows live in their own
    /// tables keyed by the order's Id; orderHead and OrderLines are filled when the order is read.
    /// An order loaded from the server carries its OrderNr, a new one has none.
    /// </summary>
    public class Order : GenericEntity
    {
        [MaxLength(30)]
        public string OrderNr { get; set; }

        [MaxLength(30)]
        public string CustomerNumber { get; set; }

        [MaxLength(100)]
        public string CustomerName { get; set; }

        public DateTime? DeliveryDate { get; set; }

        /// <summary>
        /// The order number the server gave when the order was saved there.
        /// </summary>
        public int? GalbemexDocumentNumber { get; set; }

        public DateTime ModifiedTimestamp { get; set; }

        [Ignore]
        public OrderHead orderHead { get; set; }

        [Ignore]
        public List<OrderLine> OrderLines { get; set; }

        public Order()
        {
            ModifiedTimestamp = DateTime.Now;
            OrderLines = new List<OrderLine>();
        }

        /// <summary>
        /// The order head with the business system's own field names; orderId is the Id of the
        /// order it belongs to.
        /// </summary>
        public class OrderHead : GenericEntity
        {
            [Indexed]
            public int orderId { get; set; }
            public int ordernr { get; set; }
            public string kundnr { get; set; }
            public string kundnamn { get; set; }
            public string orgNr { get; set; }
            public string adress { get; set; }
            public string adress2 { get; set; }
            public string postnr { get; set; }
            public string ort { get; set; }
            public string landkod { get; set; }
            public string land { get; set; }
            public string levnamn { get; set; }
            public string levadress { get; set; }
            public string levadress2 { get; set; }
            public string levpostnr { get; set; }
            public string levort { get; set; }
            public string levlandkod { get; set; }
            public string levland { get; set; }
            public string epost { get; set; }
            public string telefon1 { get; set; }
            public string telefon2 { get; set; }
            public string mobil { get; set; }
            public string fax { get; set; }
            public string bcc { get; set; }
            public string anteckning { get; set; }
            public string betalvillkor { get; set; }
            public string leveranssatt { get; set; }
            public string leveransvillkor { get; set; }
            public string levsatt { get; set; }
            public DateTime levdatum { get; set; }
            public string erref { get; set; }
            public string ertordernr { get; set; }
            public string erelektronisk_referenskod { get; set; }
            public string varref { get; set; }
            public string saljare { get; set; }
            public string saljare_kod { get; set; }
            public string projekt { get; set; }
            public string resultatenhet { get; set; }
            public string prislista { get; set; }
            public string valuta { get; set; }
            public int rating { get; set; }
            public string fakturanr { get; set; }
            public string offertnr { get; set; }
            public string restordernr { get; set; }
            public string ursrprorder { get; set; }
            public bool levererad { get; set; }
            public bool makulerad { get; set; }
            public bool ej_klar { get; set; }
            public bool fakturerad { get; set; }
            public bool ordererkannande { get; set; }
            public bool foljesedel { get; set; }
            public bool plocklista { get; set; }
            public bool extradokument { get; set; }
            public bool? ordererkannande_skicka_epost { get; set; }
            public string ordererkannande_epost_adress { get; set; }
            public string ordererkannande_bcc { get; set; }
            public bool? ordererkannande_skriv_ut { get; set; }
            public string ordererkannande_skrivare { get; set; }
            public bool? foljesedel_skicka_epost { get; set; }
            public string foljesedel_epost_adress { get; set; }
            public string foljesedel_bcc { get; set; }
            public bool? foljesedel_skriv_ut { get; set; }
            public string foljesedel_skrivare { get; set; }
            public bool? plocklista_skicka_epost { get; set; }
            public string plocklista_epost_adress { get; set; }
            public string plocklista_bcc { get; set; }
            public bool? plocklista_skriv_ut { get; set; }
            public string plocklista_skrivare { get; set; }
        }

        /// <summary>
        /// One row of an order on the device. A removed row stays in the table with Removed set.
        /// </summary>
        public class OrderLine
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }

            [Indexed]
            public int OrderId { get; set; }

            public int RowNumber { get; set; }

            /// <summary>
            /// The row number on the server for a row of a loaded order.
            /// </summary>
            public int GalbemexRowNumber { get; set; }

            public Defs.TypeOfRow RowType { get; set; }

            [MaxLength(30)]
            public string ArtNr { get; set; }

            public string Description { get; set; }

            public string TextRow { get; set; }

            [MaxLength(10)]
            public string Unit { get; set; }

            public decimal? QuantityOrdered { get; set; }

            /// <summary>
            /// The price the server gave, before any discount.
            /// </summary>
            public decimal? GalbemexPrice { get; set; }

            public decimal? Price { get; set; }

            public decimal? Discount { get; set; }

            public OrderHelper.DiscountModel.DiscountType DiscountType { get; set; }

            /// <summary>
            /// The unit price after the discount.
            /// </summary>
            public decimal? CalculatedPrice { get; set; }

            public decimal? TotalSumma { get; set; }

            public string Currency { get; set; }

            public decimal? Weight { get; set; }

            public string GroupNr { get; set; }

            public string GroupName { get; set; }

            public int KolliNr { get; set; }

            public Defs.LineSaveStates LineSaveState { get; set; }

            public bool Removed { get; set; }

            public DateTime CreatedTimestamp { get; set; }

            public DateTime ModifiedTimestamp { get; set; }
        }
    }
}

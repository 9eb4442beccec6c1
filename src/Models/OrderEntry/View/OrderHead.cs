/*
 * Holds an order head as a flat record with the field names kept on the device, built from a
 * server GetOrderResponse and optionally the order's Customer. The response head supplies the
 * order number, customer number and name, addresses, delivery date, references, seller code,
 * delivery way, project, profit centre and three status flags. A non-null Customer adds
 * organisation number, e-mail, phone numbers, fax and currency, and supplies the name only when
 * the head has none. Fields the factory does not set keep their defaults: null strings, false
 * flags, zero rating and null nullable flags.
 */
using System;
using OO4Service;

namespace Logistik.Models.OrderEntry.View
{
    /// <summary>
    /// The head of an order loaded from the server, with the business system's own field names
    /// (the same as the head stored on the device).
    /// </summary>
    public class OrderHead
    {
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
        /// <summary>
        /// Not nullable, so an order without a delivery date is stored here as DateTime.MinValue;
        /// code reading it must treat MinValue as "no date".
        /// </summary>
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
        /// <summary>
        /// Never set by CreateOrderHeadFromResponse, so a loaded head always has rating 0.
        /// </summary>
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
        /// <summary>
        /// The nullable flags can tell "not set" (null) apart from an explicit false.
        /// CreateOrderHeadFromResponse never sets them, so on a loaded head they stay null.
        /// </summary>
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

        /// <summary>
        /// The head of a loaded order: number, customer, addresses, dates, references, seller,
        /// way of delivery, project and status from the answer. Contact details, organisation
        /// number and currency come from the order's customer when it is given.
        /// </summary>
        public static OrderHead CreateOrderHeadFromResponse(GetOrderResponse resp, Customer customer)
        {
            // Read without a null check, so a response with no OrderHead throws
            // NullReferenceException here.
            var head = resp.OrderHead;
            // Values are copied as the response gives them, nulls included. saljare_kod takes
            // head.Seller while saljare stays null, and levsatt takes head.DeliveryWay while
            // leveranssatt stays null. Payment terms, notes, bcc, price list and the document
            // flags are not mapped at all.
            var result = new OrderHead
            {
                ordernr = head.OrderNr,
                kundnr = head.CustomerNr,
                kundnamn = head.Name,
                adress = head.Address,
                adress2 = head.Address2,
                postnr = head.ZipCode,
                ort = head.City,
                land = head.Country,
                landkod = head.CountryCode,
                levnamn = head.DeliveryName,
                levadress = head.DeliveryAddress,
                levadress2 = head.DeliveryAddress2,
                levpostnr = head.DeliveryZipCode,
                levort = head.DeliveryCity,
                levland = head.DeliveryCountry,
                levlandkod = head.DeliveryCountryCode,
                levdatum = head.DeliveryDate ?? DateTime.MinValue,
                erref = head.YourReferens,
                ertordernr = head.YourOrderNr,
                varref = head.OurReferens,
                saljare_kod = head.Seller,
                levsatt = head.DeliveryWay,
                projekt = head.Project,
                resultatenhet = head.ProfitCentre,
                levererad = head.Delivered,
                makulerad = head.Cancelled,
                ej_klar = head.Not_Done
            };

            // With a null customer, orgNr, epost, the phone fields, fax and valuta all stay null.
            // Nothing the head already set is overwritten either way.
            if (customer != null)
            {
                result.orgNr = customer.OrganisationNo;
                result.epost = customer.EmailAddress;
                result.telefon1 = customer.Telephone;
                result.telefon2 = customer.Telephone2;
                result.mobil = customer.MobileTelephone;
                result.fax = customer.Fax;
                result.valuta = customer.Currency;
                // The customer's name is only a fallback. A non-empty head name is kept, while a
                // null or "" name is replaced by customer.Name, which may itself be null.
                if (string.IsNullOrEmpty(result.kundnamn))
                    result.kundnamn = customer.Name;
            }

            // The caller receives a new instance each time; neither resp nor customer is changed.
            return result;
        }
    }
}

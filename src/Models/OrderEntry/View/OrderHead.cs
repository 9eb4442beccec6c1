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

        /// <summary>
        /// The head of a loaded order. Contact details, organisation number and currency that the
        /// order leaves empty are taken from its customer.
        /// </summary>
        public static OrderHead CreateOrderHeadFromResponse(GetOrderResponse resp, Customer customer)
        {
            var head = resp.OrderHead;
            var result = new OrderHead
            {
                ordernr = head.ordernr,
                kundnr = head.kundnr,
                kundnamn = head.kundnamn,
                orgNr = head.orgNr,
                adress = head.adress,
                adress2 = head.adress2,
                postnr = head.postnr,
                ort = head.ort,
                landkod = head.landkod,
                land = head.land,
                levnamn = head.levnamn,
                levadress = head.levadress,
                levadress2 = head.levadress2,
                levpostnr = head.levpostnr,
                levort = head.levort,
                levlandkod = head.levlandkod,
                levland = head.levland,
                epost = head.epost,
                telefon1 = head.telefon1,
                telefon2 = head.telefon2,
                mobil = head.mobil,
                fax = head.fax,
                bcc = head.bcc,
                anteckning = head.anteckning,
                betalvillkor = head.betalvillkor,
                leveranssatt = head.leveranssatt,
                leveransvillkor = head.leveransvillkor,
                levsatt = head.levsatt,
                levdatum = head.levdatum,
                erref = head.erref,
                ertordernr = head.ertordernr,
                erelektronisk_referenskod = head.erelektronisk_referenskod,
                varref = head.varref,
                saljare = head.saljare,
                saljare_kod = head.saljare_kod,
                projekt = head.projekt,
                resultatenhet = head.resultatenhet,
                prislista = head.prislista,
                valuta = head.valuta,
                rating = head.rating,
                fakturanr = head.fakturanr,
                offertnr = head.offertnr,
                restordernr = head.restordernr,
                ursrprorder = head.ursrprorder,
                levererad = head.levererad,
                makulerad = head.makulerad,
                ej_klar = head.ej_klar,
                fakturerad = head.fakturerad,
                ordererkannande = head.ordererkannande,
                foljesedel = head.foljesedel,
                plocklista = head.plocklista,
                extradokument = head.extradokument,
                ordererkannande_skicka_epost = head.ordererkannande_skicka_epost,
                ordererkannande_epost_adress = head.ordererkannande_epost_adress,
                ordererkannande_bcc = head.ordererkannande_bcc,
                ordererkannande_skriv_ut = head.ordererkannande_skriv_ut,
                ordererkannande_skrivare = head.ordererkannande_skrivare,
                foljesedel_skicka_epost = head.foljesedel_skicka_epost,
                foljesedel_epost_adress = head.foljesedel_epost_adress,
                foljesedel_bcc = head.foljesedel_bcc,
                foljesedel_skriv_ut = head.foljesedel_skriv_ut,
                foljesedel_skrivare = head.foljesedel_skrivare,
                plocklista_skicka_epost = head.plocklista_skicka_epost,
                plocklista_epost_adress = head.plocklista_epost_adress,
                plocklista_bcc = head.plocklista_bcc,
                plocklista_skriv_ut = head.plocklista_skriv_ut,
                plocklista_skrivare = head.plocklista_skrivare
            };

            if (customer != null)
            {
                if (string.IsNullOrEmpty(result.epost))
                    result.epost = customer.EmailAddress;
                if (string.IsNullOrEmpty(result.telefon1))
                    result.telefon1 = customer.Telephone;
                if (string.IsNullOrEmpty(result.telefon2))
                    result.telefon2 = customer.Telephone2;
                if (string.IsNullOrEmpty(result.mobil))
                    result.mobil = customer.MobileTelephone;
                if (string.IsNullOrEmpty(result.fax))
                    result.fax = customer.Fax;
                if (string.IsNullOrEmpty(result.orgNr))
                    result.orgNr = customer.OrganisationNo;
                if (string.IsNullOrEmpty(result.valuta))
                    result.valuta = customer.Currency;
            }

            return result;
        }
    }
}

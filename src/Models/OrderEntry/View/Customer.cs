/*
 * Holds one customer's invoice and delivery address, phone numbers, currency and contacts for
 * order entry. It is filled either from a single-customer lookup response or from one hit of a
 * customer search. Both factories copy the same twenty-two string fields one to one and build
 * through the constructor, so contacts always start as an empty list that the caller must fill.
 */
using System.Collections.Generic;
using OO4Service;

namespace Logistik.Models.OrderEntry.View
{
    /// <summary>
    /// The customer an order is entered for, with invoice and delivery address, currency and
    /// contacts.
    /// </summary>
    public class Customer
    {
        public string Nr { get; set; }
        public string Name { get; set; }
        public string OrganisationNo { get; set; }
        public string EmailAddress { get; set; }
        public string Telephone { get; set; }
        public string Telephone2 { get; set; }
        public string MobileTelephone { get; set; }
        public string Fax { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryZipCode { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryCountryCode { get; set; }
        public string DeliveryCountry { get; set; }
        public string Currency { get; set; }

        /// <summary>
        /// Never null after construction, because the constructor creates it. The factory methods
        /// build through that constructor in their object initializers, so their results also start
        /// with an empty list rather than null.
        /// </summary>
        public List<ContactsModel> ContactsModels { get; set; }

        public Customer()
        {
            // Created here so callers can add contacts without checking for null first.
            ContactsModels = new List<ContactsModel>();
        }

        /// <summary>
        /// Copies every field exactly as the response holds it, with no trimming or null checks, so
        /// null strings stay null. A null resp throws NullReferenceException on the first property
        /// read. Contacts are not part of the copy.
        /// </summary>
        public static Customer CreateFromGetCustomerRequest(GetCustomerResponse resp)
        {
            return new Customer
            {
                Nr = resp.Nr,
                Name = resp.Name,
                OrganisationNo = resp.OrganisationNo,
                EmailAddress = resp.EmailAddress,
                Telephone = resp.Telephone,
                Telephone2 = resp.Telephone2,
                MobileTelephone = resp.MobileTelephone,
                Fax = resp.Fax,
                Address = resp.Address,
                Address2 = resp.Address2,
                ZipCode = resp.ZipCode,
                City = resp.City,
                CountryCode = resp.CountryCode,
                Country = resp.Country,
                DeliveryName = resp.DeliveryName,
                DeliveryAddress = resp.DeliveryAddress,
                DeliveryAddress2 = resp.DeliveryAddress2,
                DeliveryZipCode = resp.DeliveryZipCode,
                DeliveryCity = resp.DeliveryCity,
                DeliveryCountryCode = resp.DeliveryCountryCode,
                DeliveryCountry = resp.DeliveryCountry,
                Currency = resp.Currency
            };
        }

        /// <summary>
        /// Gives the same field-by-field mapping as CreateFromGetCustomerRequest, but from one
        /// search hit. Nothing ties the two mappings together, so a field added to one factory must
        /// be added to the other as well.
        /// </summary>
        public static Customer CreateFromSearchCustomerRequest(SearchCustomerResponseItem resp)
        {
            return new Customer
            {
                Nr = resp.Nr,
                Name = resp.Name,
                OrganisationNo = resp.OrganisationNo,
                EmailAddress = resp.EmailAddress,
                Telephone = resp.Telephone,
                Telephone2 = resp.Telephone2,
                MobileTelephone = resp.MobileTelephone,
                Fax = resp.Fax,
                Address = resp.Address,
                Address2 = resp.Address2,
                ZipCode = resp.ZipCode,
                City = resp.City,
                CountryCode = resp.CountryCode,
                Country = resp.Country,
                DeliveryName = resp.DeliveryName,
                DeliveryAddress = resp.DeliveryAddress,
                DeliveryAddress2 = resp.DeliveryAddress2,
                DeliveryZipCode = resp.DeliveryZipCode,
                DeliveryCity = resp.DeliveryCity,
                DeliveryCountryCode = resp.DeliveryCountryCode,
                DeliveryCountry = resp.DeliveryCountry,
                Currency = resp.Currency
            };
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using OO4Service;

namespace Logistik.Models.OrderEntry.View
{
    /// <summary>
    /// A contact person of a customer.
    /// </summary>
    public class ContactsModel
    {
        public string Name { get; set; }

        public string EmailAddress { get; set; }

        public string Telephone { get; set; }

        /// <summary>
        /// The customer's contacts; an answer without contacts gives an empty list.
        /// </summary>
        public static List<ContactsModel> ConvertToContactModel(GetContactsResponse resp)
        {
            if (resp?.Items == null)
                return new List<ContactsModel>();

            return resp.Items.Select(c => new ContactsModel
            {
                Name = c.Name,
                EmailAddress = c.Email,
                Telephone = c.Telephone
            }).ToList();
        }
    }
}

/*
 * Holds one accounting year's id, its start and end dates, and a locked flag.
 */
using System;

namespace Logistik.Feature.Account.Models
{
    public class AccountYearModel
    {
        public string YearId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public bool Locked { get; set; }
    }
}

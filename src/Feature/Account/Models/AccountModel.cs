/*
 * Holds one account of a chart of accounts, tied to an accounting year and flagged active or
 * inactive.
 */
namespace Logistik.Feature.Account.Models
{
    public class AccountModel
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public string YearId{ get; set; }
        
        public bool IsActive { get; set; }

        /// <summary>
        /// A blank code gives an empty string; otherwise code 1930 with name Bank gives "1930 -
        /// Bank".
        /// </summary>
        public override string ToString()
        {

            if (string.IsNullOrWhiteSpace(Code)) return string.Empty;
            return $"{Code} - {Name}";
        }
    }
}

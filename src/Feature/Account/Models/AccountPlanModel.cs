/*
 * Indexes accounts by accounting year and maps calendar months to year ids, so an account can be
 * looked up by code and date. SetAccounts and SetYears must both be called before Init, and Init
 * must run before any lookup. Init fills every dictionary, and the Get and GetAccountsForYear
 * methods only read them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logistik.Feature.Account.Models
{
    public class AccountPlanModel
    {
        /// <summary>
        /// Key is year*100+month, so year 2000, month 7 gives 200007. The value is the id of the
        /// accounting year covering that month.
        /// </summary>
        private Dictionary<int, string> ByYearMonth = new Dictionary<int, string>();
        /// <summary>
        /// Holds one entry per known year. The list is null when that year has no accounts.
        /// </summary>
        private Dictionary<string, List<AccountModel>> ByYearId = new Dictionary<string, List<AccountModel>>();

        private Dictionary<string, List<AccountModel>> ByYearIdActive = new Dictionary<string, List<AccountModel>>();
        private IEnumerable<AccountYearModel> _years;

        private IEnumerable<AccountModel> accounts;

        public void SetAccounts(IEnumerable<AccountModel> accounts)
        {
            this.accounts = accounts;
        }

        public void SetYears(IEnumerable<AccountYearModel> years)
        {
            _years = years;
        }

        public void Init()
        {
            try
            {
                // Each year id is added once, and a duplicate YearId throws ArgumentException, so
                // Init can run only once per instance. Years are keyed first so that accounts
                // whose YearId matches no year are silently dropped.
                foreach (var year in _years) ByYearId.Add(year.YearId, null);

                foreach (var account in accounts.ToArray().GroupBy(q => q.YearId))
                    if (ByYearId.ContainsKey(account.Key))
                        ByYearId[account.Key] = account.ToList();

                // Steps from StartDate one month at a time while the step is not past EndDate.
                // With a start on day 15 and an end on day 14, the last month is left out. A month
                // already mapped by an overlapping year makes Add throw.
                foreach (var year in _years)
                {
                    var start = 0;
                    while (true)
                    {
                        var curdt = year.StartDate.AddMonths(start);
                        if (curdt > year.EndDate) break;
                        var curval = curdt.Year * 100 + curdt.Month;
                        ByYearMonth.Add(curval, year.YearId);

                        start++;
                    }
                }

                ByYearIdActive = new Dictionary<string, List<AccountModel>>();

                // Years without accounts keep a null active list rather than an empty one.
                foreach (var key in ByYearId.Keys)
                    ByYearIdActive.Add(key, ByYearId[key]?.Where(q => q.IsActive).ToList());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when the month lies in no known year.
        /// </summary>
        public string GetYearId(DateTime dt)
        {
            var year = dt.Year * 100 + dt.Month;
            if (ByYearMonth.ContainsKey(year))
                return ByYearMonth[year];
            return null;
        }

        /// <summary>
        /// An unknown yearid throws KeyNotFoundException from the indexer. A year with no accounts
        /// gives null, and the first account with a matching code is returned.
        /// </summary>
        public AccountModel Get(string account, string yearid)
        {
            return ByYearId[yearid]?.Where(q => q.Code == account).FirstOrDefault();
        }

        public AccountModel Get(string account, DateTime dt)
        {
            var yearid = GetYearId(dt);
            if (yearid == null)
                return null;
            return Get(account, yearid);
        }

        public IEnumerable<AccountModel> GetAccountsForYear(DateTime dt, bool onlyActiveAccounts = true)
        {
            var year = GetYearId(dt);
            if (year == null)
                return null;

            return GetAccountsForYear(year, onlyActiveAccounts);
        }

        /// <summary>
        /// Returns null both for an unknown yearid and for a year that has no accounts. Unlike Get,
        /// an unknown yearid does not throw.
        /// </summary>
        public IEnumerable<AccountModel> GetAccountsForYear(string yearid, bool onlyActiveAccounts = true)
        {
            if (onlyActiveAccounts)
            {
                if (ByYearIdActive.ContainsKey(yearid))
                    return ByYearIdActive[yearid];
            }
            else
            {
                if (ByYearId.ContainsKey(yearid))
                    return ByYearId[yearid];
            }

            return null;
        }
    }
}

/*
 * UserData holds one user's login identity, credentials, session times, login state, printing
 * defaults and flags. It has no logic, and its empty constructor leaves strings and times null and
 * numbers 0.
 */
using System;

namespace Logistik.Models
{
    public class UserData
    {
        public UserData()
        {
        }
        public int UserId { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Salesman_User { get; set;}
        public string Ourreference_User { get; set;}
        public string Password { get; set; }
        public string HandheldId { get; set; }
        /// <summary>
        /// A null time means that moment was never set.
        /// </summary>
        public DateTime? LastTimeLoggedIn { get; set; }
        public DateTime? TimeToLogOut { get; set; }
        public DateTime? LastSleepTime { get; set; }
        public int LogInState { get; set; }

        public string PrintServiceStandardTemplate { get; set; }
        public string ShipmentStandardPrinter { get; set; }

        /// <summary>
        /// RememberMe and IsCurrentUser are independent flags that both start false.
        /// </summary>
        public bool RememberMe { get; set; }
        public bool IsCurrentUser { get; set; }
    }
}

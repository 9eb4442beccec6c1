/*
 * Stores one signed-in user as a sqlite-net row: credentials, contact and reference fields,
 * session times and per-user print defaults. The nullable DateTime columns hold NULL when a time
 * was never recorded, and the MaxLength attributes set column sizes when sqlite-net creates the
 * table.
 */
using System;
using SQLite;

namespace Logistik.Models
{
    public class LoginModel
    {
        [AutoIncrement]
        [PrimaryKey]
        [NotNull]
        public int Id { get; set; }

        [MaxLength(50)]
        public string Username { get; set; }

        [MaxLength(50)]
        public string Password { get; set; }

        public DateTime LoginDate { get; set; }

        [MaxLength(70)]
        public string Email { get; set; }

        [MaxLength(10)]
        public string SalesMan { get; set; }

        [MaxLength(50)]
        public string OurRef { get; set; }

        public bool RememberMe { get; set; }

        public bool IsCurrentUser { get; set; }

        public string HandheldId { get; set; }

        public DateTime? LastTimeLoggedIn { get; set; }

        public DateTime? TimeToLogOut { get; set; }

        public DateTime? LastSleepTime { get; set; }

        public int UserId { get; set; }

        public string PrintServiceStandardTemplate { get; set; }

        public string ShipmentStandardPrinter { get; set; }
    }
}

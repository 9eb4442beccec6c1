/*
 * A SQLite table row for one stored server connection: the pieces of its address, its access key,
 * its ServerType, and per-server choices such as company, warehouse, language and posting or
 * export settings.
 */
using Logistik.Common.Enums;
using SQLite;

namespace Logistik.Feature.Settings
{
    /// <summary>
    /// One stored server connection (table SettingsServerModel). Only the row with ActiveOne set
    /// is used for calls.
    /// </summary>
    public class SettingsServerModel
    {
        /// <summary>
        /// SQLite assigns Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string AddressToShow { get; set; }
        public string OurServer { get; set; }
        public string Protocol { get; set; }
        public string ServerAddress { get; set; }
        public string Port { get; set; }
        public string Port1 { get; set; }
        public string Suffix { get; set; }
        public string AccessKey { get; set; }
        public string ServersFullAddress { get; set; }
        /// <summary>
        /// ActiveOne marks the row the other code reads as the active server.
        /// </summary>
        public bool ActiveOne { get; set; }
        public bool NewAddress { get; set; }
        public ServerType ServerType { get; set; }
        public string CompanyId { get; set; }
        public string WarehouseId { get; set; }
        public string FinancialPostForStockTake { get; set; }
        public string PickingWithFraktExportSetting { get; set; }
        public string Language { get; set; }
        public string ServerVersion { get; set; }

        /// <summary>
        /// True only for ServerType.Figurator, and false for every other type.
        /// </summary>
        public bool IsFiguratorConnection()
        {
            return ServerType == ServerType.Figurator;
        }
    }
}

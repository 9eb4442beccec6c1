/*
 * Answers questions about the active setup from locally stored server settings: whether a given
 * server type is active, whether freight export is used in picking, and whether the stored company
 * name contains certain substrings.
 */
using LogistikService;
using Logistik;
using Logistik.Common.Enums;
using Logistik.Controllers;
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Logistik.Helpers
{
    public class ErpHelper
    {
        public static bool IsFiguratorActive
        {
            get
            {
                return SQLiteController.IsServerTypeActive(ServerType.Figurator);
            }
        }
        public static bool IsGalbemexActive
        {
            get
            {
                return SQLiteController.IsServerTypeActive(ServerType.Galbemex);
            }
        }

        public static bool UsingFraktExport()
        {
            var settings = SQLiteController.GetActiveServerByServerType(ServerType.Figurator);
            // Only the exact, case-sensitive value "Ja" turns freight export on.
            return  settings.PickingWithFraktExportSetting == "Ja" ;
        }

        public static bool IsAgri()
        {
            var conm = SQLiteController.GetCompanyNameFromServerSettings();
            // The name is lowercased first, so the substring test ignores case.
            if(conm.ToLower().Contains("agri"))
            {
                return true;
            }
            return false;
        }

        public static bool IsAgriOrDemo()
        {
            var conm = SQLiteController.GetCompanyNameFromServerSettings();
            // Same lowercased test as IsAgri, with one more accepted substring.
            if (conm.ToLower().Contains("agri") || conm.ToLower().Contains("bic"))
            {
                return true;
            }
            return false;
        }
    }
}

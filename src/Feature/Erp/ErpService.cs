/*
 * Tells which ServerType the active stored server has, asking SQLiteController on every call with
 * nothing cached.
 */
using Logistik.Common.Enums;
using Logistik.Controllers;

namespace Logistik.Feature.Erp
{
    /// <summary>
    /// Which business system the active server row talks to.
    /// </summary>
    public class ErpService
    {
        public ServerType ActiveServerType()
        {
            // With no active server row, the type falls back to ServerType.Galbemex.
            return SQLiteController.GetActiveServer()?.ServerType ?? ServerType.Galbemex;
        }

        public bool IsActiveServerTypeGalbemex()
        {
            return SQLiteController.IsServerTypeActive(ServerType.Galbemex);
        }

        public bool IsActiveServerTypeFigurator()
        {
            return SQLiteController.IsServerTypeActive(ServerType.Figurator);
        }
    }
}

/*
 * Formats optional decimals as short text using the culture in Defs.LOCALE.
 */
using Logistik.Common;

namespace Logistik.Common.Helpers
{
    public class StringHelper
    {
        internal static string AsFormattedDecimal(decimal? p)
        {
            // A null value prints as "0", the same as zero.
            if (!p.HasValue)
            {
                return "0";
            }

            return (p.Value).ToString("0.##", Defs.LOCALE); // rounds to two decimal places, and strips any trailing zeros.
        }
    }
}

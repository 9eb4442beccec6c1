/*
 * Extension methods that parse numbers typed with comma, dot or semicolon decimal marks and format
 * numbers using Swedish culture (sv-SE). The parsers return zero instead of throwing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Logistik.Helpers
{
    public static class SVCultureInvaraint
    {
        public static decimal ConvertToDecimalCultureInfo(this string decvalue)
        {
            try
            {
                
                if (!string.IsNullOrEmpty(decvalue))
                {
                    // After the three replacements a comma, semicolon or dot all end up as ".",
                    // and whitespace is removed, so "1 234,50" becomes "1234.50" and parses as
                    // 1234.50 with the invariant culture.
                    var d = decimal.Parse(Regex.Replace(decvalue.Replace(".", ",").Replace(";", ",").Replace(",", "."), @"\s", ""), NumberStyles.Currency, CultureInfo.InvariantCulture);
                    return d;
                }
                return decimal.Zero;
            }
            catch (Exception ex)
            {
                // Unparseable input returns zero, the same as null or empty input.
                return decimal.Zero;
            }
        }

        public static double ConvertToDouble(this string doubleval)
        {
            try
            {
                
                if (!string.IsNullOrEmpty(doubleval))
                {
                    // Uses the same normalisation as ConvertToDecimalCultureInfo, with double as
                    // the result type.
                    return double.Parse(Regex.Replace(doubleval.Replace(".", ",").Replace(";", ",").Replace(",", "."), @"\s", ""), NumberStyles.Currency, CultureInfo.InvariantCulture);
                }
                return 0;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        public static string ToStringCultureInfoNonZero(this decimal decval)
        {
            CultureInfo culture = new CultureInfo("sv-SE");
            // Decimal equality compares value, so 0.00m also counts as zero and gives an empty
            // string. 2.5m gives "2,5".
            if (decval != decimal.Zero)
             return decval.ToString(culture);
            return string.Empty;
        }

        public static string ToString_With_Predefinied_Decimals(this decimal? d, int? nrOfDecimals = null)
        {
            try
            {
                var culture = new CultureInfo("sv-SE");
                StringBuilder sb = new StringBuilder();
                sb.Append("N");
                if (d.HasValue)
                {
                    // With a decimal count the "N" format is used. For example "N2" in sv-SE gives
                    // grouped digits and a comma, so 1234.5 becomes "1 234,50". Without a count,
                    // plain culture formatting is used with no grouping.
                    if (nrOfDecimals.HasValue)
                    {
                        sb.Append(nrOfDecimals.Value);
                        return d.Value.ToString(sb.ToString(), culture);
                    }                            
                    else    
                        return d.Value.ToString(culture);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
           
            // Reached only when the value is null.
            return string.Empty;
        }

        /// <summary>
        /// Forwards to the nullable overload, so a non-null value always has a result.
        /// </summary>
        public static string ToString_With_Predefinied_Decimals(this decimal d, int? nrOfDecimals = null) => ToString_With_Predefinied_Decimals((decimal?)d, nrOfDecimals);

        /// <summary>
        /// Formats the same way as the nullable decimal overload, but nrOfDecimals must be passed
        /// here because it has no default.
        /// </summary>
        public static string ToString_With_Predefinied_Decimals(this double? d, int? nrOfDecimals)
        {
            var culture = new CultureInfo("sv-SE");
            StringBuilder sb = new StringBuilder();
               sb.Append("N");
            if (d.HasValue)
            {
                if (nrOfDecimals.HasValue)
                {
                    sb.Append(nrOfDecimals);
                    return d.Value.ToString(sb.ToString(), culture);
                }
                else
                    return d.Value.ToString(culture);
            }
            return string.Empty;
        }
    }
}

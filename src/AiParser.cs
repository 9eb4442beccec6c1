using System;
using System.Collections.Generic;
using System.Linq;

namespace Logistik
{
    /// <summary>
    /// Splits a GS1 element string (GS1-128, GS1 DataMatrix, GS1 QR) into its application
    /// identifiers. The data comes without the symbology identifier; a variable-length field ends
    /// at a GS (FNC1, char 29) or at the end of the data.
    /// </summary>
    public class AiParser
    {
        public const char GroupSeparator = '\u001d';

        /// <summary>
        /// One family of application identifiers: the digits that name it, the length of the whole
        /// identifier, and the length of its data (Fixed, or up to Max when not fixed).
        /// </summary>
        private class AiDefinition
        {
            public string Prefix;
            public int AiLength;
            public int Fixed;
            public int Max;
            public bool Numeric;
        }

        private static readonly List<AiDefinition> definitions = new List<AiDefinition>
        {
            Fix("00", 2, 18), Fix("01", 2, 14), Fix("02", 2, 14), Fix("03", 2, 14),
            Var("10", 2, 20),
            Fix("11", 2, 6), Fix("12", 2, 6), Fix("13", 2, 6), Fix("15", 2, 6), Fix("16", 2, 6), Fix("17", 2, 6),
            Fix("20", 2, 2), Var("21", 2, 20), Var("22", 2, 20),
            Var("235", 3, 28), Var("240", 3, 30), Var("241", 3, 30), Var("242", 3, 6, true), Var("243", 3, 20),
            Var("250", 3, 30), Var("251", 3, 30), Var("253", 3, 30), Var("254", 3, 20), Var("255", 3, 25),
            Var("30", 2, 8, true),
            Fix("31", 4, 6), Fix("32", 4, 6), Fix("33", 4, 6), Fix("34", 4, 6), Fix("35", 4, 6), Fix("36", 4, 6),
            Var("37", 2, 8, true),
            Var("390", 4, 15, true), Var("391", 4, 18, true), Var("392", 4, 15, true), Var("393", 4, 18, true),
            Fix("394", 4, 4), Fix("395", 4, 6),
            Var("400", 3, 30), Var("401", 3, 30), Fix("402", 3, 17), Var("403", 3, 30),
            Fix("410", 3, 13), Fix("411", 3, 13), Fix("412", 3, 13), Fix("413", 3, 13),
            Fix("414", 3, 13), Fix("415", 3, 13), Fix("416", 3, 13), Fix("417", 3, 13),
            Var("420", 3, 20), Var("421", 3, 12), Fix("422", 3, 3), Var("423", 3, 15, true),
            Fix("424", 3, 3), Var("425", 3, 15, true), Fix("426", 3, 3), Var("427", 3, 3),
            Fix("7001", 4, 13), Var("7002", 4, 30), Fix("7003", 4, 10), Var("7004", 4, 4, true),
            Var("7005", 4, 12), Fix("7006", 4, 6), Var("7007", 4, 12, true), Var("7008", 4, 3),
            Var("7009", 4, 10), Var("7010", 4, 2), Var("702", 4, 20), Var("703", 4, 30), Fix("7040", 4, 4, false),
            Var("710", 3, 20), Var("711", 3, 20), Var("712", 3, 20), Var("713", 3, 20), Var("714", 3, 20), Var("715", 3, 20),
            Fix("8001", 4, 14), Var("8002", 4, 20), Var("8003", 4, 30), Var("8004", 4, 30), Fix("8005", 4, 6),
            Fix("8006", 4, 18), Var("8007", 4, 34), Var("8008", 4, 12, true), Var("8010", 4, 30), Var("8011", 4, 12, true),
            Var("8012", 4, 20), Var("8013", 4, 25), Fix("8017", 4, 18), Fix("8018", 4, 18), Var("8019", 4, 10, true),
            Var("8020", 4, 25), Fix("8026", 4, 18), Var("8110", 4, 70), Fix("8111", 4, 4), Var("8112", 4, 70), Var("8200", 4, 70),
            Var("90", 2, 30), Var("91", 2, 90), Var("92", 2, 90), Var("93", 2, 90), Var("94", 2, 90),
            Var("95", 2, 90), Var("96", 2, 90), Var("97", 2, 90), Var("98", 2, 90), Var("99", 2, 90),
        };

        private static AiDefinition Fix(string prefix, int aiLength, int length, bool numeric = true)
        {
            return new AiDefinition { Prefix = prefix, AiLength = aiLength, Fixed = length, Max = length, Numeric = numeric };
        }

        private static AiDefinition Var(string prefix, int aiLength, int max, bool numeric = false)
        {
            return new AiDefinition { Prefix = prefix, AiLength = aiLength, Fixed = 0, Max = max, Numeric = numeric };
        }

        private Dictionary<string, string> elements = new Dictionary<string, string>();

        public void Init()
        {
            elements = new Dictionary<string, string>();
        }

        /// <summary>
        /// True when the whole text is a sequence of known application identifiers with data of
        /// the right length. The elements are kept for GetAiCode; a failed match keeps none.
        /// </summary>
        public bool Match(string barcode)
        {
            Init();
            if (string.IsNullOrEmpty(barcode))
                return false;

            var found = new Dictionary<string, string>();
            int pos = 0;
            // A leading FNC1 only marks the data as GS1.
            while (pos < barcode.Length && barcode[pos] == GroupSeparator)
                pos++;

            while (pos < barcode.Length)
            {
                var def = FindDefinition(barcode, pos);
                if (def == null || pos + def.AiLength > barcode.Length)
                    return false;

                string ai = barcode.Substring(pos, def.AiLength);
                if (!ai.All(char.IsDigit))
                    return false;
                pos += def.AiLength;

                string data;
                if (def.Fixed > 0)
                {
                    if (pos + def.Fixed > barcode.Length)
                        return false;
                    data = barcode.Substring(pos, def.Fixed);
                    pos += def.Fixed;
                }
                else
                {
                    int end = barcode.IndexOf(GroupSeparator, pos);
                    if (end < 0)
                        end = barcode.Length;
                    data = barcode.Substring(pos, end - pos);
                    pos = end;
                    if (data.Length == 0 || data.Length > def.Max)
                        return false;
                }

                if (def.Numeric && !data.All(char.IsDigit))
                    return false;
                if (data.Any(char.IsControl))
                    return false;

                // Some printers also put a separator after a fixed-length field.
                while (pos < barcode.Length && barcode[pos] == GroupSeparator)
                    pos++;

                found[ai] = data;
            }

            if (found.Count == 0)
                return false;

            elements = found;
            return true;
        }

        private static AiDefinition FindDefinition(string barcode, int pos)
        {
            // The longest known prefix decides, so 7001 wins over 70 and 390n over 39.
            for (int len = 4; len >= 2; len--)
            {
                if (pos + len > barcode.Length)
                    continue;
                string prefix = barcode.Substring(pos, len);
                var def = definitions.FirstOrDefault(d => d.Prefix == prefix);
                if (def != null)
                    return def;
            }
            return null;
        }

        /// <summary>
        /// The identifiers of the last successful Match.
        /// </summary>
        public AiCode GetAiCode()
        {
            return new AiCode
            {
                SSCC = Element("00"),
                GTIN = Element("01"),
                GTINorContent = Element("02"),
                Batchnr = Element("10"),
                Serial = Element("21"),
                BestByDate = Element("15"),
                ExpireDate = Element("17"),
                Quantity = Element("30"),
                ContentQuantity = Element("37"),
                NetWeightKg = Measure("310"),
                LengthM = Measure("311"),
                NetVolumeL = Measure("315")
            };
        }

        /// <summary>
        /// A measure AI (three digits, then n, then six digits): the six digits with n decimals.
        /// </summary>
        private decimal? Measure(string ai)
        {
            var key = elements.Keys.FirstOrDefault(k => k.Length == 4 && k.StartsWith(ai));
            if (key == null)
                return null;
            int decimals = key[3] - '0';
            return decimal.Parse(elements[key]) / (decimal)Math.Pow(10, decimals);
        }

        private string Element(string ai)
        {
            return elements.TryGetValue(ai, out var value) ? value : null;
        }
    }
}

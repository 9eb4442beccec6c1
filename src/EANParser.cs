using System.Linq;

namespace Logistik
{
    /// <summary>
    /// Reads EAN-13 codes. Codes starting with 2 are in-store codes laid out as
    /// 2 T AAAAA VVVVV C: the second digit T gives the kind (0 to 2 price in öre, 3 to 6 weight in
    /// grams, 7 to 9 no amount), AAAAA is the article, VVVVV the amount and C the check digit.
    /// This is the same split by second digit as the scanner's EAN_Price / EAN_Weight symbology.
    /// </summary>
    public class EANParser
    {
        /// <summary>
        /// True for 13 digits whose last digit is the EAN check digit of the first twelve.
        /// </summary>
        public bool Match(string barcode)
        {
            if (string.IsNullOrEmpty(barcode) || barcode.Length != 13 || !barcode.All(char.IsDigit))
                return false;

            return CheckDigit(barcode.Substring(0, 12)) == barcode[12] - '0';
        }

        /// <summary>
        /// EAN/GTIN check digit: weights 3 and 1 from the right, then up to the next ten.
        /// </summary>
        private static int CheckDigit(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int digit = digits[digits.Length - 1 - i] - '0';
                sum += i % 2 == 0 ? digit * 3 : digit;
            }
            return (10 - sum % 10) % 10;
        }

        /// <summary>
        /// Takes a code that Match accepted apart.
        /// </summary>
        public EanBarcode GetBarcode(string barcode)
        {
            var result = new EanBarcode { TypeOfBarcode = EanBarcode.BarcodeType.EAN };
            if (barcode[0] != '2')
                return result;

            int kind = barcode[1] - '0';
            result.CompositeArtno = barcode.Substring(2, 5);

            if (kind <= 2)
            {
                result.TypeOfBarcode = EanBarcode.BarcodeType.EAN_Price;
            }
            else if (kind <= 6)
            {
                result.TypeOfBarcode = EanBarcode.BarcodeType.EAN_Weight;
                result.Quantity = decimal.Parse(barcode.Substring(7, 5)) / 1000m;
            }
            else
            {
                result.TypeOfBarcode = EanBarcode.BarcodeType.None;
            }
            return result;
        }
    }
}

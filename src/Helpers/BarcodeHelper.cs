/*
 * Turns scanned barcode text into product search queries and decodes server settings from a QR
 * code. A GS1 scan is first checked with AiParserVerifyBarcode, and the parser it returns is
 * passed to GS1_Read_Create_SearchQuery. An EAN scan is checked with EANParserVerifyBarcode, and
 * its parser is passed to EAN_Read_Create_SearchQuery. Other scans go to
 * SimpleBarcodes_Read_CreateSearchQuery. Every query searches the barcode field and carries a
 * ScannerBuffer tagged with the barcode kind and the requesting activity.
 * SetCorrectArticlesScannedBasedByUnit later picks the article count from such a buffer and the
 * article's unit.
 */
using Java.Util;
using Logistik.Barcode;
using Logistik.Common.Helpers;
using Logistik.Controllers;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace Logistik.Helpers
{
    public class BarcodeHelper
    {
        public static string ExtractBarcode128(string p)
        {
            // The input must contain this marker. With a limit of 2 the split stops after the
            // first marker, so "x]C1123]C1y" gives "123]C1y".
            string[] sep = new[] { "]C1" };
            return p.Split(sep, 2, StringSplitOptions.None)[1];
        }
        public static QRCodeInfoData PopulateQRCodeServerInfo(string BarcodeData)
        {
            try
            {
                // Backslashes are removed before parsing, so escaped quotes in the scanned JSON
                // become plain quotes.
                var payload = BarcodeData.Replace("\\", string.Empty);

                var qrcodeinfo = new QRCodeInfoData();
                qrcodeinfo = JsonConvert.DeserializeObject<QRCodeInfoData>(payload);

                // The deserializer can return null without throwing, for example on an empty
                // payload; that case falls through to the null return below.
                if (qrcodeinfo != null)
                {
                    StringBuilder builder = new StringBuilder();

                    if (qrcodeinfo.HostName.StartsWith("http://"))
                    {
                        builder.Append(qrcodeinfo.HostName);

                    }
                    else
                    {
                        builder.Append("http://");
                        builder.Append(qrcodeinfo.HostName);
                    }
                    builder.Append(":");
                    builder.Append(qrcodeinfo.Port);
                    builder.Append("/");
                    builder.Append(qrcodeinfo.Message);

                    qrcodeinfo.FullURL = builder.ToString();
                    return qrcodeinfo;
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a missing HostName, is logged and the method returns
                // null, so callers must check for null.
                Android.Util.Log.Error("Decoding QRCode", ex.Message);
            }
            return null;
        }
        public static bool AiParserVerifyBarcode(Logistik.Barcode.BarcodeEventArgs e, out AiParser ai)
        {
            // The out parser is set before matching, so the caller gets an instance even when
            // false is returned.
            ai = new AiParser();
            ai.Init();
            try
            {
                var result = ai.Match(e.Barcode);
                return result;
            }
            catch
            {
                // A parser exception is reported as a non-match instead of reaching the caller.
                return false;
            }
        }
        public static bool EANParserVerifyBarcode(string barcode, out EANParser ep)
        {
            ep = new EANParser();
            try
            {
                var result = ep.Match(barcode);
                return result;
            }
            catch
            {
                return false;
            }
        }
        public static SearchQueryProducts EAN_Read_Create_SearchQuery(EANParser ep, string Barcode, Defs.Activity_Request_ScannerBuffer_Settings appName)
        {
            SearchQueryProducts searchquery;
            // The search query is built from the barcode kind the parser reports, and each branch
            // tags the buffer with the matching BCType.
            var barcode = ep.GetBarcode(Barcode);
            if (barcode.TypeOfBarcode == EanBarcode.BarcodeType.EAN)
            {
                searchquery = new SearchQueryProducts();

                searchquery.SearchName = Barcode;
                searchquery.SearchField = TLogArtikelsokFalt.streckkod;

                searchquery.buffer = ScannerBuffer.newInstance(BCType.EAN13, appName);
                searchquery.buffer.OriginalParsedBarcode = Barcode;
                searchquery.buffer.FullScannedBarcode = Barcode;
            }
            else if (barcode.TypeOfBarcode == EanBarcode.BarcodeType.EAN_Weight)
            {
                searchquery = new SearchQueryProducts();

                // For weight barcodes the search uses a normalised code instead of the scan:
                // CompositeArtno "12345" gives "201234500000". The full scan is still kept in
                // FullScannedBarcode.
                searchquery.SearchName = "20" + barcode.CompositeArtno + "00000";
                searchquery.SearchField = TLogArtikelsokFalt.streckkod;

                searchquery.buffer = ScannerBuffer.newInstance(BCType.EAN_WEIGHT, appName);
                searchquery.buffer.OriginalParsedBarcode = "20" + barcode.CompositeArtno + "00000";
                // Passing null for the decimals uses the plain Swedish format, so a quantity of
                // 1.5 is stored as "1,5".
                searchquery.buffer.Items[DataType.QUANTITY].Value = SVCultureInvaraint.ToString_With_Predefinied_Decimals(Convert.ToDecimal(barcode.Quantity), null);
                searchquery.buffer.FullScannedBarcode = Barcode;
            }
            else if (barcode.TypeOfBarcode == EanBarcode.BarcodeType.EAN_Price)
            {
                searchquery = new SearchQueryProducts();

                searchquery.SearchName = Barcode;
                searchquery.SearchField = TLogArtikelsokFalt.streckkod;

                searchquery.buffer = ScannerBuffer.newInstance(BCType.EAN_PRICE, appName);
                searchquery.buffer.OriginalParsedBarcode = Barcode;
                searchquery.buffer.FullScannedBarcode = Barcode;
            }
            else //NONE
            {
                searchquery = new SearchQueryProducts();

                searchquery.SearchName = Barcode;
                searchquery.SearchField = TLogArtikelsokFalt.streckkod;

                searchquery.buffer = ScannerBuffer.newInstance(BCType.NONE, appName);
                searchquery.buffer.OriginalParsedBarcode = Barcode;
                searchquery.buffer.FullScannedBarcode = Barcode;
            }
            return searchquery;
        }
        public static SearchQueryProducts GS1_Read_Create_SearchQuery(Logistik.Barcode.BarcodeEventArgs e, AiParser ai, Defs.Activity_Request_ScannerBuffer_Settings appName)
        {
            try
            {
                SearchQueryProducts searchquery = new SearchQueryProducts();
                searchquery.SearchField = TLogArtikelsokFalt.streckkod;
                // The buffer starts as GS1. If no product code is found, it is replaced by a NONE
                // buffer below.
                searchquery.buffer = ScannerBuffer.newInstance(BCType.GS1, appName);
                searchquery.buffer.OriginalParsedBarcode = e.Barcode;
                searchquery.buffer.FullScannedBarcode = e.Barcode;

                var aicodes = ai.GetAiCode();
                if (!string.IsNullOrEmpty(aicodes.GTIN) || !string.IsNullOrEmpty(aicodes.GTINorContent)) // in some cipher, GTIN aicode is missing, change with content if this is the case
                {
                    // GTIN is preferred, and the fallback value is used only when GTIN is empty.
                    // The chosen code becomes both the search text and OriginalParsedBarcode,
                    // while FullScannedBarcode keeps the whole scan.
                    var result = string.IsNullOrEmpty(aicodes.GTIN) ? aicodes.GTINorContent : aicodes.GTIN;
                    searchquery.SearchName = result;
                    searchquery.buffer.OriginalParsedBarcode = result;
                    PopulateGS1_SacnnerBuffer(searchquery.buffer, aicodes);
                }
                else
                {
                    searchquery.buffer = ScannerBuffer.newInstance(BCType.NONE, appName);
                    searchquery.buffer.OriginalParsedBarcode = e.Barcode;
                    searchquery.buffer.FullScannedBarcode = e.Barcode;
                    searchquery.SearchName = e.Barcode;
                }
                return searchquery;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Copies only the non-empty GS1 values into the buffer, so buffer items with no matching
        /// value keep whatever they held.
        /// </summary>
        private static void PopulateGS1_SacnnerBuffer(ScannerBuffer buffer, AiCode aicodes)
        {
            try
            {
                if (!string.IsNullOrEmpty(aicodes.Batchnr))
                {
                    buffer.Items[DataType.BATCHNR].Value = aicodes.Batchnr;
                }
                if (!string.IsNullOrEmpty(aicodes.Serial))
                {
                    buffer.Items[DataType.SERIALNR].Value = aicodes.Serial;
                }
                // The best-before date is used first, and the expiry date fills the same
                // BESTBEFORE item only when no best-before date was given.
                if (!string.IsNullOrEmpty(aicodes.BestByDate))
                {
                    buffer.Items[DataType.BESTBEFORE].Value = DatePickerFragment.GetDateByFormat(aicodes.BestByDate);
                }
                else if (!string.IsNullOrEmpty(aicodes.ExpireDate))
                {
                    buffer.Items[DataType.BESTBEFORE].Value = DatePickerFragment.GetDateByFormat(aicodes.ExpireDate);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static SearchQueryProducts SimpleBarcodes_Read_CreateSearchQuery(Logistik.Barcode.BarcodeEventArgs e, Defs.Activity_Request_ScannerBuffer_Settings appName)
        {
            SearchQueryProducts searchquery = new SearchQueryProducts();
            searchquery.SearchName = e.Barcode;
            searchquery.SearchField = TLogArtikelsokFalt.streckkod;
            searchquery.buffer = ScannerBuffer.newInstance(BCType.NONE, appName);
            searchquery.buffer.OriginalParsedBarcode = e.Barcode;
            searchquery.buffer.FullScannedBarcode = e.Barcode;

            return searchquery;
          
        }

        /// <summary>
        /// ArticlesScanned = 0 == by default will be 1 below
        /// </summary>
        internal static int SetCorrectArticlesScannedBasedByUnit(string unit, ScannerBuffer scannerBuffer)
        {
            // The result is never below 1, except for GS1 and weight buffers, whose
            // ArticlesScanned is returned unchanged, even 0. Empty unit, null buffer or any
            // exception gives 1.
            try
            {
                if (!string.IsNullOrEmpty(unit) && scannerBuffer != null)
                {
                    if (scannerBuffer.BCType != BCType.GS1 && scannerBuffer.BCType != BCType.EAN_WEIGHT)
                    {
                        // The quantity is compared only when ArticlesScanned is non-zero. Equal
                        // values mean the count already matches the buffer's quantity and is kept.
                        bool hasSetBuffer = scannerBuffer.ArticlesScanned != 0 && Convert.ToDouble(scannerBuffer.ArticlesScanned) == Convert.ToDouble(scannerBuffer.Items[DataType.QUANTITY].Value);
                        if (!hasSetBuffer)
                        {
                            // Units from the piece-unit list take the buffer's quantity as the
                            // count. "3" gives 3, while "2,5" fails integer parsing, leaves 0 and
                            // becomes 1.
                            var existsInList = Defs.peaceUnits.Contains(unit.ToLower());
                            if (existsInList)
                            {
                                int qty = 1;
                                Int32.TryParse(scannerBuffer.Items[DataType.QUANTITY].Value, out qty);
                                return qty == 0 ? 1 : qty;
                            }
                            else
                            {
                                return scannerBuffer.ArticlesScanned == 0 ? 1 : scannerBuffer.ArticlesScanned;
                            }
                        }
                        else
                        {
                            return scannerBuffer.ArticlesScanned == 0 ? 1 : scannerBuffer.ArticlesScanned;
                        }
                    }
                    return scannerBuffer.ArticlesScanned;
                }
            }
            catch (Exception ex)
            {
               
            }
            return 1;
        }
    }
}

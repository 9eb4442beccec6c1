/*
 * Checks how a scan travels from each device make's scanner into the app, and how reads are
 * parsed. The end-to-end tests log a phone in and scan. They then read the running MainActivity's
 * BarcodeData and Symbology fields through reflection to see what reached it. The unit tests call
 * BarcodeHelper, AiParser and the EAN parser directly with GS1 and EAN data. A seed copy with AI
 * codes switched off shows that the server setting decides whether GS1 data is parsed at all.
 */
using System.Reflection;
using Logistik.Barcode;
using Logistik.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logistik.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// A GS1 read without separators: AI 01 with GTIN 07312345001011, AI 15 with 261231, then
        /// AI 10 with batch L2026-7 at the end. As the last field, the variable-length batch needs
        /// no terminator.
        /// </summary>
        const string Gs1 = "0107312345001011152612311" + "0L2026-7";

        static Phone LoggedIn(Server server, string make)
        {
            var phone = new Phone(make);
            phone.Do("start MainActivity");
            phone.Configure(server);
            phone.LogIn("anna", "Lager123");
            return phone;
        }

        static object MainScreen(Phone phone)
        {
            // Phone keeps its device in a private field, so reflection reaches it and then its
            // Activities. First throws if no MainActivity is open.
            var device = typeof(Phone).GetField("device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone);
            var activities = (System.Collections.IEnumerable)device.GetType().GetProperty("Activities").GetValue(device);
            return activities.Cast<object>().First(a => a.GetType().Name == "MainActivity");
        }

        [Theory]
        [InlineData("Intermec", "GS1_128")]
        [InlineData("FOXCONN", "GS1128")]
        [InlineData("CIPHERLAB", "GS1_128")]
        [InlineData("alps", "")]
        [InlineData("Zebra Technologies", "EAN128")]
        [InlineData("EET GROUP", "GS1_128")]
        public void Gs1ReadReachesOnBarcodeOnEachMake(string make, string symbology)
        {
            using var server = new Server();
            var phone = LoggedIn(server, make);
            // Every make gets the same data tagged GS1_128, but each reports its own Symbology
            // string, and one make is expected to report an empty one. All of them still open
            // article 10010 from the GTIN.
            var screen = phone.Do("scan " + Gs1 + " GS1_128");
            var main = MainScreen(phone);
            Assert.Equal(Gs1, main.GetType().GetField("BarcodeData").GetValue(main));
            Assert.Equal(symbology, main.GetType().GetField("Symbology").GetValue(main));
            Assert.Contains("artInfoArtNr TextView \"10010\"", screen);
        }

        [Fact]
        public void KeyboardWedgeMakeTypesTheReadIntoTheSearch()
        {
            using var server = new Server();
            var phone = LoggedIn(server, "HHG");
            phone.Do("menu menu_search", "select spinner1 2");
            var screen = phone.Do("scan 7312345001011");
            Assert.Contains("artInfoArtNr TextView \"10010\"", screen);
            // A keyboard-wedge make delivers the read as typed text into the search, so
            // MainActivity's BarcodeData is never set.
            Assert.Null(MainScreen(phone).GetType().GetField("BarcodeData").GetValue(MainScreen(phone)));
        }

        [Fact]
        public void CipherLabAimPrefixGivesTheSymbologyAndIsStripped()
        {
            using var server = new Server();
            var phone = LoggedIn(server, "CIPHERLAB");
            // The activity is fetched once, and its fields are read again after each scan.
            var main = MainScreen(phone);
            // The expected symbology is refined beyond what the scanner sent: two EAN-13 reads
            // become weight and price codes, and the others get the app's own names.
            foreach (var (data, sym, expected) in new[] { ("2312345012500", "EAN13", "EAN_Weight"), ("2012345019904", "EAN13", "EAN_Price"),
                ("4006381333931", "EAN13", "EAN13"), ("96385074", "EAN8", "EAN8"), ("ART10010", "CODE39", "Code_39") })
            {
                var screen = phone.Do("scan " + data + " " + sym);
                Assert.Equal(data, main.GetType().GetField("BarcodeData").GetValue(main));
                Assert.Equal(expected, main.GetType().GetField("Symbology").GetValue(main));
                // A read that opens article information is backed out of, so the next scan lands
                // on MainActivity again.
                if (screen.StartsWith("== Logistik.Activities.ArticleInformation"))
                    phone.Do("back");
            }
        }

        [Fact]
        public void Gs1ReadIsNotParsedWhereTheModuleDoesNotAllowAiCodes()
        {
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            // Turns AiCodeEnabled off in a copy of the seed and writes it to a unique temp file.
            // The server gets it through --seed, so seed.json itself stays unchanged.
            seed.SelectToken("settings.Logistik.ServerSettings.artinfo_settings.BarcodeTypesAllowed")["AiCodeEnabled"] = false;
            var path = Path.Combine(Path.GetTempPath(), "seed-noai-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, seed.ToString());
            using var server = new Server("--seed", path);
            var screen = LoggedIn(server, "CIPHERLAB").Do("scan " + Gs1 + " GS1_128");
            // The unparsed read is searched as it stands, finds no article, and leaves the phone
            // on MainActivity.
            Assert.StartsWith("== Logistik.MainActivity", screen);
            Assert.Contains("toast: Ingen artikel hittades:", screen);
        }

        [Fact]
        public void ExtractBarcode128TakesWhatFollowsTheFirstC1()
        {
            Assert.Equal("0107312345001011", BarcodeHelper.ExtractBarcode128("]C10107312345001011"));
            // Only the first ]C1 prefix is cut, and a later ]C1 stays in the data; data without
            // the prefix throws.
            Assert.Equal("10AB]C1CD", BarcodeHelper.ExtractBarcode128("]C110AB]C1CD"));
            Assert.ThrowsAny<Exception>(() => BarcodeHelper.ExtractBarcode128("0107312345001011"));
            Assert.Equal("4006381333931", BarcodeActivity.CLRS30BCRCV.ExtractBarcode("]E04006381333931"));
        }

        [Fact]
        public void Gs1AiCodesFillTheSearchAndTheBuffer()
        {
            var e = new BarcodeEventArgs { Barcode = "010731234500101115261231" + "10BATCH7\u001d" + "3012\u001d" + "21SN99", Symbology = "GS1_128" };
            Assert.True(BarcodeHelper.AiParserVerifyBarcode(e, out var ai));
            var code = ai.GetAiCode();
            Assert.Equal(("07312345001011", "BATCH7", "261231", "12", "SN99"), (code.GTIN, code.Batchnr, code.BestByDate, code.Quantity, code.Serial));
            var search = BarcodeHelper.GS1_Read_Create_SearchQuery(e, ai, Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            Assert.Equal("07312345001011", search.SearchName);
            Assert.Equal(BCType.GS1, search.buffer.BCType);
            Assert.Equal("BATCH7", search.buffer.Items[DataType.BATCHNR].Value);
            Assert.Equal("2026-12-31", search.buffer.Items[DataType.BESTBEFORE].Value);
            Assert.Equal("SN99", search.buffer.Items[DataType.SERIALNR].Value);

            // A content GTIN (AI 02) with its count (AI 37) and an SSCC; expiry fills best-before when none is given.
            Assert.True(new AiParser().Match("00373123450000000019" + "0207312345001011" + "17270131" + "3724"));
            var sscc = new AiParser();
            sscc.Match("00373123450000000019" + "0207312345001011" + "17270131" + "3724");
            Assert.Equal(("373123450000000019", "07312345001011", "24"), (sscc.GetAiCode().SSCC, sscc.GetAiCode().GTINorContent, sscc.GetAiCode().ContentQuantity));
            // AI 17's 270131 is written to BESTBEFORE as 2027-01-31, and the search uses the
            // content GTIN.
            var content = BarcodeHelper.GS1_Read_Create_SearchQuery(new BarcodeEventArgs { Barcode = "0207312345001011" + "17270131" }, Parsed("0207312345001011" + "17270131"), Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            Assert.Equal(("07312345001011", "2027-01-31"), (content.SearchName, content.buffer.Items[DataType.BESTBEFORE].Value));

            // Not GS1: an unknown AI, a fixed field cut short, a variable field too long.
            foreach (var bad in new[] { "7312345001011", "01073123450010", "10" + new string('A', 21) })
                Assert.False(BarcodeHelper.AiParserVerifyBarcode(new BarcodeEventArgs { Barcode = bad }, out _));
        }

        /// <summary>
        /// Fails the test at once when the data does not match, so a caller always gets a parser
        /// that holds the fields.
        /// </summary>
        static AiParser Parsed(string data)
        {
            var ai = new AiParser();
            Assert.True(ai.Match(data));
            return ai;
        }

        [Fact]
        public void EanWeightAndPriceCodes()
        {
            Assert.True(BarcodeHelper.EANParserVerifyBarcode("2312345012500", out var ep));
            var weight = BarcodeHelper.EAN_Read_Create_SearchQuery(ep, "2312345012500", Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            // A weight code is searched under 201234500000, not under the scanned digits. The
            // weight, 1.25, goes into QUANTITY as a Swedish-formatted decimal, and the full read
            // is kept as well.
            Assert.Equal(("201234500000", BCType.EAN_WEIGHT), (weight.SearchName, weight.buffer.BCType));
            Assert.Equal(1.25m, decimal.Parse(weight.buffer.Items[DataType.QUANTITY].Value, new System.Globalization.CultureInfo("sv-SE")));
            Assert.Equal("2312345012500", weight.buffer.FullScannedBarcode);

            var price = BarcodeHelper.EAN_Read_Create_SearchQuery(ep, "2012345019904", Defs.Activity_Request_ScannerBuffer_Settings.Logistik);
            // A price code is searched as scanned, and the same parser classes an ordinary EAN-13
            // as EAN.
            Assert.Equal(("2012345019904", BCType.EAN_PRICE), (price.SearchName, price.buffer.BCType));
            Assert.Equal(EanBarcode.BarcodeType.EAN, ep.GetBarcode("7312345001011").TypeOfBarcode);

            // A wrong check digit or length is not an EAN code.
            Assert.False(BarcodeHelper.EANParserVerifyBarcode("2312345012501", out _));
            // Twelve digits is the wrong length for EAN-13.
            Assert.False(BarcodeHelper.EANParserVerifyBarcode("731234500101", out _));
        }
    }
}

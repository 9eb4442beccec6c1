using System.Reflection;
using Xunit;

namespace Logistik.Tests
{
    public class ScanTests
    {
        const string Gs1 = "0107312345001011152612311" + "0L2026-7";

        static object MainScreen(Phone phone)
        {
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
            var phone = new Phone(make);
            phone.Do("start MainActivity");
            phone.Configure(server);
            var s0 = phone.LogIn("anna", "Lager123");
            var screen = phone.Do("scan " + Gs1 + " GS1_128");
            var main = MainScreen(phone);
            Assert.True(Gs1 == (string)main.GetType().GetField("BarcodeData").GetValue(main), s0 + screen);
            Assert.Equal(symbology, main.GetType().GetField("Symbology").GetValue(main));
            Assert.Contains("artInfoArtNr TextView \"10010\"", screen);
        }
    }
}

using Xunit;

namespace Logistik.Tests
{
    /// <summary>Issue 6: start, server settings, login, main menu and logout, on the Device.</summary>
    public class StartLoginTests
    {
        [Fact]
        public void ConfigureRestartsThroughLoadingToLogin()
        {
            using var server = new Server();
            var phone = new Phone();
            var screen = phone.Configure(server);
            Assert.Contains("Logistik.Activities.Login", screen);
            Assert.Contains("loginBtn", screen);
        }
    }
}

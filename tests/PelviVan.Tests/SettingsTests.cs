/*
 * Tests the standalone Settings page. Setting FirstRun before pressing Save on the main screen's
 * settings tab makes that Save open Settings. The page must show what is stored, save what its
 * controls hold and return to MainPage, reset to the defaults, and open LoadRemoteConfiguration.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace PelviVan.Tests
{
    public class SettingsTests : AppTest
    {
        [Fact]
        public void ShowsWhatIsStoredSavesResetsAndOpensLoadRemote()
        {
            SeedSettings();
            var main = Launch();
            Preferences.Set("FirstRun", true);
            Click(main.Children[2], "Save");
            var page = Assert.IsType<Settings>(Top);
            Assert.Equal("127.0.0.1", page.ForgeAddress.Text);
            Assert.True(page.IgnoreCert.IsToggled);
            Assert.False(page.InteralHTTPS.IsToggled);

            page.Username.Text = "viewer";
            page.FindByName<Switch>("HardwareDecode").IsToggled = true;
            Click(page, "Save");
            Assert.Equal("viewer", Preferences.Get("Username", ""));
            Assert.True(Preferences.Get("HardwareDecode", false));
            Assert.IsType<MainPage>(Top);

            // Pressing Reset on the page that was left still writes the defaults.
            Click(page, "Reset to Default");
            Assert.Equal("192.168.1.4", Preferences.Get("ForgeAddress", ""));
            Assert.Equal("admin", Preferences.Get("Username", ""));
            Assert.False(Preferences.Get("HardwareDecode", true));

            Click(page, "Load Remote Configuration");
            Assert.IsType<LoadRemoteConfiguration>(Top);
        }
    }
}

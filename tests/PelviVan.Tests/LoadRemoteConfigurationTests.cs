/*
 * Tests the page that loads the app's settings from a media router address. Each test seeds an
 * already set-up device, opens the page with the settings tab's Load Remote Configuration button
 * and types an address. A served configuration must be stored in preferences, close the page and
 * show up in the settings tab. An address where nothing is served, or an empty address, must raise
 * an alert and store nothing.
 */
using Launcher;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace PelviVan.Tests
{
    public class LoadRemoteConfigurationTests : AppTest
    {
        MainTabbed OpenFromTheSettingsTab(out LoadRemoteConfiguration page)
        {
            SeedSettings();
            var main = Launch();
            Click(main.Children[2], "Load Remote Configuration");
            page = Assert.IsType<LoadRemoteConfiguration>(Top);
            return main;
        }

        [Fact]
        public void StoresTheServedSettingsClosesAndTheTabShowsThem()
        {
            var main = OpenFromTheSettingsTab(out var page);
            var shown = page;

            page.FindByName<Entry>("MediaRouterAddress").Text = "127.0.0.1:" + HttpsPort;
            Phone.Run(() =>
            {
                Find<Button>(shown, b => b.Text == "Load Configuration File").SendClicked();
                // The main thread goes on while the Forge answers: the page is still open.
                Assert.Same(shown, Top);
            });

            Assert.Equal("8080", Preferences.Get("ForgePort", ""));
            Assert.Equal("operator", Preferences.Get("Username", ""));
            Assert.True(Preferences.Get("Stretch", false));
            Assert.False(Preferences.Get("UsageStats", true));
            Assert.Same(Application.Current.MainPage, Top);
            Assert.Equal("operator", Field<Entry>(main, "Username").Text);
            Assert.True(Field<Switch>(main, "Stretch").IsToggled);
        }

        [Fact]
        public void NothingServedAlertsFileNotFoundAndAnEmptyAddressAlertsAndStoresNothing()
        {
            OpenFromTheSettingsTab(out var page);
            var address = page.FindByName<Entry>("MediaRouterAddress");

            // The alerts expected below, in order, are File Not Found for this address and Error
            // for the empty one. The Username check passes only if the default admin was left
            // unstored.
            address.Text = "127.0.0.1:" + HttpsPort + "/media";
            Click(page, "Load Configuration File");
            address.Text = "";
            Click(page, "Load Configuration File");

            Assert.Equal(new[] { "File Not Found", "Error" }, System.Linq.Enumerable.Select(Alerts, a => a.Title));
            Assert.Equal("admin", Preferences.Get("Username", "admin"));
            Assert.Same(page, Top);
        }
    }
}

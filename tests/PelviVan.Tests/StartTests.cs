/*
 * Checks that a first launch with nothing seeded stores the defaults and clears FirstRun. It also
 * checks that the app's main page is a NavigationPage and that the main screen has three tabs in a
 * fixed order.
 */
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace PelviVan.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstLaunchStoresTheDefaultsOnceAndShowsTheMainScreen()
        {
            var main = Launch();

            Assert.False(Preferences.Get("FirstRun", true));
            Assert.Equal("192.168.1.4", Preferences.Get("ForgeAddress", ""));
            Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.Equal(new[] { "List View", "Map View", "Settings" }, main.Children.Select(tab => tab.Title));

            // The second Launch must leave a changed value alone, because FirstRun is already
            // false.
            Preferences.Set("ForgeAddress", "127.0.0.1");
            Launch();

            Assert.Equal("127.0.0.1", Preferences.Get("ForgeAddress", ""));
        }
    }
}

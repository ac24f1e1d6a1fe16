/*
 * Tests the tabbed main screen that Launch returns, covering its list tab, its map tab buttons and
 * its settings tab. Each test seeds stored settings, launches, reaches named controls through
 * Field, and then asserts on list rows, alerts, the player's media location and Preferences. Tests
 * that tap a row do it inside Phone.Run, so they can check the state before the Forge answers and
 * check it again once Phone.Run has returned.
 */
using System.Linq;
using Launcher;
using LibVLCSharp.Forms.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace PelviVan.Tests
{
    public class MainTabbedTests : AppTest
    {
        [Fact]
        public void ListsEachServedCameraUnderStaticThenPtz()
        {
            SeedSettings();

            var list = Field<ListView>(Launch(), "lstView");

            // The order is part of the rule: a static header, then each camera as "Cam n : Desc
            // n", then the PTZ header with a "None Available" placeholder row when that section
            // holds no camera.
            Assert.Equal(new[] { "Static Cameras", "Cam 1 : Desc 1", "Cam 2 : Desc 2", "Cam 3 : Desc 3", "Cam 4 : Desc 4", "PTZ Cameras", "None Available" }, Rows(list));
            Assert.Empty(Alerts);
        }

        [Fact]
        public void WithNoServerAnsweringAlertsUnableToConnect()
        {
            // The port comes from FreePort, so the connection attempt fails and must raise exactly
            // one alert.
            SeedSettings(FreePort());

            Launch();

            Assert.Equal("Unable to Connect", Assert.Single(Alerts).Title);
        }

        [Fact]
        public void ASelfSignedHttpsForgeIsListedOnlyWhenIgnoreCertIsOn()
        {
            SeedSettings(FreePort());
            // The external endpoint points at the HTTPS port. IgnoreCert is removed so that the
            // launch falls back to its default.
            Preferences.Set("ExternalPort", HttpsPort.ToString());
            Preferences.Set("ExternalHTTPS", true);
            Unset("IgnoreCert");

            var main = Launch();

            // With IgnoreCert off, the self-signed certificate makes the connection fail, and the
            // switch shows that off state.
            Assert.Equal("Unable to Connect", Assert.Single(Alerts).Title);
            Assert.False(Field<Switch>(main, "IgnoreCert").IsToggled);

            // Alerts are cleared so that the check after the second launch sees only that launch's
            // alerts.
            Alerts.Clear();
            Preferences.Set("IgnoreCert", true);

            // Index 4 is the fourth camera, because index 0 is the "Static Cameras" header and Cam
            // 1 to Cam 4 fill indexes 1 to 4.
            Assert.Equal("Cam 4 : Desc 4", Rows(Field<ListView>(Launch(), "lstView"))[4]);
            Assert.Empty(Alerts);
        }

        [Fact]
        public void TapPlaysTheCameraAndSwipesMoveAndHideTheButtons()
        {
            SeedSettings();
            var main = Launch();
            var video = Field<VideoView>(main, "List_VideoViewSingle");

            Phone.Run(() =>
            {
                // Group 0, item 1 is the second camera, which is why the media location ends in
                // cam=2.
                Field<ListView>(main, "lstView").NotifyRowTapped(0, 1);
                // The main thread goes on while the Forge answers: nothing plays yet.
                Assert.Null(video.MediaPlayer.Media);
            });

            Assert.EndsWith("cam=2", video.MediaPlayer.Media.Mrl);
            Assert.Equal("Loading: Cam 2", Field<Label>(main, "List_StatusText").Text);
            Assert.Equal("guid-2", Field<Label>(main, "List_GuidText").Text);
            // The bottom name row collapses to zero only after loading, so the test polls for it
            // instead of asserting at once.
            WaitFor(() => Field<RowDefinition>(main, "List_BottomName").Height.Value == 0);
            Assert.False(Field<Image>(main, "List_VideoLoadingImage").IsVisible);

            // A right swipe moves from camera 2 to camera 3 and stores its id as VideoID.
            Swipe(video, SwipeDirection.Right);
            Assert.EndsWith("cam=3", video.MediaPlayer.Media.Mrl);
            Assert.Equal("3", Preferences.Get("VideoID", ""));

            // Swiping up collapses the video menu row to 0, and swiping down restores it to 32.
            Swipe(video, SwipeDirection.Up);
            Assert.Equal(0, Field<RowDefinition>(main, "List_VideoMenu").Height.Value);
            Swipe(video, SwipeDirection.Down);
            Assert.Equal(32, Field<RowDefinition>(main, "List_VideoMenu").Height.Value);
        }

        [Fact]
        public void MapTabButtonsShowStatsAndGoFullScreen()
        {
            SeedSettings();
            var main = Launch();
            // A camera must be playing before the map tab's Stats and Full Screen buttons are
            // pressed; Children[1] is the "Map View" tab.
            Tap(Field<ListView>(main, "lstView"), 0, 1);

            Click(main.Children[1], "Stats");
            Click(main.Children[1], "Full Screen");

            Assert.StartsWith("Cache: ", Field<Label>(main, "List_NetworkCache").Text);
            Assert.StartsWith("FPS: ", Field<Label>(main, "List_FPS").Text);
            Assert.StartsWith("KBPS: ", Field<Label>(main, "List_Rate").Text);
            Assert.True(Field<Label>(main, "List_FPS").IsVisible);
            // Full Screen hides the navigation bar of the main page.
            Assert.False(NavigationPage.GetHasNavigationBar(main));
        }

        [Fact]
        public void SettingsTabSavesWhatItsControlsHoldAndResetsToTheDefaults()
        {
            SeedSettings();
            var main = Launch();
            // The port entry shows the seeded HTTP port, which is the value the Save step below
            // must keep.
            Assert.Equal(HttpPort.ToString(), Field<Entry>(main, "ForgePort").Text);

            Field<Entry>(main, "Username").Text = "viewer";
            Field<Switch>(main, "Debug").IsToggled = true;
            // Children[2] is the "Settings" tab.
            Click(main.Children[2], "Save");

            Assert.Equal("viewer", Preferences.Get("Username", ""));
            Assert.True(Preferences.Get("Debug", false));
            // ForgePort was not edited, but Save still writes what the entry holds.
            Assert.Equal(HttpPort.ToString(), Preferences.Get("ForgePort", ""));
            Assert.IsType<MainPage>(Top);

            Click(main.Children[2], "Reset to Default");

            Assert.Equal("192.168.1.4", Preferences.Get("ForgeAddress", ""));
            Assert.Equal("admin", Preferences.Get("Username", ""));
            Assert.False(Preferences.Get("Debug", true));
        }
    }
}

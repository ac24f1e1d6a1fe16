using Launcher;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace PelviVan.Tests
{
    public class MainPageTests : AppTest
    {
        /// <summary>Save on the main screen's settings tab opens MainPage.</summary>
        static MainPage Open()
        {
            MainPage page = null;
            var save = Find<Button>(Launch().Children[2], b => b.Text == "Save");
            Phone.Run(() =>
            {
                save.SendClicked();
                // The main thread goes on while the Forge answers: the page shows before its list is filled.
                page = Assert.IsType<MainPage>(Top);
                Assert.Null(page.FindByName<ListView>("lstView").ItemsSource);
            });
            return page;
        }

        /// <summary>
        /// The page's buttons are those in the single StackLayout beside the list, in layout order;
        /// the tests use indexes 0 to 2.
        /// </summary>
        static Button[] Buttons(MainPage page) => page.FindByName<ListView>("lstView").Parent.LogicalChildren
            .OfType<StackLayout>().Single().Children.OfType<Button>().ToArray();

        [Fact]
        public void FirstRunAlertsNewUserAndOpensSettings()
        {
            SeedSettings();
            var main = Launch();
            // FirstRun is set after launch, so only the Save handler sees it as true.
            Preferences.Set("FirstRun", true);

            Click(main.Children[2], "Save");

            Assert.Contains(Alerts, a => a.Title == "New User");
            Assert.IsType<Settings>(Top);
            Assert.False(Preferences.Get("FirstRun", true));
        }

        [Fact]
        public void ListsTheCamerasAndTheButtonsOpenPagesAndAlert()
        {
            SeedSettings();
            var page = Open();

            Assert.Equal(new[] { "Static Cameras", "Cam 1 : Desc 1", "Cam 2 : Desc 2", "Cam 3 : Desc 3", "Cam 4 : Desc 4", "PTZ Cameras", "None Available" },
                Rows(page.FindByName<ListView>("lstView")));

            var buttons = Buttons(page);
            // The third button only raises an alert, the second opens Settings, and the first
            // opens a new MainPage over this one.
            Phone.Run(buttons[2].SendClicked);
            Assert.Equal("Feature not yet implemeted.", Assert.Single(Alerts).Message);
            Phone.Run(buttons[1].SendClicked);
            Assert.IsType<Settings>(Top);
            Application.Current.MainPage.Navigation.PopModalAsync();
            Phone.Run(buttons[0].SendClicked);
            Assert.NotSame(page, Assert.IsType<MainPage>(Top));
        }

        [Fact]
        public void WithNoServerAnsweringAlertsUnableToConnect()
        {
            SeedSettings();
            var main = Launch();
            // Nothing listens on these free ports, so both addresses refuse connections. The Entry
            // fields are set to match, and earlier alerts are cleared so that only the one from
            // Save is counted.
            Preferences.Set("ForgePort", FreePort().ToString());
            Preferences.Set("ExternalPort", FreePort().ToString());
            Field<Entry>(main, "ForgePort").Text = Preferences.Get("ForgePort", "");
            Field<Entry>(main, "ExternalPort").Text = Preferences.Get("ExternalPort", "");
            Alerts.Clear();

            Click(main.Children[2], "Save");

            Assert.IsType<MainPage>(Top);
            Assert.Equal("Unable to Connect", Assert.Single(Alerts).Title);
        }

        [Fact]
        public void TapOpensVideoSinglePlayingThatCamera()
        {
            SeedSettings();
            var page = Open();

            // Row 2 of group 0 is Cam 3: its number is stored as VideoID, and its URL ends with
            // cam=3.
            Tap(page.FindByName<ListView>("lstView"), 0, 2);

            var video = Assert.IsType<VideoSingle>(Top);
            Assert.Equal("3", Preferences.Get("VideoID", ""));
            Assert.EndsWith("cam=3", video.FindByName<LibVLCSharp.Forms.Shared.VideoView>("VideoViewSingle").MediaPlayer.Media.Mrl);
        }
    }
}

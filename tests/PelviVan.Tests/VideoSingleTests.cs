/*
 * Tests the single-camera VideoSingle page that a list tap on MainPage opens. The shared helper
 * stops inside Phone.Run before the Forge answers, so a test can act in that window. The tests
 * cover stepping between cameras, the page's buttons, and playing again when the page is shown
 * again. They also check that the player is freed when the user leaves, even if that happens
 * before playback starts.
 */
using Launcher;
using System;
using LibVLCSharp.Forms.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace PelviVan.Tests
{
    public class VideoSingleTests : AppTest
    {
        /// <summary>Save on the main screen's settings tab opens MainPage; a tap on the third camera opens VideoSingle.</summary>
        static VideoSingle OpenOnTheThirdCamera(Action whileTheForgeAnswers = null)
        {
            SeedSettings();
            Click(Launch().Children[2], "Save");
            var list = ((MainPage)Top).FindByName<ListView>("lstView");
            VideoSingle page = null;
            Phone.Run(() =>
            {
                // Group 0, item 2 is the third camera.
                list.NotifyRowTapped(0, 2);
                page = Assert.IsType<VideoSingle>(Top);
                // The main thread goes on while the Forge answers: nothing plays yet.
                Assert.Null(page.FindByName<VideoView>("VideoViewSingle").MediaPlayer.Media);
                // The optional action runs before the Forge's answer is handled, so it can, for
                // example, leave the page while loading is still pending.
                whileTheForgeAnswers?.Invoke();
            });
            return page;
        }

        [Fact]
        public void PlaysTheChosenCameraAndSwipesMoveOneCameraAtATimeUpToTheLast()
        {
            var page = OpenOnTheThirdCamera();
            var video = page.FindByName<VideoView>("VideoViewSingle");
            var status = page.FindByName<Label>("StatusText");

            Assert.EndsWith("cam=3", video.MediaPlayer.Media.Mrl);
            Assert.Equal("Loading: Cam 3 - Desc 3", status.Text);
            Assert.Equal("guid-3", page.FindByName<Label>("GuidText").Text);
            // The status text hides once loading is done, so the test polls for it.
            WaitFor(() => !status.IsVisible);

            // The trace starts at camera 3. Left goes to 2, right to 3, right to 4, and a final
            // right stays at 4 because camera 4 is the last one.
            foreach (var (direction, camera) in new[] { (SwipeDirection.Left, "2"), (SwipeDirection.Right, "3"), (SwipeDirection.Right, "4"), (SwipeDirection.Right, "4") })
            {
                Swipe(video, direction);
                Assert.EndsWith("cam=" + camera, video.MediaPlayer.Media.Mrl);
                Assert.Equal(camera, Preferences.Get("VideoID", ""));
            }
            // After the last swipe, camera 4 shows its loading status again.
            Assert.Equal("Loading: Cam 4 - Desc 4", status.Text);
            WaitFor(() => !status.IsVisible);

            var topRow = page.FindByName<RowDefinition>("TopOptionGrid");
            // On this page a down swipe opens the top option row to 26 and an up swipe closes it
            // to 0.
            Swipe(video, SwipeDirection.Down);
            Assert.Equal(26, topRow.Height.Value);
            Swipe(video, SwipeDirection.Up);
            Assert.Equal(0, topRow.Height.Value);
        }

        [Fact]
        public void ButtonsAlertAndGoFullScreenShownAgainItPlaysAndLeavingFreesThePlayer()
        {
            var page = OpenOnTheThirdCamera();

            Click(page, "Snapshot");
            Click(page, "2x2 Grid");
            Click(page, "Full Screen");

            // Snapshot and 2x2 Grid each raise one alert, in that order. Full Screen raises none
            // and only hides the navigation bar.
            Assert.Equal(new[] { "Snapshot", "2x2 Grid" }, System.Linq.Enumerable.Select(Alerts, a => a.Title));
            Assert.All(Alerts, a => Assert.Equal("Next update...", a.Message));
            Assert.False(NavigationPage.GetHasNavigationBar(page));

            // Covering the page with a modal and then popping it must leave camera 3 playing.
            Phone.Run(() => page.Navigation.PushModalAsync(new ContentPage()));
            Phone.Run(() => page.Navigation.PopModalAsync());
            Assert.EndsWith("cam=3", page.FindByName<VideoView>("VideoViewSingle").MediaPlayer.Media.Mrl);

            // Popping VideoSingle off the modal stack returns to MainPage and sets the view's
            // MediaPlayer to null.
            Application.Current.MainPage.Navigation.PopModalAsync();

            Assert.IsType<MainPage>(Top);
            Assert.Null(page.FindByName<VideoView>("VideoViewSingle").MediaPlayer);
        }

        [Fact]
        public void GoingBackWhileTheForgeAnswersFreesThePlayerAndPlaysNothing()
        {
            // Leaving before the Forge answers must still free the player and must start nothing.
            var page = OpenOnTheThirdCamera(() => Application.Current.MainPage.Navigation.PopModalAsync());

            Assert.IsType<MainPage>(Top);
            Assert.Null(page.FindByName<VideoView>("VideoViewSingle").MediaPlayer);
        }
    }
}

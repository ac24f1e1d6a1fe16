/*
 * Plays a single camera stream in a LibVLC video view and lets the user step through a list of
 * cameras. When the page appears, it builds a local and an external liveview URL from Preferences
 * and fetches JSON from the first one that answers, off the UI thread. It deserializes that JSON
 * into the static dataSet and picks the "Cameras" row named by the stored "VideoID" to show its
 * image, status text and stream. Left and right swipes move the static listID_reloader by one,
 * store it back as "VideoID" and replay from dataSet, so they rely on an earlier successful load.
 * Player events hide the loading image, spinner and info rows once playback starts, and the player
 * and LibVLC are freed on disappearing and rebuilt on appearing.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using System.Net;
using System.IO;
using System.Data;

// Newtonsoft
using Newtonsoft.Json;

// VLC
using LibVLCSharp.Shared;

// Mapsui
using Mapsui.UI.Forms;
using Mapsui;
using Mapsui.Styles;
using System.Reflection;
using Mapsui.UI;

//trap crashes !!
using System.Runtime.InteropServices;

namespace PelviVan
{
    //using "rollbar.net"
    using Rollbar;
    using LibVLCSharp.Forms.Shared;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoSingle : ContentPage
    {

        /// <summary>
        /// Every Media and the MediaPlayer are created from this instance; OnDisappearing disposes
        /// it and OnAppearing replaces it, so it must not be used between those two calls.
        /// </summary>
        LibVLC _libvlc = null;


        // Load Video initial
        public static int listID_reloader;
        /// <summary>
        /// Static, so every VideoSingle shares it, including pages pushed by OnShaked; OnAppearing
        /// sets it from the fetched JSON, and the swipe handlers read its "Cameras" table without
        /// fetching again.
        /// </summary>
        public static DataSet dataSet = null;

        /// <summary>
        /// Last size passed to OnSizeAllocated; both start at 0, so the first real allocation
        /// always counts as a change.
        /// </summary>
        double width = 0;
        double height = 0;

        /// <summary>
        /// listID only seeds the static swipe position; the row played on appearing is chosen from
        /// the "VideoID" preference instead.
        /// </summary>
        public VideoSingle(int listID = 1)
        {

            // Removed first, so however many pages are made the handler is registered once.
            AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionTrapper;
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionTrapper;

            // InitializeComponent must run first because it creates VideoViewSingle and the other
            // named elements used below; Core.Initialize loads the native LibVLC library before
            // the LibVLC constructor needs it.
            InitializeComponent();
            Core.Initialize();

            // Static, so the most recently constructed page decides the starting position for
            // swipes on every page.
            listID_reloader=listID;

            _libvlc = new LibVLC();

                      
            // HardwareDecode defaults to false; the two branches differ only in the
            // EnableHardwareDecoding value given to the new player.
            if (Preferences.Get("HardwareDecode", false) == false)
            {
                VideoViewSingle.MediaPlayer = new MediaPlayer(_libvlc)
                {
                    EnableHardwareDecoding = false
                };

            }
            else
            {
                VideoViewSingle.MediaPlayer = new MediaPlayer(_libvlc)
                {
                    EnableHardwareDecoding = true
                }; 
            };

            // Create VLC event
            VideoViewSingle.MediaPlayer.Playing += MediaPlayer_PlayEvent;
            VideoViewSingle.MediaPlayer.EndReached += MediaPlayer_EndReached;
            VideoViewSingle.MediaPlayer.EncounteredError += MediaPlayer_Error;
            VideoViewSingle.MediaPlayer.Stopped += MediaPlayer_StopEvent;
            VideoViewSingle.MediaPlayer.MediaChanged += MediaPlayer_MediaChangeEvent;
            VideoViewSingle.MediaPlayer.Buffering += MediaPlayer_Buffering;

        }

        /// <summary>
        /// Layout may call this several times with the same size; the comparison keeps the cached
        /// fields unchanged unless the width or height really moves.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // check if the size has been allocated
            if (width != this.width || height != this.height)
            {

                // alert or do something your width has changed
                this.width = width;
                this.height = height;

            }

        }


        /// <summary>
        /// Left and right step to the previous or next camera row and restart playback; up and down
        /// collapse or restore the top options row.
        /// </summary>
        private void OnSwiped(object sender, SwipedEventArgs e)
        {
            switch (e.Direction)
            {

                case SwipeDirection.Left:

                    // No wrap-around: a swipe past the first camera is ignored.
                    if (listID_reloader <= 1)
                        break;

                    // Pre-decrement: the value stored is the id after the change. Example: with
                    // listID_reloader 3, the field becomes 2 and "2" is stored.
                    Preferences.Set("VideoID", (--listID_reloader).ToString());

                    // Rows are walked with a counter from 0 until it equals the index derived from
                    // VideoID, so the row order in the JSON decides which camera each id means.
                    DataTable dtCams = dataSet.Tables["Cameras"];
                    int counter = 0;

                    // Reads back the value just stored, so after the subtraction below, id 2 gives
                    // index 1, the second row counted from 0.
                    int counterVideoID = Convert.ToInt32(Preferences.Get("VideoID", ""));

                    counterVideoID = counterVideoID - 1;

                    string Name = "";
                    string URLVideo = "";
                    string Guid = "";
                    string ImageURL = "";
                    string Description = "";

                    // If no row matches the index, all five strings stay empty, and the status and
                    // image are set from empty values.
                    foreach (DataRow row in dtCams.Rows)
                    {

                        if (counterVideoID == counter)
                        {
                            Name = row["Name"].ToString();
                            URLVideo = row["URL"].ToString();
                            Guid = row["GUID"].ToString();
                            ImageURL = row["ImageURL"].ToString();
                            Description = row["Description"].ToString();

                            break;

                        }
                        counter++;

                    }

                    // All UI work is queued to the main thread; it brings back the loading image,
                    // spinner, status text and the rows that MediaPlayer_PlayEvent set to height
                    // 0.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        //___ Activity
                        VideoLoadingImage.IsVisible = true;
                        ActivityLoading.IsVisible = true;
                        ActivityLoading.IsRunning = true;


                        // These heights (26, 20, 16) are the same values the right swipe restores;
                        // MediaPlayer_PlayEvent sets all three back to 0 once playback starts.
                        TopOptionGrid.Height = 26;

                        StatusText.IsVisible = true;

                        BottomGrid.Height = 20;
                        BottomGUID.Height = 16;

                        // Change over images
                        VideoLoadingImage.Source = ImageURL;

                        // A description of two or more characters is appended after a dash; for
                        // example, Description "A" gives just "Loading: " plus the name.
                        if (Description.Length > 1)
                        {
                            StatusText.Text = ("Loading: " + Name + " - " + Description);
                        }
                        else
                        {

                            StatusText.Text = ("Loading: " + Name);
                        }
                        GuidText.Text = Guid;


                        // Stopping first ends the previous stream before the new Media is played;
                        // in the Stretch branch, AspectRatio and Scale are set after Play, whereas
                        // OnAppearing sets them before.
                        VideoViewSingle.MediaPlayer.Stop();
                        if (Preferences.Get("Stretch", false))
                        {
                            using (var media = new Media(_libvlc, new System.Uri(URLVideo), ""))
                                VideoViewSingle.MediaPlayer.Play(media);
                            VideoViewSingle.MediaPlayer.AspectRatio = null;
                            VideoViewSingle.MediaPlayer.Scale = 0.0f;

                        }
                        else
                        {

                            using (var media = new Media(_libvlc, new System.Uri(URLVideo), ""))
                                VideoViewSingle.MediaPlayer.Play(media);

                        }

                    });

                    break;

                // The console line logs only how many modal pages are stacked at the moment of the
                // swipe.
                case SwipeDirection.Right:

                    Console.WriteLine("Navigation.ModalStack  PopModal ===> {0}", Application.Current.MainPage.Navigation.ModalStack.Count);

                    // No wrap-around: a swipe past the last camera is ignored.
                    if (listID_reloader >= dataSet.Tables["Cameras"].Rows.Count)
                        break;

                    // Pre-increment: the stored id is the value after the change. Example:
                    // listID_reloader 3 becomes 4, "4" is stored, and -1 below selects
                    // index 3, the fourth row counted from 0.
                    Preferences.Set("VideoID", (++listID_reloader).ToString());


                    // Same row lookup as the left swipe: VideoID minus one against a counter from
                    // 0, leaving the strings empty if nothing matches.
                    DataTable dtCams2 = dataSet.Tables["Cameras"];

                    int counterVideoID2 = Convert.ToInt32(Preferences.Get("VideoID", ""));
                    counterVideoID2 = counterVideoID2 - 1;


                    int counter2 = 0;


                        string Name2 = "";
                        string URLVideo2 = "";
                        string Guid2 = "";
                        string ImageURL2 = "";
                        string Description2 = "";

                        foreach (DataRow row in dtCams2.Rows)
                        {

                            if (counterVideoID2 == counter2)
                            {
                                Name2 = row["Name"].ToString();
                                URLVideo2 = row["URL"].ToString();
                                Guid2 = row["GUID"].ToString();
                                ImageURL2 = row["ImageURL"].ToString();
                                Description2 = row["Description"].ToString();

                                break;

                            }
                            counter2++;

                        }

                        Device.BeginInvokeOnMainThread(() =>
                    {

                        //___ Activity
                        VideoLoadingImage.IsVisible = true;
                        ActivityLoading.IsVisible = true;
                        ActivityLoading.IsRunning = true;


                        TopOptionGrid.Height = 26;

                        StatusText.IsVisible = true;

                        BottomGrid.Height = 20;
                        BottomGUID.Height = 16;

                        // Change over images
                        VideoLoadingImage.Source = ImageURL2;

                        // Here the description must be longer than two characters to be appended,
                        // so "AB" shows only the name.
                        if (Description2.Length > 2)
                        {
                            StatusText.Text = ("Loading: " + Name2 + " - " + Description2);
                        }
                        else
                        {

                            StatusText.Text = ("Loading: " + Name2);
                        }
                        GuidText.Text = Guid2;

                        VideoViewSingle.MediaPlayer.Stop();
                        if (Preferences.Get("Stretch", false))
                        {
                            using (var media = new Media(_libvlc, new System.Uri(URLVideo2), ""))
                                VideoViewSingle.MediaPlayer.Play(media);
                            VideoViewSingle.MediaPlayer.AspectRatio = null;
                            VideoViewSingle.MediaPlayer.Scale = 0.0f;

                        }
                        else
                        {

                            using (var media = new Media(_libvlc, new System.Uri(URLVideo2), ""))
                                VideoViewSingle.MediaPlayer.Play(media);

                        }

                    });


                    break;
                // Up collapses the options row to 0; Down restores 26, the same height the swipe
                // handlers use while loading.
                case SwipeDirection.Up:

                    TopOptionGrid.Height = 0;
                    break;

                case SwipeDirection.Down:

                    TopOptionGrid.Height = 26;
                    break;

            }

        }



        /// <summary>
        /// The handler is async void, so awaits inside it let the page keep drawing while
        /// Connect_API runs. Any exception thrown in the try is caught below instead of escaping to
        /// the UnhandledException handler.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Shown again after OnDisappearing freed the player: make it again.
            if (VideoViewSingle.MediaPlayer == null)
            {
                // The rebuilt player reads HardwareDecode directly and attaches the same six
                // handlers as the constructor, so a returning page behaves like a new one.
                _libvlc = new LibVLC();
                VideoViewSingle.MediaPlayer = new MediaPlayer(_libvlc)
                {
                    EnableHardwareDecoding = Preferences.Get("HardwareDecode", false)
                };
                VideoViewSingle.MediaPlayer.Playing += MediaPlayer_PlayEvent;
                VideoViewSingle.MediaPlayer.EndReached += MediaPlayer_EndReached;
                VideoViewSingle.MediaPlayer.EncounteredError += MediaPlayer_Error;
                VideoViewSingle.MediaPlayer.Stopped += MediaPlayer_StopEvent;
                VideoViewSingle.MediaPlayer.MediaChanged += MediaPlayer_MediaChangeEvent;
                VideoViewSingle.MediaPlayer.Buffering += MediaPlayer_Buffering;
            }


            // The spinner runs from here until MediaPlayer_PlayEvent hides it after playback
            // starts.
            ActivityLoading.IsVisible = true;
            ActivityLoading.IsRunning = true;


            try
            {

                // Connect_API takes up to about 3 seconds per address (local first, then external),
                // so it runs off the UI thread.
                Tuple<bool, int, int, string> Connection = await System.Threading.Tasks.Task.Run(() => Connect_API(inputURLs()));

                // The page may have gone, freeing its player, while the Forge answered.
                if (VideoViewSingle.MediaPlayer == null)
                    return;

                // "winklogo" is shown while the camera row is looked up; the row's ImageURL
                // replaces it a few lines below.
                VideoLoadingImage.Source = "winklogo";
                VideoLoadingImage.IsVisible = true;

                // When neither address answered with a long enough body, the alert is shown and no
                // dataSet is built, so the earlier dataSet, if any, stays for swipes.
                if (!Connection.Item1)
                {
                    await DisplayAlert("Unable to Connect", "Currently unable to connect to internal or external address.", "OK");
                    return;
                }

                // Item4 is the raw body; Newtonsoft maps each top-level property to a table, and
                // the code below needs a "Cameras" table with Name, URL, GUID, ImageURL and
                // Description columns.
                dataSet = JsonConvert.DeserializeObject<DataSet>(Connection.Item4);

                DataTable dt = dataSet.Tables["Cameras"];

                // Look up ID 

                int counterVideoID = Convert.ToInt32(Preferences.Get("VideoID", ""));

                // Here rows are counted from 1, so VideoID "3" selects the third row. The swipe
                // handlers count from 0 and subtract one from VideoID to match.
                int counter = 1;
                string Name = "";
                string URLVideo = "";
                string Guid = "";
                string ImageURL = "";
                string Description = "";

                foreach (DataRow row in dt.Rows)
                {

                    if (counterVideoID == counter)
                    {
                        Name = row["Name"].ToString();
                        URLVideo = row["URL"].ToString();
                        Guid = row["GUID"].ToString();
                        ImageURL = row["ImageURL"].ToString();
                        Description = row["Description"].ToString();

                        break;

                    }
                    counter++;

                }

                // If VideoID is 0 or larger than the row count, every string is empty here; new
                // Uri("") then throws and the catch reports it.
                VideoLoadingImage.Source = ImageURL;

                // Unlike the swipe handlers, the dash is always added, so an empty description
                // shows "Loading: " plus the name and " - ".
                StatusText.Text = "Loading: " + Name + " - " + Description;
                GuidText.Text = Guid;

                // Stretch defaults to off. AspectRatio null with Scale 0 lets VLC fit the video to
                // the view size.
                if (Preferences.Get("Stretch", false))
                {
                    VideoViewSingle.MediaPlayer.AspectRatio = null;
                    VideoViewSingle.MediaPlayer.Scale = 0.0f;
                    using (var media = new Media(_libvlc, new System.Uri(URLVideo), ""))
                        VideoViewSingle.MediaPlayer.Play(media);

                    // Width and height are joined with no separator; for example, 360 and 640
                    // print as "360640".
                    Console.WriteLine(VideoViewSingle.Width.ToString() + VideoViewSingle.Height.ToString());
                }
                else
                {

                    using (var media = new Media(_libvlc, new System.Uri(URLVideo), ""))
                        VideoViewSingle.MediaPlayer.Play(media);

                }

            }
            catch (Exception ex)
            {

                // Anything failing in the fetch, deserialization, lookup or Play lands here;
                // AsBlockingLogger waits up to one second for Rollbar, and after the await this
                // runs on the UI thread.
                Console.WriteLine("Error: " + ex.ToString());

                RollbarLocator.RollbarInstance
                    .AsBlockingLogger(TimeSpan.FromSeconds(1))
                    .Error(ex);

            }



        }


        async void Current_Navigating(object sender, ShellNavigatingEventArgs e)
        {

        }

        /// <summary>
        /// Pushes another modal VideoSingle at the current position; because listID_reloader and
        /// dataSet are static, the new page shares them, and its OnAppearing fetches the list
        /// again.
        /// </summary>
        async void OnShaked(object sender, EventArgs e)
        {

            await Navigation.PushModalAsync(new VideoSingle(listID_reloader));

        }

        /// <summary>
        /// LibVLC raises Playing on its own thread, so the UI changes are queued to the main
        /// thread. The try covers only the queuing call, not the lambda that runs later. The hidden
        /// rows are brought back by the swipe handlers.
        /// </summary>
        async void MediaPlayer_PlayEvent(object sender, EventArgs e)
        {


            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    VideoLoadingImage.IsVisible = false;
                    ActivityLoading.IsVisible = false;
                    ActivityLoading.IsRunning = false;

                    //___ Hide top
                    TopOptionGrid.Height = 0;

                    // Hide Loading context notice
                    StatusText.IsVisible = false;

                    //__ Hide loading markers

                    BottomGrid.Height = 0;
                    BottomGUID.Height = 0;

                });

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.ToString());

                RollbarLocator.RollbarInstance
               .AsBlockingLogger(TimeSpan.FromSeconds(1))
               .Error(e);

            }

            Console.WriteLine("PlayEvent");

        }

        async void MediaPlayer_EndReached(object sender, EventArgs e)
        {

            Console.WriteLine("End");


            try
            {



                // IsPlaying is checked so Stop is called only when the player still reports
                // playback.
                if (VideoViewSingle.MediaPlayer.IsPlaying)
                {

                    VideoViewSingle.MediaPlayer.Stop();


                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.ToString());

                RollbarLocator.RollbarInstance
               .AsBlockingLogger(TimeSpan.FromSeconds(1))
               .Error(ex);

            }

        }


        /// <summary>
        /// Only logs the event args; the loading UI stays as it was.
        /// </summary>
        async void MediaPlayer_Error(object sender, EventArgs e)
        {

            Console.WriteLine("Error: " + e.ToString());

        }


        /// <summary>
        /// Buffering can fire many times while a stream loads; each call only hides the placeholder
        /// image, while the spinner keeps running until Playing.
        /// </summary>
        async void MediaPlayer_Buffering(object sender, EventArgs e)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                //___ hide dummy image
                VideoLoadingImage.IsVisible = false;

            });

            Console.WriteLine("Error: " + e.ToString());

        }

        /// <summary>
        /// Stop is raised both by the swipe handlers before switching streams and by
        /// OnDisappearing; this only logs it.
        /// </summary>
        void MediaPlayer_StopEvent(object sender, EventArgs e)
        {

            //Has been Stopped
            Console.WriteLine("Stop: " + e.ToString());

        }

        async void MediaPlayer_MediaChangeEvent(object sender, EventArgs e)
        {

            Console.WriteLine("Change: " + e.ToString());

        }


        /// <summary>
        /// SymbolScale 0.2 draws the bitmap at one fifth of its size, and the vertical offset is
        /// 176 × 0.5 = 88.
        /// </summary>
        static SymbolStyle CreateBitmapStyle()
        {
            var bitmapId = GetBitmapIdForEmbeddedResource("Mapsui.Samples.Common.Images.home.png");
            var viewportFeatureLabelBitmapHeight = 176;
            return new SymbolStyle
            {
                BitmapId = bitmapId,
                SymbolScale = 0.2,
                SymbolOffset = new Offset(0, viewportFeatureLabelBitmapHeight * 0.5)
                
            };
        }

        /// <summary>
        /// GetManifestResourceStream needs the full resource name including its namespace path and
        /// returns null when none matches; the stream is handed to Mapsui's BitmapRegistry, whose
        /// id is returned.
        /// </summary>
        private static int GetBitmapIdForEmbeddedResource(string imagePath)
        {
            var assembly = typeof(VideoSingle).GetTypeInfo().Assembly;
            var image = assembly.GetManifestResourceStream(imagePath);
            return BitmapRegistry.Instance.Register(image);
        }


        protected override async void OnDisappearing()
        {
            // The player and LibVLC are disposed and detached when the page disappears; OnAppearing
            // makes them again if the page is shown again.
            VideoViewSingle.MediaPlayer.Stop();
            // The player is disposed before the LibVLC it was made from; setting it to null is
            // what OnAppearing checks to rebuild it and what its post-await check uses to stop
            // early.
            VideoViewSingle.MediaPlayer.Dispose();
            VideoViewSingle.MediaPlayer = null;
            _libvlc.Dispose();

            base.OnDisappearing();
        }


        private async void Button_Snapshot(object sender, EventArgs e)
        {
            await DisplayAlert("Snapshot", "Next update...", "OK");
        }


        private async void Button_Grid2x2(object sender, EventArgs e)
        {
            await DisplayAlert("2x2 Grid", "Next update...", "OK");
        }

        /// <summary>
        /// Only the navigation bar is hidden; the video view and the grids keep their current
        /// layout.
        /// </summary>
        private async void Button_FullScreen(object sender, EventArgs e)
        {

            NavigationPage.SetHasNavigationBar(this, false);

        }

        private static string[] inputURLs()

        {

            string ForgeAddress, ForgePort, ExternalAddress, ExternalPort, UserName, Password, StandardURL, ExternalURL;

            // Local (LAN)
            ForgeAddress = Preferences.Get("ForgeAddress", "");
            ForgePort = Preferences.Get("ForgePort", "");

            // External (Internet)
            ExternalAddress = Preferences.Get("ExternalAddress", "");

            // Backup Ext
            ExternalPort = Preferences.Get("ExternalPort", "");

            // Common
            UserName = Preferences.Get("Username", "");
            Password = Preferences.Get("Password", "");



            StandardURL = "";
            ExternalURL = "";

            // An empty port becomes the default port of the scheme selected below.
            if (ForgePort.Length < 1)
            {
                // "InteralHTTPS" is read under that exact key here and below; both it and
                // ExternalHTTPS default to true, so an empty port becomes 443.
                ForgePort = Preferences.Get("InteralHTTPS", true) ? "443" : "80";
            }

            if (ExternalPort.Length < 1)
            {
                ExternalPort = Preferences.Get("ExternalHTTPS", true) ? "443" : "80";
            }

            /////////////____________ Local ....

            if (Preferences.Get("InteralHTTPS", true))
            {
                StandardURL = String.Concat("https://", ForgeAddress, ":", ForgePort, "/api/liveview.php");

            }
            else
            {
                StandardURL = String.Concat("http://", ForgeAddress, ":", ForgePort, "/api/liveview.php");
         }


            /////////////____________ External ....
            
            if (Preferences.Get("ExternalHTTPS", true))
            {
                ExternalURL = String.Concat("https://", ExternalAddress, ":", ExternalPort, "/api/liveview.php"); 

            }
            else
            {
                ExternalURL = String.Concat("http://", ExternalAddress, ":", ExternalPort, "/api/liveview.php");

            }


            return new string[] { StandardURL, ExternalURL };

        }


        /// <summary>
        /// Returns (connected, addresses walked, status, last body read). Item2 counts every entry
        /// in URLs, not the one that succeeded; for example, with two URLs and the first
        /// succeeding, the result is (true, 2, 200, body).
        /// </summary>
        private static Tuple<bool, int, int, string> Connect_API(string[] URLs)
        {

            bool FlagConnection = false;
            // 900 is what remains when no catch ran and no address succeeded; for example, the
            // first address replied but its body was 20 characters or fewer.
            int StatusReturn = 900;
            int StatusCounter = 0;
            string jsonResult = "";

            foreach (var CloudURL in URLs)
            {

                // The counter increases even for entries skipped after a success, so it ends equal
                // to URLs.Length.
                StatusCounter = StatusCounter + 1;

                Console.WriteLine("Trying URL: " + CloudURL);
                Console.WriteLine("Counter: " + StatusCounter);

                // Once an address has succeeded, later entries are not requested; the else branch
                // only keeps the success values.
                if (FlagConnection == false)
                {

                    // The filtered catches are tried in order, and the first whose filter is true
                    // handles the exception. 401 also requires ProtocolError, while the others
                    // test only the response status code. The status from the last failed address
                    // wins: for example, local 404 then external timeout gives 9.
                    try
                    {



                        // Each address gets up to 3000 ms to respond and 3000 ms per read, so an
                        // unreachable local address delays the external attempt by about three
                        // seconds.
                        var req = WebRequest.CreateHttp(CloudURL);
                        req.Timeout = 3000;// setting is ms  
                        req.ReadWriteTimeout = 3000;// setting is ms  

                        using (var resp = req.GetResponse())
                        using (var sr = new StreamReader(resp.GetResponseStream()))
                        {
                            jsonResult = sr.ReadToEnd();
                        }

                        // A body of 20 characters or fewer is not treated as success: StatusReturn
                        // is left as it was and the next address is tried.
                        if (jsonResult.Length > 20)
                        {
                            FlagConnection = true;
                            StatusReturn = 200;
                        }

                        Console.WriteLine(jsonResult);

                    }

                    catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError && (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Console.WriteLine(ex);
                        FlagConnection = false;
                        StatusReturn = 401;

                    }
                    catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                    {
                        Console.WriteLine(ex);
                        FlagConnection = false;
                        StatusReturn = 404;
                    }

                    catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.InternalServerError)
                    {

                        Console.WriteLine(ex);
                        FlagConnection = false;
                        StatusReturn = 500;

                    }

                    catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.GatewayTimeout)
                    {

                        Console.WriteLine(ex);
                        FlagConnection = false;
                        StatusReturn = 504;
                    }

                    catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.BadRequest)
                    {
                        Console.WriteLine(ex);
                        FlagConnection = false;
                        StatusReturn = 400;

                    }

                    catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        Console.WriteLine(ex);
                        FlagConnection = false;
                        StatusReturn = 503;
                    }

                    catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
                    {
                        Console.WriteLine(ex);
                        FlagConnection = false;
                        StatusReturn = 403;

                    }

                    catch (WebException)
                    {
                        // Any WebException without one of the statuses above lands here, including
                        // timeouts and name-resolution failures that have no response.
                        FlagConnection = false;
                        StatusReturn = 9;
                    }

                    catch (Exception ex)
                    {
                        // Non-web failures, such as a malformed URL, are reported to Rollbar from
                        // the Task.Run thread, blocking it for up to one second, and marked 966.
                        Console.WriteLine(ex);

                        // Handle the exception (example: log it to the Rollbar dashboard)
                        RollbarLocator.RollbarInstance
                            .AsBlockingLogger(TimeSpan.FromSeconds(1))
                            .Error(ex);

                        FlagConnection = false;
                        StatusReturn = 966;

                    }
                }
                else
                {
                    FlagConnection = true;
                    StatusReturn = 200;


                }

            }
            return System.Tuple.Create(FlagConnection, StatusCounter, StatusReturn, jsonResult);
        }


        /// <summary>
        /// Static, so the -= and += in every constructor refer to the same delegate and it stays
        /// registered once. It prints the exception object, then passes the event args object to
        /// Rollbar.
        /// </summary>
        static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
        {

            Console.WriteLine(e.ExceptionObject.ToString());

            // Handle the exception (example: log it to the Rollbar dashboard)
            RollbarLocator.RollbarInstance
              .AsBlockingLogger(TimeSpan.FromSeconds(1))
              .Error(e);


        }


    }



}

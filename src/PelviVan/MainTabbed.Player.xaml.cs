/*
 * Loads the page's XAML, keeps its named controls in fields, builds two list item templates, fills
 * the Settings tab from stored preferences, and plays a camera stream when a list item is tapped.
 * A tap fetches the camera list as JSON, picks the row matching the tapped index, shows its name,
 * GUID and preview image in the bottom rows of both tabs, and starts List_VideoViewSingle. The two
 * Playing handlers then collapse those rows, hide the preview and show player statistics.
 * __InitComponentRuntime must run before the other methods, since they all read the fields it
 * assigns.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Data;
using Rollbar;
using LibVLCSharp.Forms.Shared;
using LibVLCSharp.Shared;
using System.Diagnostics;
using Device = Xamarin.Forms.Device;
using ItemTappedEventArgs = Xamarin.Forms.ItemTappedEventArgs;
using Newtonsoft.Json;
using Xamarin.Forms.StyleSheets;
using System.Runtime.Versioning;

namespace PelviVan
{
    public partial class MainTabbed : TabbedPage
    {
        private void __InitComponentRuntime()
        {
            // LoadFromXaml must come first because it builds the element tree that the FindByName
            // lookups below search. Each lookup stores one named element in a field. A name
            // missing from the XAML leaves its field null.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::PelviVan.MainTabbed));
            List_ListView = this.FindByName<global::Xamarin.Forms.ContentPage>("List_ListView");
            List_MainGrid = this.FindByName<global::Xamarin.Forms.Grid>("List_MainGrid");
            List_Activity = this.FindByName<global::Xamarin.Forms.RowDefinition>("List_Activity");
            List_VideoGrid = this.FindByName<global::Xamarin.Forms.RowDefinition>("List_VideoGrid");
            List_VideoMenu = this.FindByName<global::Xamarin.Forms.RowDefinition>("List_VideoMenu");
            List_Map_List_Grid = this.FindByName<global::Xamarin.Forms.RowDefinition>("List_Map_List_Grid");
            List_BottomName = this.FindByName<global::Xamarin.Forms.RowDefinition>("List_BottomName");
            List_BottomGUID = this.FindByName<global::Xamarin.Forms.RowDefinition>("List_BottomGUID");
            List_ActivityLoading = this.FindByName<global::Xamarin.Forms.ActivityIndicator>("List_ActivityLoading");
            List_VideoViewSingle = this.FindByName<global::LibVLCSharp.Forms.Shared.VideoView>("List_VideoViewSingle");
            List_VideoLoadingImage = this.FindByName<global::Xamarin.Forms.Image>("List_VideoLoadingImage");
            List_TopMenuButtons = this.FindByName<global::Xamarin.Forms.StackLayout>("List_TopMenuButtons");
            List_FPS = this.FindByName<global::Xamarin.Forms.Label>("List_FPS");
            List_Rate = this.FindByName<global::Xamarin.Forms.Label>("List_Rate");
            List_NetworkCache = this.FindByName<global::Xamarin.Forms.Label>("List_NetworkCache");
            lstView = this.FindByName<global::Xamarin.Forms.ListView>("lstView");
            List_StatusText = this.FindByName<global::Xamarin.Forms.Label>("List_StatusText");
            List_GuidText = this.FindByName<global::Xamarin.Forms.Label>("List_GuidText");
            MapView = this.FindByName<global::Xamarin.Forms.ContentPage>("MapView");
            Map_MainGrid = this.FindByName<global::Xamarin.Forms.Grid>("Map_MainGrid");
            Map_Activity = this.FindByName<global::Xamarin.Forms.RowDefinition>("Map_Activity");
            Map_VideoGrid = this.FindByName<global::Xamarin.Forms.RowDefinition>("Map_VideoGrid");
            Map_VideoMenu = this.FindByName<global::Xamarin.Forms.RowDefinition>("Map_VideoMenu");
            Map_List_Grid = this.FindByName<global::Xamarin.Forms.RowDefinition>("Map_List_Grid");
            Map_BottomName = this.FindByName<global::Xamarin.Forms.RowDefinition>("Map_BottomName");
            Map_BottomGUID = this.FindByName<global::Xamarin.Forms.RowDefinition>("Map_BottomGUID");
            Map_ActivityLoading = this.FindByName<global::Xamarin.Forms.ActivityIndicator>("Map_ActivityLoading");
            Map_VideoViewSingle = this.FindByName<global::LibVLCSharp.Forms.Shared.VideoView>("Map_VideoViewSingle");
            Map_VideoLoadingImage = this.FindByName<global::Xamarin.Forms.Image>("Map_VideoLoadingImage");
            Map_mapView = this.FindByName<global::Mapsui.UI.Forms.MapView>("Map_mapView");
            Map_StatusText = this.FindByName<global::Xamarin.Forms.Label>("Map_StatusText");
            Map_GuidText = this.FindByName<global::Xamarin.Forms.Label>("Map_GuidText");
            Settings = this.FindByName<global::Xamarin.Forms.ContentPage>("Settings");
            ForgeAddress = this.FindByName<global::Xamarin.Forms.Entry>("ForgeAddress");
            ForgePort = this.FindByName<global::Xamarin.Forms.Entry>("ForgePort");
            InteralHTTPS = this.FindByName<global::Xamarin.Forms.Switch>("InteralHTTPS");
            ExternalAddress = this.FindByName<global::Xamarin.Forms.Entry>("ExternalAddress");
            ExternalPort = this.FindByName<global::Xamarin.Forms.Entry>("ExternalPort");
            ExternalHTTPS = this.FindByName<global::Xamarin.Forms.Switch>("ExternalHTTPS");
            Username = this.FindByName<global::Xamarin.Forms.Entry>("Username");
            Password = this.FindByName<global::Xamarin.Forms.Entry>("Password");
            AutoReconnect = this.FindByName<global::Xamarin.Forms.Switch>("AutoReconnect");
            IgnoreCert = this.FindByName<global::Xamarin.Forms.Switch>("IgnoreCert");
            Stretch = this.FindByName<global::Xamarin.Forms.Switch>("Stretch");
            ImagePreview = this.FindByName<global::Xamarin.Forms.Switch>("ImagePreview");
            IgnoreErrors = this.FindByName<global::Xamarin.Forms.Switch>("IgnoreErrors");
            Debug = this.FindByName<global::Xamarin.Forms.Switch>("Debug");
            HardwareDecode = this.FindByName<global::Xamarin.Forms.Switch>("HardwareDecode");
            UsageStats = this.FindByName<global::Xamarin.Forms.Switch>("UsageStats");
        }

        //Item template showing the long name of an entry
        private DataTemplate CreateLongNameItemTemplate()
        {
            // The factory lambda runs for each cell the ListView creates, so every cell gets its
            // own label and stack rather than sharing one.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    HeightRequest = 50,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White
                };
                // The path is resolved against each cell's BindingContext, which is the list item,
                // so items need a LongName property for text to appear.
                nameLabel.SetBinding(Label.TextProperty, "LongName");

                var stack = new StackLayout();
                stack.Children.Add(nameLabel);

                return new ViewCell { View = stack };
            });
        }

        //Item template showing camera name and GUID, with the stream URL as command parameter
        private DataTemplate CreateCameraItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new TextCell
                {
                    TextColor = Color.LightBlue,
                    DetailColor = Color.CadetBlue
                };
                cell.SetBinding(TextCell.TextProperty, "Name");
                cell.SetBinding(TextCell.DetailProperty, "GUID");
                // The cell carries the item's URL as its command parameter, but no Command is set
                // here, so tapping the cell runs no command of its own.
                cell.SetBinding(TextCell.CommandParameterProperty, "URL");
                return cell;
            });
        }

        /// <summary>
        /// Copies stored settings into the Settings tab controls. A missing text key gives an empty
        /// entry. Each key string is the same as its control's name, InteralHTTPS included. Nothing
        /// inside is awaited, so the whole method runs on the caller's thread before it returns.
        /// </summary>
        public async void SettingLoadAsync()
        {
            try
            {
                ForgeAddress.Text = Preferences.Get("ForgeAddress", "");
                ForgePort.Text = Preferences.Get("ForgePort", "");
                ExternalAddress.Text = Preferences.Get("ExternalAddress", "");
                ExternalPort.Text = Preferences.Get("ExternalPort", "");
                Username.Text = Preferences.Get("Username", "");
                Password.Text = Preferences.Get("Password", "");
                //AutoReconnect is true by default
                if (Preferences.Get("AutoReconnect", true))
                {
                    AutoReconnect.IsToggled = true;
                }
                else
                {
                    AutoReconnect.IsToggled = false;
                }

                //IgnoreCert is false by default
                if (Preferences.Get("IgnoreCert", false))
                {
                    IgnoreCert.IsToggled = true;
                }
                else
                {
                    IgnoreCert.IsToggled = false;
                }

                //Debug is false by default
                if (!Preferences.Get("Debug", false))
                {
                    Debug.IsToggled = false;
                }
                else
                {
                    Debug.IsToggled = true;
                }

                //ImagePreview is true by default
                if (Preferences.Get("ImagePreview", true))
                {
                    ImagePreview.IsToggled = true;
                }
                else
                {
                    ImagePreview.IsToggled = false;
                }

                //UsageStats is true by default
                if (Preferences.Get("UsageStats", true))
                {
                    UsageStats.IsToggled = true;
                }
                else
                {
                    UsageStats.IsToggled = false;
                }

                //HardwareDecode is false by default
                if (!Preferences.Get("HardwareDecode", false))
                {
                    HardwareDecode.IsToggled = false;
                }
                else
                {
                    HardwareDecode.IsToggled = true;
                }

                //Stretch is false by default
                if (!Preferences.Get("Stretch", false))
                {
                    Stretch.IsToggled = false;
                }
                else
                {
                    Stretch.IsToggled = true;
                }

                //IgnoreErrors is false by default
                if (!Preferences.Get("IgnoreErrors", false))
                {
                    IgnoreErrors.IsToggled = false;
                }
                else
                {
                    IgnoreErrors.IsToggled = true;
                }

                //External HTTPS enabled is false by default
                if (!Preferences.Get("ExternalHTTPS", false))
                {
                    ExternalHTTPS.IsToggled = false;
                }
                else
                {
                    ExternalHTTPS.IsToggled = true;
                }

                //InteralHTTPS is false by default
                if (!Preferences.Get("InteralHTTPS", false))
                {
                    InteralHTTPS.IsToggled = false;
                }
                else
                {
                    InteralHTTPS.IsToggled = true;
                }




            }
            catch (Exception ex)
            {
                // The blocking logger waits up to two seconds for the report to go out before
                // returning. The exception is not rethrown, so the controls set before the failure
                // keep their new values.
                RollbarLocator.RollbarInstance
                .AsBlockingLogger(TimeSpan.FromSeconds(2))
                .Error(ex);
            }

        }

        /// <summary>
        /// Runs when a list item is tapped. It opens the loading rows, fetches the camera list,
        /// selects the matching row and starts playback. _mediaPlayer_Playing undoes the layout
        /// changes once video starts.
        /// </summary>
        protected async void SHOW_PLAYER(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Opens the top activity row to 20 units. _mediaPlayer_Playing sets it back to 0.
                List_Activity.Height = 20;

                // The tapped index is saved as a string. The API call runs on a thread-pool task,
                // so the UI thread is free while it waits. The fourth item of its tuple result is
                // the JSON that replaces the shared dataSet field.
                Preferences.Set("VideoID", e.ItemIndex.ToString());
                ((ListView)sender).SelectedItem = e.Item;

                // Identifies Actual Stream URL
                dataSet = JsonConvert.DeserializeObject<DataSet>((await System.Threading.Tasks.Task.Run(() => Connect_API(MainPage.inputURLs()))).Item4);

                // Indexing Tables by a name the DataSet lacks returns null, so a response without
                // a Cameras table throws at the loop and lands in the catch.
                DataTable dtTable = dataSet.Tables["Cameras"];
                // Counting starts at 1, so item index 1 picks the first row and index 2 the
                // second. Index 0, or an index past the last row, matches nothing and leaves every
                // field an empty string. An empty URL then makes the Uri constructor throw.
                int count = 1;
                string Name = "";
                string URL = "";
                string GUID = "";
                string ImageURL = "";
                string Description = "";

                foreach (DataRow dtRow in dtTable.Rows)
                {

                    // The first matching row ends the loop. ToString turns a DBNull cell into an
                    // empty string.
                    if (e.ItemIndex == count)
                    {
                        Name = dtRow["Name"].ToString();
                        URL = dtRow["URL"].ToString();
                        GUID = dtRow["GUID"].ToString();
                        ImageURL = dtRow["ImageURL"].ToString();
                        Description = dtRow["Description"].ToString();
                        break;
                    }
                    count = count + 1;
                }


                //Check Settings for Stretch - False (Maintain Ratio of Video) or True (Streatch)
                //If Steatch is on, Stretch Video to Screen based on actually video and screen size. Additionally, adjust the grid box to align with the top of the player dynamically based on display constraints.
                if (Preferences.Get("Stretch", false))
                {
                    //Sets bottom padding to 26px in listview and mapview
                    List_BottomName.Height = 26;
                    List_BottomGUID.Height = 26;
                    Map_BottomName.Height = 26;
                    Map_BottomGUID.Height = 26;

                    //Adds Camera Name and GUID to buttomname and bottomguid of listview and mapview
                    List_StatusText.Text = "Loading: " + Name;
                    // The same name and GUID go to both the list and map tabs, so whichever tab is
                    // showing displays the camera being loaded.
                    List_GuidText.Text = GUID;
                    Map_StatusText.Text = "Loading: " + Name;
                    Map_GuidText.Text = GUID;

                    //Display predefined image
                    List_VideoLoadingImage.IsVisible = true;
                    // The string converts implicitly to an ImageSource. An absolute URI is
                    // fetched, and any other string is treated as a file name.
                    List_VideoLoadingImage.Source = ImageURL;
                    Console.WriteLine("Loading Image: " + ImageURL);

                    //Reset Aspect & Scale
                    List_VideoViewSingle.MediaPlayer.AspectRatio = null;
                    // A null AspectRatio and a Scale of 0 let LibVLC fit the video to the view's
                    // size instead of keeping a forced ratio or zoom.
                    List_VideoViewSingle.MediaPlayer.Scale = 0;


                    // Start Player with URL 
                    using (var media = new Media(_libvlc, new Uri(URL), ""))
                        List_VideoViewSingle.MediaPlayer.Play(media);
                    // Width and height are written with no separator, so a view 360 wide and 202
                    // high prints "360202".
                    Console.WriteLine(List_VideoViewSingle.Width.ToString() + List_VideoViewSingle.Height.ToString());


                }
                else
                {
                    //Sets bottom padding to 26px in listview and mapview
                    List_BottomName.Height = 26;
                    // Same steps as the stretch branch, except AspectRatio and Scale are not reset
                    // and the size is not printed. The player keeps whatever aspect and scale it
                    // already had.
                    List_BottomGUID.Height = 26;
                    Map_BottomName.Height = 26;
                    Map_BottomGUID.Height = 26;

                    //Adds Camera Name and GUID to buttomname and bottomguid of listview and mapview
                    List_StatusText.Text = "Loading: " + Name;
                    List_GuidText.Text = GUID;
                    Map_StatusText.Text = "Loading: " + Name;
                    Map_GuidText.Text = GUID;

                    //Display predefined image
                    Console.WriteLine("Loading Image: " + ImageURL);
                    // Only the list tab's preview image is shown. The map tab gets just the text.
                    List_VideoLoadingImage.IsVisible = true;
                    List_VideoLoadingImage.Source = ImageURL;

                    // Start Player with URL
                    using (var media = new Media(_libvlc, new Uri(URL), ""))
                        List_VideoViewSingle.MediaPlayer.Play(media);
                }
            }
            catch (Exception ex)
            {
                // Network, JSON, lookup and Uri failures from above all end up here. The layout
                // and player stay in whatever state the failing step reached.
                RollbarLocator.RollbarInstance
                .AsBlockingLogger(TimeSpan.FromSeconds(2))
                .Error(ex);
            }
        }

        /// <summary>
        /// Once playback starts, this reverses the layout changes SHOW_PLAYER made: the name, GUID
        /// and activity rows collapse to 0 and the preview image is hidden.
        /// </summary>
        protected async void _mediaPlayer_Playing(object sender, System.EventArgs e)
        {

            try
            {
                // The UI changes are queued onto the main thread whichever thread raised the
                // event. The try covers only the queueing, so an exception thrown inside the
                // lambda happens later on the main thread, outside this catch.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    List_BottomName.Height = 0; //Resets bottom padding to remove camera names from bottom
                    List_BottomGUID.Height = 0; //Resets bottom padding to remove camera names from bottom
                    Map_BottomGUID.Height = 0; //Resets bottom padding to remove camera names from bottom
                    Map_BottomName.Height = 0; //Resets bottom padding to remove camera names from bottom
                    List_Activity.Height = 0; //Resets height of top activity indicator
                    List_VideoLoadingImage.IsVisible = false;
                });

            }
            catch (Exception ex)
            {
                // The error is both printed to the console and reported through Rollbar.
                Console.WriteLine("Error: " + ex.ToString());
                RollbarLocator.RollbarInstance
                    .AsBlockingLogger(TimeSpan.FromSeconds(2))
                    .Error(ex);
            }


            // This is printed right after queueing, so it can appear before the queued layout
            // changes have run.
            Console.WriteLine("PlayEvent");
        }

        /// <summary>
        /// Reveals the three statistics labels and fills each with a value read from the list tab's
        /// player.
        /// </summary>
        protected async void _mediaPlayerStats_Playing(object sender, System.EventArgs e)
        {
            try
            {
                List_NetworkCache.IsVisible = true;
                List_FPS.IsVisible = true;
                List_Rate.IsVisible = true;
                //Displays network cache, FPS and rate of the player
                List_NetworkCache.Text = "Cache: " + List_VideoViewSingle.MediaPlayer.NetworkCaching.ToString();
                List_FPS.Text = "FPS: " + List_VideoViewSingle.MediaPlayer.Fps.ToString();
                List_Rate.Text = "KBPS: " + List_VideoViewSingle.MediaPlayer.Rate.ToString();
            }
            catch (Exception ex)
            {
                // Failures are reported and swallowed, so labels already made visible above stay
                // visible with their earlier text.
                RollbarLocator.RollbarInstance
                   .AsBlockingLogger(TimeSpan.FromSeconds(2))
                   .Error(ex);
            }
        }
    }
}

/*
 * Builds the camera list on this page. On creation it wires up crash reporting, sends first-time
 * users to the settings page, then fetches a camera table in the background and binds it as two
 * groups to the list view. inputURLs turns saved preferences into an internal and an external
 * endpoint, in that order. Connect_API tries them in turn and returns the first response body
 * longer than 20 characters. Each camera's GUID-to-URL mapping is stored in Preferences. Tapping a
 * row opens VideoSingle; the refresh button rebuilds the page by pushing a fresh MainPage.
 */
using System;
using System.IO;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rollbar;

namespace PelviVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public ObservableCollection<string> Items { get; set; }
        /// <summary>
        /// Holds the two camera groups once loading succeeds; it is what lstView.ItemsSource is
        /// bound to.
        /// </summary>
        ObservableCollection<GroupedCamModel> grouped { get; set; }
        /// <summary>
        /// Stored in Preferences, so it survives restarts; it reads true until the first
        /// construction sets it to false.
        /// </summary>
        public static bool FirstRun
        {
            get => Preferences.Get(nameof(FirstRun), true);
            set => Preferences.Set(nameof(FirstRun), value);
        }

        public MainPage()
        {
            InitializeComponent();
            // Removing before adding keeps a single subscription, because Button_Refresh builds a
            // new MainPage each time and every constructor would otherwise add the handler again.
            AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionTrapper;
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionTrapper;
            RollbarLocator.RollbarInstance.Configure(new RollbarLoggerConfig("YOUR_ROLLBAR_ACCESS_TOKEN"));
            RollbarLocator.RollbarInstance.Info("Rollbar is configured properly.");

            if (FirstRun)
            {
                // Cleared before the alert and the settings page are shown, so the prompt appears
                // only once even if the app closes right away.
                FirstRun = false;
                DisplayAlert("New User", "Please configure your Contoso Forge or Contoso Media Router in the settings page to get started.", "OK");
                Navigation.PushModalAsync(new Settings());
            }
            // The network call runs on a worker thread through Task.Run, and the UI updates after
            // the await run back on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {

                    Dictionary<string, string> nameList = new Dictionary<string, string>();


                    bool ignorecert = Preferences.Get(nameof(Settings.IgnoreCert), false);

                    if (ignorecert == true)
                    {
                        // The ServicePointManager callback is process-wide, so this choice applies
                        // to every later request until the page is built again.
                        ServicePointManager.ServerCertificateValidationCallback = (e, a, b, c) => true;
                    }
                    else
                    {
                        // Null restores the default certificate check, undoing an earlier
                        // accept-all setting.
                        ServicePointManager.ServerCertificateValidationCallback = null;
                    }

                    var result = await System.Threading.Tasks.Task.Run(() => Connect_API(inputURLs()));

                    // Connect_API leaves Item4 empty or short when neither endpoint answered with
                    // a real body, so fewer than 20 characters counts as failure.
                    if (result.Item4.Length < 20)
                    {
                        DisplayAlert("Unable to Connect", "Currently unable to connect to internal or external address.", "OK");
                        return;
                    }

                    // The body must be JSON that Json.NET can read as a DataSet holding a table
                    // named Cameras; any other shape fails below and is reported by the catch.
                    var ds = JsonConvert.DeserializeObject<DataSet>(result.Item4);
                    var dt = ds.Tables["Cameras"];

                    grouped = new ObservableCollection<GroupedCamModel>();

                    GroupedCamModel StaticList = new GroupedCamModel
                    {
                        LongName = "Static Cameras",
                        ShortName = "static",
                    };


                    GroupedCamModel PtzList = new GroupedCamModel
                    {
                        LongName = "PTZ Cameras",
                        ShortName = "ptz",
                    };

                    // The PTZ group always shows one offline placeholder row, because nothing adds
                    // real PTZ cameras to it.
                    PtzList.Add(new CamModel
                    {
                        Name = "None Available",
                        IsOnline = false,
                        GUID = "",
                        Comment = "",
                    });


                    lstView.SeparatorColor = Color.FromRgb(0, 72, 255);

                    // Every row becomes an online entry in the static group, labelled as "Name :
                    // Description".
                    foreach (DataRow row in dt.Rows)
                    {
                        StaticList.Add(new CamModel
                        {
                            Name = row["Name"].ToString() + " : " + row["Description"].ToString(),
                            GUID = row["GUID"].ToString(),
                            IsOnline = true,
                        });
                        // The camera URL is saved under its GUID as the key, so other pages can
                        // look it up by GUID.
                        Preferences.Set(row["GUID"].ToString(), row["URL"].ToString());
                        // Dictionary.Add throws on a repeated GUID, which ends the load in the
                        // catch with no list shown.
                        nameList.Add(row["GUID"].ToString(), row["Name"].ToString() + " - " + row["Description"].ToString());
                    }

                    grouped.Add(StaticList);
                    grouped.Add(PtzList);

                    lstView.ItemsSource = grouped;
                }
                catch (Exception f)
                {
                    DisplayAlert("Error.", f.ToString(), "Ok.");
                    RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(1)).Error(f);
                }
            });
        }

        
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        private async void ListClicked(object sender, EventArgs e)
        {
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped row's index is saved as a string and also passed to VideoSingle.
            Preferences.Set("VideoID", e.ItemIndex.ToString());
            ((ListView)sender).SelectedItem = null;
            await Navigation.PushModalAsync(new VideoSingle(e.ItemIndex));
        }

        private async void Button_Refresh(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
            // The new MainPage repeats the whole constructor, including settings checks and the
            // network fetch.
            await Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
        }

        private async void Button_Settings(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new Settings());
        }

        private async void Button_Timer(object sender, EventArgs e)
        {
            await DisplayAlert("Tour", "Feature not yet implemeted.", "OK");
        }

        /// <summary>
        /// Returns the internal URL first and the external one second. Connect_API tries them in
        /// that order, so the internal address wins when both answer.
        /// </summary>
        internal static string[] inputURLs()
        {
            string ForgeAddress = Preferences.Get(nameof(Settings.ForgeAddress), "");
            string ForgePort = Preferences.Get(nameof(Settings.ForgePort), "");

            string ExternalAddress = Preferences.Get(nameof(Settings.ExternalAddress), "");
            string ExternalPort = Preferences.Get(nameof(Settings.ExternalPort), "");

            string Username = Preferences.Get(nameof(Settings.Username), "");
            string Password = Preferences.Get(nameof(Settings.Password), "");

            string InternalURL = "";
            string ExternalURL = "";

            if (ForgePort.Length < 1)
            {
                ForgePort = Preferences.Get(nameof(Settings.InteralHTTPS), true) ? "443" : "80";
            }

            if (ExternalPort.Length < 1)
            {
                ExternalPort = Preferences.Get(nameof(Settings.ExternalHTTPS), true) ? "443" : "80";
            }

            if (Preferences.Get(nameof(Settings.InteralHTTPS), true)==true)
            {
                InternalURL = "https://" + ForgeAddress + ":" + ForgePort + "/api/liveview.php";
            } 
            else
            {
                InternalURL = "http://" + ForgeAddress + ":" + ForgePort + "/api/liveview.php";
            }

            if (Preferences.Get(nameof(Settings.ExternalHTTPS), true) == true)
            {
                ExternalURL = "https://" + ExternalAddress + ":" + ExternalPort + "/api/liveview.php";
            } 
            else
            {
                ExternalURL = "http://" + ExternalAddress + ":" + ExternalPort + "/api/liveview.php";
            }
                

            return new string[] { InternalURL, ExternalURL};
        }

        /// <summary>
        /// Returns the tuple (connected, URLs visited, status code, last body read). Once one URL
        /// succeeds, later URLs are not requested. The counter still rises for each entry, so with
        /// two URLs Item2 is always 2.
        /// </summary>
        private static Tuple<bool, int, int, string> Connect_API(string[] URLs)
        {
            bool _url_connect = false;
            // 900 stays only if no request threw and no body passed the length test.
            int _http_code = 900;

            int _url_counter = 0;

            string output = "";

            foreach (var url in URLs)
            {
                _url_counter = _url_counter + 1;

                Console.WriteLine("Trying URL: " + url);
                Console.WriteLine("Counter: " + _url_counter.ToString());

                if (!_url_connect)
                {
                    try
                    {
                        HttpWebRequest webRequest = WebRequest.CreateHttp(url);
                        // The 3000 ms timeouts cap each endpoint at about three seconds before
                        // falling through to the next URL.
                        webRequest.Timeout = 3000;
                        webRequest.ReadWriteTimeout = 3000;

                        using (WebResponse response = webRequest.GetResponse())
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            // output is overwritten only by a successful read, so a failed later
                            // URL leaves the earlier body in place.
                            output = reader.ReadToEnd();
                        }

                        // A body of 20 characters or fewer is read but does not count as a
                        // connection, and the loop moves on to the next URL.
                        if (output.Length > 20)
                        {
                            _url_connect = true;
                            _http_code = 200;
                        }

                        Console.WriteLine(output);
                    }
                    catch (WebException web) when (web.Status == WebExceptionStatus.ProtocolError && (web.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Console.WriteLine(web);
                        _url_connect = false;
                        _http_code = 401;
                    }
                    catch (WebException web) when ((web.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                    {
                        Console.WriteLine(web);
                        _url_connect = false;
                        _http_code = 404;
                    }
                    catch (WebException web) when ((web.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        Console.WriteLine(web);
                        _url_connect = false;
                        _http_code = 500;
                    }
                    catch (WebException web) when ((web.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.GatewayTimeout)
                    {
                        Console.WriteLine(web);
                        _url_connect = false;
                        _http_code = 504;
                    }
                    catch (WebException web) when ((web.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.BadRequest)
                    {
                        Console.WriteLine(web);
                        _url_connect = false;
                        _http_code = 400;
                    }
                    catch (WebException web) when ((web.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        Console.WriteLine(web);
                        _url_connect = false;
                        _http_code = 503;
                    }
                    catch (WebException web) when ((web.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
                    {
                        Console.WriteLine(web);
                        _url_connect = false;
                        _http_code = 403;
                    }
                    catch (WebException)
                    {
                        _url_connect = false;
                        _http_code = 9;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        //Log to Rollbar
                        RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(1)).Error(ex);
                        _url_connect = false;
                        // Non-web exceptions are sent to Rollbar and marked with code 966, and the
                        // loop then tries the next URL.
                        _http_code = 966;
                    }
                }
                else
                { 
                    // Keeps the success result fixed for the remaining URLs once one has
                    // connected.
                    _url_connect = true;
                    _http_code = 200;
                }
            }

            return Tuple.Create(_url_connect, _url_counter, _http_code, output);
        }

        private static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
        {
            Console.WriteLine(e.ExceptionObject.ToString());

            // if it is an Exception that we want to know about we can send it to the Rollbar
            RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(1)).Error(e.ExceptionObject);
        }
    }

}

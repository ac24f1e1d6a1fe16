using Android.App;
using Android.Content;
using System;
using PelviVan.Droid;
using Xamarin.Essentials;
using System.Net;
using System.Collections.Specialized;
using System.Threading;
using Rollbar;
using Android.Util;

namespace PelviVan.Droid
{
    /// <summary>
    /// NoHistory removes this screen from the back stack once the main activity starts, so pressing
    /// back from the main screen does not return here.
    /// </summary>
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Android.App.Activity
    {
        /// <summary>
        /// Check if opening the application for the first time.  If so, store default values.
        /// </summary>
        public static bool FirstRun
        {
            // The property defaults to true when the key has never been stored, which is what
            // marks the first launch.
            get { return Preferences.Get(nameof(FirstRun), true); }
            set { Preferences.Set(nameof(FirstRun), value); }
        }

        /// <summary>
        /// Performs application initialization.
        /// </summary>
        /// <param name="savedInstanceState"> If the activity is being re-initialized after previously being shut down then this Bundle contains the data it most recently supplied in onSaveInstanceState(Bundle). Note: Otherwise it is null.This value may be null.</param>
        protected override async void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            Log.Debug("Start", "SplashActivity.OnCreate");
            base.OnCreate(savedInstanceState);

            // Check if user is opening The watcher for the first time
            try
            {
                if (FirstRun == true)
                {
                    // Stored default values that get loaded into the text boxes on the watcher config page
                    Preferences.Set("ForgeAddress", "192.168.1.4");
                    Preferences.Set("ForgePort", "88");
                    Preferences.Set("ExternalAddress", "external.ip.example");
                    Preferences.Set("ExternalPort", "444");
                    Preferences.Set("Username", "admin");
                    Preferences.Set("Password", "admin");
                    Preferences.Set("InteralHTTPS", false);
                    Preferences.Set("ExternalHTTPS", false);
                    Preferences.Set("AutoReconnect", true);
                    Preferences.Set("IgnoreCert", true);
                    Preferences.Set("Debug", false);
                    Preferences.Set("UsageStats", true);
                    Preferences.Set("HardwareDecode", false);
                    Preferences.Set("Stretch", false);
                    // This is the same key the FirstRun property reads, so the defaults are
                    // written only once. If any earlier Set throws, this line is skipped and the
                    // defaults are written again on the next launch.
                    Preferences.Set("FirstRun", false);
                    Preferences.Set("ImagePreview", true);
                    // The returned task is not awaited, so startup does not wait for the save to
                    // finish. On a first launch MainActivity has not made the application yet.
                    Xamarin.Forms.Application.Current?.SavePropertiesAsync();    // Save the application properties

                }
            }
            catch (Exception e)      // Report any errors
            {
                // The blocking logger waits up to two seconds for the report to be sent before
                // startup continues.
                RollbarLocator.RollbarInstance
                           .AsBlockingLogger(TimeSpan.FromSeconds(2))
                           .Error(e);
            }
            // Check if usage stats enabled
            try
            {
                // Send device info - helps troubleshoot app crashes
                if (Preferences.Get("UsageStats", true) == true)
                {
                    // Device Info; each key becomes a form field name in the posted body.
                    NameValueCollection statData = new NameValueCollection();
                    statData["Model"] = DeviceInfo.Model;
                    statData["Manufacturer"] = DeviceInfo.Manufacturer;
                    statData["DeviceName"] = DeviceInfo.Name;
                    statData["Version"] = DeviceInfo.VersionString;
                    statData["Platform"] = DeviceInfo.Platform.ToString();
                    statData["Idiom"] = DeviceInfo.Idiom.ToString();
                    statData["DeviceType"] = DeviceInfo.DeviceType.ToString();

                    using (WebClient client = new WebClient())
                    {
                        try
                        {
                            // Sends statData as a form-encoded POST; OnCreate resumes when the server
                            // answers or the request fails, and the UI thread stays free meanwhile.
                            // This inner catch means a failed post still reaches the pause and the
                            // main screen.
                            await client.UploadValuesTaskAsync("https://stats.example/mobile/liveviewstats.php", statData);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Usage Stats Post: " + e);
                            RollbarLocator.RollbarInstance
                           .AsBlockingLogger(TimeSpan.FromSeconds(2))
                           .Error(e);
                        }
                    }
                }

                Thread.Sleep(100);      // Pause the thread for a little while just so the logo can be seen on the splash screen
                
            }
            catch(Exception e)      // Report any errors
            {
                RollbarLocator.RollbarInstance
                           .AsBlockingLogger(TimeSpan.FromSeconds(2))
                           .Error(e);
            }

            // This line is reached even if both blocks above fail, because each catch reports the
            // error and carries on.
            StartActivity(typeof(MainActivity));        // Start the main activity and load app
        }
    }
}

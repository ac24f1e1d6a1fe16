/*
 * Edits the app's connection and behaviour settings, which are stored as key-value pairs in
 * Xamarin.Essentials Preferences. OnAppearing copies each stored value into its matching entry or
 * switch. Save_Clicked writes every control back under the same key and then opens MainPage
 * modally. Default_Clicked replaces the store with fixed values. The key strings are the only link
 * between reading and writing, so a key such as InteralHTTPS must be spelled the same way in every
 * method.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace PelviVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        public Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores each entry's text as it stands and each switch as a bool. Blank entries are saved
        /// as empty strings, and ports stay text with no check that they are numeric.
        /// </summary>
        void Save_Clicked(System.Object sender, System.EventArgs args)
        {
            Preferences.Set("ForgeAddress", ForgeAddress.Text);
            Preferences.Set("ForgePort", ForgePort.Text);

            Preferences.Set("ExternalAddress", ExternalAddress.Text);
            Preferences.Set("ExternalPort", ExternalPort.Text);

            Preferences.Set("Username", Username.Text);
            Preferences.Set("Password", Password.Text);

            Preferences.Set("AutoReconnect", AutoReconnect.IsToggled);
            Preferences.Set("IgnoreCert", IgnoreCert.IsToggled);
            Preferences.Set("Debug", Debug.IsToggled);
            Preferences.Set("UsageStats", UsageStats.IsToggled);
            Preferences.Set("HardwareDecode", HardwareDecode.IsToggled);
            Preferences.Set("Stretch", Stretch.IsToggled);
            Preferences.Set("IgnoreErrors", IgnoreErrors.IsToggled);
            Preferences.Set("ImagePreview", ImagePreview.IsToggled);
            Preferences.Set("InteralHTTPS", InteralHTTPS.IsToggled);
            Preferences.Set("ExternalHTTPS", ExternalHTTPS.IsToggled);

            // SavePropertiesAsync persists the Application.Properties dictionary, which is a
            // separate store from Preferences. Its task is not awaited, so the navigation below
            // starts without waiting for it.
            Application.Current.SavePropertiesAsync();

            // A new MainPage is created on each save and shown modally over this page.
            Navigation.PushModalAsync(new MainPage());
        }

        /// <summary>
        /// The visible controls are not updated here. They show these values only when OnAppearing
        /// next runs.
        /// </summary>
        void Default_Clicked(System.Object sender, System.EventArgs args)
        {
            // Clear removes every key in the app's default Preferences store, not just the ones
            // rewritten below.
            Preferences.Clear();

            Preferences.Set("ForgeAddress", "192.168.1.4");
            Preferences.Set("ForgePort", "444");

            Preferences.Set("ExternalAddress", "external.streaming.example");
            Preferences.Set("ExternalPort", "444");

            Preferences.Set("Username", "admin");
            Preferences.Set("Password", "admin");

            Preferences.Set("AutoReconnect", true);
            Preferences.Set("IgnoreCert", true);
            Preferences.Set("Debug", false);
            Preferences.Set("UsageStats", true);
            Preferences.Set("HardwareDecode", false);
            Preferences.Set("Stretch", false);
            Preferences.Set("ImagePreview", true);
            Preferences.Set("IgnoreErrors", true);
            Preferences.Set("ExternalHTTPS", false);
            Preferences.Set("InteralHTTPS", false);

            Application.Current.SavePropertiesAsync();
        }

        void Load_Remote_Clicked(System.Object sender, System.EventArgs args)
        {
            // Opens LoadRemoteConfiguration modally over this page.
            Navigation.PushModalAsync(new LoadRemoteConfiguration());
        }

        /// <summary>
        /// A Get fallback applies only when its key has never been stored, and these fallbacks do
        /// not all match Default_Clicked. On first run, IgnoreCert and IgnoreErrors show off here,
        /// whereas Default_Clicked turns both on.
        /// </summary>
        protected override void OnAppearing()
        {
            // Text settings that are missing come up as empty entries, not as the Default_Clicked
            // addresses.
            ForgeAddress.Text = Preferences.Get("ForgeAddress", "");
            ForgePort.Text = Preferences.Get("ForgePort", "");

            ExternalAddress.Text = Preferences.Get("ExternalAddress", "");
            ExternalPort.Text = Preferences.Get("ExternalPort", "");

            Username.Text = Preferences.Get("Username", "");
            Password.Text = Preferences.Get("Password", "");

            // Each if/else sets the switch to exactly the stored bool. Before anything is saved,
            // the fallback passed to Get (true here) decides the state.
            if (Preferences.Get("AutoReconnect", true))
            {
                AutoReconnect.IsToggled = true;
            }
            else
            {
                AutoReconnect.IsToggled = false;
            }

            if (Preferences.Get("IgnoreCert", false))
            {
                IgnoreCert.IsToggled = true;
            }
            else
            {
                IgnoreCert.IsToggled = false;
            }

            if (Preferences.Get("Debug", false))
            {
                Debug.IsToggled = true;
            }
            else
            {
                Debug.IsToggled = false;
            }

            if (Preferences.Get("ImagePreview", true))
            {
                ImagePreview.IsToggled = true;
            }
            else
            {
                ImagePreview.IsToggled = false;
            }

            if (Preferences.Get("UsageStats", true))
            {
                UsageStats.IsToggled = true;
            }
            else
            {
                UsageStats.IsToggled = false;
            }

            if (Preferences.Get("HardwareDecode", false))
            {
                HardwareDecode.IsToggled = true;
            }
            else
            {
                HardwareDecode.IsToggled = false;
            }


            if (Preferences.Get("Stretch", false))
            {
                Stretch.IsToggled = true;
            }
            else
            {
                Stretch.IsToggled = false;
            }

            if (Preferences.Get("IgnoreErrors", false))
            {
                IgnoreErrors.IsToggled = true;
            }
            else
            {
                IgnoreErrors.IsToggled = false;
            }

            if (Preferences.Get("ExternalHTTPS", false))
            {
                ExternalHTTPS.IsToggled = true;
            }
            else
            {
                ExternalHTTPS.IsToggled = false;
            }

            // This key is read with the same InteralHTTPS spelling it is saved under. Changing it
            // in one place only would make this read a different key, and the switch would always
            // show its fallback.
            if (Preferences.Get("InteralHTTPS", false))
            {
                InteralHTTPS.IsToggled = true;
            }
            else
            {
                InteralHTTPS.IsToggled = false;
            }
        }

    }
}

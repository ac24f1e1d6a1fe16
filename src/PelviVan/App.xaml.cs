/*
 * Builds the app's root page, a navigation stack starting at MainTabbed; the start, sleep and
 * resume hooks do nothing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PelviVan
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new MainTabbed());
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}

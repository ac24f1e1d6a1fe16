/*
 * A XAML-compiled page whose constructor only loads the layout declared in its markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Timers;
using LibVLCSharp.Forms.Shared;
using LibVLCSharp.Shared;

namespace PelviVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Video2x2 : ContentPage
    {

        public Video2x2()
        {
            // Builds the controls from the page's XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }

    }
}

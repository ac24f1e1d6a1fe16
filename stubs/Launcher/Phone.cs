// Stand-in for the phone's launcher: it starts the app's launcher activity, the one whose
// Activity attribute says MainLauncher, as tapping the app's icon does.
using System.Linq;
using System.Reflection;
using Android.App;

namespace Launcher
{
    public static class Phone
    {
        public static void Start(Assembly app)
        {
            var launcherActivity = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            new Activity().StartActivity(launcherActivity);
        }

        static void Main() => Start(typeof(PelviVan.Droid.SplashActivity).Assembly);
    }
}

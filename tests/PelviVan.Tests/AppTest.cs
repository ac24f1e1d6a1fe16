using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Forge;
using Launcher;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelviVan.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelviVan.Tests
{
    static class Network
    {
        // Only this machine is reached: every request to another host goes to a closed local port.
        [ModuleInitializer]
        internal static void Init()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9", true);
            Environment.SetEnvironmentVariable("PREFERENCES_FILE",
                Path.Combine(Path.GetTempPath(), "pelvivan-tests-" + Environment.ProcessId + ".json"));
        }
    }

    /// <summary>Drives the app as the phone does, against the Forge stand-in serving four cameras.</summary>
    public abstract class AppTest
    {
        /// <summary>
        /// Lazy, so the server starts on the first read of HttpPort or HttpsPort, and only once for
        /// all test classes in the process.
        /// </summary>
        static readonly Lazy<(int Http, int Https)> forge = new Lazy<(int, int)>(StartForge);

        protected readonly List<AlertArguments> Alerts = new List<AlertArguments>();

        protected AppTest()
        {
            // Deleting the preferences file makes each test start as a fresh install until
            // SeedSettings runs.
            Preferences.Clear();
            // The TextPlatform's own subscriber answers each alert; this one only records it, so
            // tests can check titles and messages in the order they were sent.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alerts.Add(alert));
        }

        protected static int HttpPort => forge.Value.Http;

        protected static int HttpsPort => forge.Value.Https;

        static (int, int) StartForge()
        {
            int http = FreePort(), https = FreePort();
            // Camera n, for n from 1 to 4, gets the name "Cam n", the description "Desc n" and a
            // URL ending in cam=n; for example, camera 3 plays blank.png?cam=3, which
            // MainPageTests checks.
            var cameras = Enumerable.Range(1, 4).Select(n => new
            {
                Name = "Cam " + n,
                Description = "Desc " + n,
                GUID = "guid-" + n,
                URL = $"http://127.0.0.1:{http}/media/blank.png?cam={n}",
                ImageURL = $"http://127.0.0.1:{http}/media/blank.png"
            });
            // The camera list goes to a temp file that becomes the Forge's camera file; the
            // settings the Forge serves come from liveview_auto_config.json next to the binaries.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, JsonConvert.SerializeObject(new { Cameras = cameras }));
            ForgeServer.Start(http, https, file);
            return (http, https);
        }

        protected static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // caller can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A device that has run the app before, set up for the Forge stand-in (or a closed port).</summary>
        protected static void SeedSettings(int? forgePort = null)
        {
            Preferences.Set("FirstRun", false);
            Preferences.Set("ForgeAddress", "127.0.0.1");
            Preferences.Set("ForgePort", (forgePort ?? HttpPort).ToString());
            Preferences.Set("InteralHTTPS", false);
            Preferences.Set("ExternalAddress", "127.0.0.1");
            Preferences.Set("ExternalPort", (forgePort ?? HttpPort).ToString());
            Preferences.Set("ExternalHTTPS", false);
            Preferences.Set("IgnoreCert", true);
            Preferences.Set("UsageStats", false);
        }

        /// <summary>A setting that was never stored, as on a fresh install.</summary>
        protected static void Unset(string key)
        {
            // Rewrites the preferences file without the key, so a later Get returns its default;
            // the file must already exist, that is, some Set must have run.
            string file = Environment.GetEnvironmentVariable("PREFERENCES_FILE");
            var values = JObject.Parse(File.ReadAllText(file));
            values.Remove(key);
            File.WriteAllText(file, values.ToString());
        }

        protected static MainTabbed Launch()
        {
            Phone.Start(typeof(SplashActivity).Assembly);
            // Phone.Start returns after the launch work is done; the main page is then a
            // NavigationPage whose current page must be MainTabbed, or the cast throws.
            return (MainTabbed)((NavigationPage)Application.Current.MainPage).CurrentPage;
        }

        /// <summary>
        /// This is the last modally pushed page, or the main page when nothing is pushed, as the
        /// TextPlatform tracks them.
        /// </summary>
        protected static Page Top => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;

        /// <summary>
        /// Reads a private instance field by name, such as the Entry named Username on MainTabbed;
        /// a wrong name makes GetField return null, and the GetValue call then throws.
        /// </summary>
        protected static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Searches depth-first: the root first, then each logical child's subtree in order; it
        /// returns the first match, or null.
        /// </summary>
        protected static T Find<T>(Element root, Func<T, bool> match) where T : Element =>
            root is T found && match(found)
                ? found
                : ((IElementController)root).LogicalChildren.Select(child => Find(child, match)).FirstOrDefault(f => f != null);

        /// <summary>The user's actions run on the phone's main thread, until the work they start there is done.</summary>
        protected static void Click(Element root, string text) => Phone.Run(Find<Button>(root, b => b.Text == text).SendClicked);

        /// <summary>
        /// Both indexes are zero-based: (0, 2) is the third row of the first group.
        /// </summary>
        protected static void Tap(ListView list, int group, int row) => Phone.Run(() => list.NotifyRowTapped(group, row));

        /// <summary>
        /// Fires the first swipe recognizer with the given direction; First throws if the view has
        /// none.
        /// </summary>
        protected static void Swipe(View view, SwipeDirection direction) => Phone.Run(() =>
            view.GestureRecognizers.OfType<SwipeGestureRecognizer>().First(s => s.Direction == direction).SendSwiped(view, direction));

        /// <summary>The list's rows as its templates render them: each group's header, then its cells.</summary>
        protected static string[] Rows(ListView list)
        {
            ITemplatedItemsList<Cell> groups = list.TemplatedItems;
            // A group titled Static Cameras with four cameras gives five entries: its header's
            // first Label text, then each cell's text. The cast throws if any cell is not a
            // TextCell.
            return Enumerable.Range(0, groups.Count).Select(groups.GetGroup).SelectMany(group =>
                    new[] { Find<Label>(group.HeaderContent, l => true).Text }.Concat(group.Cast<TextCell>().Select(c => c.Text)))
                .ToArray();
        }

        protected static void WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms, up to 150 times (about 15 seconds), then asserts once more, so a
            // condition that is still false fails the test.
            for (int i = 0; i < 150 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }
    }
}

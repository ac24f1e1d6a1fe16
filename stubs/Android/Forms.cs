// Stand-in for Xamarin.Forms' Android platform (the renderer can't be had here): a text-only
// renderer. It sets Device.PlatformServices, shows pages the way the phone does (modal push and
// pop with their Appearing and Disappearing, pages platform-enabled so that alerts are sent), and
// prints each alert and each page shown, with the rows of its lists as their templates render them
// (again when a list is filled later).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// The activity and bundle are ignored in this stub; Xamarin.Forms on Android also installs its
    /// renderers, resources and activity services here.
    /// </summary>
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.PlatformServices();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Platform.Android.PlatformServices());
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            var platform = new TextPlatform(application);
            application.NavigationProxy.Inner = platform;
            platform.Show(application.MainPage);
            application.SendStart();
        }
    }

    class TextPlatform : INavigation
    {
        readonly Application application;
        readonly List<Page> modalStack = new List<Page>();

        public TextPlatform(Application application)
        {
            this.application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("[alert] " + alert.Title + ": " + alert.Message + " [" + (alert.Accept ?? alert.Cancel) + "]");
                // Each alert is answered at once, as accepted when it has an accept button and
                // otherwise cancelled; Xamarin.Forms on Android instead shows a dialog and waits
                // for the user's choice.
                alert.SetResult(alert.Accept != null);
            });
        }

        Page CurrentPage => modalStack.LastOrDefault() ?? application.MainPage;

        public IReadOnlyList<Page> ModalStack => modalStack;

        public IReadOnlyList<Page> NavigationStack => new Page[0];

        public void Show(Page page)
        {
            Enable(page, "");
            page.SendAppearing();
        }

        static void Enable(Element element, string indent)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            if (element is Page page)
            {
                Console.WriteLine(indent + (page.Parent is MultiPage<Page> ? "[tab]" : "[page] " + page.GetType().Name) + Describe(page));
                indent += "  ";
            }
            if (element is ListView list)
            {
                PrintRows(list, indent);
                // A list filled after its page is shown (its rows loaded off the main thread) is printed then.
                ((INotifyCollectionChanged)list.TemplatedItems).CollectionChanged += (sender, e) =>
                {
                    Element owner = list;
                    while (!(owner is Page))
                        owner = owner.Parent;
                    Console.WriteLine(indent.Substring(2) + "[list]" + Describe(owner));
                    PrintRows(list, indent);
                };
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Enable(child, indent);
        }

        static void PrintRows(ListView list, string indent)
        {
            ITemplatedItemsList<Cell> rows = list.TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                foreach (var cell in rows)
                    Console.WriteLine(indent + "[row] " + Describe(cell));
                return;
            }
            for (int i = 0; i < rows.Count; i++)
            {
                var group = rows.GetGroup(i);
                Console.WriteLine(indent + "[group] " + Describe(group.HeaderContent));
                foreach (var cell in group)
                    Console.WriteLine(indent + "  [row] " + Describe(cell));
            }
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case TextCell cell:
                    return cell.Text + " | " + cell.Detail;
                case ViewCell cell:
                    return Describe(cell.View);
                case Label label:
                    return label.Text;
                case Page page:
                    return string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"";
                default:
                    return string.Join(" ", ((IElementController)element).LogicalChildren.Select(Describe));
            }
        }

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            CurrentPage.SendDisappearing();
            modalStack.Add(page);
            Show(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = modalStack.Last();
            modalStack.RemoveAt(modalStack.Count - 1);
            page.SendDisappearing();
            Console.WriteLine("[page] back to " + CurrentPage.GetType().Name);
            CurrentPage.SendAppearing();
            return Task.FromResult(page);
        }

        public void InsertPageBefore(Page page, Page before) => throw new NotSupportedException();

        public Task<Page> PopAsync() => throw new NotSupportedException();

        public Task<Page> PopAsync(bool animated) => throw new NotSupportedException();

        public Task PopToRootAsync() => throw new NotSupportedException();

        public Task PopToRootAsync(bool animated) => throw new NotSupportedException();

        public Task PushAsync(Page page) => throw new NotSupportedException();

        public Task PushAsync(Page page, bool animated) => throw new NotSupportedException();

        public void RemovePage(Page page) => throw new NotSupportedException();
    }

    class PlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        /// <summary>
        /// Always false here, so Forms never marshals a call; on Android it is true whenever the
        /// caller is off the main looper.
        /// </summary>
        public bool IsInvokeRequired => false;

        /// <summary>
        /// Fixed to Dark here; Android reports the theme from the system's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Runs the action immediately on the calling thread, unlike Android, which posts it to the
        /// main looper.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Every named size is 14 here, whereas Android returns a size that depends on the
        /// NamedSize requested.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await new HttpClient().GetAsync(uri, cancellationToken);
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

        /// <summary>
        /// Only prints the URI; Android opens it with a view intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }

        public void QuitApplication() => Console.WriteLine("[quit]");

        /// <summary>
        /// Every native view measures 0 by 0 here, while Android measures the rendered native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        /// <summary>The app's own storage (Forms keeps its image cache there): a folder under the temp folder.</summary>
        class AppStore : IIsolatedStorageFile
        {
            static readonly string Root = Path.Combine(Path.GetTempPath(), "pelvivan-app-store");

            static string Full(string path) => Path.Combine(Root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(Full(path)));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }

        class TimerTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }
    }
}

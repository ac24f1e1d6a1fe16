/*
 * Builds the list, map and settings tabs in code, wiring swipes and buttons to handlers.
 */
using System;
using LibVLCSharp.Forms.Shared;
using Xamarin.Forms;

namespace PelviVan
{
    public partial class MainTabbed : TabbedPage
    {
        private void InitializeComponent()
        {
            void AddSwipeGestures(View view)
            {
                foreach (var direction in new[] { SwipeDirection.Left, SwipeDirection.Right, SwipeDirection.Up, SwipeDirection.Down })
                {
                    var swipe = new SwipeGestureRecognizer { Direction = direction };
                    swipe.Swiped += OnSwiped;
                    view.GestureRecognizers.Add(swipe);
                }
            }

            BackgroundColor = Color.Black;
            BarBackgroundColor = Color.Black;
            BarTextColor = Color.White;
            SetValue(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.IsSwipePagingEnabledProperty, false);
            Title = "Nimbus Video - Live View";

            //List View tab
            List_Activity = new RowDefinition { Height = new GridLength(20) };
            List_VideoGrid = new RowDefinition { Height = GridLength.Star };
            List_VideoMenu = new RowDefinition { Height = new GridLength(32) };
            List_Map_List_Grid = new RowDefinition { Height = GridLength.Star };
            List_BottomName = new RowDefinition { Height = new GridLength(20) };
            List_BottomGUID = new RowDefinition { Height = new GridLength(20) };

            List_ActivityLoading = new ActivityIndicator { IsRunning = true };
            Grid.SetRow(List_ActivityLoading, 0);

            List_VideoViewSingle = new VideoView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Black
            };
            Grid.SetRow(List_VideoViewSingle, 1);
            AddSwipeGestures(List_VideoViewSingle);

            List_VideoLoadingImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(List_VideoLoadingImage, 1);
            AddSwipeGestures(List_VideoLoadingImage);

            var listFullScreenButton = new Button
            {
                WidthRequest = 32,
                HeightRequest = 32,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(2),
                BorderColor = Color.WhiteSmoke,
                ImageSource = "FullScreenWhite"
            };
            listFullScreenButton.Clicked += Button_FullScreen;

            var listStatsButton = new Button
            {
                WidthRequest = 32,
                HeightRequest = 32,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                Padding = new Thickness(2),
                BackgroundColor = Color.Transparent,
                BorderColor = Color.WhiteSmoke,
                ImageSource = "StatsWhite"
            };
            listStatsButton.Clicked += Button_Stats;

            List_FPS = new Label { TextColor = Color.White, IsVisible = false };
            List_Rate = new Label { TextColor = Color.White, IsVisible = false };
            List_NetworkCache = new Label { TextColor = Color.White, IsVisible = false };

            List_TopMenuButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { listFullScreenButton, listStatsButton, List_FPS, List_Rate, List_NetworkCache }
            };
            Grid.SetRow(List_TopMenuButtons, 2);

            lstView = new ListView
            {
                IsGroupingEnabled = true,
                BackgroundColor = Color.Black,
                RefreshControlColor = Color.LightSkyBlue,
                GroupDisplayBinding = new Binding("LongName"),
                SeparatorColor = Color.LightSlateGray,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                SelectionMode = ListViewSelectionMode.Single,
                GroupShortNameBinding = new Binding("ShortName")
            };
            lstView.ItemTapped += SHOW_PLAYER;
            Grid.SetRow(lstView, 3);

            List_StatusText = new Label
            {
                Text = "",
                TextColor = Color.LightBlue,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(List_StatusText, 4);

            List_GuidText = new Label
            {
                Text = "",
                TextColor = Color.PowderBlue,
                FontAttributes = FontAttributes.Italic,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(List_GuidText, 5);

            List_MainGrid = new Grid
            {
                BackgroundColor = Color.Black,
                RowDefinitions = { List_Activity, List_VideoGrid, List_VideoMenu, List_Map_List_Grid, List_BottomName, List_BottomGUID },
                Children = { List_ActivityLoading, List_VideoViewSingle, List_VideoLoadingImage, List_TopMenuButtons, lstView, List_StatusText, List_GuidText }
            };

            List_ListView = new ContentPage
            {
                Title = "List View",
                IconImageSource = "ListBlack.png",
                Content = List_MainGrid
            };

            lstView.GroupHeaderTemplate = CreateLongNameItemTemplate();
            lstView.ItemTemplate = CreateCameraItemTemplate();

            Children.Add(List_ListView);

            //Map View tab
            Map_Activity = new RowDefinition { Height = new GridLength(20) };
            Map_VideoGrid = new RowDefinition { Height = GridLength.Star };
            Map_VideoMenu = new RowDefinition { Height = new GridLength(38) };
            Map_List_Grid = new RowDefinition { Height = GridLength.Star };
            Map_BottomName = new RowDefinition { Height = new GridLength(0) };
            Map_BottomGUID = new RowDefinition { Height = new GridLength(0) };

            Map_ActivityLoading = new ActivityIndicator { IsRunning = true };
            Grid.SetRow(Map_ActivityLoading, 0);

            Map_VideoViewSingle = new VideoView
            {
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Black
            };
            Grid.SetRow(Map_VideoViewSingle, 1);
            AddSwipeGestures(Map_VideoViewSingle);

            Map_VideoLoadingImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Map_VideoLoadingImage.SetBinding(VisualElement.IsVisibleProperty, "LoadingGraphicVisible");
            Grid.SetRow(Map_VideoLoadingImage, 1);
            AddSwipeGestures(Map_VideoLoadingImage);

            var mapFullScreenButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                Scale = 1,
                TextColor = Color.White,
                BorderColor = Color.White,
                BackgroundColor = Color.Transparent,
                Text = "Full Screen",
                ImageSource = "FullScreenWhite"
            };
            mapFullScreenButton.Clicked += ButtonClick;

            var mapStatsButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                Scale = 1,
                TextColor = Color.White,
                BorderColor = Color.White,
                BackgroundColor = Color.Transparent,
                Text = "Stats",
                ImageSource = "StatsWhite"
            };
            mapStatsButton.Clicked += ButtonClick;

            var mapMenuButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { mapFullScreenButton, mapStatsButton }
            };
            Grid.SetRow(mapMenuButtons, 2);

            Map_mapView = new Mapsui.UI.Forms.MapView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Gray
            };
            Grid.SetRow(Map_mapView, 3);

            Map_StatusText = new Label
            {
                Text = "Loading.",
                TextColor = Color.LightBlue,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(Map_StatusText, 4);

            Map_GuidText = new Label
            {
                Text = "",
                TextColor = Color.PowderBlue,
                FontAttributes = FontAttributes.Italic,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(Map_GuidText, 5);

            Map_MainGrid = new Grid
            {
                BackgroundColor = Color.Black,
                RowDefinitions = { Map_Activity, Map_VideoGrid, Map_VideoMenu, Map_List_Grid, Map_BottomName, Map_BottomGUID },
                Children = { Map_ActivityLoading, Map_VideoViewSingle, Map_VideoLoadingImage, mapMenuButtons, Map_mapView, Map_StatusText, Map_GuidText }
            };

            MapView = new ContentPage
            {
                Title = "Map View",
                IconImageSource = "MapBlack.png",
                Content = Map_MainGrid
            };
            Children.Add(MapView);

            //Settings tab
            var settingsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 20, 10, 0),
                BackgroundColor = Color.Black
            };

            settingsLayout.Children.Add(new Label
            {
                Text = "Nimbus Video - Live View Settings",
                TextColor = Color.LightBlue,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center
            });

            settingsLayout.Children.Add(new Label { TextColor = Color.White, Text = "Forge Address:" });
            ForgeAddress = new Entry { TextColor = Color.White, PlaceholderColor = Color.White, Placeholder = "192.168.50.100" };
            settingsLayout.Children.Add(ForgeAddress);

            settingsLayout.Children.Add(new Label { TextColor = Color.White, Text = "Forge Port:" });
            ForgePort = new Entry { TextColor = Color.White, PlaceholderColor = Color.White, Placeholder = "443" };
            settingsLayout.Children.Add(ForgePort);

            InteralHTTPS = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Use HTTPS" }, InteralHTTPS }
            });

            settingsLayout.Children.Add(new Label { TextColor = Color.White, Text = "External Address:" });
            ExternalAddress = new Entry { TextColor = Color.White, PlaceholderColor = Color.White, Placeholder = "external.ip.videocdn.example" };
            settingsLayout.Children.Add(ExternalAddress);

            settingsLayout.Children.Add(new Label { TextColor = Color.White, Text = "External Port:" });
            ExternalPort = new Entry { TextColor = Color.White, PlaceholderColor = Color.White, Placeholder = "443" };
            settingsLayout.Children.Add(ExternalPort);

            ExternalHTTPS = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Use HTTPS" }, ExternalHTTPS }
            });

            settingsLayout.Children.Add(new Label { TextColor = Color.White, Text = "Username:" });
            Username = new Entry { TextColor = Color.White, PlaceholderColor = Color.White, Placeholder = "admin" };
            settingsLayout.Children.Add(Username);

            settingsLayout.Children.Add(new Label { TextColor = Color.White, Text = "Password:" });
            Password = new Entry { TextColor = Color.White, PlaceholderColor = Color.White, IsPassword = true, Placeholder = "admin" };
            settingsLayout.Children.Add(Password);

            AutoReconnect = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Auto Reconnect" }, AutoReconnect }
            });

            IgnoreCert = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Ignore Certificate Issues" }, IgnoreCert }
            });

            Stretch = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue, IsToggled = true, IsEnabled = true };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Strech in Vertical Mode" }, Stretch }
            });

            ImagePreview = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Preview Image while Loading Video" }, ImagePreview }
            });

            IgnoreErrors = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Ignore Errors" }, IgnoreErrors }
            });

            Debug = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Show Debug Data" }, Debug }
            });

            HardwareDecode = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Use Hardware Decoding (Crash Potential)" }, HardwareDecode }
            });

            UsageStats = new Switch { ThumbColor = Color.LightBlue, OnColor = Color.Blue };
            settingsLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { new Label { TextColor = Color.White, Text = "Send Annonymous Usage Statistics" }, UsageStats }
            });

            var saveButton = new Button { Text = "Save", Padding = new Thickness(2, 2, 2, 2), BackgroundColor = Color.Blue, TextColor = Color.White };
            saveButton.Clicked += Save_Clicked;
            settingsLayout.Children.Add(saveButton);

            var defaultButton = new Button { Text = "Reset to Default", Padding = new Thickness(2, 2, 2, 2), BackgroundColor = Color.Blue, TextColor = Color.White };
            defaultButton.Clicked += Default_Clicked;
            settingsLayout.Children.Add(defaultButton);

            var loadRemoteButton = new Button { Text = "Load Remote Configuration", Padding = new Thickness(2, 2, 2, 2), BackgroundColor = Color.Blue, TextColor = Color.White };
            loadRemoteButton.Clicked += Load_Remote_Clicked;
            settingsLayout.Children.Add(loadRemoteButton);

            var settingsScroll = new ScrollView
            {
                BackgroundColor = Color.Black,
                Content = settingsLayout
            };

            this.Settings = new ContentPage
            {
                Title = "Settings",
                IconImageSource = "SettingsBlack.png",
                Content = settingsScroll
            };
            Children.Add(this.Settings);
        }
    }
}

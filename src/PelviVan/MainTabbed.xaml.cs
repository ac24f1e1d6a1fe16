/*
 * Builds a tabbed page with a camera list tab, a map tab and a settings tab, and attaches a LibVLC
 * media player to the list tab's video view. On construction it applies the IgnoreCert preference
 * to the process-wide certificate check. It then runs Connect_API on a worker thread to try each
 * server URL in turn, turns the JSON reply into a DataSet and fills the list with a static-camera
 * group and a placeholder PTZ group. The settings handlers write control values into Preferences,
 * which the constructor reads back by key. Swipes and menu buttons steer playback through the
 * VideoID preference and the list index.
 */
using System;
using System.IO;
using System.Net;
using Xamarin.Forms;
using System.Runtime;
using System.Reflection;
using System.Data;
using System.Collections.ObjectModel;
using Rollbar;
using Newtonsoft.Json;
using Mapsui;
using Mapsui.Styles;
using Mapsui.UI.Forms;
using Xamarin.Essentials;
using Color = Mapsui.Styles.Color;
using LibVLCSharp.Shared;
using LibVLCSharp.Forms;
using LibVLCSharp.Forms.Shared;

namespace PelviVan
{
	public partial class MainTabbed : TabbedPage
	{
		/// <summary>
		/// Control fields for the three tabs; the List_ and Map_ sets give each tab its own loading
		/// indicator, video view and status labels.
		/// </summary>
		private global::Xamarin.Forms.ContentPage List_ListView;
		private global::Xamarin.Forms.Grid List_MainGrid;
		private global::Xamarin.Forms.RowDefinition List_Activity;
		private global::Xamarin.Forms.RowDefinition List_VideoGrid;
		private global::Xamarin.Forms.RowDefinition List_VideoMenu;
		private global::Xamarin.Forms.RowDefinition List_Map_List_Grid;
		private global::Xamarin.Forms.RowDefinition List_BottomName;
		private global::Xamarin.Forms.RowDefinition List_BottomGUID;
		private global::Xamarin.Forms.ActivityIndicator List_ActivityLoading;
		private global::LibVLCSharp.Forms.Shared.VideoView List_VideoViewSingle;
		private global::Xamarin.Forms.Image List_VideoLoadingImage;
		private global::Xamarin.Forms.StackLayout List_TopMenuButtons;
		private global::Xamarin.Forms.Label List_FPS;
		private global::Xamarin.Forms.Label List_Rate;
		private global::Xamarin.Forms.Label List_NetworkCache;
		private global::Xamarin.Forms.ListView lstView;
		private global::Xamarin.Forms.Label List_StatusText;
		private global::Xamarin.Forms.Label List_GuidText;
		private global::Xamarin.Forms.ContentPage MapView;
		private global::Xamarin.Forms.Grid Map_MainGrid;
		private global::Xamarin.Forms.RowDefinition Map_Activity;
		private global::Xamarin.Forms.RowDefinition Map_VideoGrid;
		private global::Xamarin.Forms.RowDefinition Map_VideoMenu;
		private global::Xamarin.Forms.RowDefinition Map_List_Grid;
		private global::Xamarin.Forms.RowDefinition Map_BottomName;
		private global::Xamarin.Forms.RowDefinition Map_BottomGUID;
		private global::Xamarin.Forms.ActivityIndicator Map_ActivityLoading;
		private global::LibVLCSharp.Forms.Shared.VideoView Map_VideoViewSingle;
		private global::Xamarin.Forms.Image Map_VideoLoadingImage;
		private global::Mapsui.UI.Forms.MapView Map_mapView;
		private global::Xamarin.Forms.Label Map_StatusText;
		private global::Xamarin.Forms.Label Map_GuidText;
		private global::Xamarin.Forms.ContentPage Settings;
		private global::Xamarin.Forms.Entry ForgeAddress;
		private global::Xamarin.Forms.Entry ForgePort;
		private global::Xamarin.Forms.Switch InteralHTTPS;
		private global::Xamarin.Forms.Entry ExternalAddress;
		private global::Xamarin.Forms.Entry ExternalPort;
		private global::Xamarin.Forms.Switch ExternalHTTPS;
		private global::Xamarin.Forms.Entry Username;
		private global::Xamarin.Forms.Entry Password;
		private global::Xamarin.Forms.Switch AutoReconnect;
		private global::Xamarin.Forms.Switch IgnoreCert;
		private global::Xamarin.Forms.Switch Stretch;
		private global::Xamarin.Forms.Switch ImagePreview;
		private global::Xamarin.Forms.Switch IgnoreErrors;
		private global::Xamarin.Forms.Switch Debug;
		private global::Xamarin.Forms.Switch HardwareDecode;
		private global::Xamarin.Forms.Switch UsageStats;

		/// <summary>
		/// One LibVLC instance per page, created only after Core.Initialize has loaded the native
		/// library.
		/// </summary>
		LibVLC _libvlc;
		/// <summary>
		/// Null until the server's JSON reply has been deserialized in the constructor's startup
		/// task.
		/// </summary>
		DataSet dataSet;

		public MainTabbed()
		{
			InitializeComponent();
			// Removing the handler before adding it keeps a second MainTabbed instance from
			// registering the static trapper twice.
			AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionTrapper;
			AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionTrapper;
			Core.Initialize();
			_libvlc = new LibVLC();
			// Hardware decoding is read from Preferences only here, so a changed HardwareDecode
			// setting applies only to a newly built page.
			List_VideoViewSingle.MediaPlayer = new MediaPlayer(_libvlc)
			{
				EnableHardwareDecoding = Preferences.Get("HardwareDecode", false)
			};
			List_VideoViewSingle.MediaPlayer.Playing += _mediaPlayer_Playing;

			Device.BeginInvokeOnMainThread(async () => {
			try {
				// ServicePointManager is process-wide, so this must be set before Connect_API
				// makes its first request.
				if (Preferences.Get("IgnoreCert", false)){
					ServicePointManager.ServerCertificateValidationCallback = (e, a, b, c) => true;
				}
				else {
					ServicePointManager.ServerCertificateValidationCallback = null;
				}
				// Running the blocking requests on the thread pool keeps the UI thread free; the
				// await resumes on the main thread, where setting ItemsSource below is allowed.
				var result = await System.Threading.Tasks.Task.Run(() => Connect_API(MainPage.inputURLs()));
				// A reply shorter than 20 characters is treated as no connection, even when
				// Connect_API reports a failure code but leaves text from an earlier short reply.
				if (result.Item4.Length < 20){
					DisplayAlert("Unable to Connect", "Currently unable to connect to internal or external address.", "OK");
					return;
				}
				// The reply must serialize a table named Cameras with Name, Description, GUID and
				// URL columns; a missing table or column throws and is logged by the catch below.
				dataSet = JsonConvert.DeserializeObject<DataSet>(result.Item4);
				var StaticList = new GroupedCamModel { LongName = "Static Cameras", ShortName = "static" };
				foreach (DataRow row in dataSet.Tables["Cameras"].Rows){
					StaticList.Add(new CamModel
					{
						Name = row["Name"].ToString() + " : " + row["Description"].ToString(),
						GUID = row["GUID"].ToString(),
						URL = row["URL"].ToString(),
						IsOnline = true,
					});
				}
				var PtzList = new GroupedCamModel { LongName = "PTZ Cameras", ShortName = "ptz" };
				// The PTZ group always holds one offline placeholder row, so the list shows both
				// headings.
				PtzList.Add(new CamModel { Name = "None Available", IsOnline = false, GUID = "", Comment = "" });
				lstView.ItemsSource = new ObservableCollection<GroupedCamModel> { StaticList, PtzList };
			}
			catch (Exception ex){
				RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(2)).Error(ex);
			}
			});
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Settings are reloaded each time the page appears, so values saved elsewhere show up
			// when the user returns.
			SettingLoadAsync();
		}

		void OnSwiped(object sender, SwipedEventArgs e)
		{
			// VideoID is stored as a string; when it is absent the default "0" is used, so a left
			// swipe then asks SHOW_PLAYER for index -1 and a right swipe for index 1.
			int VideoID = Convert.ToInt32(Preferences.Get("VideoID", "0"));
			switch (e.Direction){
				case SwipeDirection.Left:
					SHOW_PLAYER(lstView, new Xamarin.Forms.ItemTappedEventArgs(null, null, VideoID - 1));
					break;
				case SwipeDirection.Right:
					SHOW_PLAYER(lstView, new Xamarin.Forms.ItemTappedEventArgs(null, null, VideoID + 1));
					break;
				case SwipeDirection.Up:
					// Setting the menu row to height 0 hides the buttons; a down swipe restores
					// the 32-unit row.
					List_VideoMenu.Height = 0;
					break;
				case SwipeDirection.Down:
					List_VideoMenu.Height = 32;
					break;
			}
		}

		void Button_FullScreen(object sender, EventArgs e)
		{
			NavigationPage.SetHasNavigationBar(this, false);
		}

		void Button_Stats(object sender, EventArgs e)
		{
			_mediaPlayerStats_Playing(sender, e);
		}

		void ButtonClick(object sender, EventArgs e)
		{
			// Dispatch matches the button's visible text, so renaming a button in the layout stops
			// its action, and any other text does nothing.
			switch (((Button)sender).Text){
				case "Full Screen":
					Button_FullScreen(sender, e);
					break;
				case "Stats":
					Button_Stats(sender, e);
					break;
			}
		}

		void Save_Clicked(object sender, EventArgs args)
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

			Application.Current.SavePropertiesAsync();

			// Opens a new MainPage modally so that it starts with the values just saved.
			Navigation.PushModalAsync(new MainPage());
		}

		void Default_Clicked(object sender, EventArgs args)
		{
			// Clearing first also drops keys this method does not set again, such as VideoID.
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

		void Load_Remote_Clicked(object sender, EventArgs args)
		{
			Navigation.PushModalAsync(new LoadRemoteConfiguration());
		}

		/// <summary>
		/// Tries the URLs in order, 3 seconds each, until one returns more than 20 characters.
		/// Later URLs are then only counted, so Counter ends equal to the number of URLs unless the
		/// outer catch fires.
		/// </summary>
		static Tuple<Boolean, int, int, string> Connect_API(string[] URLs){
			Boolean Connecting = false;
			// Starting value, returned unchanged only when no attempt sets a code, for example an
			// empty URL array.
			int HttpCode = 900;
			int Counter = 0;
			string ResultText = "";
			try {
				foreach (string URL in URLs){
					Counter += 1;
					Console.WriteLine("Trying URL: " + URL);
					Console.WriteLine("Counter: " + Counter);
					if (!Connecting){
						try{
							HttpWebRequest webrequest_info = WebRequest.CreateHttp(URL);
							webrequest_info.Timeout = 3000;
							webrequest_info.ReadWriteTimeout = 3000;
							using (WebResponse response_info = webrequest_info.GetResponse())
							using (StreamReader stream_info = new StreamReader(response_info.GetResponseStream())){
								ResultText = stream_info.ReadToEnd();
							}
							// A reply of 20 characters or fewer counts as a failure but still
							// leaves ResultText set, with HttpCode unchanged from the previous
							// attempt.
							if (ResultText.Length > 20){
								Connecting = true;   
								HttpCode = 200;
							}
							Console.WriteLine(ResultText);
						}
						catch (WebException WebEx) when (WebEx.Status == WebExceptionStatus.ProtocolError && (WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized){
							Console.WriteLine(WebEx);
							Connecting = false;
							HttpCode = 401;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound){
							Console.WriteLine(WebEx);
							Connecting = false;
							HttpCode = 404;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.InternalServerError){
							Console.WriteLine(WebEx);
							Connecting = false;
							HttpCode = 500;
						} 
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.GatewayTimeout){
							Console.WriteLine(WebEx);
							Connecting = false;
							HttpCode = 504;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.BadRequest){
							Console.WriteLine(WebEx);
							Connecting = false;
							HttpCode = 400;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ServiceUnavailable){
							Console.WriteLine(WebEx);
							Connecting = false;
							HttpCode = 503;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden){
							Console.WriteLine(WebEx);
							Connecting = false;
							HttpCode = 403;
						}
						catch (WebException){
							Connecting = false;
							HttpCode = 9;
						}
						catch (Exception ex){
							Console.WriteLine(ex);
							RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(2)).Error(ex);
							Connecting = false;
							HttpCode = 966;
						}
					}
					else{
						// Reached only after a success, which has already set 200.
						Connecting = true;
						HttpCode = 200;
					}
				}
			}
			catch (Exception ex){
				RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(2)).Error(ex);
			}
			// Example: URLs {A, B}, where A answers 404 and B returns 500 characters, gives (true,
			// 2, 200, B's text). If both fail, the result is false with the last failure's code.
			return Tuple.Create(Connecting, Counter, HttpCode,ResultText);
		}

		private static SymbolStyle CreateBitmapStyle()
		{
			// The image is looked up by its manifest resource name, which must match the embedded
			// file's full name in this assembly.
			int bitmapId = GetBitmapIdForEmbeddedResource("Mapsui.Samples.Common.Images.home.png");
			int pinHeight = 176;
			var bitmapStyle = new SymbolStyle
			{
				BitmapId = bitmapId,
				SymbolScale = 0.2,
				SymbolOffset = new Offset(0, pinHeight * 0.5)
			};
			return bitmapStyle;
		}

		private static int GetBitmapIdForEmbeddedResource(string imagePath)
		{
			var assembly = typeof(MainTabbed).GetTypeInfo().Assembly;
			var image = assembly.GetManifestResourceStream(imagePath);
			// The stream is given to the Mapsui bitmap registry, and the id it assigns is what a
			// SymbolStyle refers to.
			var bitmapId = BitmapRegistry.Instance.Register(image);

			return bitmapId;
		}

		static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
		{
			Console.WriteLine(e.ExceptionObject.ToString());
			// Blocks for up to 4 seconds so the report can be sent before the process goes down;
			// it logs the event arguments rather than e.ExceptionObject.
			RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(4)).Error(e);
		}
	}
}

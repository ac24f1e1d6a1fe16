using System;
using System.IO;
using System.Net;
using Xamarin.Forms;
using System.Runtime;
using System.Reflection;
using Rollbar;
using Newtonsoft.Json;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Projection;
using Mapsui.Styles;
using Mapsui.UI.Forms;
using Mapsui.Utilities;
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
		/// Tries each URL in order until one returns a body longer than 20 characters; later URLs
		/// are then skipped. Returns (success, URLs visited, code, last body). Code stays 900 when
		/// the array is empty.
		/// </summary>
		static Tuple<Boolean, int, int, string> Connect_API(string[] URLs){
			Boolean Connecting = false;
			int ErrNt = 900;
			int Counter = 0;
			string ResultText = "";
			try {
				WebClient client_test = new WebClient();
				foreach (string URL in URLs){
					Counter += 1;
					Console.WriteLine("Trying URL: " + URL);
					Console.WriteLine("Counter: " + Counter);
					// Once connected, the remaining URLs only bump Counter, so Counter always
					// equals URLs.Length, not the index of the working URL.
					if (!Connecting){
						try{
							HttpWebRequest webrequest_info = (HttpWebRequest)WebRequest.Create(URL);
							webrequest_info.Timeout = 3000;
							webrequest_info.ReadWriteTimeout = 3000;
							StreamReader stream_info = new StreamReader(((HttpWebResponse)webrequest_info.GetResponse()).GetResponseStream());
							ResultText = stream_info.ReadToEnd();
							stream_info.Close();
							// A reply of 20 characters or fewer counts as a failure but still
							// leaves ResultText set, with ErrNt unchanged from the previous
							// attempt.
							if (ResultText.Length > 20){
								Connecting = true;   
							}
							Console.WriteLine(ResultText);
						}
						catch (WebException WebEx) when (WebEx.Status == WebExceptionStatus.ProtocolError && (WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized){
							Console.WriteLine(WebEx);
							Connecting = false;
							ErrNt = 401;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound){
							Console.WriteLine(WebEx);
							Connecting = false;
							ErrNt = 404;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.InternalServerError){
							Console.WriteLine(WebEx);
							Connecting = false;
							ErrNt = 500;
						} 
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.GatewayTimeout){
							Console.WriteLine(WebEx);
							Connecting = false;
							ErrNt = 504;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.BadRequest){
							Console.WriteLine(WebEx);
							Connecting = false;
							ErrNt = 400;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ServiceUnavailable){
							Console.WriteLine(WebEx);
							Connecting = false;
							ErrNt = 503;
						}
						catch (WebException WebEx) when ((WebEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden){
							Console.WriteLine(WebEx);
							Connecting = false;
							ErrNt = 403;
						}
						catch (WebException WebEx){
							var statusCode = WebEx.Status;
							Connecting = false;
							ErrNt = 9;
						}
						catch (Exception ex){
							Console.WriteLine(ex);
							RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(2)).Error(ex);
							Connecting = false;
							ErrNt = 966;
						}
					}
					else{
						// Reached only after a success, so 200 is set only when a URL after the
						// working one exists; with success on the last URL ErrNt keeps its earlier
						// value.
						Connecting = true;
						ErrNt = 200;
					}
				}
			}
			catch (Exception ex){
				RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(2)).Error(ex);
			}
			return Tuple.Create(Connecting, Counter, ErrNt,ResultText);
		}

		private static SymbolStyle CreateBitmapStyle()
		{
			int bitmapId = GetBitmapIdForEmbeddedResource("Mapsui.Samples.Common.Images.home.png");
			// Offset is half the pin height, so with 176 the symbol shifts by 88.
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
			var assembly = typeof(VideoView).GetTypeInfo().Assembly;
			var image = assembly.GetManifestResourceStream(imagePath);
			var bitmapId = BitmapRegistry.Instance.Register(image);

			return bitmapId;
		}

		static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
		{
			Console.WriteLine(e.ExceptionObject.ToString());
			// Blocks up to four seconds so the report can be sent before the process ends.
			RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(4)).Error(e);
		}
	}
}

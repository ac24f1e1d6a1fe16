/*
 * Fetches settings from a media router over HTTPS and stores them as app preferences. The button
 * handler reads the address typed into MediaRouterAddress and requests a fixed configuration path
 * on it. It then writes each top-level JSON key into Preferences, keeping booleans as booleans and
 * turning every other value into a string. On success the page pops itself off the modal stack; on
 * failure an alert names the HTTP status or WebException status. The IgnoreCert preference, which
 * a loaded configuration can itself set, decides whether certificate errors are accepted on the
 * next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.IO;

namespace PelviVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadRemoteConfiguration : ContentPage
    {
        // /api/liveview_auto_config.php - path for configuration.
        public LoadRemoteConfiguration()
        {
            InitializeComponent();

        }

        // load configuration from the media router.
        async void LoadConfig_Clicked(object sender, EventArgs args)
        {
            // Null leaves the platform's default certificate validation in place; only when
            // IgnoreCert is true is a callback installed that returns true for every certificate.
            RemoteCertificateValidationCallback certCallback = null;
            if (Preferences.Get("IgnoreCert", false))
            {
                certCallback =
                    delegate (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                    { return true; };
            }
            // WebException coding sample at: https://docs.microsoft.com/en-us/dotnet/api/system.net.webexception?view=netframework-4.8#examples
            { try
				{
                    string mrurl = MediaRouterAddress.Text;
                    mrurl += "/api/liveview_auto_config.php";
					string wcstring = "https://" + mrurl;
                    HttpWebRequest request = WebRequest.CreateHttp(wcstring);
                    request.ServerCertificateValidationCallback = certCallback;
                    // The using blocks dispose the response and the reader even when reading or
                    // deserializing throws.
                    using (WebResponse response = await request.GetResponseAsync())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        var json = reader.ReadToEnd();
                        // The body must be a single JSON object; each key becomes a preference
                        // name, and a JSON null is passed on as a null string.
                        foreach (var setting in JsonConvert.DeserializeObject<Dictionary<string, object>>(json))
                        {
                            // Booleans keep their type so reads like Preferences.Get(key, false)
                            // work; a number such as 8080 is stored as the string "8080".
                            if (setting.Value is bool value)
                                Preferences.Set(setting.Key, value);
                            else
                                Preferences.Set(setting.Key, setting.Value?.ToString());
                        }
                    }
                    // Reached only after every setting is stored, so any exception above leaves
                    // the page open for another try.
                    Navigation.PopModalAsync();
				}

				// WebExceptions for: "Protocol Error", "File Not Found", "Internal Server Error", "Connection Timeout", "Bad Request", "Service Unavailable", "Access Forbidden" and standard exceptiosn report as alerts.
				catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError && (e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
				{
                    // The filters are tried in order, and this one matches only a 401 reply.
                    DisplayAlert("Protocol Error", e.ToString(), "OK");
					Console.WriteLine(e);
				}
                
                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
				{
                    DisplayAlert("File Not Found", e.ToString(), "OK");
					Console.WriteLine(e);
				}
                
                catch (WebException wex) when ((wex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.InternalServerError)
				{
                    DisplayAlert("Internal Server Error", wex.ToString(), "OK");
					Console.WriteLine(wex);
				}

                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.GatewayTimeout)
				{
                    DisplayAlert("Connection Timeout", e.ToString(), "OK");
					Console.WriteLine(e);
				}
                
                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.BadRequest)
				{
                    DisplayAlert("Bad Request", e.ToString(), "OK");
					Console.WriteLine(e);
				}

                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ServiceUnavailable)
				{
                    DisplayAlert("Service Unavailable", e.ToString(), "OK");
					Console.WriteLine(e);
				}

                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
				{
                    DisplayAlert("Access Forbidden", e.ToString(), "OK");
					Console.WriteLine(e);
				}

				// specific for windows certificate errors; any other failure alerts with its status.
				catch (WebException e)
				{
					// Reached for WebExceptions with no response, or with a status not filtered
					// above, such as a failed connection; a rejected certificate shows up as
					// TrustFailure.
					if (e.Status == WebExceptionStatus.TrustFailure)
					{
                        DisplayAlert("Invalid Certificate", "To override, select ignore certificate errors.", "OK");
					}
					else
					{
                        // Any other status uses its enum name as the alert title.
                        DisplayAlert(e.Status.ToString(), e.ToString(), "OK");
					}
				}

				// all other exceptions, write to console and alert.
				catch (Exception exc)
				{
					// Catches non-web failures, such as malformed JSON from DeserializeObject or a
					// bad address from CreateHttp.
					Console.WriteLine(exc);
                    DisplayAlert("Error", exc.ToString(), "OK");
				}
            }
}

    }
}

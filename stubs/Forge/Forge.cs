// Stand-in for the Forge / Media Router, the server that the app reads its cameras and settings
// from (it can't be had here). It listens on 127.0.0.1 only, http and https (with a self-signed
// certificate made at start) and serves:
//   /api/liveview.php              the camera list, from a JSON file (cameras.json)
//   /api/liveview_auto_config.php  the app's settings, from a JSON file (liveview_auto_config.json)
//   /media/...                     the media that the cameras' URL and ImageURL name
// Arguments: [http port (8080)] [https port (8443)] [camera file].
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;

namespace Forge
{
    public static class ForgeServer
    {
        public static WebApplication Start(int httpPort, int httpsPort, string camerasFile)
        {
            string here = AppContext.BaseDirectory;
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, httpPort);
                kestrel.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(SelfSignedCertificate()));
            });
            var app = builder.Build();
            app.MapGet("/api/liveview.php", () => Results.Text(File.ReadAllText(camerasFile), "application/json"));
            app.MapGet("/api/liveview_auto_config.php",
                () => Results.Text(File.ReadAllText(Path.Combine(here, "liveview_auto_config.json")), "application/json"));
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Path.Combine(here, "media")),
                RequestPath = "/media"
            });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static X509Certificate2 SelfSignedCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        static void Main(string[] args)
        {
            int httpPort = args.Length > 0 ? int.Parse(args[0]) : 8080;
            int httpsPort = args.Length > 1 ? int.Parse(args[1]) : 8443;
            string camerasFile = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "cameras.json");
            var app = Start(httpPort, httpsPort, camerasFile);
            Console.WriteLine($"Forge stand-in on http://127.0.0.1:{httpPort} and https://127.0.0.1:{httpsPort}");
            app.WaitForShutdown();
        }
    }
}

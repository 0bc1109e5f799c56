// Stands in for the vendor's sign-in/management service: the HTTP API the client's API services
// call and the SignalR 2 hub, on the loopback address only. Port: 5080, or SERVER_PORT, or
// --port N; --urls takes loopback addresses as ASP.NET Core does. --https-port N adds an HTTPS
// address (for the Azure AD authority) served with the certificate loopback-cert.sh makes.
// --state FILE: starts from FILE when it exists (else from seed.json) and writes the data back to
// it after each request that changed it, so a restarted server answers as the stopped one did.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class Program
    {
        public const int DefaultPort = 5080;
        const string CertificateFolder = "/usr/local/share/fenlelio-loopback";

        public static int Main(string[] args)
        {
            var port = int.TryParse(Environment.GetEnvironmentVariable("SERVER_PORT"), out var envPort) ? envPort : DefaultPort;
            var httpsPort = 0;
            string statePath = null;
            var rest = args;
            if (!TakePort(ref rest, "--port", ref port) || !TakePort(ref rest, "--https-port", ref httpsPort) || !TakeArg(ref rest, "--state", ref statePath))
            {
                Console.Error.WriteLine("usage: Server [--port N] [--https-port N] [--urls http://127.0.0.1:N] [--state FILE]");
                return 2;
            }

            var builder = WebApplication.CreateBuilder(rest);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate =
                X509Certificate2.CreateFromPemFile(Path.Combine(CertificateFolder, "cert.pem"), Path.Combine(CertificateFolder, "key.pem"))));
            var urls = builder.Configuration["urls"];
            if (rest.Any(a => a.StartsWith("--urls", StringComparison.Ordinal)) && urls != null)
            {
                if (urls.Split(';').Any(u => !IsLoopback(u)))
                {
                    Console.Error.WriteLine($"Only loopback addresses may be served: {urls}");
                    return 2;
                }
            }
            else
            {
                urls = $"http://127.0.0.1:{port}" + (httpsPort > 0 ? $";https://127.0.0.1:{httpsPort}" : "");
                builder.WebHost.UseUrls(urls);
            }

            var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"), statePath);
            var hub = new SignalRHub(store);
            store.Hub = hub;

            var app = builder.Build();
            // One request at a time works on the store, and what it changed is saved; the hub's long
            // requests are not held.
            app.Use(async (ctx, next) =>
            {
                if (ctx.Request.Path.StartsWithSegments("/signalr"))
                {
                    await next();
                    return;
                }
                await store.Gate.WaitAsync();
                try
                {
                    await next();
                    store.Save();
                }
                finally
                {
                    store.Gate.Release();
                }
            });

            LoginEndpoints.Map(app, store);
            MfaEndpoints.Map(app, store);
            AzureAdEndpoints.Map(app, store);
            ResourceEndpoints.Map(app, store);
            hub.Map(app);

            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Server listening on {urls}"));
            app.Run();
            return 0;
        }

        // Takes "name N" out of the arguments; false when N is missing or not a number.
        static bool TakePort(ref string[] args, string name, ref int port)
        {
            string value = null;
            return TakeArg(ref args, name, ref value) && (value == null || int.TryParse(value, out port));
        }

        // Takes "name VALUE" out of the arguments; false when VALUE is missing.
        static bool TakeArg(ref string[] args, string name, ref string value)
        {
            var at = Array.IndexOf(args, name);
            if (at < 0)
                return true;
            if (at + 1 >= args.Length)
                return false;
            value = args[at + 1];
            args = args.Where((_, i) => i != at && i != at + 1).ToArray();
            return true;
        }

        static bool IsLoopback(string url)
        {
            if (!Uri.TryCreate(url.Trim().Replace("://+", "://any").Replace("://*", "://any"), UriKind.Absolute, out var uri))
                return false;
            return uri.IsLoopback;
        }
    }
}

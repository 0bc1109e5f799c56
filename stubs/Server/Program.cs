// Stands in for the vendor's sign-in/management service: the HTTP API the client's API services
// call and the SignalR 2 hub, on the loopback address only. Port: 5080, or SERVER_PORT, or
// --port N; --urls takes loopback addresses as ASP.NET Core does.
using System;
using System.IO;
using System.Linq;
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

        public static int Main(string[] args)
        {
            var port = int.TryParse(Environment.GetEnvironmentVariable("SERVER_PORT"), out var envPort) ? envPort : DefaultPort;
            var portAt = Array.IndexOf(args, "--port");
            if (portAt >= 0 && (portAt + 1 >= args.Length || !int.TryParse(args[portAt + 1], out port)))
            {
                Console.Error.WriteLine("usage: Server [--port N] [--urls http://127.0.0.1:N]");
                return 2;
            }
            var rest = portAt < 0 ? args : args.Where((_, i) => i != portAt && i != portAt + 1).ToArray();

            var builder = WebApplication.CreateBuilder(rest);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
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
                urls = $"http://127.0.0.1:{port}";
                builder.WebHost.UseUrls(urls);
            }

            var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var hub = new SignalRHub(store);
            store.Hub = hub;

            var app = builder.Build();
            // One API request at a time works on the store; the hub's long requests are not held.
            app.Use(async (ctx, next) =>
            {
                if (!ctx.Request.Path.StartsWithSegments("/api"))
                {
                    await next();
                    return;
                }
                await store.Gate.WaitAsync();
                try
                {
                    await next();
                }
                finally
                {
                    store.Gate.Release();
                }
            });

            LoginEndpoints.Map(app, store);
            MfaEndpoints.Map(app, store);
            ResourceEndpoints.Map(app, store);
            hub.Map(app);

            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Server listening on {urls}"));
            app.Run();
            return 0;
        }

        static bool IsLoopback(string url)
        {
            if (!Uri.TryCreate(url.Trim().Replace("://+", "://any").Replace("://*", "://any"), UriKind.Absolute, out var uri))
                return false;
            return uri.IsLoopback;
        }
    }
}

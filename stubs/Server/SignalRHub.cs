// Stands in for the vendor's classic ASP.NET SignalR 2 endpoint (/signalr) and its one hub,
// synchronizationHub: negotiate, connect, start, send, poll, reconnect, abort and ping over the
// longPolling and serverSentEvents transports (negotiate says TryWebSockets=false).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    /// <summary>
    /// Keeps one HubClient per connection token, created by negotiate, which also evicts clients
    /// not seen for five minutes, and every later request must carry a known token or gets a 400.
    /// Push serialises a hub invocation and queues it on the unbounded channel of each client whose
    /// registered user id matches. The transport that the client keeps open drains that channel: a
    /// long poll waits up to 20 seconds for a message, while a server-sent-events stream loops in
    /// 20-second waits, and both wrap what they read in a batch with a fresh cursor. A client is
    /// tied to a user only by its registerClient call, and abort removes the client and cancels any
    /// wait it holds.
    /// </summary>
    public class SignalRHub
    {
        const string HubName = "synchronizationHub";
        static readonly TimeSpan PollHold = TimeSpan.FromSeconds(20);
        static readonly TimeSpan ClientLifetime = TimeSpan.FromMinutes(5);

        readonly Store _store;
        readonly ConcurrentDictionary<string, HubClient> _clients = new();

        class HubClient
        {
            public string Token { get; init; }
            public string ConnectionId { get; init; }
            public Channel<string> Messages { get; } = Channel.CreateUnbounded<string>();
            public CancellationTokenSource Closed { get; } = new();
            public long Cursor;
            public volatile string UserId;
            public DateTime LastSeen = DateTime.UtcNow;
        }

        public SignalRHub(Store store)
        {
            _store = store;
        }

        public void Map(WebApplication app) =>
            app.MapMethods("/signalr/{action}", new[] { "GET", "POST" }, (HttpContext ctx, string action) => Handle(ctx, action));

        // Sends a hub event to every connection registered for the user.
        public void Push(Guid userId, string method, string argument)
        {
            var message = JsonSerializer.Serialize(new { H = HubName, M = method, A = new[] { argument } });
            var clients = _clients.Values.Where(c => string.Equals(c.UserId, userId.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var client in clients)
                client.Messages.Writer.TryWrite(message);
            Console.WriteLine($"[push] {userId} {method} to {clients.Count} connection(s)");
        }

        public void PushLater(Guid userId, string method, string argument, TimeSpan delay) =>
            Task.Run(async () =>
            {
                await Task.Delay(delay);
                Push(userId, method, argument);
            });

        async Task Handle(HttpContext ctx, string action)
        {
            if (action == "negotiate")
            {
                await Negotiate(ctx);
                return;
            }
            var token = Req.Query(ctx, "connectionToken");
            if (token == null || !_clients.TryGetValue(token, out var client))
            {
                await Results.Text("Unknown connection token.", statusCode: 400).ExecuteAsync(ctx);
                return;
            }
            client.LastSeen = DateTime.UtcNow;
            var transport = Req.Query(ctx, "transport");
            switch (action)
            {
                case "connect" or "reconnect" when transport == "serverSentEvents":
                    await Stream(ctx, client, action == "connect");
                    break;
                case "connect" when transport == "longPolling":
                    await Write(ctx, Batch(client, new List<string>(), true));
                    break;
                case "poll" or "reconnect" when transport == "longPolling":
                    await Poll(ctx, client);
                    break;
                case "start":
                    await Write(ctx, "{\"Response\":\"started\"}");
                    break;
                case "ping":
                    await Write(ctx, "{\"Response\":\"pong\"}");
                    break;
                case "send":
                    await Write(ctx, await Send(ctx, client));
                    break;
                case "abort":
                    _clients.TryRemove(client.Token, out _);
                    client.Closed.Cancel();
                    ctx.Response.StatusCode = 200;
                    break;
                default:
                    await Results.Text($"The transport '{transport}' or action '{action}' is not supported.", statusCode: 400).ExecuteAsync(ctx);
                    break;
            }
        }

        async Task Negotiate(HttpContext ctx)
        {
            var hubs = JsonNode.Parse(Req.Query(ctx, "connectionData") ?? "[]") as JsonArray ?? new JsonArray();
            var unknown = hubs.Select(h => Req.Str(h, "Name")).FirstOrDefault(n => !string.Equals(n, HubName, StringComparison.OrdinalIgnoreCase));
            if (unknown != null)
            {
                await Results.Text($"'{unknown}' Hub could not be resolved.", statusCode: 400).ExecuteAsync(ctx);
                return;
            }
            foreach (var stale in _clients.Values.Where(c => DateTime.UtcNow - c.LastSeen > ClientLifetime).ToList())
                _clients.TryRemove(stale.Token, out _);

            var client = new HubClient { Token = Store.NewToken(), ConnectionId = Guid.NewGuid().ToString() };
            _clients[client.Token] = client;
            await Write(ctx, JsonSerializer.Serialize(new
            {
                Url = "/signalr",
                ConnectionToken = client.Token,
                client.ConnectionId,
                KeepAliveTimeout = (double?)null,
                DisconnectTimeout = 30.0,
                ConnectionTimeout = 110.0,
                TryWebSockets = false,
                ProtocolVersion = Req.Query(ctx, "clientProtocol") ?? "1.5",
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0
            }));
        }

        // A hub method call: {"H":hub,"M":method,"A":[args],"I":id}, answered with {"I":id}.
        async Task<string> Send(HttpContext ctx, HubClient client)
        {
            var form = await Req.Form(ctx);
            JsonNode call;
            try
            {
                call = JsonNode.Parse(form["data"].ToString());
            }
            catch (JsonException)
            {
                call = null;
            }
            var id = Req.Str(call, "I");
            var method = Req.Str(call, "M");
            string error = null;
            if (!string.Equals(Req.Str(call, "H"), HubName, StringComparison.OrdinalIgnoreCase))
                error = $"'{Req.Str(call, "H")}' Hub could not be resolved.";
            else if (!string.Equals(method, "registerClient", StringComparison.OrdinalIgnoreCase))
                error = $"'{method}' method could not be resolved.";
            else
                await Register(client, (Req.Get(call, "A") as JsonArray)?.FirstOrDefault()?.ToString());
            return JsonSerializer.Serialize(error == null ? new { I = id } : (object)new { I = id, E = error });
        }

        // A user who is setting up the authenticator gets the code the phone app would send once
        // it has scanned the QR code.
        async Task Register(HubClient client, string userId)
        {
            client.UserId = userId;
            await _store.Gate.WaitAsync();
            try
            {
                var user = _store.UserById(userId);
                Console.WriteLine($"[hub] {client.ConnectionId} registered for {user?.Login ?? userId}");
                if (user != null && user.MfaEnabled && !user.MfaSetUp)
                {
                    var code = _store.IssueCode(user, CodePurpose.AuthenticatorSetup, "authenticator-setup");
                    PushLater(user.Id, "onMfaSetup", code.Code, TimeSpan.FromSeconds(2));
                }
            }
            finally
            {
                _store.Gate.Release();
            }
        }

        async Task Poll(HttpContext ctx, HubClient client)
        {
            var messages = new List<string>();
            using var wait = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, client.Closed.Token);
            wait.CancelAfter(PollHold);
            try
            {
                if (!client.Messages.Reader.TryPeek(out _))
                    await client.Messages.Reader.WaitToReadAsync(wait.Token);
            }
            catch (OperationCanceledException)
            {
            }
            while (client.Messages.Reader.TryRead(out var message))
                messages.Add(message);
            client.LastSeen = DateTime.UtcNow;
            if (!ctx.RequestAborted.IsCancellationRequested)
                await Write(ctx, Batch(client, messages, false));
        }

        async Task Stream(HttpContext ctx, HubClient client, bool initialize)
        {
            ctx.Response.ContentType = "text/event-stream";
            ctx.Response.Headers.CacheControl = "no-cache";
            await Event(ctx, "initialized");
            if (initialize)
                await Event(ctx, Batch(client, new List<string>(), true));
            using var open = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, client.Closed.Token);
            try
            {
                while (!open.IsCancellationRequested)
                {
                    using var wait = CancellationTokenSource.CreateLinkedTokenSource(open.Token);
                    wait.CancelAfter(PollHold);
                    try
                    {
                        await client.Messages.Reader.WaitToReadAsync(wait.Token);
                    }
                    catch (OperationCanceledException) when (!open.IsCancellationRequested)
                    {
                    }
                    client.LastSeen = DateTime.UtcNow;
                    var messages = new List<string>();
                    while (client.Messages.Reader.TryRead(out var message))
                        messages.Add(message);
                    if (messages.Count > 0)
                        await Event(ctx, Batch(client, messages, false));
                }
            }
            catch (Exception e) when (e is OperationCanceledException or System.IO.IOException)
            {
            }
        }

        static string Batch(HubClient client, List<string> messages, bool initialize)
        {
            var cursor = Interlocked.Increment(ref client.Cursor);
            return $"{{\"C\":\"s-0,{cursor:X}\",{(initialize ? "\"S\":1," : "")}\"M\":[{string.Join(",", messages)}]}}";
        }

        static async Task Event(HttpContext ctx, string data)
        {
            await ctx.Response.WriteAsync($"data: {data}\n\n");
            await ctx.Response.Body.FlushAsync();
        }

        static async Task Write(HttpContext ctx, string json)
        {
            ctx.Response.ContentType = "application/json; charset=UTF-8";
            await ctx.Response.WriteAsync(json);
        }
    }
}

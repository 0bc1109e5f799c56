// Stands in for the vendor's sign-in/management service: machines, published apps, customer
// domains, connector addresses, password sealing, RDP settings and branding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class ResourceEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            MapLists(app, store);
            MapConnect(app, store);
            MapRdpSettings(app, store);

            app.MapGet("/api/Company/GetNativeBranding", (HttpContext ctx) =>
            {
                var id = Req.QueryGuid(ctx, "domainId");
                if (id == Guid.Empty)
                    return Reply.Json(new { IsActive = false, UseInvertedColorScheme = false });
                var domain = id == null ? null : store.Domain(id.Value);
                if (domain == null)
                    return Reply.Reason(404, "The domain is not known.");
                return Reply.Json(domain.Branding ?? new JsonObject { ["IsActive"] = false });
            });
        }

        public static object SentryDto(SentryRec s) => new
        {
            hostName = s.HostName,
            version = s.Version,
            lastResponse = s.IsOnline ? DateTimeOffset.UtcNow : DateTimeOffset.UtcNow.AddDays(-1),
            isOnline = s.IsOnline
        };

        static bool AssignedTo(List<string> users, UserRec user) => users.Any(u => string.Equals(u, user.Login, StringComparison.OrdinalIgnoreCase));

        static bool IsMine(MachineRec m, UserRec user) =>
            AssignedTo(m.AssignedUsers, user) || string.Equals(m.Owner, user.Login, StringComparison.OrdinalIgnoreCase);

        static readonly Dictionary<string, Func<MachineRec, IComparable>> MachineSort = new(StringComparer.OrdinalIgnoreCase)
        {
            ["hostname"] = m => m.Hostname,
            ["rdpstatus"] = m => m.IsActive,
            ["dnsname"] = m => m.Hostname
        };

        static readonly Dictionary<string, Func<AppRec, IComparable>> AppSort = new(StringComparer.OrdinalIgnoreCase)
        {
            ["appname"] = a => a.Name,
            ["resourcename"] = a => a.Group,
            ["rdpstatus"] = a => a.IsActive
        };

        static readonly Dictionary<string, Func<DomainRec, IComparable>> DomainSort = new(StringComparer.OrdinalIgnoreCase)
        {
            ["dnsname"] = d => d.DnsName
        };

        static void MapLists(WebApplication app, Store store)
        {
            // Lists that need a signed-in user: each gets the user and the parsed list parameters.
            void List(string path, Func<HttpContext, UserRec, ListQuery, IResult> handler) =>
                app.MapGet(path, (HttpContext ctx) =>
                {
                    var user = store.SignedInUser(ctx);
                    return user == null ? Reply.NotSignedIn() : handler(ctx, user, ListQuery.From(ctx));
                });

            // A machine list: the user's scope, then the kind, "My" and search filters.
            IResult Machines(HttpContext ctx, UserRec user, ListQuery q, IEnumerable<MachineRec> scope, bool customer)
            {
                var machines = scope.ToList();
                var mine = machines.Where(m => IsMine(m, user)).ToList();
                var shown = (q.OnlyMine ? mine : machines).Where(m => q.KindMatches(m.IsPooled) && q.Matches(m.Hostname, m.Ip, DomainName(store, m.DomainId)));
                return q.Page(ctx, shown, MachineSort, m => MachineDto(store, m, customer), machines.Count, mine.Count);
            }

            List("/api/v2/Machines/PersonalMachines", (ctx, user, q) =>
                Machines(ctx, user, q, store.Data.Machines.Where(m => string.Equals(m.Owner, user.Login, StringComparison.OrdinalIgnoreCase)), false));

            List("/api/v2/Machines/AssignedMachines", (ctx, user, q) =>
                Machines(ctx, user, q, store.Data.Machines.Where(m => user.DomainId != null && m.DomainId == user.DomainId
                    && (AssignedTo(m.AssignedUsers, user) || store.HasRole(user, "CustomerAdmin"))), false));

            List("/api/v2/Machines/DomainMachines", (ctx, user, q) =>
                Machines(ctx, user, q, store.Data.Machines.Where(m => m.DomainId != null && m.DomainId == (q.DomainId ?? user.DomainId)
                    && (m.DomainId == user.DomainId || store.ManagedDomains(user).Any(d => d.Id == m.DomainId))), false));

            List("/api/v2/machines/CustomerDomainMachines", (ctx, user, q) =>
            {
                var domains = store.ManagedDomains(user).Where(d => q.DomainId == null || d.Id == q.DomainId).Select(d => d.Id).ToHashSet();
                return Machines(ctx, user, q, store.Data.Machines.Where(m => m.DomainId != null && domains.Contains(m.DomainId.Value)), true);
            });

            List("/api/v2/Domains/GetCustomerDomains", (ctx, user, q) =>
                q.Page(ctx, store.ManagedDomains(user).Where(d => (!q.OnlyActiveDomains || d.IsActive) && q.Matches(d.DnsName)), DomainSort, d => new
                {
                    id = d.Id,
                    dnsName = d.DnsName,
                    usersCount = store.Data.Users.Count(u => u.DomainId == d.Id),
                    machinesCount = store.Data.Machines.Count(m => m.DomainId == d.Id),
                    applicationsCount = store.Data.Apps.Count(a => a.DomainId == d.Id),
                    isAppPublishingEnabled = d.IsAppPublishingEnabled,
                    isAzureAdEnabled = d.IsAzure,
                    origin = d.Origin,
                    sentries = d.Sentries.Select(SentryDto).ToList()
                }));

            List("/api/v2/MachinesApplications/GetAssignedPublishedApplications", (ctx, user, q) =>
                q.Page(ctx, store.Data.Apps.Where(a => a.DomainId == user.DomainId && AssignedTo(a.AssignedUsers, user) && q.Matches(a.Name, a.Group)),
                    AppSort, a => new { ResourceId = a.Id, appName = a.Name, name = a.Group, Icon = a.Icon ?? "default" }));

            List("/api/v2/MachinesApplications/GetCustomerPublishedApplications", (ctx, user, q) =>
            {
                var domains = store.ManagedDomains(user).Where(d => q.DomainId == null || d.Id == q.DomainId).Select(d => d.Id).ToHashSet();
                return q.Page(ctx, store.Data.Apps.Where(a => domains.Contains(a.DomainId) && q.Matches(a.Name, a.Group, DomainName(store, a.DomainId))),
                    AppSort, a => new
                    {
                        ResourceId = a.Id,
                        appName = a.Name,
                        resourceName = a.Group,
                        a.IsActive,
                        domain = DomainName(store, a.DomainId),
                        assignedGroupCount = a.AssignedGroupCount,
                        assignedUserCount = a.AssignedUsers.Count,
                        Icon = a.Icon ?? "default"
                    });
            });
        }

        static string DomainName(Store store, Guid? id) => id == null ? null : store.Domain(id.Value)?.DnsName;

        static object MachineDto(Store store, MachineRec m, bool customer)
        {
            var dto = new Dictionary<string, object>
            {
                ["Id"] = m.Id,
                ["Hostname"] = m.Hostname,
                [customer ? "IP" : "Ip"] = m.Ip,
                ["DNSDomainName"] = DomainName(store, m.DomainId),
                ["IsActive"] = m.IsActive,
                ["IsPooled"] = m.IsPooled,
                ["IsAzureJoined"] = m.IsAzureJoined
            };
            if (m.ReportedBy != null)
                dto["ReportedBy"] = m.ReportedBy;
            if (customer)
            {
                dto["IsServer"] = m.IsServer;
                dto["AssignedUserCount"] = m.AssignedUsers.Count;
                dto["AssignedGroupCount"] = m.AssignedGroupCount;
            }
            return dto;
        }

        // A user may reach a machine they own or are assigned to, or any machine of a domain they
        // administer.
        static bool MayUse(Store store, UserRec user, MachineRec m) =>
            IsMine(m, user) || (m.DomainId != null && (store.HasRole(user, "CustomerAdmin") || store.IsSpRole(user)) && m.DomainId == user.DomainId)
            || store.ManagedDomains(user).Any(d => d.Id == m.DomainId);

        static void MapConnect(WebApplication app, Store store)
        {
            app.MapGet("/api/encryption/encrypt", (HttpContext ctx) =>
                store.SignedInUser(ctx) == null ? Reply.NotSignedIn() : Reply.Json(Crypto.Seal(Req.Query(ctx, "text"))));

            app.MapPost("/api/encryption/encrypt", async (HttpContext ctx) =>
            {
                if (store.SignedInUser(ctx) == null)
                    return Reply.NotSignedIn();
                var body = await Req.Body(ctx);
                return Reply.Json(Crypto.Seal(body is JsonValue v ? v.ToString() : null));
            });

            app.MapGet("/api/connectors/getconnectoruri", (HttpContext ctx) =>
            {
                var user = store.SignedInUser(ctx);
                if (user == null)
                    return Reply.NotSignedIn();
                var id = Req.QueryGuid(ctx, "machineId") ?? Guid.Empty;
                var appName = Req.Query(ctx, "appName");
                var published = appName == null ? null : store.Data.Apps.FirstOrDefault(a => a.Id == id);
                var machine = store.Data.Machines.FirstOrDefault(m => m.Id == (published?.MachineId ?? id));
                if (machine == null || (appName != null && published == null))
                    return Reply.Reason(404, "The computer or application is not known.");
                if (published != null ? !AssignedTo(published.AssignedUsers, user) && !store.ManagedDomains(user).Any(d => d.Id == published.DomainId)
                                      : !MayUse(store, user, machine))
                    return Reply.Reason(401, "The computer is not assigned to you.");
                if (!string.Equals(Req.Query(ctx, "userLogin"), user.Login, StringComparison.OrdinalIgnoreCase)
                    || (!store.IsAzure(user) && Crypto.Unseal(Req.Query(ctx, "passwordHash")) != user.Password))
                    return Reply.Reason(401, "The credentials are not valid.");
                if (store.IsRapidConnect(user, id))
                    return Reply.Reason(406, "Please wait a moment before connecting again.");
                if (!machine.IsActive || (published != null && !published.IsActive))
                    return Reply.Reason(405, "The computer is offline.");
                var domain = machine.DomainId == null ? null : store.Domain(machine.DomainId.Value);
                if (domain != null && !store.TakeLicence(domain, user))
                    return Reply.Reason(403, "There are not enough licences.");
                var connectionId = Guid.NewGuid();
                var uri = $"rdp://{machine.Ip}:3389/?connectionId={connectionId}&machineId={machine.Id}&host={Uri.EscapeDataString(machine.Hostname)}"
                          + $"&username={Uri.EscapeDataString(user.Login)}" + (appName == null ? "" : $"&app={Uri.EscapeDataString(appName)}");
                Console.WriteLine($"[connect] {user.Login} {machine.Hostname}{(appName == null ? "" : " app " + appName)} {connectionId}");
                return Reply.Json(new { connectorUri = uri });
            });
        }

        static void MapRdpSettings(WebApplication app, Store store)
        {
            IResult WithUser(HttpContext ctx, Func<UserRec, IResult> handler)
            {
                var user = store.SignedInUser(ctx);
                return user == null ? Reply.NotSignedIn() : handler(user);
            }

            bool Administers(UserRec user, Guid domainId) =>
                (domainId == user.DomainId && (store.HasRole(user, "CustomerAdmin") || store.IsSpRole(user)))
                || store.ManagedDomains(user).Any(d => d.Id == domainId);

            app.MapGet("/api/Domains/GetDomainShortData", (HttpContext ctx) => WithUser(ctx, user =>
            {
                var domain = store.DomainOf(user);
                return domain == null ? Reply.Reason(404, "The account has no domain.") : Reply.Json(new { domain.Id, domain.DnsName });
            }));

            app.MapGet("/api/Domains/GetCustomerDomains", (HttpContext ctx) => WithUser(ctx, user =>
            {
                var onlyActive = string.Equals(Req.Query(ctx, "onlyActiveDomains"), "true", StringComparison.OrdinalIgnoreCase);
                return Reply.Json(store.ManagedDomains(user).Where(d => !onlyActive || d.IsActive).Select(d => new { d.Id, d.DnsName }).ToList());
            }));

            app.MapGet("/api/Connectors/GetRdpConfigurationForDomain", (HttpContext ctx) => WithUser(ctx, user =>
            {
                var id = Req.QueryGuid(ctx, "domainId") ?? Guid.Empty;
                var domain = store.Domain(id);
                if (domain == null || !Administers(user, id))
                    return Reply.Text(403, "You do not administer this domain.");
                return Reply.Json(domain.RdpConfiguration);
            }));

            app.MapGet("/api/Connectors/GetRdpSessionConfiguration", (HttpContext ctx) => WithUser(ctx, user =>
            {
                var target = store.UserById(Req.Query(ctx, "userId"));
                if (target == null || target.Id != user.Id)
                    return Reply.Text(403, "You may read only your own settings.");
                return Reply.Json(new { rdpConfiguration = target.RdpConfiguration ?? store.DomainOf(target)?.RdpConfiguration });
            }));

            app.MapPost("/api/Connectors/UpdateUserRdpConfigs", async (HttpContext ctx) =>
            {
                var user = store.SignedInUser(ctx);
                if (user == null)
                    return Reply.NotSignedIn();
                if (await Req.Body(ctx) is not JsonObject configuration)
                    return Reply.Text(400, "The settings are missing.");
                user.RdpConfiguration = configuration;
                Console.WriteLine($"[rdp] {user.Login} saved own settings");
                return Reply.Json(true);
            });

            app.MapPost("/api/Connectors/UpdateRdpConfigsForDomains", async (HttpContext ctx) =>
            {
                var user = store.SignedInUser(ctx);
                if (user == null)
                    return Reply.NotSignedIn();
                var body = await Req.Body(ctx);
                var ids = (Req.Get(body, "domainIds") as JsonArray)?.Select(n => Guid.TryParse(n?.ToString(), out var g) ? g : Guid.Empty).ToList();
                if (Req.Get(body, "configuration") is not JsonObject configuration || ids == null || ids.Count == 0)
                    return Reply.Status(400);
                if (ids.Any(id => store.Domain(id) == null || !Administers(user, id)))
                    return Reply.Status(403);
                foreach (var id in ids)
                    store.Domain(id).RdpConfiguration = (JsonObject)configuration.DeepClone();
                Console.WriteLine($"[rdp] {user.Login} saved settings of {ids.Count} domain(s)");
                return Reply.Json(true);
            });

            // The ids are domain ids or user ids (the user's own settings).
            app.MapPost("/api/Connectors/ResetRdpConfiguration", async (HttpContext ctx) =>
            {
                var user = store.SignedInUser(ctx);
                if (user == null)
                    return Reply.NotSignedIn();
                var ids = ((await Req.Body(ctx)) as JsonArray)?.Select(n => Guid.TryParse(n?.ToString(), out var g) ? g : Guid.Empty).ToList();
                if (ids == null)
                    return Reply.Status(400);
                if (ids.Any(id => id != user.Id && (store.Domain(id) == null || !Administers(user, id))))
                    return Reply.Status(403);
                foreach (var id in ids)
                {
                    if (id == user.Id)
                        user.RdpConfiguration = null;
                    else
                        store.Domain(id).RdpConfiguration = null;
                }
                Console.WriteLine($"[rdp] {user.Login} reset settings of {ids.Count} id(s)");
                return Reply.Json(true);
            });
        }
    }
}

// Stands in for the vendor's sign-in/management service: the small helpers its endpoints share
// (reply forms, request reading, searched/sorted/paged lists with the X-Pagination header).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace Server
{
    public static class Reply
    {
        public static readonly JsonSerializerOptions Options = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static IResult Json(object value, int status = 200) =>
            Results.Content(JsonSerializer.Serialize(value, Options), "application/json; charset=utf-8", null, status);

        // An error the client reads as a JSON string ("reason").
        public static IResult Reason(int status, string reason) => Json(reason, status);

        // An error the client reads as a JSON object with a "message" key.
        public static IResult Message(int status, string message) => Json(new { message }, status);

        public static IResult Text(int status, string text) => Results.Content(text, "text/plain; charset=utf-8", null, status);

        public static IResult Status(int status) => Results.StatusCode(status);

        public static IResult NotSignedIn() => Reason(401, "The session has expired. Please sign in again.");
    }

    public static class Req
    {
        // A url-encoded form; the hub client sends one without a Content-Type.
        public static async Task<IFormCollection> Form(HttpContext ctx)
        {
            if (ctx.Request.HasFormContentType)
                return await ctx.Request.ReadFormAsync();
            using var reader = new StreamReader(ctx.Request.Body);
            return new FormCollection(QueryHelpers.ParseQuery(await reader.ReadToEndAsync()));
        }

        public static async Task<JsonNode> Body(HttpContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.Body);
            var text = await reader.ReadToEndAsync();
            try
            {
                return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // Reads a key of a JSON object whatever its casing.
        public static JsonNode Get(JsonNode node, string key) =>
            node is JsonObject obj ? obj.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Value : null;

        public static string Str(JsonNode node, string key)
        {
            var value = Get(node, key);
            return value is JsonValue v ? v.ToString() : null;
        }

        public static string Query(HttpContext ctx, string key) => ctx.Request.Query[key].FirstOrDefault();

        public static Guid? QueryGuid(HttpContext ctx, string key) => Guid.TryParse(Query(ctx, key), out var id) ? id : null;
    }

    // The list parameters the client sends: pagenumber, pagesize, kind, assigned, orderby,
    // searchquery, onlyactivedomains, domainid.
    public class ListQuery
    {
        public int PageNumber { get; private init; } = 1;
        public int PageSize { get; private init; } = 10;
        public string Kind { get; private init; }
        public bool OnlyMine { get; private init; }
        public string OrderField { get; private init; }
        public bool Descending { get; private init; }
        public string Search { get; private init; }
        public bool OnlyActiveDomains { get; private init; }
        public Guid? DomainId { get; private init; }

        public static ListQuery From(HttpContext ctx)
        {
            var order = (Req.Query(ctx, "orderby") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return new ListQuery
            {
                PageNumber = Math.Max(1, int.TryParse(Req.Query(ctx, "pagenumber"), out var page) ? page : 1),
                PageSize = Math.Clamp(int.TryParse(Req.Query(ctx, "pagesize"), out var size) ? size : 10, 1, 100),
                Kind = Req.Query(ctx, "kind"),
                OnlyMine = string.Equals(Req.Query(ctx, "assigned"), "My", StringComparison.OrdinalIgnoreCase),
                OrderField = order.FirstOrDefault(),
                Descending = order.Length > 1 && order[1].Equals("desc", StringComparison.OrdinalIgnoreCase),
                Search = Req.Query(ctx, "searchquery")?.Trim(),
                OnlyActiveDomains = string.Equals(Req.Query(ctx, "onlyactivedomains"), "true", StringComparison.OrdinalIgnoreCase),
                DomainId = Req.QueryGuid(ctx, "domainid")
            };
        }

        public bool Matches(params string[] fields) =>
            string.IsNullOrEmpty(Search) || fields.Any(f => f != null && f.Contains(Search, StringComparison.OrdinalIgnoreCase));

        public bool KindMatches(bool isPooled) =>
            Kind == null || Kind.Equals("All", StringComparison.OrdinalIgnoreCase) || Kind.Equals("Pooled", StringComparison.OrdinalIgnoreCase) == isPooled;

        // Sorts by the named field (the first one when the name is unknown), pages, and writes
        // the X-Pagination header; machine lists add the unfiltered and assigned counts.
        public IResult Page<T>(HttpContext ctx, IEnumerable<T> items, Dictionary<string, Func<T, IComparable>> sortFields, Func<T, object> toDto,
            int allMachines = 0, int assignedMachines = 0)
        {
            var key = OrderField != null && sortFields.TryGetValue(OrderField, out var chosen) ? chosen : sortFields.Values.First();
            var sorted = Descending ? items.OrderByDescending(key) : items.OrderBy(key);
            var all = sorted.ToList();
            var pages = (int)Math.Ceiling(all.Count / (double)PageSize);
            var info = new
            {
                CurrentPage = PageNumber, PageSize, TotalCount = all.Count, TotalPages = pages,
                AllMachinesCount = allMachines, AssignedMachinesCount = assignedMachines
            };
            ctx.Response.Headers["X-Pagination"] = JsonSerializer.Serialize(info, Reply.Options);
            return Reply.Json(all.Skip((PageNumber - 1) * PageSize).Take(PageSize).Select(toDto).ToList());
        }
    }
}

// Stands in for the vendor's sign-in/management service: its data (loaded from seed.json, or from
// the state file the last run wrote) and the state kept while it runs: sessions, one-time codes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public class Store
    {
        public const int MaxWrongInputs = 5;
        public const int MaxCodeRequests = 5;
        public const int RapidRequestSeconds = 10;
        public const string SessionCookie = "session";
        static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(5);

        readonly Dictionary<string, Session> _sessions = new();
        readonly List<PendingCode> _codes = new();
        readonly Dictionary<string, DateTime> _lastConnect = new();
        readonly Dictionary<Guid, HashSet<Guid>> _licensedUsers = new();
        static readonly JsonSerializerOptions StateOptions = new() { WriteIndented = true };
        readonly string _statePath;
        string _saved;

        public SeedData Data { get; }
        public SemaphoreSlim Gate { get; } = new(1, 1);
        public SignalRHub Hub { get; set; }

        // With a state path the data comes from that file when it exists, and Save writes it back.
        public Store(string seedPath, string statePath = null)
        {
            _statePath = statePath;
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };
            Data = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(File.Exists(statePath) ? statePath : seedPath), options);
            foreach (var user in Data.Users.Where(u => string.IsNullOrEmpty(u.MfaToken)))
                user.MfaToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(10)).TrimEnd('=').Replace('+', 'A').Replace('/', 'B').ToUpperInvariant();
            Save();
        }

        // Writes the data to the state file when it has changed since the last write.
        public void Save()
        {
            if (_statePath == null)
                return;
            var json = JsonSerializer.Serialize(Data, StateOptions);
            if (json == _saved)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_statePath)));
            File.WriteAllText(_statePath + ".tmp", json);
            File.Move(_statePath + ".tmp", _statePath, true);
            _saved = json;
        }

        public UserRec UserByLogin(string login) =>
            login == null ? null : Data.Users.FirstOrDefault(u => string.Equals(u.Login, login.Trim(), StringComparison.OrdinalIgnoreCase));

        public UserRec UserById(Guid id) => Data.Users.FirstOrDefault(u => u.Id == id);

        public UserRec UserById(string id) => Guid.TryParse(id, out var guid) ? UserById(guid) : null;

        public DomainRec DomainOf(UserRec user) => user.DomainId == null ? null : Domain(user.DomainId.Value);

        public DomainRec Domain(Guid id) => Data.Domains.FirstOrDefault(d => d.Id == id);

        public bool HasRole(UserRec user, string role) => user.Roles.Any(r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase));

        public bool IsPersonal(UserRec user) => HasRole(user, "PersonalUser") || HasRole(user, "FreePersonalUser");

        public bool IsCustomerRole(UserRec user) => HasRole(user, "CustomerUser") || HasRole(user, "CustomerAdmin");

        public bool IsSpRole(UserRec user) => !IsPersonal(user) && !IsCustomerRole(user);

        public bool IsAzure(UserRec user) => DomainOf(user)?.IsAzure == true;

        // An on-premises domain reaches its Active Directory only through an online sentry.
        public bool DirectoryUnreachable(UserRec user)
        {
            var domain = DomainOf(user);
            return domain != null && !domain.IsAzure && domain.Sentries.Count > 0 && !domain.Sentries.Any(s => s.IsOnline);
        }

        // Customer domains an SP user manages: those whose service provider is the user's own domain.
        public IEnumerable<DomainRec> ManagedDomains(UserRec user) =>
            user.DomainId == null || !IsSpRole(user) ? Enumerable.Empty<DomainRec>() : Data.Domains.Where(d => d.SpDomainId == user.DomainId);

        public Session GetSession(HttpContext ctx)
        {
            var token = ctx.Request.Cookies[SessionCookie];
            return token != null && _sessions.TryGetValue(token, out var session) ? session : null;
        }

        public Session BindSession(HttpContext ctx, UserRec user)
        {
            var session = GetSession(ctx);
            if (session == null || session.UserId != user.Id)
            {
                if (session != null)
                    _sessions.Remove(session.Token);
                session = new Session { Token = NewToken(), UserId = user.Id };
                _sessions[session.Token] = session;
                ctx.Response.Cookies.Append(SessionCookie, session.Token, new CookieOptions { HttpOnly = true, Path = "/" });
            }
            return session;
        }

        public void EndSession(Session session) => _sessions.Remove(session.Token);

        // The signed-in user of the request's cookie session, or null.
        public UserRec SignedInUser(HttpContext ctx)
        {
            var session = GetSession(ctx);
            return session != null && session.Authenticated ? UserById(session.UserId) : null;
        }

        // The user the session was opened for at sign-in validation (signed in or not yet).
        public UserRec SessionUser(HttpContext ctx)
        {
            var session = GetSession(ctx);
            return session == null ? null : UserById(session.UserId);
        }

        public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        // Makes a random code and "delivers" it by writing it to the console: six digits, four for a
        // text that sets up or resets a phone, MFA or password (the client's screens for those have four cells).
        public PendingCode IssueCode(UserRec user, CodePurpose purpose, string channel, int? countryCode = null, string phone = null)
        {
            var fourDigits = purpose is CodePurpose.PhoneMfa or CodePurpose.PhoneReset or CodePurpose.MfaResetSms or CodePurpose.PasswordSms;
            var code = new PendingCode
            {
                Hash = NewToken(),
                Code = fourDigits ? RandomNumberGenerator.GetInt32(0, 10_000).ToString("D4") : RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6"),
                UserId = user.Id,
                Purpose = purpose,
                CountryCode = countryCode,
                Phone = phone,
                Expires = DateTime.UtcNow + CodeLifetime
            };
            _codes.RemoveAll(c => c.Expires < DateTime.UtcNow);
            _codes.Add(code);
            Console.WriteLine($"[code] {user.Login} {channel} {code.Code}");
            return code;
        }

        // A sign-in code goes to the user's own MFA channel; the authenticator's is also pushed to
        // the user's registered hub clients after a short delay, as the phone app would.
        public PendingCode IssueSignInCode(UserRec user)
        {
            var channel = user.Mfa == MfaKind.Sms ? "sms" : user.Mfa == MfaKind.Email ? "email" : "authenticator";
            var code = IssueCode(user, CodePurpose.SignIn, channel);
            if (user.Mfa == MfaKind.Authenticator)
                Hub?.PushLater(user.Id, "onApproveSignIn", code.Code, TimeSpan.FromSeconds(1));
            return code;
        }

        public PendingCode FindCode(string hash, params CodePurpose[] purposes) =>
            _codes.FirstOrDefault(c => c.Hash == hash && c.Expires >= DateTime.UtcNow && purposes.Contains(c.Purpose));

        public void Consume(PendingCode code) => _codes.Remove(code);

        // Checks a typed code against the user's unexpired codes of one purpose and uses it up.
        public bool TakeCode(UserRec user, CodePurpose purpose, string typed)
        {
            var code = _codes.FirstOrDefault(c => c.UserId == user.Id && c.Purpose == purpose && c.Expires >= DateTime.UtcNow && c.Code == typed?.Trim());
            if (code == null)
                return false;
            _codes.Remove(code);
            return true;
        }

        // Rapid clicks: the same user asking for the same resource within three seconds.
        public bool IsRapidConnect(UserRec user, Guid resourceId)
        {
            var key = $"{user.Id}/{resourceId}";
            var now = DateTime.UtcNow;
            var rapid = _lastConnect.TryGetValue(key, out var last) && now - last < TimeSpan.FromSeconds(3);
            _lastConnect[key] = now;
            return rapid;
        }

        // Each distinct user connecting into a domain takes one of its licences.
        public bool TakeLicence(DomainRec domain, UserRec user)
        {
            if (!_licensedUsers.TryGetValue(domain.Id, out var users))
                _licensedUsers[domain.Id] = users = new HashSet<Guid>();
            if (users.Contains(user.Id))
                return true;
            if (users.Count >= domain.Licenses)
                return false;
            users.Add(user.Id);
            return true;
        }

        public static string MaskEmail(string email)
        {
            var at = email?.IndexOf('@') ?? -1;
            return at < 1 ? email : email[0] + new string('*', Math.Max(3, at - 1)) + email[at..];
        }

        public static string MaskPhone(string phone)
        {
            var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
            return digits.Length < 4 ? null : "(***) ***-" + digits[^4..];
        }

        public static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}

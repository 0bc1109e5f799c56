// Stands in for the vendor's sign-in/management service: sign-in (validation, password, one-time
// code, Azure AD token, trusted device), sign-out, the signed-in user's data and EULA.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class LoginEndpoints
    {
        // Users without a domain (personal users) belong to the service itself.
        const string PersonalOrigin = "FenleLio";
        const string AttemptsExceeded = "The maximum number of unsuccessful attempts was exceeded. Reset your password or contact your administrator.";

        // MfaType, as the client's enum reads it by name.
        public static string MfaTypeName(string kind) => kind switch
        {
            MfaKind.Email => "Email",
            MfaKind.Sms => "Sms",
            MfaKind.Authenticator => "Authenticator",
            _ => "None"
        };

        public static void Map(WebApplication app, Store store)
        {
            app.MapPost("/api/auth/performsigninvalidation", async (HttpContext ctx) =>
            {
                var form = await Req.Form(ctx);
                var user = store.UserByLogin(form["domainusername"]);
                if (user == null)
                    return Reply.Reason(400, "The login is not known.");
                if (user.Blocked)
                    return Reply.Reason(403, "The account is blocked.");
                store.BindSession(ctx, user);
                return Reply.Json(SignInValidation(store, user));
            });

            app.MapPost("/api/auth/authenticateuser", async (HttpContext ctx) =>
            {
                var form = await Req.Form(ctx);
                var user = store.UserByLogin(form["username"]);
                if (user == null)
                    return Reply.Json(Failure("The user name or password is incorrect.", "BadPassword"));
                if (user.Blocked)
                    return Reply.Reason(403, "The account is blocked.");
                var session = store.BindSession(ctx, user);
                var check = CheckCredentials(store, user, form["password"], form["mfapin"], "BadPassword", "BadMfa");
                if (check != null)
                    return Reply.Json(check);
                if (user.PasswordOutdated)
                {
                    session.PasswordChangePending = true;
                    return Reply.Text(409, "Your password has expired. Please choose a new password.");
                }
                SignIn(session, user);
                return Reply.Json(new { CanLogin = true });
            });

            app.MapPost("/api/auth/AzureAdAuthenticate", async (HttpContext ctx) =>
            {
                var body = await Req.Body(ctx);
                var user = store.UserByLogin(Req.Str(body, "userName"));
                var tokenLogin = AzureAdEndpoints.TokenLogin(store, Crypto.OpenHybrid(Req.Get(body, "token")));
                if (user == null || tokenLogin == null)
                    return Reply.Status(401);
                if (user.Blocked)
                    return Reply.Status(403);
                if (!store.IsAzure(user) || !string.Equals(tokenLogin, user.Login, StringComparison.OrdinalIgnoreCase))
                    return Reply.Json(Failure("The Azure AD token does not belong to this account.", null));
                SignIn(store.BindSession(ctx, user), user);
                return Reply.Json(new { CanLogin = true });
            });

            app.MapPost("/api/auth/logout", (HttpContext ctx) =>
            {
                var session = store.GetSession(ctx);
                if (session == null || !session.Authenticated)
                    return Reply.Json(false);
                store.EndSession(session);
                ctx.Response.Cookies.Delete(Store.SessionCookie);
                return Reply.Json(true);
            });

            app.MapGet("/api/auth/RequestMfaCode", (HttpContext ctx) =>
            {
                var user = store.UserById(Req.Query(ctx, "userId"));
                if (user == null)
                    return Reply.Message(400, "The user is not known.");
                if (!user.MfaSetUp)
                    return Reply.Message(400, "Multi-factor authentication is not set up for this account.");
                var wait = Store.RapidRequestSeconds - (int)(DateTime.UtcNow - user.LastMfaRequest).TotalSeconds;
                if (wait > 0)
                    return Reply.Json(new { errorMessage = $"Please wait {wait} seconds before asking for another code.", seconds = wait }, 403);
                if (user.CodeRequests >= Store.MaxCodeRequests)
                    return Reply.Reason(409, "Too many verification codes were requested. Please try again later.");
                user.CodeRequests++;
                user.LastMfaRequest = DateTime.UtcNow;
                store.IssueSignInCode(user);
                return Reply.Json(true);
            });

            app.MapGet("/api/Account/GetInitialUserData", (HttpContext ctx) =>
            {
                var user = store.SignedInUser(ctx);
                return user == null ? Reply.NotSignedIn() : Reply.Json(UserInfo(store, user));
            });

            app.MapGet("/api/auth/mfa/IsTgAuthenticator", (HttpContext ctx) =>
                Reply.Json(store.UserByLogin(Req.Query(ctx, "email"))?.Mfa == MfaKind.Authenticator));

            app.MapPost("/api/Account/UpdateUserEula", (HttpContext ctx) =>
            {
                var user = store.SignedInUser(ctx);
                if (user == null)
                    return Reply.NotSignedIn();
                user.EulaAccepted = string.Equals(Req.Query(ctx, "eula"), "true", StringComparison.OrdinalIgnoreCase);
                return Reply.Json(true);
            });

            app.MapPost("/api/v2/auth/AuthenticateWithTrustedDevice", async (HttpContext ctx) =>
            {
                var body = await Req.Body(ctx);
                var user = store.UserByLogin(Req.Str(body, "username"));
                var parts = Crypto.OpenHybrid(Req.Get(body, "encryptedData"))?.Split("_tgp_");
                if (user == null || parts == null || parts.Length != 3)
                    return Reply.Json(Failure("The user name or password is incorrect.", "InvalidPassword"));
                if (user.Blocked)
                    return Reply.Status(403);
                if (!DeviceTrusted(user, parts[2]))
                    return Reply.Json(new { CanLogin = false, IncorrectTrustedDeviceId = true, Errors = "This device is not the trusted device of the account." });
                var mfa = user.ShortcutMfaRequired ? parts[1] : null;
                if (store.DirectoryUnreachable(user))
                    return Reply.Status(406);
                var check = CheckCredentials(store, user, parts[0], mfa, "InvalidPassword", "InvalidMfa", user.ShortcutMfaRequired);
                if (check != null)
                    return Reply.Json(check);
                var session = store.BindSession(ctx, user);
                if (user.PasswordOutdated)
                {
                    session.PasswordChangePending = true;
                    return Reply.Text(409, "Your password has expired. Please choose a new password.");
                }
                SignIn(session, user);
                return Reply.Json(new { CanLogin = true });
            });

            app.MapGet("/api/auth/TrustedDeviceId", (HttpContext ctx) =>
            {
                var user = store.SignedInUser(ctx);
                if (user == null)
                    return Reply.NotSignedIn();
                if (!user.CanHaveTrustedDevice)
                    return Reply.Reason(400, "Trusted devices are not allowed for this account.");
                return Reply.Json(new { DeviceId = DeviceExpired(user) ? null : user.TrustedDeviceId });
            });

            app.MapPost("/api/auth/TrustedDeviceId", async (HttpContext ctx) =>
            {
                var user = store.SignedInUser(ctx);
                if (user == null)
                    return Reply.NotSignedIn();
                if (!user.CanHaveTrustedDevice)
                    return Reply.Reason(400, "Trusted devices are not allowed for this account.");
                var deviceId = Req.Str(await Req.Body(ctx), "currentDeviceId");
                if (string.IsNullOrWhiteSpace(deviceId))
                    return Reply.Reason(400, "The device id is missing.");
                user.TrustedDeviceId = deviceId;
                user.TrustedDeviceSetAt = DateTime.UtcNow;
                Console.WriteLine($"[device] {user.Login} trusted device {deviceId}");
                return Reply.Json(true);
            });
        }

        static object Failure(string error, string errorType, bool exceeded = false)
        {
            var result = new Dictionary<string, object> { ["CanLogin"] = false, ["WrongInputsCountExceeded"] = exceeded, ["Errors"] = error };
            if (errorType != null)
                result["LoginErrorType"] = errorType;
            return result;
        }

        // Checks lock-out, directory reach, password and (where required) the one-time code;
        // returns the failed LoginResult, or null when all pass.
        static object CheckCredentials(Store store, UserRec user, string password, string mfaPin, string badPassword, string badMfa, bool mfaRequired = true)
        {
            if (user.WrongInputs >= Store.MaxWrongInputs)
                return Failure(AttemptsExceeded, null, true);
            if (store.IsAzure(user))
                return Failure("This account signs in with Azure AD.", badPassword);
            if (store.DirectoryUnreachable(user))
                return Failure("Unable to connect to Active Directory. Please try again later.", null);
            if (user.Password != password)
                return WrongInput(user, "The password is incorrect.", badPassword);
            if (mfaRequired && user.MfaEnabled && user.MfaSetUp && !store.TakeCode(user, CodePurpose.SignIn, mfaPin))
                return WrongInput(user, "The one-time code is incorrect or has expired.", badMfa);
            return null;
        }

        // A wrong password or code; the one that reaches the limit answers with the lock-out.
        static object WrongInput(UserRec user, string error, string errorType)
        {
            user.WrongInputs++;
            return user.WrongInputs >= Store.MaxWrongInputs ? Failure(AttemptsExceeded, null, true) : Failure(error, errorType);
        }

        public static void SignIn(Session session, UserRec user)
        {
            session.Authenticated = true;
            session.PasswordChangePending = false;
            user.WrongInputs = 0;
            user.CodeRequests = 0;
            Console.WriteLine($"[signin] {user.Login}");
        }

        static bool DeviceExpired(UserRec user) =>
            user.TrustedDeviceExpirationDays > 0 && DateTime.UtcNow - user.TrustedDeviceSetAt > TimeSpan.FromDays(user.TrustedDeviceExpirationDays);

        static bool DeviceTrusted(UserRec user, string deviceId) =>
            user.CanHaveTrustedDevice && user.TrustedDeviceId != null && !DeviceExpired(user)
            && string.Equals(user.TrustedDeviceId, deviceId, StringComparison.OrdinalIgnoreCase);

        static Dictionary<string, object> SignInValidation(Store store, UserRec user)
        {
            var domain = store.DomainOf(user);
            var branding = domain?.Branding;
            var result = new Dictionary<string, object>
            {
                ["DomainId"] = user.DomainId ?? Guid.Empty,
                ["UserId"] = user.Id,
                ["EmailMask"] = Store.MaskEmail(user.Login),
                ["IsAdPasswordResetAvailable"] = user.ResetAvailable || user.ResetByEmail || user.ResetPhone != null || (user.ResetByMfa && user.MfaSetUp),
                ["IsMfaEnabled"] = user.MfaEnabled,
                ["IsMfaPinSetup"] = user.MfaSetUp,
                ["IsPhoneSetup"] = user.Phone != null,
                ["MfaType"] = MfaTypeName(user.Mfa),
                ["IsBrandingActive"] = branding?["IsActive"]?.GetValue<bool>() == true,
                ["IsResetMfaAvailable"] = user.ResetMfaAvailable,
                ["BrandingUpdatedAt"] = branding?["UpdatedAt"]?.GetValue<string>(),
                ["IsRememberMeEnabled"] = user.RememberMe,
                ["Roles"] = user.Roles,
                ["CanHaveTrustedDevice"] = user.CanHaveTrustedDevice,
                ["TrustedDeviceExpirationDays"] = user.TrustedDeviceExpirationDays,
                ["IsAzureAdStaySignedInEnabled"] = user.AzureStaySignedIn,
                ["IsShortcutMfaRequired"] = user.ShortcutMfaRequired
            };
            if (user.Phone != null)
                result["PhoneMask"] = Store.MaskPhone(user.Phone);
            result["DomainOrigin"] = domain?.Origin ?? PersonalOrigin;
            return result;
        }

        static Dictionary<string, object> UserInfo(Store store, UserRec user)
        {
            var domain = store.DomainOf(user);
            var sp = store.IsSpRole(user);
            var result = new Dictionary<string, object>
            {
                ["id"] = user.Id,
                ["roles"] = user.Roles,
                ["ip"] = null,
                ["dnsDomainName"] = domain?.DnsName,
                ["domainActivationCode"] = domain?.ActivationCode,
                ["domainId"] = user.DomainId,
                ["domainStatus"] = domain?.Status ?? 0,
                ["isOnpremise"] = domain != null && !domain.IsAzure,
                ["displayName"] = user.DisplayName,
                ["email"] = user.Login,
                ["photo"] = user.Photo,
                ["phoneMfa"] = Store.MaskPhone(user.Phone),
                ["sentries"] = (domain?.Sentries ?? new List<SentryRec>()).Select(s => ResourceEndpoints.SentryDto(s)).ToList(),
                ["phoneCountryCode"] = user.PhoneCountryCode,
                ["isPhoneMfaActive"] = user.Mfa == MfaKind.Sms,
                ["isMfaActive"] = user.MfaSetUp,
                ["mustSetupMfa"] = user.MfaEnabled && !user.MfaSetUp,
                ["mfaToken"] = user.MfaToken,
                ["mfaTokenManual"] = string.Join(" ", user.MfaToken.Chunk(4).Select(c => new string(c))),
                ["mfaQrUrl"] = QrImage.Png(user.MfaToken),
                ["emailHasToBeValidated"] = false,
                ["ShouldSetupPhoneForPasswordReset"] = user.ShouldSetupPhoneForPasswordReset,
                ["spApplicationWasSubmitted"] = sp,
                ["spApplicationWasApproved"] = sp,
                ["spApplicationIsPending"] = false,
                ["isEulaAccepted"] = user.EulaAccepted,
                ["userIdHash"] = Store.Hash(user.Id.ToString()),
                ["personalMachineLimit"] = user.PersonalMachineLimit,
                ["canHaveCustomerElements"] = sp,
                ["TimeoutDuration"] = user.TimeoutDuration
            };
            result["domainOrigin"] = domain?.Origin ?? PersonalOrigin;
            return result;
        }
    }
}

// Stands in for the vendor's sign-in/management service: MFA set-up (e-mail, text message,
// authenticator), MFA reset, phone verification, password reset and change, the country list.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class MfaEndpoints
    {
        const string AttemptsExceeded = "The maximum number of attempts was exceeded. Please contact your administrator.";
        const string TooManyCodes = "Too many verification codes were requested. Please try again later.";

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/api/Countries", () => Reply.Json(store.Data.Countries.ToDictionary(
                c => c.Key, c => new { name = c.Value.Name, dial_code = c.Value.DialCode, code = c.Value.Code })));

            app.MapGet("/api/auth/mfa/RequestVerificationCodeByEmail", (HttpContext ctx) =>
            {
                var user = store.UserById(Req.Query(ctx, "userId"));
                var email = Req.Query(ctx, "emailAddress");
                if (user == null || !string.Equals(email, user.Login, StringComparison.OrdinalIgnoreCase))
                    return Reply.Reason(400, "The e-mail address does not belong to this account.");
                if (++user.CodeRequests > Store.MaxCodeRequests)
                    return Reply.Reason(409, TooManyCodes);
                var code = store.IssueCode(user, CodePurpose.Email, "email");
                return Reply.Json(new { EmailMask = Store.MaskEmail(user.Login), PhoneMask = (string)null, PinHash = code.Hash });
            });

            app.MapGet("/api/auth/mfa/RequestVerificationCodeByTextMessage", (HttpContext ctx) =>
            {
                var user = store.UserById(Req.Query(ctx, "userId"));
                if (user == null)
                    return Reply.Reason(400, "The user is not known.");
                var phone = new string((Req.Query(ctx, "toPhone") ?? "").Where(char.IsDigit).ToArray());
                if (phone.Length < 6 || phone.Length > 15 || !int.TryParse(Req.Query(ctx, "code"), out var dial) || dial <= 0)
                    return Reply.Reason(400, "The phone number is not valid.");
                if (++user.CodeRequests > Store.MaxCodeRequests)
                    return Reply.Reason(409, TooManyCodes);
                var forMfa = !string.Equals(Req.Query(ctx, "isMfaSetup"), "False", StringComparison.OrdinalIgnoreCase);
                var code = store.IssueCode(user, forMfa ? CodePurpose.PhoneMfa : CodePurpose.PhoneReset, $"sms:+{dial}{phone}", dial, phone);
                return Reply.Json(new { EmailMask = (string)null, PhoneMask = Store.MaskPhone(phone), PinHash = code.Hash });
            });

            app.MapPost("/api/auth/mfa/SetMfa", async (HttpContext ctx) =>
            {
                var body = await Req.Body(ctx);
                var token = Req.Str(body, "Token");
                var user = store.Data.Users.FirstOrDefault(u => token != null && u.MfaToken == token);
                if (user == null || !store.TakeCode(user, CodePurpose.AuthenticatorSetup, Req.Str(body, "Pin")))
                    return Reply.Reason(400, "The code is incorrect.");
                user.Mfa = MfaKind.Authenticator;
                user.MfaEnabled = true;
                user.CodeRequests = 0;
                Console.WriteLine($"[mfa] {user.Login} set up authenticator");
                return Reply.Json(true);
            });

            app.MapPost("/api/auth/mfa/VerifySms", async (HttpContext ctx) =>
            {
                var body = await Req.Body(ctx);
                var code = store.FindCode(Req.Str(body, "MfaHash"), CodePurpose.PhoneMfa, CodePurpose.PhoneReset, CodePurpose.Email);
                var user = code == null ? null : store.UserById(code.UserId);
                if (user == null || !string.Equals(user.Login, Req.Str(body, "Username"), StringComparison.OrdinalIgnoreCase)
                    || code.Code != Req.Str(body, "MfaPin")?.Trim())
                    return Reply.Reason(400, "The code is incorrect.");
                store.Consume(code);
                user.CodeRequests = 0;
                switch (code.Purpose)
                {
                    case CodePurpose.Email:
                        user.Mfa = MfaKind.Email;
                        break;
                    case CodePurpose.PhoneMfa:
                        user.Phone = code.Phone;
                        user.PhoneCountryCode = code.CountryCode;
                        user.ResetPhone ??= code.Phone;
                        if (!user.MfaSetUp)
                            user.Mfa = MfaKind.Sms;
                        break;
                    default:
                        user.ResetPhone = code.Phone;
                        user.ShouldSetupPhoneForPasswordReset = false;
                        break;
                }
                user.MfaEnabled |= user.MfaSetUp;
                Console.WriteLine($"[mfa] {user.Login} verified {code.Purpose}");
                return Reply.Json(true);
            });

            app.MapPost("/api/auth/mfa/VerifyPhoneNumber", async (HttpContext ctx) =>
            {
                var user = store.SessionUser(ctx);
                if (user == null)
                    return Reply.Reason(400, "Please enter your login first.");
                if (user.ResetAttempts >= Store.MaxWrongInputs)
                    return Reply.Reason(405, AttemptsExceeded);
                var digits = (await Req.Form(ctx))["phoneNumberLastDigits"].ToString().Trim();
                var phone = user.Phone ?? "";
                if (digits.Length != 4 || !phone.EndsWith(digits, StringComparison.Ordinal))
                {
                    user.ResetAttempts++;
                    return Reply.Reason(user.ResetAttempts >= Store.MaxWrongInputs ? 405 : 400, "The digits do not match the phone number on file.");
                }
                if (++user.CodeRequests > Store.MaxCodeRequests)
                    return Reply.Reason(409, TooManyCodes);
                return Reply.Json(store.IssueCode(user, CodePurpose.MfaResetSms, "sms").Hash);
            });

            app.MapPost("/api/auth/mfa/ResetWithPin", async (HttpContext ctx) =>
            {
                var body = await Req.Body(ctx);
                var user = store.UserByLogin(Req.Str(body, "userName"));
                if (user == null)
                    return Reply.Reason(400, "The user is not known.");
                if (user.ResetAttempts >= Store.MaxWrongInputs)
                    return Reply.Reason(405, AttemptsExceeded);
                var code = store.FindCode(Req.Str(body, "MfaHash"), CodePurpose.Email, CodePurpose.MfaResetSms);
                if (code == null || code.UserId != user.Id || code.Code != Req.Str(body, "mfaPin")?.Trim())
                {
                    user.ResetAttempts++;
                    return Reply.Reason(user.ResetAttempts >= Store.MaxWrongInputs ? 405 : 400, "The code is incorrect.");
                }
                store.Consume(code);
                user.Mfa = MfaKind.None;
                user.ResetAttempts = 0;
                user.CodeRequests = 0;
                Console.WriteLine($"[mfa] {user.Login} reset; set-up is required at the next sign-in");
                return Reply.Json(true);
            });

            MapPassword(app, store);
        }

        static void MapPassword(WebApplication app, Store store)
        {
            app.MapGet("/api/adPasswordReset/ForgotPassword", (HttpContext ctx) =>
            {
                var user = store.UserById(Req.Query(ctx, "userId"));
                if (user == null)
                    return Reply.Reason(400, "The user is not known.");
                if (user.ResetAttempts >= Store.MaxWrongInputs)
                    return Reply.Reason(403, AttemptsExceeded);
                if (store.DirectoryUnreachable(user))
                    return Reply.Reason(406, "The directory of your domain cannot be reached.");
                var byMfa = user.ResetByMfa && user.MfaSetUp;
                if (byMfa)
                    store.IssueSignInCode(user);
                return Reply.Json(new
                {
                    EmailMask = user.ResetByEmail ? Store.MaskEmail(user.Login) : null,
                    PhoneMask = Store.MaskPhone(user.ResetPhone),
                    IsResetByMfaAvailable = byMfa
                });
            });

            app.MapPost("/api/adPasswordReset/VerifyMfaCode", async (HttpContext ctx) =>
            {
                var form = await Req.Form(ctx);
                var user = store.UserById(form["userId"]);
                if (user == null)
                    return Reply.Reason(400, "The user is not known.");
                if (user.ResetAttempts >= Store.MaxWrongInputs)
                    return Reply.Reason(403, AttemptsExceeded);
                if (!store.TakeCode(user, CodePurpose.SignIn, form["mfaCode"]))
                    return WrongResetInput(user, 400, "The code is incorrect.");
                user.ResetAuthorized = true;
                return Reply.Json(true);
            });

            app.MapPost("/api/AdPasswordReset/VerifyLastFourDigits", async (HttpContext ctx) =>
            {
                var form = await Req.Form(ctx);
                var user = store.UserById(form["userId"]);
                if (user == null || user.ResetPhone == null)
                    return Reply.Reason(400, "No phone is set up for password reset.");
                if (user.ResetAttempts >= Store.MaxWrongInputs)
                    return Reply.Reason(403, AttemptsExceeded);
                var digits = form["lastFour"].ToString().Trim();
                if (digits.Length != 4 || !user.ResetPhone.EndsWith(digits, StringComparison.Ordinal))
                    return WrongResetInput(user, 406, "The digits do not match the phone number on file.");
                if (++user.CodeRequests > Store.MaxCodeRequests)
                    return Reply.Reason(409, TooManyCodes);
                return Reply.Json(store.IssueCode(user, CodePurpose.PasswordSms, "sms").Hash);
            });

            app.MapPost("/api/AdPasswordReset/VerifySmsCode", async (HttpContext ctx) =>
            {
                var form = await Req.Form(ctx);
                var user = store.UserById(form["userId"]);
                if (user == null)
                    return Reply.Reason(400, "The user is not known.");
                if (user.ResetAttempts >= Store.MaxWrongInputs)
                    return Reply.Reason(403, AttemptsExceeded);
                var code = store.FindCode(form["smsHash"], CodePurpose.PasswordSms);
                if (code == null || code.UserId != user.Id || code.Code != form["smsCode"].ToString().Trim())
                    return WrongResetInput(user, 400, "The code is incorrect.");
                store.Consume(code);
                user.ResetAuthorized = true;
                return Reply.Json(true);
            });

            app.MapPost("/api/AdPasswordReset/SendResetEmail", async (HttpContext ctx) =>
            {
                var form = await Req.Form(ctx);
                var user = store.UserById(form[""]);
                if (user == null || !user.ResetByEmail)
                    return Reply.Reason(400, "Password reset by e-mail is not available for this account.");
                if (user.ResetAttempts >= Store.MaxWrongInputs)
                    return Reply.Reason(403, AttemptsExceeded);
                if (++user.CodeRequests > Store.MaxCodeRequests)
                    return Reply.Reason(403, TooManyCodes);
                var branded = string.Equals(Req.Query(ctx, "isBranded"), "True", StringComparison.OrdinalIgnoreCase);
                Console.WriteLine($"[mail] {user.Login} reset-password link token {Store.NewToken()}{(branded ? " (branded)" : "")}");
                return Reply.Json(true);
            });

            app.MapPost("/api/AdPasswordReset/ChangePassword", async (HttpContext ctx) =>
            {
                var form = await Req.Form(ctx);
                var user = store.UserById(form["userId"]);
                if (user == null)
                    return Reply.Reason(400, "The user is not known.");
                if (user.Password != form["oldPassword"])
                    return Reply.Reason(400, "The current password is incorrect.");
                var problem = PasswordProblem(user, form["newPassword"]);
                if (problem != null)
                    return Reply.Reason(400, problem);
                SetPassword(user, form["newPassword"]);
                var session = store.GetSession(ctx);
                if (session != null && session.UserId == user.Id && session.PasswordChangePending)
                    LoginEndpoints.SignIn(session, user);
                return Reply.Json(true);
            });

            app.MapPost("/api/AdPasswordReset/ResetPassword", async (HttpContext ctx) =>
            {
                var form = await Req.Form(ctx);
                var user = store.UserById(form["userId"]);
                if (user == null || !user.ResetAuthorized)
                    return Reply.Reason(400, "Please verify your identity first.");
                if (user.ResetAttempts >= Store.MaxWrongInputs)
                    return Reply.Reason(403, AttemptsExceeded);
                if (store.DirectoryUnreachable(user))
                    return Reply.Reason(406, "The directory of your domain cannot be reached.");
                var problem = PasswordProblem(user, form["password"]);
                if (problem != null)
                    return Reply.Reason(400, problem);
                SetPassword(user, form["password"]);
                return Reply.Json("");
            });

            app.MapPost("/api/auth/mfa/SkipSetupPhoneForPasswordReset", (HttpContext ctx) =>
            {
                var user = store.SignedInUser(ctx);
                if (user == null)
                    return Reply.NotSignedIn();
                user.ShouldSetupPhoneForPasswordReset = false;
                return Reply.Json(true);
            });
        }

        static IResult WrongResetInput(UserRec user, int status, string reason)
        {
            user.ResetAttempts++;
            return user.ResetAttempts >= Store.MaxWrongInputs ? Reply.Reason(403, AttemptsExceeded) : Reply.Reason(status, reason);
        }

        static string PasswordProblem(UserRec user, string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < 8 || !password.Any(char.IsDigit) || !password.Any(char.IsLetter))
                return "The password must have at least 8 characters, with letters and digits.";
            return password == user.Password ? "The new password must differ from the current one." : null;
        }

        static void SetPassword(UserRec user, string password)
        {
            user.Password = password;
            user.PasswordExpired = false;
            user.PasswordSetAt = DateTime.UtcNow;
            user.ResetAuthorized = false;
            user.WrongInputs = 0;
            user.ResetAttempts = 0;
            user.CodeRequests = 0;
            Console.WriteLine($"[password] {user.Login} changed");
        }
    }
}

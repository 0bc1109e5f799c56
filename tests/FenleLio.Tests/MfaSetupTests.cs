using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using FenleLio.Tests.Harness;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.VerificationCodeView;
using Presentation.Mac.Views.Login;
using Presentation.Mac.Views.PostLogin;
using Xunit;

namespace FenleLio.Tests
{
    /// <summary>
    /// MFA set-up after a sign-in (authenticator, text message, e-mail), the password-reset phone,
    /// and MFA reset from the login screen, each through the program's views.
    /// </summary>
    public class MfaSetupTests
    {
        /// <summary>
        /// Signing in as this user with the password alone leads to the MFA options page, and the
        /// server's code and set-up lines carry this login.
        /// </summary>
        private const string SetUpUser = "sptech@northwind.test";

        /// <summary>
        /// Enters the login in the modal and waits for the login screen, which holds the MFA reset
        /// button; no password is typed.
        /// </summary>
        private static LoginView LoginScreen(RunningApp app, string login)
        {
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", login);
            RunningApp.Click(modal, "LoginButton");
            return app.WaitForView<LoginView>();
        }

        /// <summary>
        /// Passes the modal and the password-only screen with a fixed password, then waits for
        /// whatever view T the server's answer leads to, such as MfaOptionsView or SetupPhoneView;
        /// any other view ends in the 30-second timeout.
        /// </summary>
        private static T SignInWithoutMfa<T>(RunningApp app, string login) where T : NSViewController
        {
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", login);
            RunningApp.Click(modal, "LoginButton");
            var view = app.WaitForView<LoginWithoutMfaView>();
            RunningApp.Type(view, "PasswordTextField", "Passw0rd!");
            RunningApp.Click(view, "LoginButton");
            return app.WaitForView<T>();
        }

        // The user clicks the option row that reads the label, then Next.
        private static void ChooseOption(MfaOptionsView options, string label)
        {
            // Takes the direct subview of the options page that holds a text field reading exactly
            // the label; First throws when no row matches, so labels must match character for
            // character.
            UserInput.Click(RunningApp.OnMain(() => options.View.Subviews.First(row => Descendants(row).OfType<NSTextField>().Any(text => text.StringValue == label))));
            RunningApp.Click(options, "NextButton");
        }

        private static void EnterPhone(RunningApp app, SetupPhoneView phone, string country, string number)
        {
            // The country popup has nothing to choose until the view model's country list is
            // filled, so the click waits for it.
            app.WaitUntil(() => phone.Countries?.Count > 0, "the countries");
            RunningApp.Click(phone, "CountryTextField");
            var popup = RunningApp.OnMain(() => RunningApp.Outlet<FenleLioTextField>(phone, "CountryTextField").ComboBoxPopupView);
            RunningApp.Type(popup, "SearchTextField", country);
            // Row 0 of the filtered list is chosen, so the search text must put the wanted country
            // first; the SMS channel then joins that country's dialling code and the number, e.g.
            // Germany and 15123456 give sms:+4915123456.
            UserInput.ChooseRow(RunningApp.Outlet<NSTableView>(popup, "TableView"), 0);
            RunningApp.Type(phone, "PhoneTextField", number);
            RunningApp.Click(phone, "GetCodeButton");
        }

        // Typing into the first cell of a code view; each digit moves the focus on.
        private static void TypeCode(object view, string outlet, string code)
        {
            var cells = RunningApp.Outlet<NSView>(view, outlet);
            UserInput.TypeText(RunningApp.OnMain(() => Descendants(cells).OfType<VerificationTextField>().First()), code);
        }

        /// <summary>
        /// The condition runs inside WaitFor on the main thread, polled every 50 ms for up to 30
        /// seconds; the message is compared exactly, so a trailing period matters.
        /// </summary>
        private static void WaitForCodeError(RunningApp app, object view, string outlet, string message) =>
            app.WaitUntil(() => RunningApp.Outlet<VerificationCodeView>(view, outlet).ErrorMessage == message, $"the message '{message}'");

        /// <summary>
        /// Unlike the harness's own walk, this one yields the view itself first and does not skip a
        /// null view.
        /// </summary>
        private static IEnumerable<NSView> Descendants(NSView view) => new[] { view }.Concat(view.Subviews.SelectMany(Descendants));

        /// <summary>
        /// The QR view refuses a typed wrong code and still shows image data; the right
        /// authenticator code is never typed, yet the phone step appears once the server logs the
        /// authenticator as set up after the same mark.
        /// </summary>
        [Fact]
        public async Task Authenticator_TypedWrongCodeIsRefused_PushedCodeSetsUp_ThenThePhone()
        {
            using var app = await RunningApp.StartAsync();
            var options = SignInWithoutMfa<MfaOptionsView>(app, SetUpUser);
            var mark = app.Server.Mark();
            ChooseOption(options, "Authentication app");
            var qr = app.WaitForView<ScanQrCodeView>();
            // Blocks until the server has written its authenticator set-up code after the mark;
            // the code itself is not used.
            app.Server.WaitForCode(SetUpUser, "authenticator-setup", mark);
            TypeCode(qr, "CodeView", "000000");
            WaitForCodeError(app, qr, "CodeView", "The code is incorrect");
            Assert.NotNull(RunningApp.OnMain(() => RunningApp.Outlet<NSImageView>(qr, "QrCodeImageView").Image.Data));

            var phone = app.WaitForView<SetupPhoneView>();
            app.Server.WaitForLine(line => line == $"[mfa] {SetUpUser} set up authenticator", mark, "the authenticator set up");
            Assert.Equal("Step 2 of 3", RunningApp.OnMain(() => RunningApp.Outlet<NSTextField>(phone, "StepLabel").StringValue));
            // A new mark, so the SMS code is looked for only among lines written after the
            // authenticator step.
            mark = app.Server.Mark();
            EnterPhone(app, phone, "King", "7700900123");
            var code = app.WaitForView<EnterVerificationCodeView>();
            TypeCode(code, "VerificationCodeView", app.Server.WaitForCode(SetUpUser, "sms:+447700900123", mark));
            // Reaching the shell shows that the SMS code finished the last of the three steps.
            app.WaitForView<PostLoginShellView>();
        }

        [Fact]
        public async Task TextMessage_SetsUpThePhone()
        {
            using var app = await RunningApp.StartAsync();
            var options = SignInWithoutMfa<MfaOptionsView>(app, SetUpUser);
            ChooseOption(options, "Text message");
            var phone = app.WaitForView<SetupPhoneView>();
            // Taken after the phone view shows and before the number is sent; the same mark also
            // covers the verified PhoneMfa line checked once the shell appears.
            var mark = app.Server.Mark();
            EnterPhone(app, phone, "Germany", "15123456");
            var code = app.WaitForView<EnterVerificationCodeView>();
            TypeCode(code, "VerificationCodeView", app.Server.WaitForCode(SetUpUser, "sms:+4915123456", mark));
            app.WaitForView<PostLoginShellView>();
            app.Server.WaitForLine(line => line == $"[mfa] {SetUpUser} verified PhoneMfa", mark, "the phone set up");
        }

        [Fact]
        public async Task Email_WrongCodeIsRefused_ResendWaitsForTheTimer_RightCodeSetsUp()
        {
            using var app = await RunningApp.StartAsync();
            var options = SignInWithoutMfa<MfaOptionsView>(app, SetUpUser);
            var mark = app.Server.Mark();
            ChooseOption(options, "Email");
            var view = app.WaitForView<EnterVerificationCodeView>();
            // The first code is read right after Email is chosen and is typed only later, after
            // the too-early resend.
            var code = app.Server.WaitForCode(SetUpUser, "email", mark);
            TypeCode(view, "VerificationCodeView", "000000");
            WaitForCodeError(app, view, "VerificationCodeView", "The code is incorrect.");

            // Too soon: no new code replaces the first, which is still the one that sets up.
            RunningApp.Click(RunningApp.Outlet<NSView>(view, "TimerView"), "RefreshButton");
            TypeCode(view, "VerificationCodeView", code);
            app.WaitForView<PostLoginShellView>();
            app.Server.WaitForLine(line => line == $"[mfa] {SetUpUser} verified Email", mark, "the e-mail set up");
        }

        [Fact]
        public async Task Email_TooManyCodeRequests_AreRefusedWithTheServersMessage()
        {
            using var app = await RunningApp.StartAsync();
            var options = SignInWithoutMfa<MfaOptionsView>(app, SetUpUser);
            // Five round trips, each choosing Email, which asks for a code, and going back; the
            // sixth choice after the loop gets the server's refusal text and stays on the options
            // page.
            for (var request = 1; request <= 5; request++)
            {
                ChooseOption(options, "Email");
                RunningApp.Click(app.WaitForView<EnterVerificationCodeView>(), "BackImageButton");
                options = app.WaitForView<MfaOptionsView>();
            }
            ChooseOption(options, "Email");
            app.WaitForText("Too many verification codes were requested. Please try again later.");
            app.WaitForView<MfaOptionsView>();
        }

        [Fact]
        public async Task ResetPasswordPhone_IsAdded()
        {
            using var app = await RunningApp.StartAsync();
            var phone = SignInWithoutMfa<SetupPhoneView>(app, "phonereset@contoso.test");
            // This user lands straight on phone set-up for the password-reset phone, shown as step
            // 1 of 2 rather than 2 of 3.
            Assert.Equal("Step 1 of 2", RunningApp.OnMain(() => RunningApp.Outlet<NSTextField>(phone, "StepLabel").StringValue));
            var mark = app.Server.Mark();
            EnterPhone(app, phone, "United States", "5550107777");
            var code = app.WaitForView<EnterVerificationCodeView>();
            TypeCode(code, "VerificationCodeView", app.Server.WaitForCode("phonereset@contoso.test", "sms:+15550107777", mark));
            app.WaitForView<PostLoginShellView>();
            app.Server.WaitForLine(line => line == "[mfa] phonereset@contoso.test verified PhoneReset", mark, "the reset phone added");
        }

        [Fact]
        public async Task ResetPasswordPhone_IsSkipped()
        {
            using var app = await RunningApp.StartAsync();
            var phone = SignInWithoutMfa<SetupPhoneView>(app, "phonereset@contoso.test");
            // Skipping the reset phone goes straight to the shell without a code.
            RunningApp.Click(phone, "SkipButton");
            app.WaitForView<PostLoginShellView>();
        }

        [Fact]
        public async Task ResetMfa_ByEmail_BackToTheModalWithItsMessage()
        {
            using var app = await RunningApp.StartAsync();
            var login = LoginScreen(app, "user@contoso.test");
            var mark = app.Server.Mark();
            // The reset from the login screen sends an e-mail code; once it is typed, the program
            // returns to the modal login with the success text, and the server logs a line
            // starting with reset.
            RunningApp.Click(login, "ResetMfaButton");
            var code = app.WaitForView<EnterVerificationCodeView>();
            TypeCode(code, "VerificationCodeView", app.Server.WaitForCode("user@contoso.test", "email", mark));
            app.WaitForView<ModalLoginView>();
            app.WaitForText("MFA has been successfully reset");
            app.Server.WaitForLine(line => line.StartsWith("[mfa] user@contoso.test reset"), mark, "the reset");
        }

        [Fact]
        public async Task ResetMfa_ByPhone_WrongDigitsAreRefused_ThenTheCodeResets()
        {
            using var app = await RunningApp.StartAsync();
            var login = LoginScreen(app, "admin@contoso.test");
            RunningApp.Click(login, "ResetMfaButton");
            var digits = app.WaitForView<EnterVerificationCodeView>();
            // Four digits that do not match the phone on file; the error comes back on the same
            // code view.
            TypeCode(digits, "VerificationCodeView", "9999");
            RunningApp.Click(digits, "SendCodeButton");
            WaitForCodeError(app, digits, "VerificationCodeView", "The digits do not match the phone number on file.");

            var mark = app.Server.Mark();
            TypeCode(digits, "VerificationCodeView", "1234");
            RunningApp.Click(digits, "SendCodeButton");
            // The SMS code screen is also an EnterVerificationCodeView, so the wait skips the
            // digits view by reference.
            var code = app.WaitForView<EnterVerificationCodeView>(view => view != digits);
            TypeCode(code, "VerificationCodeView", app.Server.WaitForCode("admin@contoso.test", "sms", mark));
            app.WaitForView<ModalLoginView>();
            app.WaitForText("MFA has been successfully reset");
        }

        [Fact]
        public async Task ResetMfa_TooManyWrongCodes_BackToTheModalWithTheMessage()
        {
            using var app = await RunningApp.StartAsync();
            var login = LoginScreen(app, "user@contoso.test");
            RunningApp.Click(login, "ResetMfaButton");
            var code = app.WaitForView<EnterVerificationCodeView>();
            // Attempts 1 to 4 type 000001 to 000004, and each waits for the field's error, which
            // has no trailing period.
            for (var attempt = 1; attempt < 5; attempt++)
            {
                TypeCode(code, "VerificationCodeView", "00000" + attempt);
                WaitForCodeError(app, code, "VerificationCodeView", "The code is incorrect");
            }
            TypeCode(code, "VerificationCodeView", "000005");
            // The fifth wrong code ends the reset: the modal login shows the server's answer.
            app.WaitForView<ModalLoginView>();
            // Here the text ends with a period, unlike the field error seen in the loop.
            app.WaitForText("The code is incorrect.");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using Application.Shortcut;
using Domain;
using FenleLio.Tests.Harness;
using MvvmCross;
using Presentation.Core.Mvvm;
using Presentation.Core.ViewModels.Login.ResetPassword;
using Presentation.Mac.Controls.NewControls.TextFields;
using Presentation.Mac.Controls.NewControls.VerificationCodeView;
using Presentation.Mac.Views.Login;
using Xunit;

namespace FenleLio.Tests
{
    public class PasswordResetTests
    {
        /// <summary>
        /// The reset user: the server's code, mail and sign-in lines carry this login, and the
        /// masked e-mail and phone labels on the options page belong to it.
        /// </summary>
        private const string Login = "reset@contoso.test";
        /// <summary>
        /// Eleven characters with letters and digits, so it passes the rule that "short" fails in
        /// the text-message test.
        /// </summary>
        private const string NewPassword = "N3wPassw0rd";

        /// <summary>
        /// From the sign-in screen of the user to the page of reset options.
        /// </summary>
        private static PasswordOptionsView OpenOptions(RunningApp app)
        {
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", Login);
            RunningApp.Click(modal, "LoginButton");
            RunningApp.Click(app.WaitForView<LoginView>(), "ResetPasswordButton");
            return app.WaitForView<PasswordOptionsView>();
        }

        /// <summary>
        /// The user clicks the option whose label starts with the text, then Continue.
        /// </summary>
        private static void Choose(PasswordOptionsView options, string label)
        {
            // Searches every text field in every shown window, not only the options page, and
            // takes the first whose text starts with the label; an earlier field with the same
            // start would be clicked instead.
            UserInput.Click(RunningApp.OnMain(() => RunningApp.ShownViews<NSTextField>().First(field => field.StringValue.StartsWith(label))));
            RunningApp.Click(options, "ContinueButton");
        }

        private static EnterVerificationCodeView Choose<TViewModel>(RunningApp app, PasswordOptionsView options, string label)
        {
            Choose(options, label);
            // Several screens are EnterVerificationCodeView, so the view model type separates the
            // digits check (ValidateYourIdentityViewModel) from the code entry screens.
            return app.WaitForView<EnterVerificationCodeView>(view => view.ViewModel is TViewModel);
        }

        /// <summary>
        /// The user clicks into the first cell of the code and types it; focus moves cell by cell.
        /// </summary>
        private static void TypeCode(EnterVerificationCodeView view, string code)
        {
            var codeView = RunningApp.Outlet<VerificationCodeView>(view, "VerificationCodeView");
            // Cells walks each subview depth-first, putting a view before its descendants and
            // dropping anything that is not a cell, so First is the first cell in subview order.
            UserInput.TypeText(RunningApp.OnMain(() => codeView.Subviews.SelectMany(Cells).First()), code);
        }

        private static IEnumerable<VerificationTextField> Cells(NSView view) =>
            view.Subviews.SelectMany(Cells).Prepend(view as VerificationTextField).Where(cell => cell != null);

        /// <summary>
        /// Reads the error from the view model's code property rather than from a label, on the
        /// main thread.
        /// </summary>
        private static string CodeError(EnterVerificationCodeView view) =>
            RunningApp.OnMain(() => view.ViewModel.VerificationCode.Error);

        private static IEnumerable<object> CloseStack()
        {
            var navigation = Mvx.IoCProvider.Resolve<INavigationService>();
            // The GetField result is dereferenced at once, so a renamed field throws here; the
            // caller copies the collection with ToArray inside OnMain, so its contents are read on
            // the main thread.
            return (IEnumerable<object>)navigation.GetType().GetField("_viewModels", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(navigation);
        }

        private static void SetPassword(SetNewPasswordView view, string password, string confirmation)
        {
            RunningApp.Type(view, "NewPasswordTextField", password);
            RunningApp.Type(view, "ConfirmPasswordTextField", confirmation);
            // Both fields are typed before the click, so each check sees the pair together.
            RunningApp.Click(view, "SetPasswordButton");
        }

        [Fact]
        public async Task ByAuthenticatorCode_TheNewPasswordIsSaved_AndSignsIn()
        {
            using var app = await RunningApp.StartAsync();
            var credentials = Mvx.IoCProvider.Resolve<IShortcutCredentialsService>();
            // Saves credentials with the old password before the reset; the later
            // TryReadCredentials assertion shows that the reset replaced the saved password.
            credentials.TrySaveCredentials(new Credentials { Username = Login, Password = "Passw0rd!", CreatedAt = DateTime.UtcNow });
            var mark = app.Server.Mark();
            var options = OpenOptions(app);
            // The authenticator code shows up in the log while the options page opens, which is
            // why the mark is taken before OpenOptions.
            var code = app.Server.WaitForCode(Login, "authenticator", mark);
            // The authenticator's push of this code comes a moment later; it must not meet the
            // sign-in at the end.
            app.Server.WaitForLine(line => line.StartsWith("[push]"), mark, "the code's push");

            var enter = Choose<ResetPasswordWithMfaViewModel>(app, options, "Use Authenticator");
            TypeCode(enter, code);
            var set = app.WaitForView<SetNewPasswordView>();
            SetPassword(set, NewPassword, NewPassword);
            RunningApp.Click(app.WaitForView<InformationView>(), "BackToLoginButton");

            var modal = app.WaitForView<ModalLoginView>();
            // After the information page, the modal still has the reset login filled in.
            Assert.Equal(Login, RunningApp.OnMain(() => modal.ViewModel.Login.Value));
            Assert.True(credentials.TryReadCredentials(out var saved, Login) && saved.Password == NewPassword);
            RunningApp.Click(modal, "LoginButton");
            var login = app.WaitForView<LoginView>();
            // A new mark, so only a sign-in made after the reset matches.
            mark = app.Server.Mark();
            RunningApp.Type(login, "PasswordTextField", NewPassword);
            RunningApp.Type(login, "CodeTextField", "");
            // The sign-in is accepted; this user has no MFA phone, so phone set-up comes next.
            app.Server.WaitForLine(line => line == $"[signin] {Login}", mark, "the sign-in with the new password");
        }

        [Fact]
        public async Task ByText_WrongDigitsAndCode_AreShownOnTheField_AndThePasswordRulesAreKept()
        {
            using var app = await RunningApp.StartAsync();
            // The label's masked number ends in 9876, which is what the later right digits match;
            // 1234 does not.
            var validate = Choose<ValidateYourIdentityViewModel>(app, OpenOptions(app), "Send SMS to (***) ***-9876");
            TypeCode(validate, "1234");
            RunningApp.Click(validate, "SendCodeButton");
            app.WaitUntil(() => CodeError(validate) == "The digits do not match the phone number on file.", "the wrong digits' message");

            var mark = app.Server.Mark();
            TypeCode(validate, "9876");
            RunningApp.Click(validate, "SendCodeButton");
            var code = app.Server.WaitForCode(Login, "sms", mark);
            var sms = app.WaitForView<EnterVerificationCodeView>(view => view.ViewModel is ResetPasswordWithSmsViewModel);
            // Picks a code that must differ from the real one: 1111 when the server's code is
            // 0000, otherwise 0000.
            TypeCode(sms, code == "0000" ? "1111" : "0000");
            app.WaitUntil(() => CodeError(sms) == "The code is incorrect.", "the wrong code's message");

            // Back on the digits screen, the close stack holds that screen only, once.
            RunningApp.Click(sms, "BackImageButton");
            app.WaitForView<EnterVerificationCodeView>(view => view == validate);
            // Compares against an array holding only the digits view's model, so the SMS screen
            // left no entry and the digits screen was not pushed twice.
            Assert.Equal(new object[] { validate.ViewModel }, RunningApp.OnMain(() => CloseStack().ToArray()));
            mark = app.Server.Mark();
            // Sends again from the digits screen with the right digits still typed, asking for a
            // new code after the new mark.
            RunningApp.Click(validate, "SendCodeButton");
            code = app.Server.WaitForCode(Login, "sms", mark);
            sms = app.WaitForView<EnterVerificationCodeView>(view => view.ViewModel is ResetPasswordWithSmsViewModel);
            TypeCode(sms, code);

            var set = app.WaitForView<SetNewPasswordView>();
            SetPassword(set, NewPassword, NewPassword + "!");
            // The mismatch error sits on the confirm field itself and is read through its
            // CustomTextField outlet.
            app.WaitUntil(() => RunningApp.Outlet<CustomTextField>(set, "ConfirmPasswordTextField").ErrorMessage
                == "Password and Confirm Password do not match", "the mismatch message");
            // The two entries match but are too short, so the length and character rule is what
            // refuses them.
            SetPassword(set, "short", "short");
            app.WaitForText("The password must have at least 8 characters, with letters and digits.");
            SetPassword(set, NewPassword, NewPassword);
            app.WaitForText("Your password was successfully updated");
        }

        [Fact]
        public async Task NoResetOption_ThePageToAskTheAdministratorLeadsBackToSignIn()
        {
            using var app = await RunningApp.StartAsync();
            var modal = app.WaitForView<ModalLoginView>();
            // This login gets the password-only screen and no reset option, so the reset button
            // leads to the information page.
            RunningApp.Type(modal, "EmailTextField", "noreset@contoso.test");
            RunningApp.Click(modal, "LoginButton");
            RunningApp.Click(app.WaitForView<LoginWithoutMfaView>(), "ResetPasswordButton");
            app.WaitForText("To reset password, please contact your company administrator for assistance");
            RunningApp.Click(app.WaitForView<InformationView>(), "BackToLoginButton");
            app.WaitForView<ModalLoginView>();
        }

        [Fact]
        public async Task ByEmail_AndAfterTooManyWrongDigits_AnInformationPageLeadsBackToSignIn()
        {
            using var app = await RunningApp.StartAsync();
            var mark = app.Server.Mark();
            // The e-mail option sends a link, logged as [mail], and no code is typed.
            Choose(OpenOptions(app), "Send email to r****@contoso.test");
            app.Server.WaitForLine(line => line.StartsWith($"[mail] {Login} reset-password link"), mark, "the reset e-mail");
            app.WaitForText("Reset Password Email Sent");
            RunningApp.Click(app.WaitForView<InformationView>(), "BackToLoginButton");

            // A second trip through OpenOptions after returning to the modal, this time taking the
            // SMS option.
            var validate = Choose<ValidateYourIdentityViewModel>(app, OpenOptions(app), "Send SMS");
            // Five wrong four-digit entries, 0001 to 0005; before typing each one, the test waits
            // until the view model is no longer busy with the previous check.
            for (var attempt = 1; attempt <= 5; attempt++)
            {
                app.WaitUntil(() => !validate.ViewModel.IsBusy, "the check to end");
                TypeCode(validate, "000" + attempt);
                RunningApp.Click(validate, "SendCodeButton");
            }
            // After the fifth wrong entry, the program leaves the digits screen for an information
            // page.
            app.WaitForText("Password reset attempts exceeded");
            RunningApp.Click(app.WaitForView<InformationView>(), "BackToLoginButton");
            app.WaitForView<ModalLoginView>();
        }
    }
}

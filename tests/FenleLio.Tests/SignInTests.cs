/*
 * Drives sign-in through the Mac views as a user would, typing into and clicking named outlets of
 * shown controllers through RunningApp. It then waits for views, texts or polled conditions to
 * appear. EnterLogin is the shared first step: it types a login into the modal, clicks its button
 * and waits for the login shell. The tests cover refused logins, a remembered user across a
 * restart and sign-out, codes by email and by authenticator, and password errors. These errors end
 * on the new-password screen or back at the modal. The emailed code is read from app.Server.
 */
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using FenleLio.Tests.Harness;
using Presentation.Mac.Controls.NewControls.TextFields;
using Presentation.Mac.Views.Login;
using Presentation.Mac.Views.PostLogin;
using Xunit;

namespace FenleLio.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// The password typed for every sign-in that these tests expect to succeed.
        /// </summary>
        private const string Password = "Passw0rd!";

        /// <summary>
        /// Reads the field's ErrorMessage on the main thread; callers compare it with "" to detect
        /// any message at all.
        /// </summary>
        private static string ErrorOf(NSViewController view, string field) =>
            RunningApp.OnMain(() => RunningApp.Outlet<CustomTextField>(view, field).ErrorMessage);

        private static LoginShellView EnterLogin(RunningApp app, string login)
        {
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", login);
            RunningApp.Click(modal, "LoginButton");
            return app.WaitForView<LoginShellView>();
        }

        [Fact]
        public async Task ModalLogin_RefusesBadLogins_AndOpensThePasswordScreen()
        {
            using var app = await RunningApp.StartAsync();
            var modal = app.WaitForView<ModalLoginView>();
            // With the email field empty, the login button starts disabled.
            Assert.False(RunningApp.OnMain(() => RunningApp.Outlet<NSControl>(modal, "LoginButton").Enabled));

            // An incomplete address is refused by the email rule before any sign-in.
            RunningApp.Type(modal, "EmailTextField", "user@");
            RunningApp.Click(modal, "LoginButton");
            app.WaitUntil(() => ErrorOf(modal, "EmailTextField") == "Please enter a valid email address", "the e-mail rule's message");

            // A well-formed address of an unknown user gets a different message, from the sign-in
            // itself.
            RunningApp.Type(modal, "EmailTextField", "nobody@contoso.test");
            RunningApp.Click(modal, "LoginButton");
            app.WaitUntil(() => ErrorOf(modal, "EmailTextField") == "Invalid login email address.", "the unknown user's message");

            RunningApp.Type(modal, "EmailTextField", "blocked@contoso.test");
            RunningApp.Click(modal, "LoginButton");
            // The blocked-account message comes from the shared resources and is waited for as
            // text anywhere on screen.
            app.WaitForText(Common.Resources.ExceptionMessage_BlockedAccountFromLogin);

            EnterLogin(app, "personal@fenlelio.test");
            app.WaitForView<LoginWithoutMfaView>();
        }
            /// <summary>
            /// Turning on remember-me keeps the login and password, so after a restart the password
            /// screen opens filled in and the modal is never shown.
            /// </summary>
            [Fact]
        public async Task RememberedUser_IsSignedInAtTheNextStart_AndSignsOutFromTheProfileMenu()
        {
            using var app = await RunningApp.StartAsync();
            EnterLogin(app, "personal@fenlelio.test");
            var login = app.WaitForView<LoginWithoutMfaView>();
            RunningApp.Type(login, "PasswordTextField", Password);
            // Clicking this view toggles remember-me before the sign-in.
            RunningApp.Click(login, "RememberMeView");
            RunningApp.Click(login, "LoginButton");
            app.WaitForView<PostLoginShellView>();

            await app.RestartAsync();
            login = app.WaitForView<LoginWithoutMfaView>();
            // After the restart, no ModalLoginView is among the shown controllers.
            Assert.Empty(RunningApp.OnMain(() => RunningApp.ShownControllers().OfType<ModalLoginView>().ToList()));
            Assert.True(RunningApp.OnMain(() => login.ViewModel.RememberMe && login.ViewModel.Login == "personal@fenlelio.test"
                && login.ViewModel.Password.Value == Password));
            RunningApp.Click(login, "LoginButton");
            app.WaitForView<PostLoginShellView>();

            RunningApp.Click(app.WaitForView<UserProfileView>(), "UserMenuButton");
            RunningApp.Click(app.WaitForView<UserProfileMenuView>(), "SignOutButton");
            // Sign-out returns to the password screen, and its back button leads to the modal.
            RunningApp.Click(app.WaitForView<LoginWithoutMfaView>(), "BackImageButton");
            app.WaitForView<ModalLoginView>();
        }

        [Fact]
        public async Task MfaCode_ByEmailIsTyped_AndByAuthenticatorArrivesByItself()
        {
            using var app = await RunningApp.StartAsync();
            EnterLogin(app, "user@contoso.test");
            var login = app.WaitForView<LoginView>();
            RunningApp.Type(login, "PasswordTextField", Password);
            // The mark is taken before the code field is typed into, so WaitForCode returns only
            // an email code sent to this user after that point.
            var mark = app.Server.Mark();
            RunningApp.Type(login, "CodeTextField", "000000");
            var code = app.Server.WaitForCode("user@contoso.test", "email", mark);
            RunningApp.Click(login, "LoginButton");
            // "000000" is expected to be refused; any non-empty message on the code field counts.
            app.WaitUntil(() => ErrorOf(login, "CodeTextField") != "", "the wrong code's message");
            RunningApp.Type(login, "CodeTextField", code);
            RunningApp.Click(login, "LoginButton");
            app.WaitForView<PostLoginShellView>();

            await app.RestartAsync();
            EnterLogin(app, "spadmin@northwind.test");
            login = app.WaitForView<LoginView>();
            RunningApp.Type(login, "PasswordTextField", Password);
            // For this user, clearing the code field is the last input; the shell appears without
            // a click on the login button.
            RunningApp.Type(login, "CodeTextField", "");
            app.WaitForView<PostLoginShellView>();
        }

        [Fact]
        public async Task PasswordErrors_WrongPassword_Directory_Expiry_AndTooManyAttempts()
        {
            using var app = await RunningApp.StartAsync();
            EnterLogin(app, "aduser@tailspin.test");
            var login = app.WaitForView<LoginWithoutMfaView>();
            RunningApp.Type(login, "PasswordTextField", Password);
            RunningApp.Click(login, "LoginButton");
            // This user's sign-in fails with a directory connection message.
            app.WaitForText("Unable to connect to Active Directory");

            RunningApp.Click(login, "BackImageButton");
            EnterLogin(app, "expired@contoso.test");
            login = app.WaitForView<LoginWithoutMfaView>();
            RunningApp.Type(login, "PasswordTextField", Password);
            RunningApp.Click(login, "LoginButton");
            // An expired password leads to the new-password screen, and setting one signs the user
            // in.
            var update = app.WaitForView<SetNewPasswordView>();
            RunningApp.Type(update, "NewPasswordTextField", "N3wPassw0rd!");
            RunningApp.Type(update, "ConfirmPasswordTextField", "N3wPassw0rd!");
            RunningApp.Click(update, "SetPasswordButton");
            app.WaitForView<PostLoginShellView>();

            await app.RestartAsync();
            EnterLogin(app, "techuser@northwind.test");
            login = app.WaitForView<LoginWithoutMfaView>();
            // The first wrong attempt is waited for until the field shows a message.
            RunningApp.Type(login, "PasswordTextField", "wrong");
            RunningApp.Click(login, "LoginButton");
            app.WaitUntil(() => ErrorOf(login, "PasswordTextField") != "", "the wrong password's message");
            // Attempts 2 to 5 make five wrong passwords in all; each waits until IsBusy is false
            // so that a click does not land while a sign-in is still running.
            for (var attempt = 2; attempt <= 5; attempt++)
            {
                app.WaitUntil(() => !login.ViewModel.IsBusy, "the sign-in to end");
                RunningApp.Type(login, "PasswordTextField", "wrong" + attempt);
                RunningApp.Click(login, "LoginButton");
            }
            // After the fifth failure the program returns to the modal with the maximum-attempts
            // message.
            app.WaitForView<ModalLoginView>();
            app.WaitForText("The maximum number of unsuccessful attempts was exceeded. Reset your password or contact your administrator.");
        }
    }
}

/*
 * End-to-end tests of Azure AD sign-in that drive the running Mac program through the RunningApp
 * harness. Each test types the email in the modal login, which leads to the Azure AD login view,
 * and clicks its login button. They then check the test server's log: "[azuread] ..." lines come
 * from the authority and "[signin] ..." lines from the back-end. WaitForLine takes a position from
 * Server.Mark(), or 0 for the start, so only lines logged after that point are matched.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Application.Models;
using Application.Shortcut;
using Domain.Shortcut;
using FenleLio.Tests.Harness;
using MvvmCross;
using Presentation.Core.Mvvm;
using Presentation.Core.ViewModels.Shortcut;
using Presentation.Mac.Controls.Dialogs;
using Presentation.Mac.Views.Login;
using Presentation.Mac.Views.PostLogin;
using Presentation.Mac.Views.Shortcut;
using Xunit;

namespace FenleLio.Tests
{
    public class AzureAdTests
    {
        /// <summary>
        /// Appears verbatim in the server's log lines, which the tests compare with ==.
        /// </summary>
        private const string AzureUser = "azure@fabrikam.test";

        [Fact]
        public async Task AzureAdUser_SignsInThroughTheBrowser()
        {
            using var app = await RunningApp.StartAsync();

            SignIn(app);

            // Two lines are expected: first the authority's sign-in, then the back-end's sign-in
            // with the token it issued.
            app.Server.WaitForLine(line => line == $"[azuread] signin {AzureUser}", 0, "the authority's sign-in");
            app.Server.WaitForLine(line => line == $"[signin] {AzureUser}", 0, "the server's sign-in with the token");
        }

        [Fact]
        public async Task SignOut_SignsOutOfAzureAdToo()
        {
            using var app = await RunningApp.StartAsync();
            SignIn(app);
            // Marked after sign-in, so the sign-out line must come from the clicks below and not
            // from anything logged earlier.
            var mark = app.Server.Mark();

            var profile = app.WaitForView<UserProfileView>();
            RunningApp.Click(profile, "UserMenuButton");
            // The menu view sits in UserProfileView's private field _userMenuView and is read by
            // reflection on the main thread, because its SignOutButton is not reachable from the
            // profile's outlets.
            var menu = RunningApp.OnMain(() => typeof(UserProfileView).GetField("_userMenuView", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(profile));
            RunningApp.Click(menu, "SignOutButton");

            app.WaitForView<ModalLoginView>();
            app.Server.WaitForLine(line => line == $"[azuread] signout {AzureUser}", mark, "the authority's sign-out");
        }

        [Fact]
        public async Task SignInLeftInTheBrowser_GoingBackCancelsItWithoutAnAlert()
        {
            using var app = await RunningApp.StartAsync();
            var azure = StartSignIn(app, "left@fabrikam.test");
            // The test waits until the sign-in page has been served, so the back button cancels a
            // sign-in that is in progress rather than one that has not yet started.
            app.Server.WaitForLine(line => line == "[azuread] sign-in page left@fabrikam.test", 0, "the authority's sign-in page");

            RunningApp.Click(azure, "BackImageButton");

            app.WaitForView<ModalLoginView>();
            // IsBusy going false marks the end of the cancelled sign-in. Only after that is the
            // absence of any FenleLioDialog a real check that no alert was shown.
            app.WaitUntil(() => !azure.ViewModel.IsBusy, "the sign-in to end");
            Assert.Empty(RunningApp.OnMain(() => RunningApp.ShownViews<FenleLioDialog>().ToList()));
        }

        [Fact]
        public async Task ShortcutAzureLoginScreen_SignsInThroughTheBrowser()
        {
            using var app = await RunningApp.StartAsync();
            app.WaitForView<ModalLoginView>();
            // Opened as the shortcut's loading screen opens it for an Azure user who is not signed in.
            var context = new ExtendedShortcutProcessorContext("Desktop.tgrdp") { ShortcutData = new ShortcutData { Username = AzureUser }, BrandingInfo = new BrandingModel() };
            // Navigate returns a task that finishes with the view model's result when the screen
            // closes. It is awaited at the end, after the button is clicked.
            var closed = RunningApp.OnMain(() => Mvx.IoCProvider.Resolve<INavigationService>()
                .Navigate<AzureLoginShortcutViewModel, ExtendedShortcutProcessorContext, ShortcutViewModelResult>(context));

            RunningApp.Click(app.WaitForView<AzureLoginShortcutView>(), "AzureLoginButton");

            // Waits up to 30 seconds for the screen to close, and its result must report that the
            // login passed.
            Assert.True((await closed.WaitAsync(TimeSpan.FromSeconds(30))).Context.IsLoginPassed);
            app.Server.WaitForLine(line => line == $"[signin] {AzureUser}", 0, "the server's sign-in with the token");
        }

        /// <summary>
        /// Returns once the Azure button is clicked without waiting for the shell, so a caller can
        /// act while the browser page is still open.
        /// </summary>
        private static AzureAdLoginView StartSignIn(RunningApp app, string login)
        {
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", login);
            RunningApp.Click(modal, "LoginButton");
            var azure = app.WaitForView<AzureAdLoginView>();
            RunningApp.Click(azure, "LoginButton");
            return azure;
        }

        /// <summary>
        /// Finishes only when the post-login shell is shown, which means the whole sign-in
        /// succeeded.
        /// </summary>
        private static void SignIn(RunningApp app)
        {
            StartSignIn(app, AzureUser);
            app.WaitForView<PostLoginShellView>();
        }
    }
}

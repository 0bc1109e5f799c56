using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using FenleLio.Tests.Harness;
using Presentation.Mac.Controls.Dialogs;
using Presentation.Mac.Views.Login;
using Presentation.Mac.Views.PostLogin;
using Xunit;

namespace FenleLio.Tests
{
    public class TimeoutTests
    {
        private const string TimeoutUser = "timeout@contoso.test";
        private const string PersonalUser = "personal@fenlelio.test";

        // Signs in through the login screens; waits for the shell and, for a user with a time-out,
        // for its region (whose view model listens to the mouse and to sleep once it appears).
        private static async Task<RunningApp> SignIn(string login)
        {
            var app = await RunningApp.StartAsync();
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", login);
            RunningApp.Click(modal, "LoginButton");
            var password = app.WaitForView<LoginWithoutMfaView>();
            RunningApp.Type(password, "PasswordTextField", "Passw0rd!");
            RunningApp.Click(password, "LoginButton");
            app.WaitForView<PostLoginShellView>();
            if (login == TimeoutUser)
                app.WaitForView<TimeoutView>();
            else
                app.WaitForView<RefreshDataView>();
            return app;
        }

        private static bool OnlyModalLoginShown() =>
            RunningApp.OnMain(() => RunningApp.ShownControllers().Select(c => c.GetType()).SequenceEqual(new[] { typeof(ModalLoginView) }));

        [Fact]
        public async Task IdleUser_CountdownRestartsWhenTheMouseMoves_AndItsEndSignsOut()
        {
            using var app = await SignIn(TimeoutUser);
            var timeout = app.WaitForView<TimeoutView>();
            var time = RunningApp.Outlet<NSTextField>(timeout, "TimeLabel");
            Assert.Equal("00:01:00", RunningApp.OnMain(() => time.StringValue));

            // The countdown starts after 3 idle seconds; a mouse move stops it and resets the time.
            app.WaitUntil(() => time.StringValue == "00:00:58", "the countdown to run");
            UserInput.MoveMouseOver(RunningApp.OnMain(() => timeout.View));
            app.WaitUntil(() => time.StringValue == "00:01:00", "the countdown to restart");

            // 3 s delay + 1 minute from the move: the user is signed out to the login screen.
            Thread.Sleep(TimeSpan.FromSeconds(45));
            app.WaitUntil(OnlyModalLoginShown, "the sign-out at the end of the time-out");
        }

        // Without a time-out the shell signs out on sleep; with one, only the time-out region does.
        [Theory]
        [InlineData(PersonalUser)]
        [InlineData(TimeoutUser)]
        public async Task SystemSleep_SignsOutToTheLoginWindow(string login)
        {
            using var app = await SignIn(login);

            UserInput.SystemSleep();

            app.WaitUntil(OnlyModalLoginShown, "the sign-out before sleep");
        }

        // Minimised for less than the time-out, the user stays signed in and the countdown goes on.
        [Fact]
        public async Task MinimisedBriefly_StaysSignedIn_AndTheCountdownGoesOn()
        {
            using var app = await SignIn(TimeoutUser);
            var timeout = app.WaitForView<TimeoutView>();
            var window = RunningApp.OnMain(() => timeout.View.Window);

            UserInput.MiniaturizeWindow(window);
            UserInput.DeminiaturizeWindow(window);

            var time = RunningApp.Outlet<NSTextField>(timeout, "TimeLabel");
            app.WaitUntil(() => time.StringValue == "00:00:58", "the countdown to go on");
            Assert.Contains(RunningApp.OnMain(() => RunningApp.ShownControllers().ToList()), c => c == timeout);
        }

        // A sleep while the window is minimised waits: the sign-out comes when the window is back.
        [Theory]
        [InlineData(PersonalUser)]
        [InlineData(TimeoutUser)]
        public async Task SleepWhileMinimised_SignsOutWhenTheWindowComesBack(string login)
        {
            using var app = await SignIn(login);
            var shell = app.WaitForView<PostLoginShellView>();
            var window = RunningApp.OnMain(() => shell.View.Window);

            UserInput.MiniaturizeWindow(window);
            UserInput.SystemSleep();
            Thread.Sleep(500);
            Assert.Empty(RunningApp.OnMain(() => RunningApp.ShownControllers().ToList()));
            Assert.True(RunningApp.OnMain(() => window.IsMiniaturized && window.ContentViewController == shell));

            UserInput.DeminiaturizeWindow(window);
            app.WaitUntil(OnlyModalLoginShown, "the sign-out after the window came back");

            // The machines load that the return started ends quietly: no error over the login.
            Thread.Sleep(1000);
            Assert.Empty(RunningApp.OnMain(() => RunningApp.ShownViews<FenleLioDialog>().ToList()));
        }
    }
}

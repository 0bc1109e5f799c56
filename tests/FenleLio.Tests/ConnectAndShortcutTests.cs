using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AppKit;
using Application.Context;
using Application.Rdp;
using Application.Services.AzureAd;
using Application.Shortcut;
using Application.User;
using Common.Exceptions;
using Domain.Machine;
using FenleLio.Tests.Harness;
using MvvmCross;
using Presentation.Core.Helpers;
using Presentation.Core.Services;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.Dialogs;
using Presentation.Mac.Controls.NewControls.TextFields;
using Presentation.Mac.Views.Login;
using Presentation.Mac.Views.PostLogin;
using Presentation.Mac.Views.PostLogin.CustomerUser;
using Presentation.Mac.Views.PostLogin.Helpers.Cells;
using Presentation.Mac.Views.PostLogin.PersonalUser;
using Presentation.Mac.Views.PostLogin.SPUser;
using Presentation.Mac.Views.Shortcut;
using Xunit;

namespace FenleLio.Tests
{
    /// <summary>
    /// Connect from a machine row, a desktop shortcut from a row's menu, and the program started
    /// with a shortcut file; personal@fenlelio.test has three machines and has not yet accepted
    /// the licence agreement.
    /// </summary>
    public class ConnectAndShortcutTests : IDisposable
    {
        /// <summary>
        /// The password the tests type for every account they sign in with.
        /// </summary>
        private const string Password = "Passw0rd!";
        private const string Admin = "admin@contoso.test";
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so each capture
        /// spans exactly one test.
        /// </summary>
        private readonly ProgramOutput _output = new ProgramOutput();

        public void Dispose() => _output.Dispose();

        [Fact]
        public async Task ConnectOnAMachineRow_AfterTheLicenceIsAccepted_OpensTheMachineInTheRemoteDesktopClient()
        {
            using var app = await RunningApp.StartAsync();
            var (view, table) = SignIn(app);
            // Read on the main thread before connecting, because its IpAddress forms the expected
            // console line.
            var machine = RunningApp.OnMain(() => view.ViewModel.DataSource[0]);

            UserInput.ChooseRow(table, 0);
            // The row is chosen first, then the button of the ConnectCell in column 3 is clicked.
            // The dialog that follows is the licence agreement, which this account has not yet
            // accepted, and ConfirmButton accepts it.
            UserInput.Click(RunningApp.OnMain(() => ((ConnectCell)table.GetRowView(0, false).ViewAtColumn(3)).Button));
            RunningApp.Click(WaitForDialog(app), "ConfirmButton");

            // Only the prefix is matched, because the connectionId that follows it differs on each
            // connection.
            _output.WaitForLine(app, $"[workspace] open: rdp://{machine.IpAddress}:3389/?connectionId=");
            Assert.True(RunningApp.OnMain(() => ApplicationContext.Instance.UserInfo.IsEulaAccepted));

            // A second request for the same machine within seconds is refused as a rapid click.
            _ = Task.Run(() => Mvx.IoCProvider.Resolve<IRdpConnectionService>().ConnectToRemoteResourceAsync(machine, 0));
            // The service is called straight from the container on a worker thread and is not
            // awaited. Its refusal shows up as a dialog, whose MessageLabel is read.
            Assert.Equal("Please wait a few seconds before connecting again.",
                RunningApp.Outlet<NSTextField>(WaitForDialog(app), "MessageLabel").StringValue);
        }

        [Fact]
        public async Task ShortcutFromARowMenu_WhenTheProgramStartsWithIt_OpensThatMachineAndTheLoadingWindowCloses()
        {
            using var app = await RunningApp.StartAsync(true);
            var (view, table) = SignIn(app);
            var machine = RunningApp.OnMain(() => view.ViewModel.DataSource[1]);
            // Shortcuts land in the Desktop folder under the harness home and are named after the
            // machine with a ".tgrdp" extension.
            var shortcut = Path.Combine(app.Home, "Desktop", machine.Name + ".tgrdp");

            // Declining the licence agreement makes no shortcut; accepting it does.
            UserInput.ChooseRowMenuItem(table, 1, "Create shortcut");
            RunningApp.Click(WaitForDialog(app), "DiscardButton");
            // The licence dialog appears again because the first one was declined.
            UserInput.ChooseRowMenuItem(table, 1, "Create shortcut");
            RunningApp.Click(WaitForDialog(app), "ConfirmButton");
            app.WaitUntil(() => File.Exists(shortcut), "the shortcut on the desktop");

            // The next start is another day: the back-end has been restarted too.
            app.Server.Restart();
            // The shortcut path is passed as the program's start argument. The loading view, then
            // the console line, then an empty window list show the whole run.
            await app.RestartAsync(shortcut);

            app.WaitForView<LoadingShortcutView>();
            _output.WaitForLine(app, $"[workspace] open: rdp://{machine.IpAddress}:3389/?connectionId=");
            // No shown controllers at all means the loading window closed and nothing else was
            // left open.
            app.WaitUntil(() => !RunningApp.ShownControllers().Any(), "the loading window to close");
        }

        [Fact]
        public async Task ShortcutOnAnotherDevice_OrAfterAnotherDeviceBecameTrusted_IsDeletedAndTheLoadingEnds()
        {
            using var app = await RunningApp.StartAsync();
            var (_, table) = SignIn(app);
            // Three shortcuts, for rows 0 to 2; CreateShortcuts answers the licence dialog only
            // for the first one.
            var shortcuts = CreateShortcuts(app, table, 0, 1, 2);
            var storage = Path.Combine(app.Home, "securestorage.json");
            // With securestorage.json moved aside, the next start begins without the stored data.
            // The ".first" copy is copied back later to return to the first device.
            File.Move(storage, storage + ".first");

            // The same account on a new installation: the first device's shortcut is not for it.
            await app.RestartAsync(shortcuts[0]);
            // Both the deletion of the shortcut and the loading window closing are awaited
            // together.
            app.WaitUntil(() => !File.Exists(shortcuts[0]) && !RunningApp.ShownControllers().Any(), "the shortcut to be deleted");

            // There the user makes a shortcut too and takes the trusted device over.
            await app.RestartAsync();
            (_, table) = SignIn(app);
            // The mark makes the "[device]" line below come from this shortcut creation.
            var mark = app.Server.Mark();
            UserInput.ChooseRowMenuItem(table, 0, "Create shortcut");
            RunningApp.Click(WaitForDialog(app), "ConfirmButton");
            app.Server.WaitForLine(line => line.StartsWith("[device] personal@fenlelio.test"), mark, "the new trusted device");

            // Back on the first device its other shortcut is refused by the server and deleted,
            // and the program goes on to its own sign-in; so too after an expired password is typed.
            File.Copy(storage + ".first", storage, true);
            // With the first device's storage back in place, shortcuts[1] is refused, deleted, and
            // the program falls through to the modal login.
            await app.RestartAsync(shortcuts[1]);
            app.WaitForView<ModalLoginView>();
            Assert.False(File.Exists(shortcuts[1]));
            Assert.DoesNotContain(RunningApp.OnMain(() => RunningApp.ShownControllers().ToList()), c => c is LoadingShortcutView);
            // The storage is restored again so that OpenWithOldCredentials ages the first device's
            // saved credentials.
            File.Copy(storage + ".first", storage, true);
            await OpenWithOldCredentials(app, "personal@fenlelio.test", shortcuts[2]);
            // Even with the correct password typed, this shortcut also ends at the program's own
            // sign-in.
            var password = app.WaitForView<EnterPasswordShortcutView>();
            RunningApp.Type(password, "PasswordTextField", Password);
            RunningApp.Click(password, "UpdateButton");
            app.WaitForView<ModalLoginView>();
        }

        // expired@contoso.test: no MFA, credentials last 30 days, a new password 10 s.
        [Fact]
        public async Task ShortcutWithOldCredentials_AsksForThePassword_AnExpiredOneIsChanged_FiveWrongEndIt()
        {
            using var app = await RunningApp.StartAsync();
            var login = EnterLogin<LoginWithoutMfaView>(app, "expired@contoso.test");
            RunningApp.Type(login, "PasswordTextField", Password);
            RunningApp.Click(login, "LoginButton");
            // The first sign-in of this account forces a new password; the "New" prefix types into
            // NewPasswordTextField.
            ChangePassword(app.WaitForView<SetNewPasswordView>(), "New", "N3wPassw0rd!", "SetPasswordButton");
            // This account's list has a single row, the machine named CON-WS01.
            var shortcut = CreateShortcut(app, 1, "CON-WS01");
            // Taken after the password change and the shortcut creation, so this point lies at or
            // beyond the 10-second life of the new password.
            var expiry = DateTime.UtcNow.AddSeconds(10);

            // Aged credentials bring up the password prompt, and the current password opens the
            // machine at 127.0.2.11.
            await OpenWithOldCredentials(app, "expired@contoso.test", shortcut);
            var password = app.WaitForView<EnterPasswordShortcutView>();
            RunningApp.Type(password, "PasswordTextField", "N3wPassw0rd!");
            RunningApp.Click(password, "UpdateButton");
            _output.WaitForLine(app, "open: rdp://127.0.2.11");

            app.WaitUntil(() => DateTime.UtcNow > expiry, "the password to expire");
            // The new password has now expired, so the shortcut leads to the screen for updating
            // the password.
            await app.RestartAsync(shortcut);
            // A confirmation that differs turns the confirmation field red, and only that one.
            var update = app.WaitForView<UpdatePasswordShortcutView>();
            RunningApp.Type(update, "PasswordTextField", "N3werPassw0rd!");
            RunningApp.Type(update, "ConfirmPasswordTextField", "N3werPassw0rd?");
            RunningApp.Click(update, "SetNewPasswordButton");
            app.WaitUntil(() => RunningApp.Outlet<CustomTextField>(update, "ConfirmPasswordTextField").IsErrorState, "the mismatch");
            Assert.False(RunningApp.OnMain(() => RunningApp.Outlet<CustomTextField>(update, "PasswordTextField").IsErrorState));
            // An empty prefix targets PasswordTextField, and both fields get the same value this
            // time.
            ChangePassword(update, "", "N3werPassw0rd!", "SetNewPasswordButton");
            // A count of 2, because the capture holds the whole test's output and the first open
            // came from the step above.
            _output.WaitForLine(app, "open: rdp://127.0.2.11", 2);

            await OpenWithOldCredentials(app, "expired@contoso.test", shortcut);
            password = app.WaitForView<EnterPasswordShortcutView>();
            // Each wrong password is typed only after the previous check has finished. After the
            // fifth, the max-attempts screen ends the flow.
            for (var attempt = 1; attempt <= 5; attempt++)
            {
                app.WaitUntil(() => !password.ViewModel.IsBusy, "the check");
                RunningApp.Type(password, "PasswordTextField", "wrong" + attempt);
                RunningApp.Click(password, "UpdateButton");
            }
            app.WaitForView<MaxAttemptsShortcutView>();
        }

        // admin@contoso.test: codes by text (one each 10 s), on shortcuts too; credentials last 30 days.
        [Fact]
        public async Task ShortcutWithMfa_AsksForTheCode_OrWithOldCredentialsForPasswordAndCode()
        {
            using var app = await RunningApp.StartAsync();
            SignInWithCode(app, Admin, "sms");
            // 10.2 seconds covers the one-code-per-10-seconds limit plus a small margin; it is
            // measured from the code just used to sign in.
            var next = DateTime.UtcNow.AddSeconds(10.2);
            var shortcut = CreateShortcut(app, 1, "CON-POOL");

            // A code asked for too soon ends in the alert to wait.
            await app.RestartAsync(shortcut);
            // Clicking the code field asks for a code. Within 10 seconds of the sign-in code, the
            // request ends in the "Rapid click" alert.
            RunningApp.Click(app.WaitForView<EnterMfaShortcutView>(), "MfaTextField");
            app.WaitForText("Rapid click");

            app.WaitUntil(() => DateTime.UtcNow > next, "the next code");
            await app.RestartAsync(shortcut);
            var mark = app.Server.Mark();
            TypeTextedCode(app, app.WaitForView<EnterMfaShortcutView>());
            // The limit restarts from this code, for the combined screen further down.
            next = DateTime.UtcNow.AddSeconds(10.2);
            _output.WaitForLine(app, "open: rdp://127.0.2.13");
            // After the code screen processing resumes once: one sign-in, one launch.
            app.WaitUntil(() => !RunningApp.ShownControllers().Any(), "the loading window to close");
            // Counted from the mark: the code screen must lead to exactly one back-end sign-in,
            // and the console must show exactly one launch.
            Assert.Equal(1, app.Server.Count(line => line == $"[signin] {Admin}", mark));
            Assert.Equal(1, _output.Count("open: rdp://127.0.2.13"));

            await OpenWithOldCredentials(app, Admin, shortcut);
            // Old credentials on an MFA account show one screen that asks for both the password
            // and the code.
            var both = app.WaitForView<EnterPasswordWithMfaShortcutView>();
            RunningApp.Type(both, "PasswordTextField", Password);
            // The wait comes before the code is requested, so the request is not refused as a
            // rapid click.
            app.WaitUntil(() => DateTime.UtcNow > next, "the next code");
            TypeTextedCode(app, both);
            RunningApp.Click(both, "UpdateButton");
            _output.WaitForLine(app, "open: rdp://127.0.2.13", 2);
        }

        // At the next start (the back-end restarted too) the Azure AD user is signed in silently.
        [Fact]
        public async Task AzureAdUsersShortcut_AtTheNextStart_SignsInSilentlyAndOpensTheMachine()
        {
            using var app = await RunningApp.StartAsync(true);
            // An Azure AD account gets no password field; the button alone signs in through the
            // browser.
            RunningApp.Click(EnterLogin<AzureAdLoginView>(app, "azure@fabrikam.test"), "LoginButton");
            var shortcut = CreateShortcut(app, 2, "FAB-VM01");

            app.Server.Restart();
            await app.RestartAsync(shortcut);
            _output.WaitForLine(app, "open: rdp://127.0.4.31");
        }

        // Codes: user@ by e-mail, spadmin@ pushed. litware has no licences; FAB-VM02 is offline.
        [Fact]
        public async Task ConnectOnAnAppRow_OpensTheApp_AndRefusedConnectsShowTheirMessages()
        {
            using var app = await RunningApp.StartAsync();
            SignInWithCode(app, "user@contoso.test", "email");
            // Waits for the three-row machine list, then switches to the apps list. Row 0 of its
            // two-row table launches the Calculator app.
            RunningApp.Click(app.WaitForView<CustomerMachinesView>(v => v.ViewModel.DataSource?.Count == 3), "GeneralMyAppsButton");
            Connect(app, 2, 0);
            _output.WaitForLine(app, "&app=Calculator");

            await app.RestartAsync();
            // A null channel types no code and clicks nothing; the pushed code completes the
            // sign-in.
            SignInWithCode(app, "spadmin@northwind.test", null);
            app.WaitForView<SPMachinesView>(v => v.ViewModel.AllMachinesCount > 0);
            RunningApp.Click(app.WaitForView<PostLoginShellView>(), "CustomerDomainsButton");
            // Row 2 of the three-row customer domain table is the litware domain, which has no
            // licences.
            UserInput.ChooseRow(Table(app, 3), 2);
            // An admin's list starts on pooled computers.
            var machines = app.WaitForView<SPDomainMachinesView>(v => v.ViewModel.AllMachinesCount == 1 && !v.ViewModel.IsBusy);
            var kind = RunningApp.Outlet<FenleLioTextField>(machines, "ComputerFilterTextField");
            UserInput.Click(kind);
            // The filter field opens a popup whose inner table is indexed by Kind values, so row
            // (int)Kind.All shows every kind of computer.
            UserInput.ChooseRow(RunningApp.Outlet<NSTableView>(RunningApp.OnMain(() => kind.ComboBoxPopupView), "InnerTableView"), (int)Kind.All);
            app.WaitUntil(() => machines.ViewModel.DataSource?.Count == 1, "litware's computer");
            Connect(app, 1, 0);
            // The expected text is taken from the exception's own Message, so a change to that
            // message does not break the test.
            app.WaitForText(new NotEnoghLicencesException().Message);

            await app.RestartAsync();
            RunningApp.Click(EnterLogin<AzureAdLoginView>(app, "azure@fabrikam.test"), "LoginButton");
            // Row 1 of the two-row table is FAB-VM02, which is offline.
            Connect(app, 2, 1);
            app.WaitForText(new MachineIsOfflineException().Message);
        }

        [Fact]
        public async Task MissingShortcutFile_ShowsAnAlertAndTheLoadingEnds()
        {
            // The program starts with a shortcut path that does not exist.
            using var app = await RunningApp.StartAsync("/nonexistent/PERSONAL-PC.tgrdp");

            var alert = app.WaitForView<AlertShortcutView>();

            Assert.NotEmpty(RunningApp.Outlet<NSTextField>(alert, "TitleTextField").StringValue);
            // Only the loading window has to close; the alert may stay shown.
            app.WaitUntil(() => !RunningApp.ShownControllers().OfType<LoadingShortcutView>().Any(), "the loading window to close");
        }

        [Fact]
        public async Task WindowsShortcutPipeline_RunsItsHandlersToTheScreenForEachCase()
        {
            // The test builds ShortcutProcessor directly, from the running program's services and
            // a loader that records statuses instead of showing screens. The existing shortcut
            // gives Success. The missing file gives LoginFailure. After the saved credentials are
            // deleted, the same shortcut gives LoginFailure as well, and by the end the shortcut
            // file is gone.
            using var app = await RunningApp.StartAsync();
            var (_, table) = SignIn(app);
            var shortcut = CreateShortcuts(app, table, 0)[0];
            var loader = new RecordingLoader();
            var processor = new ShortcutProcessor(loader, Mvx.IoCProvider.Resolve<IShortcutService>(),
                Mvx.IoCProvider.Resolve<IShortcutCredentialsService>(), Mvx.IoCProvider.Resolve<IAzureAdAuthenticationService>(),
                Mvx.IoCProvider.Resolve<IUserService>(), Mvx.IoCProvider.Resolve<ITrustedDeviceService>(),
                Mvx.IoCProvider.Resolve<ITrustedDeviceAuthenticationService>());

            await processor.ProcessAsync(shortcut);
            await processor.ProcessAsync(shortcut + ".missing");
            Mvx.IoCProvider.Resolve<IShortcutCredentialsService>().TryDeleteCredentials("personal@fenlelio.test");
            await processor.ProcessAsync(shortcut);

            Assert.Equal(new[] { ShortcutProcessingStatus.Success, ShortcutProcessingStatus.LoginFailure, ShortcutProcessingStatus.LoginFailure },
                loader.Statuses);
            Assert.False(File.Exists(shortcut));
        }

        /// <summary>
        /// Returns whichever view type T the program shows after the email step; asking for the
        /// wrong T ends in a timeout.
        /// </summary>
        private static T EnterLogin<T>(RunningApp app, string login) where T : NSViewController
        {
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", login);
            RunningApp.Click(modal, "LoginButton");
            return app.WaitForView<T>();
        }

        /// <summary>
        /// Returns once the personal machine list holds all three rows, together with the three-row
        /// table.
        /// </summary>
        private static (PersonalMachinesView, NSTableView) SignIn(RunningApp app)
        {
            var login = EnterLogin<LoginWithoutMfaView>(app, "personal@fenlelio.test");
            RunningApp.Type(login, "PasswordTextField", Password);
            RunningApp.Click(login, "LoginButton");
            return (app.WaitForView<PersonalMachinesView>(v => v.ViewModel.DataSource?.Count == 3), Table(app, 3));
        }

        // Without a channel the code is pushed and signs in by itself.
        private static void SignInWithCode(RunningApp app, string login, string channel)
        {
            var view = EnterLogin<LoginView>(app, login);
            RunningApp.Type(view, "PasswordTextField", Password);
            // An empty code is typed first. With a channel, the code the server logs for this
            // login and channel is then typed and the login button clicked.
            RunningApp.Type(view, "CodeTextField", "");
            if (channel == null)
                return;
            RunningApp.Type(view, "CodeTextField", app.Server.WaitForCode(login, channel));
            RunningApp.Click(view, "LoginButton");
        }

        /// <summary>
        /// Tables are told apart only by their row count; the first shown table with exactly that
        /// count is returned.
        /// </summary>
        private static NSTableView Table(RunningApp app, int rows) =>
            app.WaitFor(() => RunningApp.ShownViews<NSTableView>().FirstOrDefault(t => t.RowCount == rows), "a table");

        private static void Connect(RunningApp app, int rows, int row)
        {
            var table = Table(app, rows);
            UserInput.ChooseRow(table, row);
            // Single throws when the row holds no ConnectCell or more than one.
            UserInput.Click(RunningApp.OnMain(() => table.GetRowView(row, false).Subviews.OfType<ConnectCell>().Single().Button));
        }

        /// <summary>
        /// Always uses row 0 and answers no dialog, so it suits only accounts whose shortcut
        /// creation shows none.
        /// </summary>
        private static string CreateShortcut(RunningApp app, int rows, string name)
        {
            var path = Path.Combine(app.Home, "Desktop", name + ".tgrdp");
            UserInput.ChooseRowMenuItem(Table(app, rows), 0, "Create shortcut");
            app.WaitUntil(() => File.Exists(path), path);
            return path;
        }

        /// <summary>
        /// The field name is the prefix followed by "PasswordTextField", for example "New" gives
        /// NewPasswordTextField.
        /// </summary>
        private static void ChangePassword(NSViewController view, string prefix, string password, string button)
        {
            RunningApp.Type(view, prefix + "PasswordTextField", password);
            RunningApp.Type(view, "ConfirmPasswordTextField", password);
            RunningApp.Click(view, button);
        }

        private static void TypeTextedCode(RunningApp app, NSViewController view)
        {
            // The mark comes before the click, so the code typed is one sent for this request and
            // not an earlier one.
            var mark = app.Server.Mark();
            RunningApp.Click(view, "MfaTextField");
            RunningApp.Type(view, "MfaTextField", app.Server.WaitForCode(Admin, "sms", mark));
        }

        // The program starts with the shortcut, its saved credentials made 31 days ago.
        private static async Task OpenWithOldCredentials(RunningApp app, string login, string shortcut)
        {
            // The store of the running program is read for this login, its CreatedAt is moved back
            // 31 days, and the result is saved before restarting. That makes the saved credentials
            // older than the 30 days they last.
            var store = Mvx.IoCProvider.Resolve<IShortcutCredentialsService>();
            store.TryReadCredentials(out var credentials, login);
            credentials.CreatedAt = credentials.CreatedAt.AddDays(-31);
            store.TrySaveCredentials(credentials);
            await app.RestartAsync(shortcut);
        }

        private static string[] CreateShortcuts(RunningApp app, NSTableView table, params int[] rows)
        {
            // All names are read first, on the main thread, from the shown PersonalMachinesView;
            // so the helper serves only the personal account.
            var names = rows.Select(row => RunningApp.OnMain(() => ((PersonalMachinesView)RunningApp.ShownControllers().First(c => c is PersonalMachinesView)).ViewModel.DataSource[row].Name)).ToArray();
            var paths = names.Select(name => Path.Combine(app.Home, "Desktop", name + ".tgrdp")).ToArray();
            for (var i = 0; i < rows.Length; i++)
            {
                UserInput.ChooseRowMenuItem(table, rows[i], "Create shortcut");
                // Only the first shortcut asks for the licence agreement; accepting it covers the
                // rest.
                if (i == 0)
                    RunningApp.Click(WaitForDialog(app), "ConfirmButton");
                app.WaitUntil(() => File.Exists(paths[i]), paths[i]);
            }
            return paths;
        }

        private static FenleLioDialog WaitForDialog(RunningApp app)
        {
            return app.WaitFor(() => RunningApp.ShownViews<FenleLioDialog>().FirstOrDefault(), "a dialog");
        }

        /// <summary>
        /// Keeps each status the processor reports, in call order, and shows nothing.
        /// </summary>
        private sealed class RecordingLoader : IShortcutUILoader
        {
            public List<ShortcutProcessingStatus> Statuses { get; } = new List<ShortcutProcessingStatus>();

            public Task LoadAsync(ShortcutProcessingStatus shortcutProcessingStatus, ShortcutProcessorContext context)
            {
                Statuses.Add(shortcutProcessingStatus);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// What the program writes to its console, e.g. the address it hands the remote-desktop
        /// client ("[workspace] open: ...").
        /// </summary>
        private sealed class ProgramOutput : TextWriter
        {
            /// <summary>
            /// The console writer in place at construction. Every character is still passed on to
            /// it, and it is put back on dispose.
            /// </summary>
            private readonly TextWriter _console = Console.Out;
            private readonly StringBuilder _text = new StringBuilder();

            public ProgramOutput() => Console.SetOut(this);

            public override Encoding Encoding => _console.Encoding;

            /// <summary>
            /// Only the single-character Write is overridden, because TextWriter's other Write
            /// overloads end up calling it for each character. The lock keeps the program's threads
            /// and the test's reads from overlapping.
            /// </summary>
            public override void Write(char value)
            {
                lock (_text)
                    _text.Append(value);
                _console.Write(value);
            }

            // Waits until that many lines hold the text.
            public void WaitForLine(RunningApp app, string text, int count = 1)
            {
                // Counts lines across everything written since the capture began, so count must
                // include earlier matches in the same test.
                app.WaitUntil(() => Count(text) >= count, text);
            }

            public int Count(string text)
            {
                lock (_text)
                    return _text.ToString().Split('\n').Count(line => line.Contains(text));
            }

            protected override void Dispose(bool disposing)
            {
                Console.SetOut(_console);
                base.Dispose(disposing);
            }
        }
    }
}

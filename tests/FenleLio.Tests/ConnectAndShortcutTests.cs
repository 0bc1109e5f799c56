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
using Domain.Machine;
using FenleLio.Tests.Harness;
using MvvmCross;
using Presentation.Core.Services;
using Presentation.Mac.Controls.Dialogs;
using Presentation.Mac.Views.Login;
using Presentation.Mac.Views.PostLogin.Helpers.Cells;
using Presentation.Mac.Views.PostLogin.PersonalUser;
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
        private readonly ProgramOutput _output = new ProgramOutput();

        public void Dispose() => _output.Dispose();

        [Fact]
        public async Task ConnectOnAMachineRow_AfterTheLicenceIsAccepted_OpensTheMachineInTheRemoteDesktopClient()
        {
            using var app = await RunningApp.StartAsync();
            var (view, table) = SignIn(app);
            var machine = RunningApp.OnMain(() => view.ViewModel.DataSource[0]);

            UserInput.ChooseRow(table, 0);
            UserInput.Click(RunningApp.OnMain(() => ((ConnectCell)table.GetRowView(0, false).ViewAtColumn(3)).Button));
            RunningApp.Click(WaitForDialog(app), "ConfirmButton");

            _output.WaitForLine(app, $"[workspace] open: rdp://{machine.IpAddress}:3389/?connectionId=");
            Assert.True(RunningApp.OnMain(() => ApplicationContext.Instance.UserInfo.IsEulaAccepted));

            // A second request for the same machine within seconds is refused as a rapid click.
            _ = Task.Run(() => Mvx.IoCProvider.Resolve<IRdpConnectionService>().ConnectToRemoteResourceAsync(machine, 0));
            Assert.Equal("Please wait a few seconds before connecting again.",
                RunningApp.Outlet<NSTextField>(WaitForDialog(app), "MessageLabel").StringValue);
        }

        [Fact]
        public async Task ShortcutFromARowMenu_WhenTheProgramStartsWithIt_OpensThatMachineAndTheLoadingWindowCloses()
        {
            using var app = await RunningApp.StartAsync();
            var (view, table) = SignIn(app);
            var machine = RunningApp.OnMain(() => view.ViewModel.DataSource[1]);
            var shortcut = Path.Combine(app.Home, "Desktop", machine.Name + ".tgrdp");

            // Declining the licence agreement makes no shortcut; accepting it does.
            UserInput.ChooseRowMenuItem(table, 1, "Create shortcut");
            RunningApp.Click(WaitForDialog(app), "DiscardButton");
            UserInput.ChooseRowMenuItem(table, 1, "Create shortcut");
            RunningApp.Click(WaitForDialog(app), "ConfirmButton");
            app.WaitUntil(() => File.Exists(shortcut), "the shortcut on the desktop");

            await app.RestartAsync(shortcut);

            app.WaitForView<LoadingShortcutView>();
            _output.WaitForLine(app, $"[workspace] open: rdp://{machine.IpAddress}:3389/?connectionId=");
            app.WaitUntil(() => !RunningApp.ShownControllers().Any(), "the loading window to close");
        }

        [Fact]
        public async Task ShortcutOnAnotherDevice_OrAfterAnotherDeviceBecameTrusted_IsDeletedAndTheLoadingEnds()
        {
            using var app = await RunningApp.StartAsync();
            var (_, table) = SignIn(app);
            var shortcuts = CreateShortcuts(app, table, 0, 1);
            var storage = Path.Combine(app.Home, "securestorage.json");
            File.Move(storage, storage + ".first");

            // The same account on a new installation: the first device's shortcut is not for it.
            await app.RestartAsync(shortcuts[0]);
            app.WaitUntil(() => !File.Exists(shortcuts[0]) && !RunningApp.ShownControllers().Any(), "the shortcut to be deleted");

            // There the user makes a shortcut too and takes the trusted device over.
            await app.RestartAsync();
            (_, table) = SignIn(app);
            var mark = app.Server.Mark();
            UserInput.ChooseRowMenuItem(table, 2, "Create shortcut");
            RunningApp.Click(WaitForDialog(app), "ConfirmButton");
            app.Server.WaitForLine(line => line.StartsWith("[device] personal@fenlelio.test"), mark, "the new trusted device");

            // Back on the first device its other shortcut is refused by the server and deleted,
            // and the program goes on to its own sign-in.
            File.Copy(storage + ".first", storage, true);
            await app.RestartAsync(shortcuts[1]);
            app.WaitForView<ModalLoginView>();
            Assert.False(File.Exists(shortcuts[1]));
            Assert.DoesNotContain(RunningApp.OnMain(() => RunningApp.ShownControllers().ToList()), c => c is LoadingShortcutView);
        }

        [Fact]
        public async Task MissingShortcutFile_ShowsAnAlertAndTheLoadingEnds()
        {
            using var app = await RunningApp.StartAsync("/nonexistent/PERSONAL-PC.tgrdp");

            var alert = app.WaitForView<AlertShortcutView>();

            Assert.NotEmpty(RunningApp.Outlet<NSTextField>(alert, "TitleTextField").StringValue);
            app.WaitUntil(() => !RunningApp.ShownControllers().OfType<LoadingShortcutView>().Any(), "the loading window to close");
        }

        [Fact]
        public async Task WindowsShortcutPipeline_RunsItsHandlersToTheScreenForEachCase()
        {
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

        private static (PersonalMachinesView, NSTableView) SignIn(RunningApp app)
        {
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", "personal@fenlelio.test");
            RunningApp.Click(modal, "LoginButton");
            var login = app.WaitForView<LoginWithoutMfaView>();
            RunningApp.Type(login, "PasswordTextField", "Passw0rd!");
            RunningApp.Click(login, "LoginButton");
            var view = app.WaitForView<PersonalMachinesView>(v => v.ViewModel.DataSource?.Count == 3);
            return (view, app.WaitFor(() => RunningApp.ShownViews<NSTableView>().FirstOrDefault(t => t.RowCount == 3), "the machines table"));
        }

        private static string[] CreateShortcuts(RunningApp app, NSTableView table, params int[] rows)
        {
            var names = rows.Select(row => RunningApp.OnMain(() => ((PersonalMachinesView)RunningApp.ShownControllers().First(c => c is PersonalMachinesView)).ViewModel.DataSource[row].Name)).ToArray();
            var paths = names.Select(name => Path.Combine(app.Home, "Desktop", name + ".tgrdp")).ToArray();
            for (var i = 0; i < rows.Length; i++)
            {
                UserInput.ChooseRowMenuItem(table, rows[i], "Create shortcut");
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
            private readonly TextWriter _console = Console.Out;
            private readonly StringBuilder _text = new StringBuilder();

            public ProgramOutput() => Console.SetOut(this);

            public override Encoding Encoding => _console.Encoding;

            public override void Write(char value)
            {
                lock (_text)
                    _text.Append(value);
                _console.Write(value);
            }

            public void WaitForLine(RunningApp app, string start)
            {
                app.WaitUntil(() => { lock (_text) return _text.ToString().Split('\n').Any(line => line.StartsWith(start)); }, start);
            }

            protected override void Dispose(bool disposing)
            {
                Console.SetOut(_console);
                base.Dispose(disposing);
            }
        }
    }
}

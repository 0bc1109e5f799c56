/*
 * End-to-end tests that start the app, sign in through the login screens and drive the settings
 * sheet opened from the user-profile menu by clicking outlets on its tabs. Each server-side check
 * takes a mark just before the click that should cause it and passes that mark to the wait for the
 * matching log line. The private helpers wrap the repeated gestures (sign-in, opening the sheet,
 * the two-step Save As, choosing a combo-box row) and read control state back through
 * RunningApp.OnMain. The tests differ by account: a plain user, an admin with the domain selector
 * and apply sheet, and a tech admin with its own apply view.
 */
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using FenleLio.Tests.Harness;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.Dialogs;
using Presentation.Mac.Views.Login;
using Presentation.Mac.Views.PostLogin;
using Presentation.Mac.Views.Settings;
using Presentation.Mac.Views.Settings.ApplySettings;
using Xunit;

namespace FenleLio.Tests
{
    /// <summary>
    /// The RDP settings sheet opened from the user-profile menu, against the server stand-in.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public async Task User_EditsSavesResetsAndClosesOwnSettings()
        {
            using var app = await RunningApp.StartAsync();
            // The "email" channel names how the sign-in code reaches this account; SignIn fetches
            // that code from the server harness.
            SignIn(app, "user@contoso.test", "email");
            var shell = OpenSettings(app);
            var general = app.WaitForView<SettingsGeneralView>();
            Assert.Equal("Full screen", Text(general, "ScreenModeTextField"));
            // A plain user's sheet hides the domain selector, so only the user's own settings can
            // be edited.
            Assert.True(RunningApp.Outlet<NSView>(shell, "DomainsTextField").Hidden);

            // Save follows the value: changed and changed back is no change.
            Choose(general, "ScreenModeTextField", 1);
            // Row 1 differs from the loaded value, so Save turns on; choosing row 0 again puts the
            // value back and must turn it off.
            Assert.True(Enabled(shell, "SaveButton"));
            Choose(general, "ScreenModeTextField", 0);
            Assert.False(Enabled(shell, "SaveButton"));

            // One change on each tab, saved together.
            Choose(general, "ScreenModeTextField", 1);
            RunningApp.Click(shell, "DisplayButton");
            RunningApp.Click(app.WaitForView<SettingsDisplayView>(), "DisableThemesSwitchView");
            RunningApp.Click(shell, "DeviceRedirectionButton");
            RunningApp.Click(app.WaitForView<SettingsDeviceRedirectionView>(), "RedirectCamerasSwitchView");
            RunningApp.Click(shell, "AudioAndVideoButton");
            Choose(app.WaitForView<SettingsAudioAndVideoView>(), "AudioPlaybackTextField", 2);
            // The mark is taken only after all four edits, so the wait below can only match the
            // save this click triggers.
            var mark = app.Server.Mark();
            RunningApp.Click(shell, "SaveButton");
            app.Server.WaitForLine(line => line == "[rdp] user@contoso.test saved own settings", mark, "the save");
            app.WaitUntil(() => !Enabled(shell, "SaveButton"), "Save disabled after saving");
            app.WaitUntil(() => Toasts() > 0, "the saved toast");
            // WaitUntil only proves that at least one toast appeared; this asserts exactly one.
            Assert.Equal(1, Toasts());

            // Closed without changes at once; opened again, it shows what the server stored.
            RunningApp.Click(shell, "CloseButton");
            // No unsaved edits remain after the save, so Close must dismiss the sheet without any
            // dialog.
            app.WaitUntil(() => !RunningApp.ShownControllers().OfType<SettingsShellView>().Any(), "the sheet to close");
            shell = OpenSettings(app);
            // Waiting for SelectedScreenModeIndex 1 keeps the assertion from reading the field
            // before the stored settings arrive; row 1 is "Window", the mode saved above.
            Assert.Equal("Window", Text(app.WaitForView<SettingsGeneralView>(view => view.ViewModel.SelectedScreenModeIndex == 1), "ScreenModeTextField"));
            RunningApp.Click(shell, "DisplayButton");
            Assert.True(Checked(app.WaitForView<SettingsDisplayView>(), "DisableThemesSwitchView"));
            RunningApp.Click(shell, "DeviceRedirectionButton");
            Assert.True(Checked(app.WaitForView<SettingsDeviceRedirectionView>(), "RedirectCamerasSwitchView"));
            RunningApp.Click(shell, "AudioAndVideoButton");
            // "Do not play" is the audio row 2 chosen before saving.
            Assert.Equal("Do not play", Text(app.WaitForView<SettingsAudioAndVideoView>(), "AudioPlaybackTextField"));

            // Reset asks first, then the server's settings come back.
            RunningApp.Click(shell, "ResetToDefaultButton");
            // The server is only called after the dialog is confirmed, so the mark goes after the
            // Reset click and before Confirm.
            mark = app.Server.Mark();
            RunningApp.Click(Dialog(app), "ConfirmButton");
            app.Server.WaitForLine(line => line.StartsWith("[rdp] user@contoso.test reset"), mark, "the reset");
            // Index 0, "Full screen", is the value the sheet first showed before any edit.
            general = app.WaitForView<SettingsGeneralView>(view => view.ViewModel.SelectedScreenModeIndex == 0);
            Assert.Equal("Full screen", Text(general, "ScreenModeTextField"));
            // The audio tab was showing before the reset; afterwards the active tab must be
            // General, compared by its view model's class name.
            Assert.Equal(nameof(Presentation.Core.ViewModels.Settings.SettingsGeneralViewModel), RunningApp.OnMain(() => shell.ViewModel.ActiveTab.Name));

            // Close with changes asks to discard: Cancel stays, Discard closes.
            Choose(general, "ScreenModeTextField", 2);
            RunningApp.Click(shell, "CloseButton");
            // The outlet named DiscardButton is the one that leaves the sheet open; Assert.Same
            // checks that the same shell instance is still shown, not a reopened one.
            RunningApp.Click(Dialog(app), "DiscardButton");
            Assert.Same(shell, app.WaitForView<SettingsShellView>());
            RunningApp.Click(shell, "CloseButton");
            // ConfirmButton drops the edit and closes the sheet.
            RunningApp.Click(Dialog(app), "ConfirmButton");
            app.WaitUntil(() => !RunningApp.ShownControllers().OfType<SettingsShellView>().Any(), "the sheet to close");
        }

        [Fact]
        public async Task General_CustomResolutionIsAppliedOrCancelled()
        {
            using var app = await RunningApp.StartAsync();
            SignIn(app, "user@contoso.test", "email");
            var shell = OpenSettings(app);
            var general = app.WaitForView<SettingsGeneralView>();
            // The resolution is for a window, not for a session fitted to the workspace.
            Choose(general, "ScreenModeTextField", 2);
            // Row 2 disables the custom resolution button, and row 1 enables the resolution field.
            Assert.False(Enabled(general, "CustomScreenResolutionButton"));
            Choose(general, "ScreenModeTextField", 1);
            Assert.True(Enabled(general, "ScreenResulutionTextField"));

            RunningApp.Click(general, "CustomScreenResolutionButton");
            // Apply stays disabled until both width and height are filled in.
            Assert.False(Enabled(general, "CustomResulutionApplyButton"));
            TypeInto(general, "CustomResulutionWidthTextField", "2560");
            TypeInto(general, "CustomResulutionHeightTextField", "1440");
            RunningApp.Click(general, "CustomResulutionApplyButton");
            // Applying a custom size first asks for confirmation in a dialog.
            RunningApp.Click(Dialog(app), "ConfirmButton");
            // The label shows 1440 first and 2560 second, although 2560 was typed as the width.
            Assert.Equal("1440 x 2560 (custom)", Text(general, "ScreenResulutionTextField"));
            // Confirming hides the width and height inputs again.
            Assert.True(RunningApp.Outlet<NSView>(general, "CustomResulutionWidthTextField").Hidden);

            RunningApp.Click(general, "CustomScreenResolutionButton");
            TypeInto(general, "CustomResulutionWidthTextField", "800");
            RunningApp.Click(general, "CustomResulutionCancelButton");
            Assert.False(RunningApp.Outlet<NSView>(general, "ScreenResulutionTextField").Hidden);
            // Cancel brings back the resolution list and clears the typed width, so the 800 is
            // dropped and the confirmed 2560 by 1440 stays.
            Assert.Equal(string.Empty, Text(general, "CustomResulutionWidthTextField"));

            var mark = app.Server.Mark();
            RunningApp.Click(shell, "SaveButton");
            app.Server.WaitForLine(line => line.StartsWith("[rdp] user@contoso.test saved"), mark, "the save");
            // The expected list index is Dimension.Custom minus one, so after the save the
            // selection must still be on the custom entry.
            Assert.Equal((int)Domain.Rdp.Dimension.Custom - 1, RunningApp.OnMain(() => general.ViewModel.SelectedScreenResolutionIndex));
        }

        [Fact]
        public async Task Admin_AppliesDomainSettings_CancelReturnsWithTheEdits()
        {
            using var app = await RunningApp.StartAsync();
            SignIn(app, "admin@contoso.test", "sms");
            var shell = OpenSettings(app);
            // The admin's own settings open in "Window" mode.
            Assert.Equal("Window", Text(app.WaitForView<SettingsGeneralView>(), "ScreenModeTextField"));
            Choose(shell, "DomainsTextField", 1);
            // Picking domain row 1 reloads the tabs with that domain's values, seen as the screen
            // mode index changing to 0.
            var general = app.WaitForView<SettingsGeneralView>(view => view.ViewModel.SelectedScreenModeIndex == 0);
            Choose(general, "ScreenModeTextField", 1);

            SaveAs(app, shell);
            // Cancelling the apply sheet returns to a settings sheet, which the next line looks up
            // again.
            RunningApp.Click(app.WaitForView<ApplySettingsView>(), "CancelButton");
            shell = app.WaitForView<SettingsShellView>();
            // The domain must still be selected and Save As still enabled, so the pending edit
            // survived the cancel.
            app.WaitUntil(() => Text(shell, "DomainsTextField") == "contoso.test" && Enabled(shell, "SaveAsButton"), "the sheet with its edits");
            Assert.Equal("Window", Text(app.WaitForView<SettingsGeneralView>(), "ScreenModeTextField"));

            SaveAs(app, shell);
            var apply = app.WaitForView<ApplySettingsView>();
            // The apply sheet preselects the domain that was being edited.
            Assert.Equal("contoso.test", Text(apply, "SelectDomainTextField"));
            // The only domain is already chosen, so the list's button offers to unselect it.
            var domains = RunningApp.Outlet<FenleLioTextField>(apply, "SelectDomainTextField");
            UserInput.Click(domains);
            // Every listed domain is already selected, so the popup's select-all button shows its
            // unselect title.
            Assert.Equal("Unselect all", RunningApp.OnMain(() => RunningApp.Outlet<FenleLioButton>(domains.ComboBoxPopupView, "SelectAllButton").Title));
            var mark = app.Server.Mark();
            RunningApp.Click(apply, "ConfirmButton");
            // The exact line checks that the save went to one domain.
            app.Server.WaitForLine(line => line == "[rdp] admin@contoso.test saved settings of 1 domain(s)", mark, "the save");
            shell = app.WaitForView<SettingsShellView>();
            // After the save the selector is back on the user's own settings.
            Assert.Equal("My Settings", Text(shell, "DomainsTextField"));

            // An admin confirms a reset on the apply sheet; the own settings then follow the domain's.
            // The domains target ticked with no domain chosen leaves the reset to the own settings.
            RunningApp.Click(shell, "ResetToDefaultButton");
            apply = app.WaitForView<ApplySettingsView>();
            // For this account, Reset opens the apply sheet under a reset title instead of the
            // plain confirm dialog used for the plain user.
            Assert.Equal("Reset All Settings to Default", RunningApp.OnMain(() => RunningApp.Outlet<NSTextField>(apply, "TitleLabel").StringValue));
            RunningApp.Click(apply, "ApplyToSelectedDomainsSwitchView");
            mark = app.Server.Mark();
            RunningApp.Click(apply, "ConfirmButton");
            // The reset is reported against one id.
            app.Server.WaitForLine(line => line == "[rdp] admin@contoso.test reset settings of 1 id(s)", mark, "the reset");
            shell = app.WaitForView<SettingsShellView>();
            app.WaitForView<SettingsGeneralView>();
            RunningApp.Click(shell, "DisplayButton");
            // The General tab is awaited first, so the Display tab is read only after the sheet
            // has come back.
            Assert.False(Checked(app.WaitForView<SettingsDisplayView>(), "DynamicSessionResolutionSwitchView"));
        }

        [Fact]
        public async Task TechAdmin_AppliesSettingsToAChosenDomain()
        {
            using var app = await RunningApp.StartAsync();
            // This account signs in through LoginWithoutMfaView with no code, so it cannot use the
            // SignIn helper, which expects LoginView and a code.
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", "techuser@northwind.test");
            RunningApp.Click(modal, "LoginButton");
            var login = app.WaitForView<LoginWithoutMfaView>();
            RunningApp.Type(login, "PasswordTextField", "Passw0rd!");
            RunningApp.Click(login, "LoginButton");
            var shell = OpenSettings(app);
            app.WaitForView<SettingsGeneralView>();
            Choose(shell, "DomainsTextField", 1);
            var general = app.WaitForView<SettingsGeneralView>(view => view.ViewModel.SelectedScreenModeIndex == 0);
            // The only edit is the video quality on the chosen domain.
            Choose(general, "VideoQualityTextField", 0);

            SaveAs(app, shell);
            // A tech admin gets its own apply view rather than ApplySettingsView.
            var apply = app.WaitForView<ApplySettingsForTechAdminView>();
            var mark = app.Server.Mark();
            RunningApp.Click(apply, "ConfirmButton");
            app.Server.WaitForLine(line => line == "[rdp] techuser@northwind.test saved settings of 1 domain(s)", mark, "the save");
            app.WaitForView<SettingsShellView>();
        }

        private static void SignIn(RunningApp app, string email, string channel)
        {
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", email);
            RunningApp.Click(modal, "LoginButton");
            var login = app.WaitForView<LoginView>();
            // The mark is taken before the code field is clicked, and WaitForCode is given it
            // together with the email and channel; the string it returns is typed in as the code.
            var mark = app.Server.Mark();
            RunningApp.Type(login, "PasswordTextField", "Passw0rd!");
            RunningApp.Click(login, "CodeTextField");
            RunningApp.Type(login, "CodeTextField", app.Server.WaitForCode(email, channel, mark));
            RunningApp.Click(login, "LoginButton");
        }

        private static SettingsShellView OpenSettings(RunningApp app)
        {
            // The sheet opens from the profile menu, which itself opens from the user menu button,
            // so both clicks are needed in this order.
            RunningApp.Click(app.WaitForView<UserProfileView>(), "UserMenuButton");
            RunningApp.Click(app.WaitForView<UserProfileMenuView>(), "SettingsButton");
            // Only the shell is returned; callers still wait for the tab view they need.
            return app.WaitForView<SettingsShellView>();
        }

        private static void SaveAs(RunningApp app, SettingsShellView shell)
        {
            RunningApp.Click(shell, "SaveAsButton");
            // The shell's Save As button only opens a menu; that menu's own Save As button starts
            // the apply flow.
            RunningApp.Click(app.WaitForView<SettingSaveMenuView>(), "SaveAsButton");
        }

        /// <summary>
        /// The user opens the combo box and clicks the row.
        /// </summary>
        private static void Choose(object view, string outlet, int row)
        {
            // Clicking the field opens its combo-box popup; the row is then chosen in the popup's
            // table by zero-based index.
            var field = RunningApp.Outlet<FenleLioTextField>(view, outlet);
            UserInput.Click(field);
            UserInput.ChooseRow(RunningApp.Outlet<NSTableView>(RunningApp.OnMain(() => field.ComboBoxPopupView), "TableView"), row);
        }

        private static void TypeInto(object view, string outlet, string text)
        {
            // The click focuses the field, and the text goes into its inner TextField.
            var field = RunningApp.Outlet<FenleLioTextField>(view, outlet);
            UserInput.Click(field);
            UserInput.TypeText(RunningApp.OnMain(() => field.TextField), text);
        }

        private static string Text(object view, string outlet) => RunningApp.OnMain(() => RunningApp.Outlet<FenleLioTextField>(view, outlet).Text);

        private static bool Checked(object view, string outlet) => RunningApp.OnMain(() => RunningApp.Outlet<SwitchView>(view, outlet).IsChecked);

        private static bool Enabled(object view, string outlet) => RunningApp.OnMain(() => RunningApp.Outlet<NSControl>(view, outlet).Enabled);

        /// <summary>
        /// Counts open popovers whose content view is a CustomToastView; a popover without a
        /// content controller counts as no toast because of the null-conditional.
        /// </summary>
        private static int Toasts() => RunningApp.OnMain(() => NSPopover.OpenPopovers.Count(popover => popover.ContentViewController?.View is CustomToastView));

        /// <summary>
        /// LastOrDefault takes the last listed dialog, so when several are shown the test acts on
        /// that one.
        /// </summary>
        private static FenleLioDialog Dialog(RunningApp app) => app.WaitFor(() => RunningApp.ShownViews<FenleLioDialog>().LastOrDefault(), "a dialog");
    }
}

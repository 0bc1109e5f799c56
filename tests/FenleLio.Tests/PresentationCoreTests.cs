/*
 * Drives the started program's Presentation.Core view models and sign-in service directly, without
 * going through the Mac views. Every command check, command run and field assignment is marshalled
 * onto the main thread through RunningApp.OnMain. Navigations hooks the navigation service so that
 * ScreenFor can sign a login in through the login manager and then return the view model it
 * navigated to. The tests check which inputs enable each sign-in command, which validation
 * messages running a command leaves, and which sign-in screen each test user reaches.
 */
using System;
using System.Threading.Tasks;
using Common.Validation.DataErrorValidation;
using FenleLio.Tests.Harness;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Login;
using Presentation.Mac.Views.Login;
using Xunit;

namespace FenleLio.Tests
{
    /// <summary>
    /// Presentation.Core's rules on the view models and services of the started program.
    /// </summary>
    public class PresentationCoreTests
    {
        /// <summary>
        /// Reads CanExecute on the main thread, so the result reflects the command's state after
        /// the field changes made through Set.
        /// </summary>
        private static bool CanRun(IMvxAsyncCommand command) => RunningApp.OnMain(() => command.CanExecute());

        private static Task Run(IMvxAsyncCommand command) => RunningApp.OnMain(() => command.ExecuteAsync());

        /// <summary>
        /// Assigns through the field's Value setter, so its handlers run as they would on typing;
        /// the modal test shows that " user@ " is stored as "user@".
        /// </summary>
        private static void Set(ValidatableObject<string> field, string value) =>
            RunningApp.OnMain(() => field.Value = value);

        // The program's sign-in services, and the view model each navigation goes to.
        private static (ILoginManagerService, Func<IMvxViewModel>) Navigations()
        {
            // The closure captures this variable and each WillNavigate overwrites it, so the
            // returned function gives the latest navigation's view model, or null before any
            // navigation.
            IMvxViewModel next = null;
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().WillNavigate += (_, e) => next = e.ViewModel;
            return (Mvx.IoCProvider.Resolve<ILoginManagerService>(), () => next);
        }

        private static async Task<IMvxViewModel> ScreenFor(ILoginManagerService manager, Func<IMvxViewModel> next, string login)
        {
            // PerformSignin must accept the login before the navigation step runs; after that
            // step, next() reads the view model recorded by the most recent WillNavigate.
            Assert.True(await manager.PerformSignin(login));
            await manager.SigninAndProcessNavigation();
            return next();
        }

        [Fact]
        public async Task ModalLogin_EnablesSignInByTheTypedAddress_AndShowsTheEmailRuleMessage()
        {
            using var app = await RunningApp.StartAsync();
            var modal = (ModalLoginViewModel)app.WaitForView<ModalLoginView>().ViewModel;

            // An empty login leaves the command disabled.
            Assert.False(CanRun(modal.LoginCommand));
            Set(modal.Login, " user@ ");
            Assert.Equal("user@", modal.Login.Value);
            // A non-blank address enables the command even though it is not a valid email; the
            // email rule only reports when the command runs.
            Assert.True(CanRun(modal.LoginCommand));
            await Run(modal.LoginCommand);
            Assert.Equal("Please enter a valid email address", modal.Login.Error);
            // Whitespace-only input disables the command again, as at the start.
            Set(modal.Login, "  ");
            Assert.False(CanRun(modal.LoginCommand));

            Set(modal.Login, "user@contoso.test");
            await Run(modal.LoginCommand);
            app.WaitForView<LoginShellView>();
        }

        [Fact]
        public async Task Login_EnablesSignInOnlyWithPasswordAndSixCharacterCode_AndChecksTheCodeIsDigits()
        {
            using var app = await RunningApp.StartAsync();
            app.WaitForView<ModalLoginView>();
            var (manager, next) = Navigations();
            var login = (LoginViewModel)await ScreenFor(manager, next, "user@contoso.test");
            // Shown by its view model's own navigation, not through the login shell's view; its
            // appearing attaches the field handlers as the view would.
            RunningApp.OnMain(() => { login.ViewAppeared(); return true; });

            // The code field stays disabled until a password is present.
            Assert.False(login.IsCodeFieldEnabled);
            Set(login.Password, "Passw0rd!");
            Assert.True(login.IsCodeFieldEnabled);
            // Five and seven characters both keep the command disabled, so CanExecute checks the
            // code's length of six.
            Set(login.Mfa, "12345");
            Assert.False(CanRun(login.LoginCommand));
            Set(login.Mfa, "1234567");
            Assert.False(CanRun(login.LoginCommand));
            // Six characters with a letter still enable the command; the digits-only rule only
            // reports when the command runs.
            Set(login.Mfa, "12a456");
            Assert.True(CanRun(login.LoginCommand));
            await Run(login.LoginCommand);
            Assert.Equal("Numbers only", login.Mfa.Error);

            // Clearing the password disables both the code field and the command, and sets the
            // required message.
            Set(login.Password, "");
            Assert.False(login.IsCodeFieldEnabled);
            Assert.False(CanRun(login.LoginCommand));
            Assert.Equal("Password field is required", login.Password.Error);
        }

        [Fact]
        public async Task LoginManager_SendsEachUserToTheSignInScreenOfTheirDomainAndMfa()
        {
            using var app = await RunningApp.StartAsync();
            app.WaitForView<ModalLoginView>();
            var (manager, next) = Navigations();

            // The same manager and next are reused, so each call reads the navigation that its own
            // sign-in caused.
            Assert.IsType<AzureAdLoginViewModel>(await ScreenFor(manager, next, "azure@fabrikam.test"));
            Assert.IsType<LoginViewModel>(await ScreenFor(manager, next, "user@contoso.test"));
            // MFA required but not set up yet: the password-only screen, as for a user without MFA.
            Assert.IsType<LoginWithoutMfaViewModel>(await ScreenFor(manager, next, "sptech@northwind.test"));
        }
    }
}

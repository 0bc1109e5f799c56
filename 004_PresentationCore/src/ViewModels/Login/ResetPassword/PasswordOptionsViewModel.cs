/*
 * Lets the user choose how to reset a forgotten password: a typed code, an SMS check against the
 * known phone, or an email. It then starts the chosen path. Prepare stores the
 * ResetPasswordNavModel behind the masks and available methods, so it must run before those
 * properties are read. SelectOptionCommand only records the choice. NextCommand acts on it, either
 * opening a code-entry screen with a config built here or sending the reset email directly. Email
 * failures are split between an attempts-limit information page and a plain error toast.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Application.Context;
using Application.Models;
using Application.Services.LoginApi;
using Common.Enums;
using Common.Exceptions;
using MvvmCross.Commands;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.Services.Branding;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.ViewModels.PostLogin;

namespace Presentation.Core.ViewModels.Login.ResetPassword
{
    public class PasswordOptionsViewModel : BaseViewModel<ResetPasswordNavModel>, IRegion
    {
        private readonly IBrandingDataProvider _brandingDataProvider;
        private readonly IPasswordManagementApiService _passwordManagementApiService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Set only in Prepare. PhoneMask, EmailMask and AvailableResetMethods read through it, so
        /// reading them earlier throws a NullReferenceException.
        /// </summary>
        private ResetPasswordNavModel _navModel;
        /// <summary>
        /// These cell counts go to the code-entry configs in NextAction: 4 for the Text path, 6 for
        /// the Code path.
        /// </summary>
        private static readonly int LastDigitCodeSellCount = 4;
        private static readonly int MfaCodeSellCount = 6;
        private static readonly string ResetPasswordSent = "Reset Password Email Sent";
        private static readonly string ResetPasswordSentDescription = "Please check your inbox";
        private static readonly string ResetLinkSent = "Reset link sent";
        private static readonly string PasswordResetAttempts = "Password reset attempts exceeded";
        private static readonly string PasswordResetAttemptsDescription =
            "To reset your password, please contact your company administrator for assistance";

        public ICommand BackCommand { get; }
        public ICommand SelectOptionCommand { get; }
        public ICommand NextCommand { get; }

        public string PhoneMask => _navModel.PhoneMask;
        public string EmailMask => _navModel.EmailMask;
        public IList<MfaType> AvailableResetMethods => _navModel.Permissions;
        /// <summary>
        /// Defaults to Text, so pressing Next before any selection takes the SMS path.
        /// </summary>
        private MfaType _selectedMfaType = MfaType.Text;

        public PasswordOptionsViewModel(IViewModelContext viewModelContext, IBrandingDataProvider brandingDataProvider,
            IPasswordManagementApiService passwordManagementApiService) : base(viewModelContext)
        {
            _brandingDataProvider = brandingDataProvider;
            _passwordManagementApiService = passwordManagementApiService;
            _dialogService = viewModelContext.DialogService;
            BackCommand = new MvxAsyncCommand(BackAction);
            SelectOptionCommand = new MvxCommand<MfaType>(SelectOptionAction);
            NextCommand = new MvxAsyncCommand(NextAction);
        }

        private Task BackAction()
        {
            return NavigationService.Close(this);
        }

        private void SelectOptionAction(MfaType type)
        {
            // Stores the choice with no other effect. An Unknown value only fails later, when
            // NextAction reaches the default branch and throws ArgumentOutOfRangeException.
            _selectedMfaType = type;
        }

        private async Task NextAction()
        {
            switch (_selectedMfaType)
            {
                case MfaType.Code:
                    // The Code path passes no login parameter and an empty pin hash.
                    // ResetPasswordWithMfaViewModel validates the typed 6-cell code without
                    // sending anything first.
                    var navParameterCode = new EnterVerificationCodeNavModel(null, string.Empty,
                        new EnterVerificationCodeViewConfig(EnterVerificationCodeStepViewState.NoneStep,
                            "Reset Your Password", string.Empty, MfaCodeSellCount, true).SetResetPasswordFlow());
                    await NavigationService.Navigate<ResetPasswordWithMfaViewModel, EnterVerificationCodeNavModel>(
                        navParameterCode);
                    break;
                case MfaType.Text:
                    // The Text path opens the identity check in its first step with the phone mask
                    // and a 4-cell input, and carries IsRegisteredAdmin over from the nav model.
                    // The chained calls turn on the button, contact and extended-description parts
                    // and mark the config as the reset-password flow.
                    var navParameter = new EnterVerificationCodeNavModel(null, string.Empty,
                        new EnterVerificationCodeViewConfig(EnterVerificationCodeStepViewState.FirstStep,
                            "Validate Your Identity",
                            _navModel.PhoneMask, LastDigitCodeSellCount, false)
                        {
                            IsRegisteredAdmin = _navModel.IsRegisteredAdmin
                        }.ShowButton().ShowContact().EnableExtendedDescription().SetResetPasswordFlow());
                    await NavigationService.Navigate<ValidateYourIdentityViewModel, EnterVerificationCodeNavModel>(
                        navParameter);
                    break;
                case MfaType.Email:
                    // Email opens no entry screen; SendEmail makes the request and does its own
                    // navigation.
                    await SendEmail();
                    break;
                case MfaType.Unknown:
                default:
                    throw new ArgumentOutOfRangeException(_selectedMfaType.ToString());
            }
        }

        private async Task SendEmail()
        {
            await TryInvokeAsync(async () =>
                {
                    // The branding's IsActive flag is sent together with the current user id.
                    var branding = await _brandingDataProvider.GetBranding();
                    await _passwordManagementApiService.SendResetPasswordEmailAsync(
                        ApplicationContext.Instance.UserId, branding.IsActive, CancellationTokenSource.Token);
                    // Going back from the sent page replaces this screen with the login modal, so
                    // the user lands on login rather than on this options list.
                    await NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(ResetPasswordSent, ResetPasswordSentDescription, true)
                        {
                            DoWhenGoBack = async () =>
                            {
                                await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel>(this);
                            }
                        });
                    _dialogService.ShowToast(ResetLinkSent, ToastTypeEnum.Success, 2000);
                },
                new InvokeAsyncParameter
                {
                    OnException = OnSendEmailError
                });
        }

        private void OnSendEmailError(Exception ex)
        {
            // An attempts-limit error shows the contact-your-administrator page, whose go-back
            // also opens the login modal. Any other error only shows a toast and leaves the user
            // on the options screen.
            if (ex is AttemptsLimitExceededException)
            {
                NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                    new InformationNavModel(PasswordResetAttempts, PasswordResetAttemptsDescription, false)
                    {
                        DoWhenGoBack =
                            () => NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel>(this)
                    });
            }
            else
            {
                _dialogService.ShowToast(ex.Message, ToastTypeEnum.Error, 2000);
            }
        }

        public override void Prepare(ResetPasswordNavModel parameter)
        {
            // The parameter is kept as-is; the expression-bodied properties read from it on each
            // access.
            _navModel = parameter;
        }
    }
}

/*
 * Lets a user choose how to set up MFA and starts that setup flow. Prepare builds the offered
 * methods from the navigation model: authenticator and phone always, and email only when an AD
 * email is set up. SelectOptionCommand records the choice, and NextCommand acts on it.
 * Authenticator and phone write the type onto the shared LoginParameter and open their setup
 * screens. Email first asks the API to send a verification code, then opens the code-entry screen
 * with the returned PIN hash. The same LoginParameter object is handed onward, so the MfaType
 * written here travels with it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Application;
using Application.Context;
using Application.Dto;
using Application.Services.LoginApi;
using Common.Enums;
using Common.Exceptions;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.Login.SetupMfa
{
    public class MfaOptionsViewModel : BaseViewModel<MfaOptionsNavModel>, IRegion
    {
        /// <summary>
        /// Number of input cells on the email verification-code screen, passed as cellCount.
        /// </summary>
        private static readonly int MfaSellCount = 6;

        private readonly ISetupMfaApiService _setupMfaApiService;
        private readonly IDialogService _dialogService;

        private MfaOptionsNavModel _navModel;
        /// <summary>
        /// Defaults to Authenticator, so pressing Next without a selection starts authenticator
        /// setup.
        /// </summary>
        private MfaType _selectedMfaType = MfaType.Authenticator;

        public IList<MfaType> AvailableResetMethods { get; private set; }
        public ICommand BackCommand { get; }
        public ICommand SelectOptionCommand { get; }
        public ICommand NextCommand { get; }

        public MfaOptionsViewModel(IViewModelContext viewModelContext, ISetupMfaApiService setupMfaApiService) : base(viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            _setupMfaApiService = setupMfaApiService;

            BackCommand = new MvxAsyncCommand(BackAction);
            SelectOptionCommand = new MvxCommand<MfaType>(SelectOptionAction);
            NextCommand = new MvxAsyncCommand(NextAction);
        }

        private async Task BackAction()
        {
            await NavigationService.Close(this);
        }

        private void SelectOptionAction(MfaType type)
        {
            _selectedMfaType = type;
        }

        private async Task NextAction()
        {
            // This switch is not wrapped in TryInvokeAsync, so the exception thrown for None or an
            // unknown value leaves NextAction directly.
            switch (_selectedMfaType)
            {
                case MfaType.Authenticator:
                    _navModel.LoginParameter.MfaType = MfaType.Authenticator;
                    await NavigationService.Navigate<ScanQrCodeViewModel, LoginParameter>
                        (_navModel.LoginParameter);
                    break;
                case MfaType.Phone:
                    _navModel.LoginParameter.MfaType = MfaType.Phone;
                    // Phone setup here is not the add-option flow. It starts at the first phone
                    // step and labels code entry as the second step.
                    await NavigationService.Navigate<SetupPhoneViewModel, SetupPhoneNavModel>
                    (
                        new SetupPhoneNavModel(isAddOptionFlow: false, isFirstStep: true, SetupPhoneViewState.ShowStep, EnterVerificationCodeStepViewState.SecondStep,  _navModel.LoginParameter)
                    );
                    break;
                case MfaType.Email:
                    await OnEmailOptionSelected();
                    break;
                case MfaType.None:
                default:
                    throw new ArgumentOutOfRangeException(_selectedMfaType.ToString());
            }
        }

        private Task OnEmailOptionSelected()
        {
            return TryInvokeAsync(async () =>
            {
                // The code is requested for the email and id in ApplicationContext's user info.
                // MfaType is set to Email only after the request returns, so a failed request
                // leaves it unchanged.
                MfaVerificationCodeDto pinHashResult =
                    await _setupMfaApiService.RequestVerificationCodeByEmailAsync(ApplicationContext.Instance.UserInfo
                        .Email, ApplicationContext.Instance.UserInfo.Id, CancellationTokenSource.Token);

                _navModel.LoginParameter.MfaType = MfaType.Email;

                _dialogService.ShowToast("Email has been sent", ToastTypeEnum.Success);

                // The code-entry screen receives the PIN hash from the response, shows the masked
                // email, uses six cells and starts with its timer shown.
                await NavigationService.Navigate<SetupMfaVerificationCodeViewModel, EnterVerificationCodeNavModel>
                (
                    new EnterVerificationCodeNavModel(_navModel.LoginParameter,
                        pinHashResult.PinHash,
                        new EnterVerificationCodeViewConfig(
                            stepViewState: EnterVerificationCodeStepViewState.NoneStep,
                            title: "Verify Your Email",
                            phoneOrEmail: _navModel.LoginParameter.EmailMask,
                            cellCount: MfaSellCount, isVerificationCode: true) { IsEmail = true }.ShowTimer())
                );
            }, new InvokeAsyncParameter { OnException = OnRequestEmailException });
        }

        private void OnRequestEmailException(Exception exception)
        {
            switch (exception)
            {
                // API errors and exceeded code attempts become an error toast with the exception's
                // message; other exception types fall through with no action here.
                case ApiResponseException _:
                case VerificationCodeAttemptsExceededException _:
                    _dialogService.ShowToast(exception.Message, ToastTypeEnum.Error);
                    break;
            }
        }

        public override void Prepare(MfaOptionsNavModel parameter)
        {
            if (parameter == null)
            {
                return;
            }

            _navModel = parameter;

            // The list is rebuilt on each Prepare with a non-null parameter; a null parameter
            // leaves both the list and _navModel unset.
            AvailableResetMethods = new List<MfaType>
            {
                MfaType.Authenticator,
                MfaType.Phone
            };

            if (parameter.IsAdEmailSetup)
            {
                AvailableResetMethods.Add(MfaType.Email);
            }
        }
    }
}

/*
 * Shows the authenticator QR code and completes authenticator MFA setup with a code that the user
 * enters or that arrives from a SignalR hub. Initialize creates the hub, subscribes to its
 * MfaSetUp event, registers the current user id and shows the QR image. A failure shows a toast
 * for known types and closes the screen. Both EndEditingCommand and the hub event feed
 * ProcessCodeAndNavigate. It sends the code with the user's MFA token and, on success, goes to the
 * post-login shell if a phone is already set up, or to phone setup otherwise. ViewDisappeared
 * unsubscribes from and disposes the hub.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Application;
using Application.Context;
using Application.Models;
using Application.Services.LoginApi;
using Common.Validation.DataErrorValidation;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.ViewModels.PostLogin;
using FenleLio.WindowsConnector.Infrastructure.SignalR;

namespace Presentation.Core.ViewModels.Login.SetupMfa
{
    public class ScanQrCodeViewModel : BaseViewModel<LoginParameter>, IRegion, ICloseStackViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly ISetupMfaApiService _setupMfaApiService;

        private LoginParameter _loginNavigationParameter;
        /// <summary>
        /// Created in Initialize; it stays null until then, or if creation fails, which
        /// ViewDisappeared checks for.
        /// </summary>
        private Hub _hub;

        private bool _isPhoneSetup;
        public bool IsPhoneSetup
        {
            get => _isPhoneSetup;
            set => SetProperty(ref _isPhoneSetup, value);
        }

        private ValidatableObject<string> _mfaCode;
        public ValidatableObject<string> MfaCode
        {
            get => _mfaCode;
            set => SetProperty(ref _mfaCode, value);
        }

        private byte[] _qrCodeImage;
        public byte[] QrCodeImage
        {
            get => _qrCodeImage;
            private set => SetProperty(ref _qrCodeImage, value);
        }

        public ICommand BackCommand { get; }
        public ICommand EndEditingCommand { get; }
        
        public ScanQrCodeViewModel(IViewModelContext viewModelContext, ISetupMfaApiService setupMfaApiService) : base(
            viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            _setupMfaApiService = setupMfaApiService;

            // No validation rules; the code is checked only by the server through SendNewMfaAsync.
            MfaCode = new ValidatableObject<string>(string.Empty, Enumerable.Empty<Common.Validation.DataErrorValidation.Rules.IValidationRule<string>>());

            BackCommand = new MvxAsyncCommand(BackAction);
            EndEditingCommand = new MvxAsyncCommand(EndEditingAction);
        }

        private async Task BackAction()
        {
            await NavigationService.Close(this);
        }

        private Task EndEditingAction()
        {
            return ProcessCodeAndNavigate();
        }
        
        private Task ProcessCodeAndNavigate()
        {
            return TryInvokeAsync(async () =>
            {
                // The DTO is built from the MfaCode object and the MFA token from
                // ApplicationContext. A false result is turned into an exception so that it
                // reaches OnContinueException like any other failure.
                bool isOk = await _setupMfaApiService.SendNewMfaAsync(MfaDataDto.Create(MfaCode,
                    ApplicationContext.Instance.UserInfo.MfaToken), CancellationTokenSource.Token);

                if (!isOk)
                {
                    throw new Exception("The code is incorrect");
                }
                
                // IsPhoneSetup comes from the LoginParameter in Prepare. A user who already has a
                // phone finishes here; otherwise phone setup continues as the third step.
                if (IsPhoneSetup)
                {
                    await NavigationService.Navigate<PostLoginShellViewModel>();
                }
                else
                {
                    await NavigationService.Navigate<SetupPhoneViewModel, SetupPhoneNavModel>
                    (
                        new SetupPhoneNavModel(isAddOptionFlow: false, isFirstStep: false, viewState: SetupPhoneViewState.ShowStep, EnterVerificationCodeStepViewState.ThirdStep, _loginNavigationParameter)
                    );
                }
            }, new InvokeAsyncParameter { OnException = OnContinueException });
        }

        private void OnContinueException(Exception exception)
        {
            // Every failure, including a rejected code, appears as an error on the code field.
            MfaCode.WithError(exception.Message);
            
            Log.LogError(exception.Message, exception);
        }

        /// <summary>
        /// Runs as an event handler, hence async void. The received code is first shown in MfaCode,
        /// then goes through the same path as manual entry.
        /// </summary>
        private async void OnMfaGenerated(string value)
        {
            MfaCode.Value = value;
            await ProcessCodeAndNavigate();
        }

        public override async Task Initialize()
        {
            await TryInvokeAsync(async () =>
                {
                    // Busy state is off for this call. The handler is attached before
                    // RegisterClient, so it is in place once the hub knows this user id.
                    _hub = await Hub.CreateSetUpMfaAsync();
                    _hub.MfaSetUp += OnMfaGenerated;
                    await _hub.RegisterClient(ApplicationContext.Instance.UserInfo.Id);

                    // MfaQrUrl is assigned to the byte-array image property, so it holds image
                    // bytes.
                    QrCodeImage = ApplicationContext.Instance.UserInfo.MfaQrUrl;
                }, new InvokeAsyncParameter { OnException = OnInitializeException, UseBusyState = false }
            );
        }

        /// <summary>
        /// Every initialization failure closes the screen, but only InvalidOperationException and
        /// HttpRequestException show a toast first.
        /// </summary>
        private async void OnInitializeException(Exception ex)
        {
            switch (ex)
            {
                case InvalidOperationException e:
                    Log.LogWarning(e, "__Quickly goes to qr-code page and back__");
                    _dialogService.ShowToast("Qr-code generation error, please try again", ToastTypeEnum.Error);
                    break;
                case HttpRequestException e:
                    Log.LogWarning(e, "Internet connection exception");
                    _dialogService.ShowToast("Internet connection error, please try again later", ToastTypeEnum.Error);
                    break;
            }

            await NavigationService.Close(this);
        }

        public override void Prepare(LoginParameter parameter)
        {
            _loginNavigationParameter = parameter;
            IsPhoneSetup = parameter.IsPhoneSetup;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            NavigationService.SaveToCloseStack(this);
        }
        
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            // The hub exists only after a successful Initialize; without it there is nothing to
            // detach.
            if (_hub == null)
            {
                return;
            }

            // The hub lives only while the screen is shown: the handler is removed and the hub
            // disposed each time the view disappears.
            _hub.MfaSetUp -= OnMfaGenerated;
            _hub.Dispose();
        }
    }
}

/*
 * Shared base for verification-code entry screens: derived classes implement the back, check,
 * enter, send and resend actions, and this class binds them to commands and holds the code being
 * typed. Prepare copies the navigation model, its PinHash and its view configuration into members
 * that the derived actions and the view read, so it has to run before those actions. Every
 * can-execute hook here returns true and can be overridden, while the resend command has no
 * can-execute check at all.
 */
using System.Threading.Tasks;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.Login
{
    public abstract class BaseVerificationCodeViewModel : BaseViewModel<EnterVerificationCodeNavModel>, IRegion
    {
        protected EnterVerificationCodeNavModel NavModel;
        protected string PinHash;

        protected abstract Task BackAction();
        protected abstract Task CheckCodeAction();
        protected abstract Task EnterAction();
        protected abstract Task SendCodeAction();
        protected abstract Task ResendCodeAction();

        #region Instance Fields

        /// <summary>
        /// Backing field, so replacing the whole ValidatableObject raises a property change through
        /// SetProperty.
        /// </summary>
        private ValidatableObject<string> _verificationCode;

        #endregion

        #region Properties

        public EnterVerificationCodeViewConfig ViewConfig { get; private set; }

        public ValidatableObject<string> VerificationCode
        {
            get => _verificationCode;
            set => SetProperty(ref _verificationCode, value);
        }

        public IMvxCommand BackCommand { get; }
        public IMvxCommand CheckCodeCommand { get; }
        public IMvxCommand EnterCommand { get; }
        public IMvxCommand SendCodeCommand { get; }
        public IMvxCommand ResendCodeCommand { get; }

        #endregion

        #region Constructors

        protected BaseVerificationCodeViewModel(IViewModelContext viewModelContext)
            : base(viewModelContext)
        {
            // Only a minimum-length rule of 4 is attached; there is no required or maximum-length
            // rule on the code.
            VerificationCode = new ValidatableObject<string>(string.Empty,
                                                             new IValidationRule<string>[]
                                                             {
                                                                 new MinLengthValidation(4)
                                                                 {
                                                                     // The interpolation always yields the fixed text
                                                                     // "Please enter 4 digits", so it has to be changed
                                                                     // together with the rule's 4.
                                                                     ValidationMessage = $"Please enter {4} digits",
                                                                 },
                                                             });
            BackCommand = new MvxAsyncCommand(BackAction, CanBackAction);
            CheckCodeCommand = new MvxAsyncCommand(CheckCodeAction, CanCheckCodeAction);
            EnterCommand = new MvxAsyncCommand(EnterAction, CanEnterAction);
            SendCodeCommand = new MvxAsyncCommand(SendCodeAction, CanSendCodeAction);
            ResendCodeCommand = new MvxAsyncCommand(ResendCodeAction);
        }

        #endregion

        /// <summary>
        /// Can-execute hooks default to true; overriding one changes when its command is enabled,
        /// but the command re-queries it only when RaiseCanExecuteChanged is called.
        /// </summary>
        protected virtual bool CanBackAction()
        {
            return true;
        }

        protected virtual bool CanCheckCodeAction()
        {
            return true;
        }

        protected virtual bool CanEnterAction()
        {
            return true;
        }

        protected virtual bool CanSendCodeAction()
        {
            return true;
        }

        /// <summary>
        /// A null parameter throws here; otherwise NavModel, PinHash and ViewConfig are all taken
        /// from the same model.
        /// </summary>
        public override void Prepare(EnterVerificationCodeNavModel parameter)
        {
            NavModel = parameter;
            PinHash = parameter.PinHash;
            ViewConfig = parameter.ViewConfig;
        }
    }
}

/*
 * Immutable navigation model for the phone setup screens: it fixes whether this is the add-option
 * flow and the first step, the view states for the phone and verification-code steps, and the
 * login parameter to carry along.
 */
using Presentation.Core.Helpers;

namespace Presentation.Core.ViewModels.Parameters
{
    public class SetupPhoneNavModel
    {
        public bool IsAddOptionFlow { get; }
        public bool IsFirstStep { get; }
        public SetupPhoneViewState ViewState { get; }
        public EnterVerificationCodeStepViewState VerificationCodeViewState { get; }
        public LoginParameter LoginParameter { get; }
        public SetupPhoneNavModel(bool isAddOptionFlow, bool isFirstStep, SetupPhoneViewState viewState, EnterVerificationCodeStepViewState verificationCodeViewState, LoginParameter loginParameter)
        {
            IsAddOptionFlow = isAddOptionFlow;
            IsFirstStep = isFirstStep;
            ViewState = viewState;
            VerificationCodeViewState = verificationCodeViewState;
            LoginParameter = loginParameter;
        }
    }
}

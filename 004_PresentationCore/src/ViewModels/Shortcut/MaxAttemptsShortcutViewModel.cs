/*
 * Max-attempts screen; Prepare only derives one flag from the processing context.
 */
namespace Presentation.Core.ViewModels.Shortcut
{
    using Application.Context;
    using Application.Shortcut;
    using Domain.Shortcut;
    using Presentation.Core.Mvvm;

    public class MaxAttemptsShortcutViewModel : BaseViewModel<ExtendedShortcutProcessorContext>
    {
        public bool UsePostLoginDescription { get; set; }

        public MaxAttemptsShortcutViewModel(IViewModelContext viewModelContext)
            : base(viewModelContext)
        {

        }

        public override void Prepare(ExtendedShortcutProcessorContext context)
        {
            // True only when login has not passed and the sign-in result requires shortcut MFA;
            // IsLoginPassed false with IsShortcutMfaRequired true gives true, and any other pair
            // gives false.
            UsePostLoginDescription = !context.IsLoginPassed && context.SignInResult.IsShortcutMfaRequired;
        }
    }
}

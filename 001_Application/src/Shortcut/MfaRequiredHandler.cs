/*
 * Shortcut handler used when sign-in reports that shortcut MFA is required. It loads the MFA PIN
 * page if a PIN is already set up, and the authentication-failed page otherwise.
 */
using System.Threading.Tasks;
using Application.Shortcut.Handlers;
using Domain.Shortcut;

namespace Application.Shortcut
{
	internal class MfaRequiredHandler : IShortcutHandler
	{
		private IShortcutUILoader shortcutUILoader;
		public MfaRequiredHandler(IShortcutUILoader shortcutUILoader)
		{
			this.shortcutUILoader = shortcutUILoader;
		}

		public bool CanHandle(ShortcutProcessorContext context)
		{
			return context.SignInResult.IsShortcutMfaRequired;
		}

		public async Task HandleAsync(ShortcutProcessorContext context)
		{
			var page = context.SignInResult.IsMfaPinSetup ? ShortcutProcessingStatus.LoginMfaPin : ShortcutProcessingStatus.UserAuthentificationFailed;

			await shortcutUILoader.LoadAsync(page, context);
		}
	}
}

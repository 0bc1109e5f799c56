/*
 * Opens a shortcut file and routes it to one UI outcome. ProcessAsync first builds a context: it
 * reads the file if it exists, validates the stored username with the server and reads saved
 * credentials. It then tries the handlers in key order 0 to 7 and lets the first whose CanHandle
 * is true act. An exception from either phase is mapped to a processing status and shown through
 * the UI loader, along with whatever context exists at that point.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.Dto;
using Application.Helpers;
using Application.Services.AzureAd;
using Application.Shortcut.Handlers;
using Application.User;
using Common.Exceptions;
using Domain;
using Domain.Shortcut;
using NLog;

namespace Application.Shortcut
{
	public sealed class ShortcutProcessor : IShortcutProcessor
	{
		private readonly IReadOnlyDictionary<int, IShortcutHandler> _handlers;
		private readonly Logger _logger = LogManager.GetLogger(typeof(ShortcutProcessor).FullName);
		private readonly IUserService _userService;
		private readonly IShortcutCredentialsService _credentialsService;
		private readonly IShortcutService _shortcutService;
		private readonly IShortcutUILoader _shortcutUiLoader;

		public ShortcutProcessor(IShortcutUILoader shortcutUiLoader,
			IShortcutService shortcutService,
			IShortcutCredentialsService credentialsService,
			IAzureAdAuthenticationService azureAdAuthenticationService,
			IUserService userService,
			ITrustedDeviceService trustedDeviceService,
			ITrustedDeviceAuthenticationService deviceAuthenticationService)
		{
			_userService = userService;
			_credentialsService = credentialsService;
			_shortcutService = shortcutService;
			_shortcutUiLoader = shortcutUiLoader;

			// The keys fix the evaluation order, so position decides priority; for example, the
			// file-not-found handler at 0 is tried before any handler that looks at sign-in. A new
			// handler needs the next consecutive key, because the loop stops at Count.
			_handlers = new Dictionary<int, IShortcutHandler>
			{
				{0, new ShortcutFileNotFoundHandler(shortcutUiLoader)},
				{1, new CorruptedShortcutFileHandler(shortcutUiLoader, credentialsService, shortcutService, trustedDeviceService)},
				{2, new AzureUserShortcutHandler(shortcutUiLoader, azureAdAuthenticationService, shortcutService, deviceAuthenticationService)},
				{3, new CredentialsNotFoundHandler(shortcutUiLoader, shortcutService)},
				{4, new UserAuthentificationFailedHandler(shortcutUiLoader, shortcutService)},
				{5, new ExpiredCredentialsHandler(shortcutUiLoader, credentialsService)},
				{6, new MfaRequiredHandler(shortcutUiLoader)},
				{7, new RunRdpSessionHandler(shortcutUiLoader, credentialsService, shortcutService, deviceAuthenticationService)}
			};
		}

		public async Task ProcessAsync(string filePath)
		{
			ShortcutProcessorContext context = null;

			try
			{
				context = await CreateContextAsync(filePath);

				await ProcessAsync(context);
			}
			catch (Exception e)
			{
				// The context is still null if CreateContextAsync threw, so the UI loader receives
				// null in that case.
				await OnShortcutProcessingFailedAsync(e, context);
			}
		}

		private async Task<ShortcutProcessorContext> CreateContextAsync(string filePath)
		{
			var context = new ShortcutProcessorContext(filePath);

			if (System.IO.File.Exists(filePath))
			{
				context.ShortcutData = await _shortcutService.ReadShortcutAsync(filePath);
			}

			// With no file or no username, SignInResult and Credentials stay null.
			var username = context.ShortcutData?.Username;

			if (!string.IsNullOrEmpty(username))
			{
				// SignInUserAsync yields null for any failure except LimitedAccessException, which
				// propagates to the failure path.
				context.SignInResult = (await SignInUserAsync(username)).MapToSignInResult();

				// The success flag is ignored; creds is whatever TryReadCredentials outputs.
				_credentialsService.TryReadCredentials(out var creds, username);

				context.Credentials = creds;
			}

			return context;
		}

		private async Task OnShortcutProcessingFailedAsync(Exception exception, ShortcutProcessorContext context)
		{
			LogHelper.LogError(_logger, "OnShortcutProcessingFailedAsync", LogHelper.ConstructLogMessage(exception).ToString());

			// For example, a PasswordExpiredException shows the expired-credentials page, and any
			// unlisted exception type shows Unknown.
			var shortcutStatus = exception switch
			{
				PasswordExpiredException _ => ShortcutProcessingStatus.ExpiredCredentials,
				LimitedAccessException _ => ShortcutProcessingStatus.PasswordVaultNotAvailable,
				UnableToConnectToActiveDirectoryException _ => ShortcutProcessingStatus.UnableToConnectToAD,
				AttemptsLimitExceededException _ => ShortcutProcessingStatus.LimitAttemptsExceeded,
				_ => ShortcutProcessingStatus.Unknown
			};

			await _shortcutUiLoader.LoadAsync(shortcutStatus, context);
		}

		private async Task ProcessAsync(ShortcutProcessorContext context)
		{
			for (var i = 0; i < _handlers.Count; i++)
			{
				// If no handler accepts the context, nothing is loaded.
				if (_handlers.TryGetValue(i, out var handler) && handler.CanHandle(context))
				{
					await handler.HandleAsync(context);
					break;
				}
			}
		}

		private async Task<SigninValidationResultDto> SignInUserAsync(string userName)
		{
			try
			{
				return await _userService.PerformSigninValidationAsync(userName);
			}
			catch (LimitedAccessException e)
			{
				LogHelper.LogError(_logger, "SignInUserAsync", e, "User validation failed");
				// Rethrown so processing reports PasswordVaultNotAvailable instead of continuing
				// with a null result.
				throw;
			}
			catch (Exception e)
			{
				LogHelper.LogError(_logger, "SignInUserAsync", e, "User validation failed");

				return null;
			}
		}
	}
}

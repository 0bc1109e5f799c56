/*
 * Runs an opened shortcut file through a fixed chain of processors and turns each outcome into a
 * ShortcutProcessingStatus. The first call reads and decrypts the file, signs in the stored user
 * and loads saved credentials into a context that the handler keeps. Later calls, including
 * ContinueProcessFile with an updated context, resume the chain with that same context. Known
 * failures map to specific statuses and keep the file. Decryption failures and unexpected
 * exceptions delete the shortcut and report Error.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Presentation.Mac.Services.ShortcutServices.Processors;
using Application.Helpers;
using Application.Machines.Services;
using Application.PublishedApps.Services;
using Application.Services.AzureAd;
using Application.Shortcut;
using Common.Exceptions;
using Domain.Shortcut;
using MvvmCross;
using MvvmCross.Base;
using Presentation.Core.Services;
using Application.Services.LoginApi;

namespace Presentation.Mac.Services.ShortcutServices
{
    public class ShortcutHandler : IShortcutHandler
    {
        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger(typeof(ShortcutHandler).FullName);
        
        private readonly IShortcutService _shortcutService;
        private readonly ILoginManagerService _loginManagerService;
        private readonly IShortcutCredentialsService _shortcutCredentialsService;

        private readonly ShortcutProcessorContainer _processorContainer;

        /// <summary>
        /// Static, so once found the path is shared by every handler instance; only
        /// GetPathToRunningFile assigns it.
        /// </summary>
        private static string _pathToRunningFile;

        /// <summary>
        /// Asks the app delegate for the opened filename on first access. A null answer is not
        /// kept, so the lookup repeats until a name is available.
        /// </summary>
        public string PathToRunningFile =>
            _pathToRunningFile ?? GetPathToRunningFile();

        /// <summary>
        /// Built on the first ProcessShortcutFile call and reused afterwards. A later call with a
        /// different path still works on the first file's data.
        /// </summary>
        private ExtendedShortcutProcessorContext _context;

        public ShortcutHandler(IShortcutService shortcutService,
            ILoginManagerService loginManagerService,
            IShortcutCredentialsService shortcutCredentialsService,
            ITrustedDeviceService trustedDeviceService,
            IAzureAdAuthenticationService azureAdAuthenticationService,
            ITrustedDeviceAuthenticationService trustedDeviceAuthenticationService,
            IEnsureRdpClientService ensureRdpClientService,
            IMachinesService machinesService,
            IPublishedAppsService publishedAppsService,
            IMvxMainThreadAsyncDispatcher mainThreadAsyncDispatcher)
        {
            _shortcutService = shortcutService;
            _loginManagerService = loginManagerService;
            _shortcutCredentialsService = shortcutCredentialsService;


            // Registration order is file, trusted device, credential, user authentication, then
            // RDP session. Each processor receives only the services passed to it here.
            _processorContainer = new ShortcutProcessorContainer()
                .AddProcessor(new ShortcutFileProcessor(
                    trustedDeviceService,
                    shortcutCredentialsService,
                    shortcutService))
                .AddProcessor(new TrustedDeviceProcessor(shortcutService))
                .AddProcessor(new CredentialProcessor(
                    shortcutService,
                    shortcutCredentialsService,
                    mainThreadAsyncDispatcher)
                )
                .AddProcessor(new UserAuthProcessor(
                    azureAdAuthenticationService,
                    shortcutService,
                    shortcutCredentialsService,
                    trustedDeviceAuthenticationService))
                .AddProcessor(new RdpSessionProcessor(
                    ensureRdpClientService,
                    machinesService,
                    publishedAppsService,
                    mainThreadAsyncDispatcher));
        }
        
        /// <summary>
        /// The path is used to build the context only on the first call, yet every branch that
        /// deletes a shortcut deletes this path. Each branch returns the stored context, which is
        /// still null if reading the file failed on the first call.
        /// </summary>
        public async Task<(ShortcutProcessingStatus, ExtendedShortcutProcessorContext)> ProcessShortcutFile(string pathToShortcut, CancellationToken ct)
        {
            try
            {
                if (_context == null)
                {
                    _context = await CreateContext(pathToShortcut);
                }

                return await _processorContainer.StartProcessing(_context, ct);
            }
            catch (LimitedAccessException)
            {
                LogHelper.LogInfo(_logger, nameof(ProcessShortcutFile), "____Geo-blocking____");
                return (ShortcutProcessingStatus.LimitedAccess, _context);
            }
            catch (AttemptsLimitExceededException)
            {
                LogHelper.LogInfo(_logger, nameof(ProcessShortcutFile), "____User validation failed____");
                return (ShortcutProcessingStatus.AttemptsLimitExceeded, _context);
            }
            catch (FileNotFoundException)
            {
                LogHelper.LogInfo(_logger, nameof(ProcessShortcutFile), "____File not found____");
                return (ShortcutProcessingStatus.FileNotFound, _context);
            }
            catch (CryptographicException ex)
            {
                LogHelper.LogError(_logger, nameof(ProcessShortcutFile), ex, "Decryption failed" );
                // Decryption failures, including the ArgumentNullException that ReadShortcutAsync
                // rethrows, delete the unreadable shortcut.
                _shortcutService.DeleteShortcut(pathToShortcut);
                return (ShortcutProcessingStatus.Error, _context);
            }
            catch (UnableToConnectToActiveDirectoryException)
            {
                LogHelper.LogInfo(_logger, nameof(ProcessShortcutFile), "____Unable to connect to AD____");
                return (ShortcutProcessingStatus.UnableToConnectToAD, _context);
            }
            catch (NotEnoghLicencesException)
            {
                LogHelper.LogInfo(_logger, nameof(ProcessShortcutFile), "____Not enough licenses____");
                return (ShortcutProcessingStatus.NotEnoughLicenses, _context);
            }
            catch (RapidClicksNotAcceptableException)
            {
                LogHelper.LogInfo(_logger, nameof(ProcessShortcutFile), "____Rapid click____");
                return (ShortcutProcessingStatus.RapidClicks, _context);
            }
            catch (PasswordExpiredException)
            {
                LogHelper.LogInfo(_logger, nameof(ProcessShortcutFile), "____Password expired____");
                return (ShortcutProcessingStatus.PasswordExpired, _context);
            }
            catch (OperationCanceledException)
            {
                LogHelper.LogInfo(_logger, nameof(ProcessShortcutFile), "____Operation canceled____");
                // Cancellation reports Error but, unlike the final catch, keeps the shortcut file.
                // TaskCanceledException also lands here because it derives from
                // OperationCanceledException.
                return (ShortcutProcessingStatus.Error, _context);
            }
            catch (InternetConnectionException)
            {
                LogHelper.LogInfo(_logger, nameof(ProcessShortcutFile), "____Internet connection____");
                return (ShortcutProcessingStatus.NoInernetConnection, _context);
            }
            catch (NotValidUserInputException ex) when (ex.LoginErrorType == Common.Enums.LoginErrorType.ActiveDirectoryAccount)
            {
                return (ShortcutProcessingStatus.NotValidUserInput, _context);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(_logger, nameof(ProcessShortcutFile), ex, "Unknown exception");
                // Any exception not matched above is logged as unknown, and the shortcut file is
                // removed.
                _shortcutService.DeleteShortcut(pathToShortcut);
                return (ShortcutProcessingStatus.Error, _context);
            }
        }

        /// <summary>
        /// Requires an earlier ProcessShortcutFile call. A non-null context replaces the stored
        /// one, and null keeps it. The path passed on is the static cached one, so it holds a value
        /// only if PathToRunningFile was read before.
        /// </summary>
        public async Task<(ShortcutProcessingStatus, ExtendedShortcutProcessorContext)> ContinueProcessFile(ExtendedShortcutProcessorContext context, CancellationToken ct)
        {
            if (_context is null) throw new TypeInitializationException("ShortcutProcessorContexttry call ProcessShortcutFile method before", null);
            
            if (context != null)
            {
                _context = context;
            }
            return await ProcessShortcutFile(_pathToRunningFile, ct);
        }

        /// <summary>
        /// Stores its result in the static field, null included, which is the only place the cache
        /// is set.
        /// </summary>
        private static string GetPathToRunningFile()
        {
            _pathToRunningFile = (NSApplication.SharedApplication.Delegate as AppDelegate)?.OpenedFilename;
            return _pathToRunningFile;
        }

        /// <summary>
        /// Sign-in and credential loading run only when the decrypted data carries a user name.
        /// Otherwise the context holds just the path and ShortcutData, which may be null.
        /// </summary>
        private async Task<ExtendedShortcutProcessorContext> CreateContext(string pathToShortcut)
        {
            var context = new ExtendedShortcutProcessorContext(pathToShortcut)
            {
                ShortcutData = await _shortcutService.ReadShortcutAsync(pathToShortcut),
            };

            var userName = context.ShortcutData?.Username;

            if (!string.IsNullOrEmpty(userName))
            {
                await _loginManagerService.PerformSignin(userName);
                context.SignInResult = await _loginManagerService.GetSignInResult();
                // The bool result is ignored; Credentials takes whatever out value the service
                // gives when nothing is stored for that user.
                _shortcutCredentialsService.TryReadCredentials(out var credentials, userName);
                context.Credentials = credentials;
            }

            return context;
        }
    }
}

/*
 * Starts RDP sessions for remote resources and keeps each connection attempt open for a minimum
 * time. The resource is recorded in ApplicationContext as connecting until the attempt ends, and
 * the RDP client is checked first. The connection then runs on a background task that secures EULA
 * acceptance and hands machines and published apps to their own services. Known failures become
 * alerts or a toast marshalled to the main thread; other exceptions reach the caller.
 */
using System;
using System.Threading.Tasks;
using Application;
using Application.Context;
using Application.Machines.Services;
using Application.Rdp;
using Application.User;
using Common;
using Common.Exceptions;
using Domain;
using Domain.Machine;
using Domain.PublishedApp;
using MvvmCross.Base;
using Application.PublishedApps.Services;

namespace Presentation.Core.Services
{
    public class RdpConnectionService : IRdpConnectionService
    {
        private readonly IDialogService _dialogService;
        private readonly IUserService _userService;
        private readonly IMachinesService _machinesService;
        private readonly IPublishedAppsService _publishedAppsService;
        private readonly IEnsureRdpClientService _ensureRdpClientService;
        private readonly IMvxMainThreadAsyncDispatcher _mainThreadAsyncDispatcher;

        public RdpConnectionService(IDialogService dialogService,
                             IUserService userService,
                             IMachinesService machinesService,
                                    IPublishedAppsService publishedAppsService,
                             IEnsureRdpClientService ensureRdpClientService,
                             IMvxMainThreadAsyncDispatcher mainThreadAsyncDispatcher)
        {
            _userService = userService;
            _dialogService = dialogService;
            _machinesService = machinesService;
            _publishedAppsService = publishedAppsService;
            _ensureRdpClientService = ensureRdpClientService;
            _mainThreadAsyncDispatcher = mainThreadAsyncDispatcher;
        }

        /// <summary>
        /// Uses the credentials held in ApplicationContext for the current user.
        /// </summary>
        public async Task ConnectToRemoteResourceAsync(IRemoteResource remoteResource, int sessionDuration = AppConstants.CONNECT_RDP_SESSION_DURATION_IN_SECONDS)
        {
            var credentials = new Credentials()
            {
                Username = ApplicationContext.Instance.UserName,
                Password = ApplicationContext.Instance.Password
            };

            await ConnectToRemoteResourceAsync(remoteResource, credentials, sessionDuration);
        }

        public async Task ConnectToRemoteResourceAsync(IRemoteResource remoteResource, Credentials credentials, int sessionDuration = AppConstants.CONNECT_RDP_SESSION_DURATION_IN_SECONDS)
        {
            ApplicationContext.Instance.ConnectingRemoteResource = remoteResource;

            try
            {
                // If the client check fails, the call returns at once, with no countdown.
                if (!_ensureRdpClientService.Check())
                    return;

                var remoteConnectionTask = Task.Run(async () =>
                {
                    try
                    {
                        // A null resource or a declined EULA ends the attempt quietly.
                        if (remoteResource == null ||
                            !await IsEulaAccepted())
                            return;
                        switch (remoteResource)
                        {
                            case Machine machine:
                                await _machinesService.StartRdpSessionAsync(machine, credentials);
                                break;
                            case PublishedApp publishedApp:
                                await _publishedAppsService.StartRdpSessionAsync(publishedApp, credentials);
                                break;
                            // This exception is not caught below, so it surfaces through WhenAll
                            // to the caller, with the finally block still clearing the connecting
                            // resource.
                            default:
                                throw new NotImplementedException("Connect to this type of resource is not implemented");
                        }
                    }
                    catch (NotEnoghLicencesException ex)
                    {
                        ShowError(Resources.DialogTitle_Warning, ex.Message);
                    }
                    catch (RapidClicksNotAcceptableException ex)
                    {
                        ShowError(Resources.DialogTitle_Warning, ex.Message);
                    }
                    catch (MachineIsOfflineException ex)
                    {
                        ShowToast(ex.Message);
                    }
                });
                // Waiting for both makes the call last at least sessionDuration seconds. With 10
                // and a connection done in 3 seconds, it returns after about 10; with 0, it waits
                // only for the connection.
                var countdownTask = sessionDuration == 0 ? Task.CompletedTask : Task.Delay(TimeSpan.FromSeconds(sessionDuration));

                await Task.WhenAll(countdownTask, remoteConnectionTask);
            }
            finally
            {
                // Cleared on every exit path, including the early return and exceptions.
                ApplicationContext.Instance.ConnectingRemoteResource = null;
            }
        }

        private void ShowError(string title, string message)
        {
            // The dispatch is not awaited, so the background task finishes without waiting for the
            // user to close the alert.
            _mainThreadAsyncDispatcher.ExecuteOnMainThreadAsync(async () => await _dialogService.ShowAlert(title, message, "Ok"));
        }

        private void ShowToast(string message)
        {
            // Error toast shown for 2000 ms.
            _mainThreadAsyncDispatcher.ExecuteOnMainThreadAsync(() =>
                _dialogService.ShowToast(message, ToastTypeEnum.Error, 2000));
        }

        /// <summary>
        /// Answers from the local flag when it is set. Otherwise it asks the user on the main
        /// thread, since this runs inside the background task, and calls the server to record
        /// acceptance only if the user agrees.
        /// </summary>
        public async Task<bool> IsEulaAccepted()
        {
            if (ApplicationContext.Instance.UserInfo.IsEulaAccepted)
                return true;

            var userAccepted = false;
            await _mainThreadAsyncDispatcher.ExecuteOnMainThreadAsync(async () =>
            {
                userAccepted = await _dialogService.ShowConfirmation(Resources.DialogTitle_LicenseAgreement, Resources.EULA, "I agree", "I don't agree");
            });

            // A refusal never reaches the server call, and a failed server call also returns
            // false.
            var eulaAccepted = userAccepted && await _userService.AcceptLicenseAgreementAsync();
            if (!eulaAccepted)
                return false;

            // Update local EULA flag (for not remind user in same session)
            ApplicationContext.Instance.UserInfo.IsEulaAccepted = true;

            return true;
        }
    }
}

/*
 * Final shortcut-chain step that launches the remote session described by the shortcut data. It
 * first checks on the main thread that an RDP client is available. It then starts either a full
 * machine session or a published-app session through the matching service, and reports
 * ProcessSuccess once the start call has been awaited.
 */
using System.Threading.Tasks;
using Application.Machines.Services;
using Application.PublishedApps.Services;
using Application.Shortcut;
using Domain;
using Domain.Machine;
using Domain.PublishedApp;
using Domain.Shortcut;
using MvvmCross.Base;
using NLog;
using Presentation.Core.Services;

namespace Presentation.Mac.Services.ShortcutServices.Processors
{
    public class RdpSessionProcessor : BaseShortcutProcessor
    {
        private readonly IEnsureRdpClientService _ensureRdpClientService;
        private readonly IMachinesService _machinesService;
        private readonly IPublishedAppsService _publishedAppsService;
        private readonly IMvxMainThreadAsyncDispatcher _mainThreadAsyncDispatcher;


        public RdpSessionProcessor(
            IEnsureRdpClientService ensureRdpClientService,
            IMachinesService machinesService,
            IPublishedAppsService publishedAppsService,
            IMvxMainThreadAsyncDispatcher mainThreadAsyncDispatcher)
        {
            _ensureRdpClientService = ensureRdpClientService;
            _machinesService = machinesService;
            _publishedAppsService = publishedAppsService;
            _mainThreadAsyncDispatcher = mainThreadAsyncDispatcher;
        }

        public override async Task<ShortcutProcessingStatus> HandleAsync(ExtendedShortcutProcessorContext context)
        {
            // Only the shortcut data and credentials are passed on. The sign-in result and file
            // path in the context are not used here.
            return await RunRdpSession(context.ShortcutData, context.Credentials);
        }

        private async Task<ShortcutProcessingStatus> RunRdpSession(ShortcutData shortcutData, Credentials credentials)
        {
            var isClientInstalled = false;
            // The client check runs on the main thread, and its result is copied out through the
            // captured local once the dispatch completes.
            await _mainThreadAsyncDispatcher.ExecuteOnMainThreadAsync(() =>
            {
                isClientInstalled = _ensureRdpClientService.Check();
            });

            if (isClientInstalled == false)
            {
                // When no client is available the chain stops without an error status. Any prompt
                // to install one is left to the client service.
                return ShortcutProcessingStatus.Stop;
            }

            if (credentials == null)
            {
                // When no credentials are stored, a Credentials object holding only the shortcut's
                // username is sent, so the session still knows which account to use.
                credentials = new Credentials
                {
                    Username = shortcutData.Username
                };
            }

            // An empty or null AppName means the shortcut points at a whole machine. Any other
            // value is the name of a published app.
            if (string.IsNullOrEmpty(shortcutData.AppName))
            {
                await _machinesService.StartRdpSessionAsync(
                    new Machine { Id = shortcutData.RemoteMachineId },
                    credentials);
            }
            else
            {
                // In the published-app case, RemoteMachineId is used as the app's ResourceId, not
                // as a machine Id.
                await _publishedAppsService.StartRdpSessionAsync(new PublishedApp
                    {
                        Name = shortcutData.AppName, 
                        ResourceId = shortcutData.RemoteMachineId
                    },
                    credentials);
            }

            // Exceptions thrown by either StartRdpSessionAsync call propagate to the container.
            // They are not turned into a status.
            return ShortcutProcessingStatus.ProcessSuccess;
        }
    }
}

/*
 * Wraps a SignalR client connection to the server's synchronization hub and turns two server
 * callbacks into .NET events. Instances come only from the two static factories, each of which
 * starts the connection and subscribes to one server method. Callers then register a user id and
 * listen on the matching event.
 */
using System;
using System.Threading.Tasks;
using Application;
using Microsoft.AspNet.SignalR.Client;

namespace FenleLio.WindowsConnector.Infrastructure.SignalR
{
    public class Hub : IDisposable
    {
        private const string SignalRHubName = "synchronizationHub";

        private readonly HubConnection _hubConnection;
        private IHubProxy _hubPoxy;

        public event Action<string> OnApproveSignIn;

        public event Action<string> MfaSetUp;
        
        private Hub() =>
            _hubConnection = new HubConnection(AppSettings.BaseUrl);

        /// <summary>
        /// The returned hub raises OnApproveSignIn when the server calls onApproveSignIn; its
        /// MfaSetUp event is never raised.
        /// </summary>
        public static async Task<Hub> CreateRceiveMfaAsync()
        {
            var hub = new Hub();
            
            await hub.InitOnApproveSignInAsync();

            return hub;
        }

        public static async Task<Hub> CreateSetUpMfaAsync()
        {
            var hub = new Hub();
            
            await hub.InitOnMfaSetUpAsync();

            return hub;
        }

        private async Task InitOnMfaSetUpAsync()
        {
            _hubPoxy = _hubConnection.CreateHubProxy(SignalRHubName);
            await _hubConnection.Start();
            _hubPoxy.On<string>("onMfaSetup", OnMfaSetUp);
        }

        /// <summary>
        /// Needs the proxy created by one of the factories, since _hubPoxy is null before that;
        /// sends the user id as a string for the server's registerClient method.
        /// </summary>
        public async Task RegisterClient(Guid userId) =>
            await _hubPoxy.Invoke("registerClient", userId.ToString());

        private async Task InitOnApproveSignInAsync()
        {
            _hubPoxy = _hubConnection.CreateHubProxy(SignalRHubName);
            await _hubConnection.Start();
            _hubPoxy.On<string>("onApproveSignIn", OnMfaCodeReceived);
        }

        private void OnMfaCodeReceived(string mfa) => OnApproveSignIn?.Invoke(mfa);

        private void OnMfaSetUp(string mfa) => MfaSetUp?.Invoke(mfa);

        public void Dispose() => _hubConnection?.Dispose();
    }
}

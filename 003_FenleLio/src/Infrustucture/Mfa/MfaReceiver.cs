/*
 * Waits for a multi-factor code pushed by the server over a SignalR hub. StartAsync opens the hub,
 * registers the user, asks the user service for a code, and then blocks a worker thread. It
 * reports Completed, Timeout or Canceled according to whether the code, the timeout or a Cancel
 * call ends the wait first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.User;
using FenleLio.WindowsConnector.Infrastructure.SignalR;

namespace Infrustucture.Mfa
{
    public class MfaReceiver
    {
        private readonly IUserService _userService;

        /// <summary>
        /// Hold the latest StartAsync call's completion source and token source so that Cancel,
        /// called from elsewhere, can end that wait.
        /// </summary>
        private TaskCompletionSource<Status> _requestMfaCompletionSrc;
        private CancellationTokenSource _authCodeReceivingCancellation;

        public MfaReceiver(IUserService userService)
        {
            _userService = userService;
        }

        /// <summary>
        /// Starts the mfa receiver, waiting for the specified time, provides code, if it was previously received from the application browser.
        /// Completes when the code is received or the timeout expires.
        /// </summary>
        /// <param name="userId">User Id.</param>
        /// <param name="onReceived">Process actions with the received MFA code.</param>
        /// <param name="timeout">Time the waiting the mfa code.</param>
        /// <returns>Returns the <see cref="MfaReceiver.Status"/> status of the MFA receiver.</returns>
        /// <exception cref="ArgumentNullException" />
        public async Task<Status> StartAsync(Guid userId, Action<string> onReceived, TimeSpan timeout)
        {
            if (onReceived == null)
            {
                throw new ArgumentNullException(nameof(onReceived));
            }

            return await Task.Run(async () =>
            {
                var completionSrc = new TaskCompletionSource<Status>();
                var cancellation = new CancellationTokenSource(timeout);
                _requestMfaCompletionSrc = completionSrc;
                _authCodeReceivingCancellation = cancellation;

                // Never set, so Wait returns only by throwing OperationCanceledException once the
                // token is cancelled, whether by the timeout, a received code or Cancel.
                var handle = new ManualResetEventSlim();

                FenleLio.WindowsConnector.Infrastructure.SignalR.Hub mfaHub = null;

                try
                {
                    mfaHub = await FenleLio.WindowsConnector.Infrastructure.SignalR.Hub.CreateRceiveMfaAsync();
                    
                    mfaHub.OnApproveSignIn += (code) =>
                    {
                        // Completed is set before cancelling because the cancel makes Wait throw,
                        // and the catch's TrySetResult(Timeout) then finds a result already set
                        // and changes nothing.
                        completionSrc.TrySetResult(Status.Completed);

                        cancellation.Cancel();

                        onReceived(code);
                    };

                    await mfaHub.RegisterClient(userId);
                    await _userService.RequestMfaCodeAsync(userId);
                    
                    handle.Wait(cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    // Takes effect only if nothing set a result first; for example, with a
                    // 30-second timeout and no code, the token fires at 30 seconds and the status
                    // is Timeout.
                    completionSrc.TrySetResult(Status.Timeout);
                }
                catch (Exception ex)
                {
                    cancellation.Cancel();

                    completionSrc.SetException(ex);
                }
                finally
                {
                    cancellation.Dispose();
                    // Clears the field only if it still holds this call's token source, so a newer
                    // StartAsync's source is left in place.
                    Interlocked.CompareExchange(ref _authCodeReceivingCancellation, null, cancellation);
                    mfaHub?.Dispose();
                }
            
                return await completionSrc.Task;
            });
        }

        public void Cancel()
        {
            // Canceled is set first so that the token cancel that follows ends the wait with
            // Canceled, since the Timeout fallback then cannot overwrite it.
            _requestMfaCompletionSrc?.TrySetResult(Status.Canceled);
            _authCodeReceivingCancellation?.Cancel();
        }

        public enum Status
        {
            Completed,
            Timeout,
            Canceled
        }
    }
}

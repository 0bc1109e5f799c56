/*
 * Provides the shared base for the core view models. It supplies a busy flag, a per-view
 * cancellation source, footer labels, and TryInvokeAsync, which runs an async action and turns
 * known exceptions into navigation, alerts or logging. The cancellation source is created when a
 * view appears and cancelled when the view disappears or the source is reloaded, so work given its
 * token is asked to stop along with the view. Generic variants add a typed Prepare parameter, and
 * BaseViewModelResult cancels its close completion source when the view goes away without a
 * result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Exceptions;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.ViewModels;
using Application.Services;
using Microsoft.AppCenter.Analytics;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Login;

namespace Presentation.Core.ViewModels
{
    public abstract class BaseViewModel : MvxNavigationViewModel
    {
        private readonly IDialogService _dialogService;
        private bool _isBusy;
        
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        
        public string PoweredBy => string.Format(Resources.PoweredByLabel, Mvx.IoCProvider.Resolve<IPlatformService>().GetVersion());
        public string Copyright => string.Format(Resources.CopyrightInfoLabel, DateTime.Now.Year);
        public string Version => "v" + Mvx.IoCProvider.Resolve<IPlatformService>().GetVersion();
        
        protected INavigationService NavigationService { get; }
        /// <summary>
        /// A new logger is created on each access, named after the runtime type, so subclass log
        /// entries carry their own class name.
        /// </summary>
        protected sealed override ILogger Log => LoggerFactory.CreateLogger(GetType().FullName);
        public CancellationTokenSource CancellationTokenSource { get; private set; }

        /*___________________________________*/
        // Constructor
        protected BaseViewModel(IViewModelContext viewModelContext) : base(viewModelContext.LoggerFactory, viewModelContext.NavigationService)
        {
            _dialogService = viewModelContext.DialogService;
            NavigationService = viewModelContext.NavigationService;
        }
        
        /*___________________________________*/
        // Methods
        protected void ReloadCancellationTokenSource()
        {
            // Cancelling the old source before replacing it makes any operation still holding the
            // old token end as cancelled, rather than run on beside work using the new one.
            CancellationTokenSource?.Cancel(false);

            CancellationTokenSource = new CancellationTokenSource();
        }
        protected Task<bool> TryInvokeAsync(Func<Task> func) => TryInvokeAsync(func, new InvokeAsyncParameter());
        /// <summary>
        /// Returns true only when func completes without throwing. With UseBusyState set, a call
        /// made while IsBusy is already true returns false at once without running func, so a
        /// second call during a run does nothing. IsBusy is cleared in finally whatever the
        /// outcome.
        /// </summary>
        protected async Task<bool> TryInvokeAsync(Func<Task> func, InvokeAsyncParameter param)
        {
            if (param == null)
                throw new ArgumentException(nameof(InvokeAsyncParameter));

            var isSuccess = false;

            if (param.UseBusyState)
            {
                if (IsBusy)
                    return isSuccess;

                IsBusy = true;
            }

            try
            {
                await func();

                isSuccess = true;

            }
            catch (SessionExpiredException sessionExpiredException)
            {
                // An expired session replaces this view with the login shell. This case, the
                // no-connection case and cancellation never reach param.OnException.
                Log.LogWarning(sessionExpiredException, "The session is expired");
                await NavigationService.NavigateAndCloseCurrent<LoginShellViewModel>(this);
            }
            catch (InternetConnectionException e)
            {
                Log.LogWarning(e, "No internet connection");

                await InvokeOnMainThreadAsync(async() =>
                {
                    await _dialogService.ShowAlert(
                        Resources.DialogMessage_NoInternetConnection,
                        e.Message,
                        "Ok");
                });
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including one caused by ViewDisappeared cancelling the token, is
                // only logged at information level and makes the call return false.
                Log.LogInformation("____Operation canceled____");
            }
            catch (Exception ex)
            {
                // A supplied OnException replaces the default error alert and logging entirely.
                if (param.OnException != null)
                    param.OnException(ex);

                else
                    await ShowAndLogException(ex);
            }
            finally
            {
                if (param.UseBusyState)
                    IsBusy = false;
            }

            // OnSuccess runs after finally, so IsBusy is already false when it is called.
            if (isSuccess)
                param.OnSuccess?.Invoke();

            return isSuccess;
        }
        
        private async Task ShowAndLogException(Exception exception)
        {
            // With no dialog service the alert is skipped, but the error is still logged and sent
            // to crash tracking.
            if (_dialogService != null)
            {
                await InvokeOnMainThreadAsync(async () =>
                {
                    await _dialogService.ShowAlert(
                        "Error",
                        exception.Message, 
                        "Ok");
                });
            }

            Log.LogError(exception, "");
            Crashes.TrackError(exception);
        }
        
        
        /*___________________________________*/
        // Virtual Methods
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // A new source is made only when none exists or the last one was cancelled, so a
            // reappearing view gets a live token while an uncancelled source is kept.
            if (CancellationTokenSource == null || CancellationTokenSource.IsCancellationRequested)
                CancellationTokenSource = new CancellationTokenSource();
        }
        
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            
            // The source is cancelled, not disposed: a load still running reads a cancelled token
            // and ends as cancelled, until ViewAppeared replaces the source.
            CancellationTokenSource?.Cancel(false);
        }
    }
    
    /*___________________________________*/
    // Base ViewModels
    public abstract class BaseViewModel<TParameter> : BaseViewModel, IMvxViewModel<TParameter>
        where TParameter : class
    {
        protected BaseViewModel(IViewModelContext viewModelContext) : base(viewModelContext)
        {
        }
        
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class BaseViewModelResult<TResult> : BaseViewModel, IMvxViewModelResult<TResult>
        where TResult : class
    {
        /// <summary>
        /// This is the task that a caller awaiting this view model's result waits on.
        /// </summary>
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        protected BaseViewModelResult(IViewModelContext viewModelContext) : base(viewModelContext)
        {
        }

        /// <summary>
        /// When the view is finishing and no result has been set yet, the awaiting caller's task is
        /// cancelled rather than left pending.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if(viewFinishing && 
               CloseCompletionSource != null &&
               !CloseCompletionSource.Task.IsCompleted && 
               !CloseCompletionSource.Task.IsFaulted)
            {
                CloseCompletionSource?.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }

        public override void ViewDisappearing()
        {
            // Unlike ViewDestroy, this cancels a pending result on every disappearance, without
            // checking whether the view is finishing.
            if (CloseCompletionSource != null &&
                !CloseCompletionSource.Task.IsCompleted && 
                !CloseCompletionSource.Task.IsFaulted)
            {
                CloseCompletionSource?.TrySetCanceled();
            }
            
            base.ViewDisappearing();
        }
    }
    
    public abstract class BaseViewModel<TParameter, TResult> : BaseViewModelResult<TResult>, IMvxViewModel<TParameter, TResult>
        where TParameter : class
        where TResult : class
    {
        protected BaseViewModel(IViewModelContext viewModelContext) : base(viewModelContext)
        {
        }

        public abstract void Prepare(TParameter parameter);
    }

    /// <summary>
    /// Unlike the other bases, TEnum has no class constraint, so a value type such as an enum can
    /// be passed to Prepare.
    /// </summary>
    public abstract class BaseEnumViewModel<TEnum> : BaseViewModel, IMvxViewModel<TEnum>
    {
        protected BaseEnumViewModel(IViewModelContext viewModelContext) : base(viewModelContext)
        {
        }
        
        public abstract void Prepare(TEnum parameter);
    }
}

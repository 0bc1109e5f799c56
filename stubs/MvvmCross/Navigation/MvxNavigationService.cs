// Stand-in for MvvmCross's navigation service: loads the view model (prepare + initialize), asks
// the view dispatcher to show it, and closes it through a close presentation hint. A caller
// awaiting a result gets what Close(viewModel, result) passes, or null on any other close.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation
{
    public class MvxNavigationService : IMvxNavigationService
    {
        // The completion source of each view model whose result is awaited, kept here as well so
        // a close through this service cannot be turned into a cancel by the view model itself.
        private readonly ConditionalWeakTable<IMvxViewModel, TaskCompletionSource<object>> _results =
            new ConditionalWeakTable<IMvxViewModel, TaskCompletionSource<object>>();

        public MvxNavigationService(IMvxViewModelLoader viewModelLoader, IMvxViewDispatcher viewDispatcher, IMvxIoCProvider iocProvider)
        {
            ViewModelLoader = viewModelLoader;
            ViewDispatcher = viewDispatcher;
            IoCProvider = iocProvider;
        }

        public event EventHandler<IMvxNavigateEventArgs> WillNavigate;
        public event EventHandler<IMvxNavigateEventArgs> DidNavigate;
        public event EventHandler<IMvxNavigateEventArgs> WillClose;
        public event EventHandler<IMvxNavigateEventArgs> DidClose;

        public IMvxViewDispatcher ViewDispatcher { get; }

        protected IMvxViewModelLoader ViewModelLoader { get; }

        protected IMvxIoCProvider IoCProvider { get; }

        public virtual Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            var request = CreateRequest(typeof(TViewModel), presentationBundle);
            request.ViewModelInstance = ViewModelLoader.LoadViewModel(request);
            return Navigate(request, cancellationToken);
        }

        public virtual Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var request = CreateRequest(typeof(TViewModel), presentationBundle);
            request.ViewModelInstance = ViewModelLoader.LoadViewModel(request, param);
            return Navigate(request, cancellationToken);
        }

        public virtual async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
            where TResult : class
        {
            var request = CreateRequest(typeof(TViewModel), presentationBundle);
            request.ViewModelInstance = ViewModelLoader.LoadViewModel(request, param);
            var viewModel = (IMvxViewModelResult<TResult>)request.ViewModelInstance;

            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            viewModel.CloseCompletionSource = completion;
            _results.AddOrUpdate(viewModel, completion);

            if (!await Navigate(request, cancellationToken))
            {
                _results.Remove(viewModel);
                return default;
            }

            // Cancelling the token after the view is shown closes it without a result.
            using (cancellationToken.Register(() => Close(viewModel, default(TResult))))
            {
                try
                {
                    return (TResult)await completion.Task;
                }
                catch (OperationCanceledException)
                {
                    return default;
                }
            }
        }

        public virtual async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            var args = new MvxNavigateEventArgs(viewModel, NavigationMode.Close);
            WillClose?.Invoke(this, args);

            if (cancellationToken.IsCancellationRequested)
                return false;

            var closed = await ViewDispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel));

            // A view model closed without a result gives its awaiting caller null.
            if (closed && _results.TryGetValue(viewModel, out var completion))
            {
                _results.Remove(viewModel);
                completion.TrySetCanceled();
            }

            DidClose?.Invoke(this, args);
            return closed;
        }

        public virtual async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
            where TResult : class
        {
            _results.TryGetValue(viewModel, out var completion);
            _results.Remove(viewModel);

            // The view model cancels its own completion source when its view goes away; clearing
            // it first keeps that from beating the result set below.
            viewModel.CloseCompletionSource = null;

            try
            {
                var closed = await Close(viewModel, cancellationToken);
                if (closed)
                {
                    completion?.TrySetResult(result);
                }
                else if (completion != null)
                {
                    viewModel.CloseCompletionSource = completion;
                    _results.AddOrUpdate(viewModel, completion);
                }

                return closed;
            }
            catch (Exception e)
            {
                completion?.TrySetException(e);
                throw;
            }
        }

        private static MvxViewModelInstanceRequest CreateRequest(Type viewModelType, IMvxBundle presentationBundle)
        {
            return new MvxViewModelInstanceRequest(viewModelType) { PresentationValues = presentationBundle?.Data };
        }

        // Shows the loaded view model on the main thread, then waits for its Initialize().
        private async Task<bool> Navigate(MvxViewModelInstanceRequest request, CancellationToken cancellationToken)
        {
            var args = new MvxNavigateEventArgs(request.ViewModelInstance, NavigationMode.Show);
            WillNavigate?.Invoke(this, args);

            if (cancellationToken.IsCancellationRequested)
                return false;

            if (!await ViewDispatcher.ShowViewModel(request))
                return false;

            if (request.ViewModelInstance.InitializeTask?.Task != null)
                await request.ViewModelInstance.InitializeTask.Task;

            DidNavigate?.Invoke(this, args);
            return true;
        }
    }
}

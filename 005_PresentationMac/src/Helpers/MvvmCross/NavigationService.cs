/*
 * Routes all MvvmCross navigation and closing through the UI main thread, and keeps a stack of
 * view models so a group of screens can be closed at once. Each public navigation or close call
 * wraps the base MvxNavigationService call in InvokeOnMainThread, which marshals through the view
 * dispatcher only when the caller is off the main thread. Screens are added with SaveToCloseStack.
 * Closing a view model that implements ICloseStackViewModel pops one entry. CloseSavedStack hands
 * the whole stack to the presenter's CloseMultiple and then empties it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Presentation.Core.Mvvm;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using System.Collections.Generic;

namespace Presentation.Mac.Helpers.MvvmCross
{
    public class NavigationService : MvxNavigationService, INavigationService
    {
        /// <summary>
        /// Window-level operations (close, show, hide, close several) go straight to this presenter
        /// rather than through the base navigation.
        /// </summary>
        readonly CustomViewPresenter _viewPresenter;
        /// <summary>
        /// Newest saved view model is on top; shared by the close overrides, SaveToCloseStack,
        /// CloseSavedStack and ClearCloseStack.
        /// </summary>
        private readonly Stack<IMvxViewModel> _viewModels = new Stack<IMvxViewModel>();

        public NavigationService(
            IMvxViewPresenter viewPresenter,
            IMvxViewModelLoader viewModelLoader,
            IMvxViewDispatcher viewDispatcher,
            IMvxIoCProvider iocProvider) : base(
                viewModelLoader,
                viewDispatcher,
                iocProvider)
        {
            // The registered presenter must be a CustomViewPresenter, otherwise this cast throws
            // and the service cannot be constructed.
            _viewPresenter = (CustomViewPresenter)viewPresenter;
        }


        public Task<bool> NavigateAndCloseCurrent<TViewModel>(IMvxViewModel viewModelToClose,
            IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) where TViewModel : IMvxViewModel
        {
            return InvokeOnMainThread(async () =>
            {
                // The old window is awaited closed before navigating, so the new screen is
                // presented only after it is gone.
                await _viewPresenter.CloseWindowRelatedWithViewModel(viewModelToClose);
                // Calls base directly rather than the overridden Navigate, because the code is
                // already running on the main thread here.
                return await base.Navigate<TViewModel>(presentationBundle, cancellationToken);
            });
        }

        public Task<bool> NavigateAndCloseCurrent<TViewModel, TParameter>(IMvxViewModel viewModelToClose, TParameter param,
                IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
                where TViewModel : IMvxViewModel<TParameter>
        {
            return InvokeOnMainThread(async () =>
            {
                await _viewPresenter.CloseWindowRelatedWithViewModel(viewModelToClose);
                return await base.Navigate<TViewModel, TParameter>(param, presentationBundle, cancellationToken);
            });
        }


        public override Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null,
            CancellationToken cancellationToken = default)
        {
            return InvokeOnMainThread(() =>
            {
                return base.Navigate<TViewModel>(presentationBundle, cancellationToken);
            });
        }

        public override Task<bool> Navigate<TViewModel, TParameter>(TParameter param,
        IMvxBundle presentationBundle = null,
            CancellationToken cancellationToken = default)
        {
            return InvokeOnMainThread(() =>
            {
                return base.Navigate<TViewModel, TParameter>(param, presentationBundle, cancellationToken);
            });
        }

        public override Task<TResult> Navigate<TViewModel, TParameter, TResult>(
            TParameter param,
        IMvxBundle presentationBundle = null,
            CancellationToken cancellationToken = default)
        {
            return InvokeOnMainThread(() =>
            {
                return base.Navigate<TViewModel, TParameter, TResult>(param, presentationBundle, cancellationToken);
            });
        }

        public override Task<bool> Close(IMvxViewModel viewModel,
            CancellationToken cancellationToken = default)
        {
            return InvokeOnMainThread(() =>
            {
                if (viewModel is ICloseStackViewModel)
                {
                    // Guarded because Pop on an empty Stack throws InvalidOperationException; this
                    // removes whichever entry is on top.
                    if (_viewModels.Count != 0)
                    {
                        _viewModels.Pop();
                    }

                    return base.Close(viewModel, cancellationToken);
                }


                return base.Close(viewModel, cancellationToken);
            });
        }

        public override Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel,
            TResult result,
            CancellationToken cancellationToken = default)
        {
            return InvokeOnMainThread(() =>
            {
                if (viewModel is ICloseStackViewModel)
                {
                    if (_viewModels.Count != 0)
                    {
                        _viewModels.Pop();
                    }

                    return base.Close(viewModel, result, cancellationToken);
                }

                return base.Close(viewModel, result, cancellationToken);
            });
        }

        public async Task<bool> CloseSavedStack()
        {
            // Checked before marshaling, so an empty stack returns false without touching the
            // presenter or the dispatcher.
            if (_viewModels.Count <= 0)
            {
                return false;
            }


            var res = await InvokeOnMainThread(async () =>
            {
                return await _viewPresenter.CloseMultiple(_viewModels);
            });

            // Runs after CloseMultiple completes, whatever it returned, so the same view models
            // are never closed twice by a later call.
            ClearCloseStack();
            return res;
        }

        // Screens register each time they appear; one that appears again is already on the stack.
        public void SaveToCloseStack(IMvxViewModel viewModel)
        {
            // Contains uses default equality, so saving A, B, then A again leaves two entries with
            // B on top.
            if (!_viewModels.Contains(viewModel))
                _viewModels.Push(viewModel);
        }

        public void ClearCloseStack() => _viewModels.Clear();

        /// <summary>
        /// async void, so callers cannot await the window actually being shown; the dispatcher
        /// result is discarded.
        /// </summary>
        public async void ShowWindow(IMvxViewModel viewModel)
        {
            var res = await InvokeOnMainThread(() =>
            {
                _viewPresenter.ShowWindow(viewModel);
                return Task.FromResult(true);
            });
        }

        public async void HideWindow(IMvxViewModel viewModel)
        {
            var res = await InvokeOnMainThread(() =>
            {
                _viewPresenter.HideWindow(viewModel);
                return Task.FromResult(true);
            });
        }

        private async Task<bool> InvokeOnMainThread(Func<Task<bool>> func)
        {
            // The dispatcher must implement both dispatcher interfaces or these casts throw. If
            // either reports the caller is off the main thread, the work is marshaled; with no
            // dispatcher it runs inline.
            if (ViewDispatcher != null && (!((IMvxMainThreadAsyncDispatcher)ViewDispatcher).IsOnMainThread || !((IMvxMainThreadDispatcher)ViewDispatcher).IsOnMainThread))
            {
                // Captured by the lambda and written once func completes, because
                // ExecuteOnMainThreadAsync returns no value of its own.
                bool invokeResult = false;
                await ViewDispatcher.ExecuteOnMainThreadAsync(async () =>
                {
                    invokeResult = await func();
                });

                return invokeResult;
            }
            else
            {
                return await func();
            }
        }

        /// <summary>
        /// Generic twin used by the result-returning Navigate overload; invokeResult starts as
        /// default(T), for example null for a reference result, until func finishes.
        /// </summary>
        private async Task<T> InvokeOnMainThread<T>(Func<Task<T>> func)
        {
            if (ViewDispatcher != null && (!((IMvxMainThreadAsyncDispatcher)ViewDispatcher).IsOnMainThread || !((IMvxMainThreadDispatcher)ViewDispatcher).IsOnMainThread))
            {
                T invokeResult = default;
                await ViewDispatcher.ExecuteOnMainThreadAsync(async () =>
                {
                    invokeResult = await func();
                });

                return invokeResult;
            }
            else
            {
                return await func();
            }
        }
    }
}

/*
 * Extends the MvvmCross navigation service in three ways. It adds navigation that also closes a
 * given view model, a stack of view models saved for closing later, and showing or hiding a view
 * model's window. The two NavigateAndCloseCurrent overloads differ only in passing a parameter to
 * the target view model, and each returns a Task of bool.
 */
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading;
using System.Threading.Tasks;

namespace Presentation.Core.Mvvm
{
    public interface INavigationService : IMvxNavigationService
    {
        Task<bool> NavigateAndCloseCurrent<TViewModel>(IMvxViewModel viewModelToClose, IMvxBundle presentationBundle = null,
            CancellationToken cancellationToken = new CancellationToken()) where TViewModel : IMvxViewModel;

        Task<bool> NavigateAndCloseCurrent<TViewModel, TParameter>(IMvxViewModel viewModelToClose, TParameter param,
            IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<bool> CloseSavedStack();
        void SaveToCloseStack(IMvxViewModel viewModel);
        void ClearCloseStack();

        void ShowWindow(IMvxViewModel viewModel);
        void HideWindow(IMvxViewModel viewModel);
    }
}

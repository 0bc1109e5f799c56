// Stand-in for MvvmCross's Mac view contracts: a Mac view is a bindable view made for a request; presenters and views
// can create view controllers for requests.
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Mac.Views
{
    public interface IMvxMacView : IMvxView, IMvxBindingContextOwner
    {
        MvxViewModelRequest Request { get; set; }
    }

    public interface IMvxMacView<TViewModel> : IMvxMacView, IMvxView<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
    }

    public interface IMvxCanCreateMacView
    {
    }
}

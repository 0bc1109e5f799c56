// Stand-in for MvvmCross's view dispatcher: forwards requests to the view presenter on the main
// thread and returns the presenter's answer.
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public class MvxViewDispatcher : MvxMainThreadDispatcher, IMvxViewDispatcher
    {
        public MvxViewDispatcher(IMvxViewPresenter presenter, SynchronizationContext mainContext = null)
            : base(mainContext)
        {
            Presenter = presenter;
        }

        public IMvxViewPresenter Presenter { get; }

        public virtual async Task<bool> ShowViewModel(MvxViewModelRequest request)
        {
            var shown = false;
            await ExecuteOnMainThreadAsync(async () => shown = await Presenter.Show(request), false);
            return shown;
        }

        public virtual async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            var changed = false;
            await ExecuteOnMainThreadAsync(async () => changed = await Presenter.ChangePresentation(hint), false);
            return changed;
        }
    }
}

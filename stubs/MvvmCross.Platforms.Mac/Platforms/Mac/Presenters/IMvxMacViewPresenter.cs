// Stand-in for MvvmCross's Mac presenter contract.
using MvvmCross.Presenters;

namespace MvvmCross.Platforms.Mac.Presenters
{
    public interface IMvxMacViewPresenter : IMvxViewPresenter
    {
    }
}

// Stand-in for MvvmCross's Mac platform: namespaces that callers import but use nothing from, so they have to exist.
namespace MvvmCross.Platforms.Mac.Binding.Views
{
    internal static class MvxMacBindingViewsNamespace
    {
    }
}

namespace MvvmCross.Platforms.Mac.WeakSubscription
{
    internal static class MvxMacWeakSubscriptionNamespace
    {
    }
}

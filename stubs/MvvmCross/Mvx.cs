// Stand-in for MvvmCross's static Mvx entry point: the current IoC container.
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        // Set by MvxIoCProvider.Initialize(); null until a setup (or a test) creates a container.
        public static IMvxIoCProvider IoCProvider { get; internal set; }
    }
}

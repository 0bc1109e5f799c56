// Stand-in for MvvmCross's MvvmCross.Binding.Extensions namespace: nothing in it is used, but
// callers import it, so the namespace has to exist.
namespace MvvmCross.Binding.Extensions
{
    internal static class BindingExtensionsNamespace
    {
    }
}

// Stand-in for MvvmCross's binding layer: the direction a binding carries values in. Default takes the target's own
// default (two-way where the target reports its changes, else one-way).
namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource
    }
}

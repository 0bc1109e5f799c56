// Stand-in for MvvmCross's value combiners: several source values made into one target value. The "and" combiner
// gives true only when every value is true (false for a missing value).
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Binding.Bindings;
using MvvmCross.Converters;

namespace MvvmCross.Binding.Combiners
{
    public interface IMvxValueCombiner
    {
        bool TryCombine(IReadOnlyList<object> values, out object value);
    }

    public class MvxAndValueCombiner : IMvxValueCombiner
    {
        public bool TryCombine(IReadOnlyList<object> values, out object value)
        {
            value = values.All(v => v != MvxBindingConstant.UnsetValue && MvxValueConversion.IsTrue(v));
            return true;
        }
    }
}

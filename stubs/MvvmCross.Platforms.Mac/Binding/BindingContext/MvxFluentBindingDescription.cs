// Stand-in for MvvmCross's fluent binding description: which property of the target (For, else the target type's
// default), which source path on the data context (To, or several through ByCombining), the mode and a converter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Combiners;
using MvvmCross.Converters;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxFluentBindingDescription
        where TTarget : class
    {
        private readonly MvxBindingDescription _description;

        public MvxFluentBindingDescription(TTarget target)
        {
            _description = new MvxBindingDescription { Target = target };
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            _description.TargetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath)
        {
            return For(string.Join(".", MvxPropertyPath.Parse(targetPropertyPath)));
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePropertyPath)
        {
            // The path is split only at dots, so "Items[0].Name" gives "Items[0]" and "Name";
            // MvvmCross's own path parser reads such an indexer as an index step.
            _description.SourcePaths = new List<string[]> { MvxPropertyPath.Parse(sourcePropertyPath) };
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePropertyPath)
        {
            _description.SourcePaths = new List<string[]> { MvxPropertyPath.Parse(sourcePropertyPath) };
            return this;
        }

        // The target gets the combiner's result of all the source values; such a binding is one-way.
        public MvxFluentBindingDescription<TTarget, TSource> ByCombining(IMvxValueCombiner combiner, params Expression<Func<TSource, object>>[] properties)
        {
            _description.Combiner = combiner;
            _description.SourcePaths = properties.Select(p => MvxPropertyPath.Parse(p)).ToList();
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => Mode(MvxBindingMode.OneWay);

        public MvxFluentBindingDescription<TTarget, TSource> TwoWay() => Mode(MvxBindingMode.TwoWay);

        public MvxFluentBindingDescription<TTarget, TSource> OneTime() => Mode(MvxBindingMode.OneTime);

        public MvxFluentBindingDescription<TTarget, TSource> OneWayToSource() => Mode(MvxBindingMode.OneWayToSource);

        public MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode)
        {
            _description.Mode = mode;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            _description.Converter = converter;
            _description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion<TValueConverter>(object converterParameter = null)
            where TValueConverter : IMvxValueConverter
        {
            return WithConversion((IMvxValueConverter)Activator.CreateInstance(typeof(TValueConverter)), converterParameter);
        }

        void IMvxFluentBindingDescription.Apply(IMvxBindingContext context)
        {
            var binding = MvxFullBinding.Create(_description, context.DataContext);
            if (binding != null)
                context.RegisterBinding(_description.Target, binding);
        }
    }
}

// Stand-in for MvvmCross's fluent binding set: collects Bind(...) descriptions and creates the bindings on Apply (or
// Dispose), in the owner's binding context, against its current data context.
using System;
using System.Collections.Generic;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> : IDisposable
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _owner;
        private readonly List<IMvxFluentBindingDescription> _descriptions = new List<IMvxFluentBindingDescription>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget)
            where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            _descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            var context = _owner.BindingContext ??= new MvxBindingContext();
            foreach (var description in _descriptions)
                description.Apply(context);
            _descriptions.Clear();
        }

        public void Dispose()
        {
            Apply();
        }
    }

    internal interface IMvxFluentBindingDescription
    {
        void Apply(IMvxBindingContext context);
    }
}

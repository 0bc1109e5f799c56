// Stand-in for MvvmCross's registry of default binding properties: the target property a Bind(...) without For(...)
// uses, looked up by the target's type and then its base types. The setup fills it (platform defaults, then the app's
// FillBindingNames); without a setup the platform defaults apply.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MvvmCross.Binding.Bindings;
using MvvmCross.Platforms.Mac.Binding;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingNameRegistry
    {
        void AddOrOverwrite(Type type, string name);

        void AddOrOverwrite<TElement>(Expression<Func<TElement, object>> nameExpression);
    }

    public class MvxBindingNameRegistry : IMvxBindingNameRegistry
    {
        private static readonly MvxBindingNameRegistry Fallback = new MvxBindingNameRegistry();
        private readonly Dictionary<Type, string> _names = new Dictionary<Type, string>();

        public MvxBindingNameRegistry()
        {
            MvxMacBindingDefaults.FillBindingNames(this);
        }

        // The registry in the container, else the platform defaults.
        internal static MvxBindingNameRegistry Current
        {
            get
            {
                IMvxBindingNameRegistry registered = null;
                Mvx.IoCProvider?.TryResolve(out registered);
                return registered as MvxBindingNameRegistry ?? Fallback;
            }
        }

        public void AddOrOverwrite(Type type, string name)
        {
            lock (_names)
                _names[type] = name;
        }

        public void AddOrOverwrite<TElement>(Expression<Func<TElement, object>> nameExpression)
        {
            AddOrOverwrite(typeof(TElement), string.Join(".", MvxPropertyPath.Parse(nameExpression)));
        }

        internal string DefaultName(Type type)
        {
            lock (_names)
            {
                for (var t = type; t != null; t = t.BaseType)
                {
                    if (_names.TryGetValue(t, out var name))
                        return name;
                }
            }

            return null;
        }
    }
}

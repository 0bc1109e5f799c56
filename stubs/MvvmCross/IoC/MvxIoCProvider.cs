// Stand-in for MvvmCross's IoC container: type, singleton and lazy-singleton registrations, and
// constructor injection through the greediest public constructor whose parameters all resolve.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MvvmCross.IoC
{
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        // Creates a fresh container, registers it as IMvxIoCProvider and makes it Mvx.IoCProvider.
        // Calling it again replaces every earlier registration (a setup's or a test's reset).
        public static IMvxIoCProvider Initialize()
        {
            // MvvmCross's Initialize returns the existing container when one is already set, but
            // this stub builds a new one on every call.
            var provider = new MvxIoCProvider();
            provider.RegisterSingleton<IMvxIoCProvider>(provider);
            Mvx.IoCProvider = provider;
            return provider;
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_lock)
                return _resolvers.ContainsKey(type);
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            // An unregistered type throws InvalidOperationException here, where MvvmCross throws
            // its own MvxIoCResolveException.
            if (!TryGetResolver(type, out var resolver))
                throw new InvalidOperationException($"No registration for {type.FullName} in the IoC container");

            return resolver();
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = (T)value;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            if (!TryGetResolver(type, out var resolver))
            {
                resolved = null;
                return false;
            }

            resolved = resolver();
            return true;
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException($"Cannot construct {type.FullName}: it is abstract or an interface");

            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);

            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                    continue;

                var arguments = parameters
                    .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                    .ToArray();

                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            // This stub throws InvalidOperationException when no constructor can be used, where
            // MvvmCross reports a type it cannot construct with MvxIoCResolveException.
            throw new InvalidOperationException($"Cannot construct {type.FullName}: no public constructor has all its parameters registered");
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            SetResolver(typeof(TFrom), () => IoCConstruct(typeof(TTo)));
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            SetResolver(typeof(TInterface), () => theObject);
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            RegisterSingleton(typeof(TInterface), theConstructor);
        }

        public void RegisterSingleton(Type interfaceType, Func<object> theConstructor)
        {
            var singleton = new MvxLazySingleton(theConstructor);
            SetResolver(interfaceType, () => singleton.Instance);
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            LazyConstructAndRegisterSingleton(typeof(TInterface), typeof(TType));
        }

        public void LazyConstructAndRegisterSingleton(Type interfaceType, Type implementationType)
        {
            RegisterSingleton(interfaceType, () => IoCConstruct(implementationType));
        }

        public TInterface ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            var instance = (TInterface)IoCConstruct(typeof(TType));
            RegisterSingleton(instance);
            return instance;
        }

        private bool TryGetResolver(Type type, out Func<object> resolver)
        {
            lock (_lock)
                return _resolvers.TryGetValue(type, out resolver);
        }

        private void SetResolver(Type type, Func<object> resolver)
        {
            lock (_lock)
                _resolvers[type] = resolver;
        }
    }
}

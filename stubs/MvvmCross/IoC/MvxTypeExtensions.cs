// Stand-in for MvvmCross's convention registration:
// CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.IoC
{
    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }

        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }
    }

    public static class MvxTypeExtensions
    {
        // Classes that can be built: not abstract, not open generic, with a public constructor.
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            // GetTypes() throws ReflectionTypeLoadException when any type fails to load, while
            // MvvmCross's CreatableTypes reads the types through a helper that catches that
            // exception.
            return assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Where(t => t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Length > 0);
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
        {
            return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        }

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));
        }

        // One instance per implementation type, shared by all its interfaces, built on first Resolve.
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var provider = Mvx.IoCProvider;
            foreach (var pair in pairs)
            {
                if (pair.ServiceTypes.Count == 0)
                    continue;

                var implementationType = pair.ImplementationType;
                var singleton = new MvxLazySingleton(() => provider.IoCConstruct(implementationType));
                foreach (var serviceType in pair.ServiceTypes)
                    provider.RegisterSingleton(serviceType, () => singleton.Instance);
            }
        }
    }
}

// Stand-in for MvvmCross's Mac views container and view creator. The view of a view model is the view controller
// class made for it (IMvxMacView<TViewModel>, e.g. MvxViewController<TViewModel>) in the loaded assemblies that use
// this platform; a view model without a view of its own is shown by the view of its nearest base class, else by the
// class named like it without "Model". A view is made from its storyboard scene ([MvxFromStoryboard], identifier =
// class name), else with its constructor, and gets the request's view model (the instance request's, else one loaded).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AppKit;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Mac.Views
{
    public interface IMvxMacViewCreator
    {
        Type GetViewType(Type viewModelType);

        IMvxMacView CreateView(MvxViewModelRequest request);
    }

    public class MvxMacViewsContainer : IMvxMacViewCreator
    {
        private static readonly MvxMacViewsContainer Fallback = new MvxMacViewsContainer();
        private readonly object _lock = new object();
        private readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();
        private readonly Dictionary<Type, Type> _viewsByViewModel = new Dictionary<Type, Type>();
        private readonly List<Type> _views = new List<Type>();

        // The creator in the container, else one of its own.
        internal static IMvxMacViewCreator Current
        {
            get
            {
                IMvxMacViewCreator registered = null;
                Mvx.IoCProvider?.TryResolve(out registered);
                return registered ?? Fallback;
            }
        }

        /// <summary>
        /// In this stub, a view model with no matching view makes this return null, and CreateView
        /// then throws. The lookup also rescans the loaded assemblies on every call. MvvmCross's
        /// own container instead looks the view up in the mappings registered during setup, and
        /// throws KeyNotFoundException when it finds none.
        /// </summary>
        public virtual Type GetViewType(Type viewModelType)
        {
            lock (_lock)
            {
                ScanLoadedAssemblies();
                for (var t = viewModelType; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (_viewsByViewModel.TryGetValue(t, out var viewType))
                        return viewType;
                }

                var byName = viewModelType.Name.EndsWith("ViewModel", StringComparison.Ordinal)
                    ? viewModelType.Name.Substring(0, viewModelType.Name.Length - "Model".Length)
                    : null;
                return _views.FirstOrDefault(v => v.Name == byName);
            }
        }

        public virtual IMvxMacView CreateView(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType)
                ?? throw new KeyNotFoundException($"Could not find view for {request.ViewModelType.FullName}");
            var view = CreateViewController(viewType) as IMvxMacView
                ?? throw new InvalidOperationException($"{viewType.Name} is not a Mac view (IMvxMacView)");

            view.Request = request;
            view.ViewModel = request is MvxViewModelInstanceRequest { ViewModelInstance: not null } instanceRequest
                ? instanceRequest.ViewModelInstance
                : LoadViewModel(request);
            return view;
        }

        protected virtual NSViewController CreateViewController(Type viewType)
        {
            var storyboard = viewType.GetCustomAttribute<MvxFromStoryboardAttribute>();
            if (storyboard != null)
                return NSStoryboard.FromName(storyboard.StoryboardName ?? viewType.Name, null).InstantiateControllerWithIdentifier(viewType.Name) as NSViewController;

            if (viewType.GetConstructor(Type.EmptyTypes) != null)
                return (NSViewController)Activator.CreateInstance(viewType);

            var handleConstructor = viewType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null)
                ?? throw new InvalidOperationException($"{viewType.Name} has neither a storyboard nor a constructor to make it with");
            return (NSViewController)handleConstructor.Invoke(new object[] { IntPtr.Zero });
        }

        private static IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            IMvxViewModelLoader loader = null;
            if (Mvx.IoCProvider?.TryResolve(out loader) != true)
                loader = new MvxViewModelLoader(Mvx.IoCProvider);
            return loader.LoadViewModel(request);
        }

        private void ScanLoadedAssemblies()
        {
            var platform = typeof(MvxMacViewsContainer).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !_scanned.Add(assembly) || assembly.GetReferencedAssemblies().All(a => a.Name != platform))
                    continue;

                foreach (var type in LoadableTypes(assembly))
                {
                    if (type.IsAbstract || type.ContainsGenericParameters || !typeof(IMvxMacView).IsAssignableFrom(type) || !typeof(NSViewController).IsAssignableFrom(type))
                        continue;

                    _views.Add(type);
                    // Of two views for one view model, the one named after it wins.
                    var viewModelType = ViewModelTypeOf(type);
                    if (viewModelType == null)
                        continue;
                    if (!_viewsByViewModel.TryGetValue(viewModelType, out var existing) || (!IsNamedFor(existing, viewModelType) && IsNamedFor(type, viewModelType)))
                        _viewsByViewModel[viewModelType] = type;
                }
            }
        }

        private static bool IsNamedFor(Type viewType, Type viewModelType) => viewType.Name + "Model" == viewModelType.Name;

        // The most derived TViewModel among the view's IMvxView<TViewModel> interfaces.
        private static Type ViewModelTypeOf(Type viewType)
        {
            var candidates = viewType.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxView<>))
                .Select(i => i.GetGenericArguments()[0])
                .ToList();
            return candidates.FirstOrDefault(c => candidates.All(other => other.IsAssignableFrom(c)));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    public static class MvxCanCreateMacViewExtensions
    {
        public static IMvxMacView CreateViewControllerFor(this IMvxCanCreateMacView view, MvxViewModelRequest request)
        {
            return MvxMacViewsContainer.Current.CreateView(request);
        }
    }
}

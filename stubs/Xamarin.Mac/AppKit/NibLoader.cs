// Stand-in for Xamarin.Mac: what loading a storyboard scene or a nib does, without the files. The object for a name is
// the class registered under it ([Register("Name")] in any loaded assembly, else a class of that name); each [Outlet]
// property of the owner that is still empty gets a new instance of its type (a view outlet is placed in the nib's
// root view); then every new object and the owner get AwakeFromNib. A class that exports "initWithCoder:" is made
// with its NSCoder constructor, as decoding does; others with the handle constructor.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    internal static class NibLoader
    {
        private static readonly ConcurrentDictionary<string, Type> Registered = new ConcurrentDictionary<string, Type>();
        [ThreadStatic] private static HashSet<Type> _decoding;

        public static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return Registered.GetOrAdd(name, n =>
            {
                var types = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                    .Where(t => typeof(NSObject).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                    .ToList();
                return types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == n)
                       ?? types.FirstOrDefault(t => t.Name == n);
            });
        }

        // The one concrete subclass of T whose name ends with the suffix, if exactly one does.
        public static Type FindTypeEndingWith<T>(string suffix)
        {
            if (string.IsNullOrEmpty(suffix)) return null;
            return EndingWith.GetOrAdd((typeof(T), suffix), _ => FindTypesEndingWith<T>(suffix));
        }

        private static readonly ConcurrentDictionary<(Type, string), Type> EndingWith = new ConcurrentDictionary<(Type, string), Type>();

        private static Type FindTypesEndingWith<T>(string suffix)
        {
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.Name.EndsWith(suffix, StringComparison.Ordinal))
                .Take(2).ToList();
            return types.Count == 1 ? types[0] : null;
        }

        public static NSObject Create(Type type)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var coderCtor = type.GetConstructor(all, null, new[] { typeof(NSCoder) }, null);
            _decoding ??= new HashSet<Type>();
            if (coderCtor?.GetCustomAttribute<ExportAttribute>()?.Selector == "initWithCoder:" && _decoding.Add(type))
            {
                try
                {
                    return (NSObject)coderCtor.Invoke(new object[] { new NSCoder() });
                }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine($"[nib] {type.Name}: initWithCoder: failed ({e.InnerException?.Message}); made with the handle constructor");
                }
                finally
                {
                    _decoding.Remove(type);
                }
            }
            var handleCtor = type.GetConstructor(all, null, new[] { typeof(IntPtr) }, null);
            if (handleCtor != null)
                return (NSObject)handleCtor.Invoke(new object[] { IntPtr.Zero });
            return (NSObject)Activator.CreateInstance(type, true);
        }

        // Loads a nib with the owner as File's Owner (which nib makes no difference: its content is the owner's outlets);
        // returns the new top-level objects.
        public static List<NSObject> LoadNib(NSObject owner, NSView root = null)
        {
            var outlets = OutletProperties(owner.GetType()).ToList();
            var rootOutlet = outlets.FirstOrDefault(p => p.Name == "View" && typeof(NSView).IsAssignableFrom(p.PropertyType));
            root ??= owner is NSViewController vc ? vc.View : null;

            var created = new List<NSObject>();
            if (rootOutlet != null && rootOutlet.GetValue(owner) == null)
            {
                var view = Create(rootOutlet.PropertyType);
                rootOutlet.SetValue(owner, view);
                created.Add(view);
            }
            root ??= rootOutlet?.GetValue(owner) as NSView ?? owner as NSView;

            foreach (var p in outlets.Where(p => p != rootOutlet && p.GetValue(owner) == null && p.CanWrite))
            {
                if (p.PropertyType.IsAbstract || p.PropertyType.IsInterface || !typeof(NSObject).IsAssignableFrom(p.PropertyType))
                    continue;
                var obj = Create(p.PropertyType);
                p.SetValue(owner, obj);
                created.Add(obj);
                if (obj is NSView view && view.Superview == null && root != null && !ReferenceEquals(view, root))
                    root.AddSubview(obj is NSTableView || obj is NSCollectionView ? new NSScrollView(view.Frame) { DocumentView = view } : view);
            }

            var tables = created.OfType<NSTableView>().ToList();
            var columns = created.OfType<NSTableColumn>().ToList();
            if (tables.Count == 1)
                foreach (var column in columns) tables[0].AddColumn(column);
            foreach (var table in tables.Where(t => t.TableColumns().Length == 0))
                table.AddColumn(new NSTableColumn());

            foreach (var obj in created) obj.AwakeFromNib();
            owner.AwakeFromNib();
            return created;
        }

        private static IEnumerable<PropertyInfo> OutletProperties(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(NSObject); t = t.BaseType)
                foreach (var p in t.GetProperties(flags))
                    if (p.GetCustomAttribute<OutletAttribute>() != null && p.GetIndexParameters().Length == 0)
                        yield return p;
        }

        // A storyboard scene: the controller registered under the identifier.
        public static NSObject InstantiateController(string storyboard, string identifier)
        {
            var type = FindType(identifier);
            if (type == null)
                throw new InvalidOperationException($"Storyboard ({storyboard}) doesn't contain a controller with identifier '{identifier}'");
            var controller = Create(type);
            switch (controller)
            {
                case NSViewController vc:
                    vc.StoryboardName = storyboard;
                    break;
                case NSWindowController wc:
                    wc.StoryboardName = storyboard;
                    break;
            }
            return controller;
        }

        // A view made from a nib or cell prototype under the identifier (its outlets filled).
        public static NSView MakeView(Type type, string identifier)
        {
            var view = (NSView)Create(type);
            LoadNib(view, view);
            view.Identifier = identifier;
            return view;
        }

        // Nibs carry each view's geometry; without them a decoded view gets a nominal frame of its kind, so that
        // positions and hit tests have an area to work with.
        public static CGRect DecodedFrame(Type viewType)
            => typeof(NSControl).IsAssignableFrom(viewType) ? new CGRect(0, 0, 120, 32) : new CGRect(0, 0, 480, 320);
    }
}

// Stand-in for Xamarin.Mac: what the Objective-C runtime does with selectors here: a message is delivered to the
// method that carries [Export]/[Action] with that selector; an action with no target goes up the responder chain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Foundation;

namespace AppKit
{
    internal static class ObjCDispatch
    {
        private static MethodInfo Find(Type type, string selector)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(flags))
                    if (m.GetCustomAttributes<ExportAttribute>(false).Any(e => e.Selector == selector))
                        return m;
            return null;
        }

        public static bool Invoke(object target, string selector, params object[] args)
        {
            var method = target == null ? null : Find(target.GetType(), selector);
            if (method == null) return false;
            var count = method.GetParameters().Length;
            var call = Enumerable.Range(0, count).Select(i => i < args.Length ? args[i] : null).ToArray();
            try
            {
                method.Invoke(target, call);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        public static bool SendAction(string selector, NSObject target, NSObject sender)
        {
            if (target != null) return Invoke(target, selector, sender);
            return ResponderChain().Any(r => Invoke(r, selector, sender));
        }

        // From the key window's first responder up through views and their controllers, the window, its controller,
        // the application and its delegate.
        private static IEnumerable<NSObject> ResponderChain()
        {
            var app = NSApplication.SharedApplication;
            var window = app.KeyWindow;
            var seen = new HashSet<NSObject>();
            for (var r = window?.FirstResponder ?? (NSResponder)window?.ContentView; r != null && seen.Add(r); r = r.NextResponder)
                yield return r;
            if (window != null)
            {
                yield return window;
                if (window.WindowController != null) yield return window.WindowController;
            }
            yield return app;
            if (app.Delegate is NSObject d) yield return d;
        }
    }
}

// Stand-in for Xamarin.Mac: Foundation.NSObject, the root of every AppKit/Foundation class here.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using AppKit;

namespace Foundation
{
    public class NSObject : IDisposable, INSObjectProtocol
    {
        private static long _lastHandle;
        private Dictionary<string, NSObject> _keyValues;

        public NSObject()
        {
            // Handle is only a running counter starting at 1, not the address of a native object
            // as in Xamarin.Mac.
            Handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
        }

        protected NSObject(IntPtr handle)
        {
            Handle = handle != IntPtr.Zero ? handle : new IntPtr(Interlocked.Increment(ref _lastHandle));
        }

        public IntPtr Handle { get; private set; }

        public bool IsDisposed { get; private set; }

        public virtual string Description => GetType().Name;

        public virtual void AwakeFromNib() { }

        public virtual void PrepareForInterfaceBuilder() { }

        public void InvokeOnMainThread(Action action) => MainLoop.Send(action);

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        // Key-value coding: an [Export]ed property of that name is set or read, otherwise the value is kept by key.
        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            var property = FindExportedProperty(key.ToString());
            if (property != null && property.CanWrite)
            {
                property.SetValue(this, NSObjectConvert.ToManaged(value, property.PropertyType));
                return;
            }
            // An unknown key is stored here, where Foundation's setValue:forKey: raises an
            // undefined-key exception.
            _keyValues ??= new Dictionary<string, NSObject>();
            _keyValues[key.ToString()] = value;
        }

        public virtual NSObject ValueForKey(NSString key)
        {
            var property = FindExportedProperty(key.ToString());
            if (property != null && property.CanRead)
                return FromObject(property.GetValue(this));
            return _keyValues != null && _keyValues.TryGetValue(key.ToString(), out var v) ? v : null;
        }

        private PropertyInfo FindExportedProperty(string key)
        {
            foreach (var p in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var export = p.GetCustomAttribute<ExportAttribute>();
                if (export != null && export.Selector == key)
                    return p;
            }
            return null;
        }

        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null: return null;
                case NSObject o: return o;
                case string s: return new NSString(s);
                case bool b: return NSNumber.FromBoolean(b);
                case int i: return NSNumber.FromInt32(i);
                case long l: return NSNumber.FromInt64(l);
                case float f: return NSNumber.FromFloat(f);
                case double d: return NSNumber.FromDouble(d);
                case nfloat nf: return NSNumber.FromDouble(nf);
                default: return new NSObjectWrapper(obj);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the flag is set and Handle keeps its value, whereas Xamarin.Mac releases the
            // native object and sets Handle to zero.
            IsDisposed = true;
        }
    }

    public interface INSObjectProtocol { }

    // Holds a managed value that has no Foundation counterpart (what NSObject.FromObject gives for other types).
    internal sealed class NSObjectWrapper : NSObject
    {
        public NSObjectWrapper(object value) { Value = value; }
        public object Value { get; }
        public override string ToString() => Value?.ToString();
    }

    internal static class NSObjectConvert
    {
        public static object ToManaged(NSObject value, Type target)
        {
            if (value == null || target.IsInstanceOfType(value))
                return value;
            switch (value)
            {
                case NSNumber n when target == typeof(bool): return n.BoolValue;
                case NSNumber n when target == typeof(int): return n.Int32Value;
                case NSNumber n when target == typeof(double): return n.DoubleValue;
                case NSNumber n when target == typeof(float): return n.FloatValue;
                case NSNumber n when target == typeof(nfloat): return (nfloat)n.DoubleValue;
                case NSObjectWrapper w: return w.Value;
                default: return target == typeof(string) ? value.ToString() : value;
            }
        }
    }
}

// Stand-in for Xamarin.Mac: Foundation collections (NSDictionary, NSMutableDictionary, NSArray, NSIndexSet, NSIndexPath, NSRange).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
    {
        protected readonly Dictionary<NSObject, NSObject> Items = new Dictionary<NSObject, NSObject>();

        public NSDictionary() { }

        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key)
        {
            var d = new NSDictionary();
            d.Items[key] = obj;
            return d;
        }

        public nuint Count => (nuint)Items.Count;
        public NSObject[] Keys => Items.Keys.ToArray();
        public NSObject[] Values => Items.Values.ToArray();

        public virtual NSObject this[NSObject key]
        {
            get => key != null && Items.TryGetValue(key, out var v) ? v : null;
            set => throw new NotSupportedException("NSDictionary is immutable");
        }

        public NSObject this[NSString key] => this[(NSObject)key];
        public NSObject this[string key] => this[(NSObject)new NSString(key)];

        public bool ContainsKey(NSObject key) => Items.ContainsKey(key);

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSMutableDictionary : NSDictionary
    {
        public override NSObject this[NSObject key]
        {
            get => base[key];
            set
            {
                if (value == null) Items.Remove(key);
                else Items[key] = value;
            }
        }

        public override void SetValueForKey(NSObject value, NSString key)
        {
            if (value == null) Items.Remove(key);
            else Items[key] = value;
        }

        public override NSObject ValueForKey(NSString key) => base[key];

        public void Add(NSObject key, NSObject value) => Items[key] = value;
        public void Remove(NSObject key) => Items.Remove(key);
        public void Clear() => Items.Clear();
    }

    public class NSArray : NSObject, IEnumerable<NSObject>
    {
        private readonly List<NSObject> _items;

        public NSArray() { _items = new List<NSObject>(); }

        internal NSArray(IEnumerable<NSObject> items) { _items = new List<NSObject>(items); }

        public nuint Count => (nuint)_items.Count;
        public T GetItem<T>(nuint index) where T : NSObject => (T)_items[(int)index];
        public NSObject this[nuint index] => _items[(int)index];

        public IEnumerator<NSObject> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        protected readonly SortedSet<nuint> Indexes = new SortedSet<nuint>();

        public NSIndexSet() { }
        public NSIndexSet(nuint index) { Indexes.Add(index); }
        /// <summary>
        /// A negative index wraps to a huge unsigned one here, and FromArray does the same;
        /// Xamarin.Mac rejects negative values with an ArgumentException.
        /// </summary>
        public NSIndexSet(nint index) { Indexes.Add((nuint)index); }
        public NSIndexSet(int index) { Indexes.Add((nuint)index); }

        public static NSIndexSet FromArray(int[] items)
        {
            var set = new NSIndexSet();
            foreach (var i in items) set.Indexes.Add((nuint)i);
            return set;
        }

        public nuint Count => (nuint)Indexes.Count;
        // NSNotFound when empty, as in Foundation.
        public nuint FirstIndex => Indexes.Count > 0 ? Indexes.Min : nuint.MaxValue >> 1;
        public bool Contains(nuint index) => Indexes.Contains(index);
        public bool Contains(nint index) => index >= 0 && Indexes.Contains((nuint)index);
        public nuint[] ToArray() => Indexes.ToArray();

        public IEnumerator<nuint> GetEnumerator() => Indexes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSMutableIndexSet : NSIndexSet
    {
        public NSMutableIndexSet() { }
        public NSMutableIndexSet(nuint index) : base(index) { }

        public void Add(nuint index) => Indexes.Add(index);
        public void Add(NSIndexSet other) { foreach (var i in other) Indexes.Add(i); }
        public void Remove(nuint index) => Indexes.Remove(index);
        public void Clear() => Indexes.Clear();
    }

    public class NSIndexPath : NSObject
    {
        private NSIndexPath(nint item, nint section) { Item = item; Section = section; }

        public static NSIndexPath FromItemSection(nint item, nint section) => new NSIndexPath(item, section);

        public nint Item { get; }
        public nint Section { get; }

        public override bool Equals(object obj) => obj is NSIndexPath p && p.Item == Item && p.Section == Section;
        public override int GetHashCode() => HashCode.Combine(Item, Section);
    }

    public struct NSRange
    {
        public nint Location;
        public nint Length;

        public NSRange(nint location, nint length) { Location = location; Length = length; }
        public NSRange(int location, int length) { Location = location; Length = length; }

        public override string ToString() => $"[Location={Location}, Length={Length}]";
    }
}

/*
 * Wraps a sequence of integers in an NSObject so it can be passed where a Foundation object is
 * needed while still enumerating as ints.
 */
using System.Collections;
using System.Collections.Generic;
using Foundation;

namespace Presentation.Mac.Helpers
{
    public class NSIntEnumerable : NSObject, IEnumerable<int>
    {
        private readonly IEnumerable<int> _enumerable;

        public NSIntEnumerable() => _enumerable = new int[0];

        public NSIntEnumerable(int value) : this(new[] { value })
        {
        }

        /// <summary>
        /// Keeps the given reference without copying, so enumeration sees the sequence as it is at
        /// that moment; the parameterless form enumerates nothing.
        /// </summary>
        public NSIntEnumerable(IEnumerable<int> list) => _enumerable = list;

        public IEnumerator<int> GetEnumerator() => _enumerable.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

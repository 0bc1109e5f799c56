/*
 * A key and value pair whose parts can both be set, and which can be deconstructed into a tuple or
 * into two out variables.
 */
namespace Presentation.Mac.Helpers.MvvmCross
{
    public struct MutableKeyValuePair<TKey, TValue>
    {
        /// <summary>
        /// True only when both parts are null; for a non-nullable value type the null test is
        /// always false, so IsEmpty is false too.
        /// </summary>
        public bool IsEmpty => Key == null && Value == null;

        public TKey Key { get; set; }

        public TValue Value { get; set; }

        public MutableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;

        }

        public void Deconstruct(out TKey key, out TValue value)
        {
            key = Key;
            value = Value;
        }
        public (TKey, TValue) Deconstruct() => (Key, Value);
    }
}

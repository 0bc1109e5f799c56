// Stand-in for Xamarin.Mac: ObjCRuntime.Selector, a named message (e.g. "insertNewline:").
namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name) { Name = name; }

        public string Name { get; }

        public override bool Equals(object obj) => obj is Selector s && s.Name == Name;
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
        public override string ToString() => Name;
    }
}

// Stand-in for Xamarin.Mac: ObjCRuntime constants, exception and the [Preserve] linker hint.
using System;

namespace ObjCRuntime
{
    public static class Constants
    {
        public const string FoundationLibrary = "/System/Library/Frameworks/Foundation.framework/Foundation";
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Foundation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool Conditional;
    }
}

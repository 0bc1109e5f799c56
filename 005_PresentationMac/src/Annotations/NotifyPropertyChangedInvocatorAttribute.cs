using System;

namespace Presentation.Mac.Annotations
{
    /// <summary>
    /// Marks a method that raises PropertyChanged for the property named by its argument, so
    /// analysers can treat calls to it as change notifications. It has no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}

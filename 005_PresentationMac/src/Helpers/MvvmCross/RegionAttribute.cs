/*
 * MvvmCross presentation attribute that names the region a view class is shown in, with a flag to
 * skip navigation.
 */
using System;
using MvvmCross.IoC;
using MvvmCross.Presenters.Attributes;

namespace Presentation.Mac.Helpers.MvvmCross
{
    /// <summary>
    /// Inherited is false, so a subclass gets no region from its base and must carry its own
    /// attribute.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class, Inherited = false)]
    public sealed class RegionAttribute : MvxBasePresentationAttribute
    {
        public string Name { get; }

        public bool SkipNavigation { get; set; } = false;

        public RegionAttribute(string regionName)
        {
            Name = regionName;
        }
    }
}

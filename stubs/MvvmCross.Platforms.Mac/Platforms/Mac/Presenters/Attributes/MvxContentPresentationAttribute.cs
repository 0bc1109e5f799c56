// Stand-in for MvvmCross's Mac presentation attributes: show the view as the content of an open window (the one with
// that identifier, else the key window).
using System;
using MvvmCross.Presenters.Attributes;

namespace MvvmCross.Platforms.Mac.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxContentPresentationAttribute : MvxBasePresentationAttribute
    {
        public string WindowIdentifier { get; set; }
    }
}

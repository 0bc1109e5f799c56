// Stand-in for MvvmCross's Mac presentation attributes: show the view as a sheet on an open window (the one with that
// identifier, else the key window, which may itself be a sheet).
using System;
using MvvmCross.Presenters.Attributes;

namespace MvvmCross.Platforms.Mac.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxSheetPresentationAttribute : MvxBasePresentationAttribute
    {
        public string WindowIdentifier { get; set; }
    }
}

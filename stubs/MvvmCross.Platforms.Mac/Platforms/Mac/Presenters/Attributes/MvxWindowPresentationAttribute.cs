// Stand-in for MvvmCross's Mac presentation attributes: show the view as the content of a new window, made by the
// window controller of that name in the storyboard (else a plain window), with an identifier and an optional size.
using System;
using MvvmCross.Presenters.Attributes;

namespace MvvmCross.Platforms.Mac.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxWindowPresentationAttribute : MvxBasePresentationAttribute
    {
        public const double DefaultWidth = 800;
        public const double DefaultHeight = 600;

        public MvxWindowPresentationAttribute(string windowControllerName = null, string storyboardName = null)
        {
            WindowControllerName = windowControllerName;
            StoryboardName = storyboardName;
        }

        public string WindowControllerName { get; set; }

        public string StoryboardName { get; set; }

        // The window's identifier; by default the view controller's class name.
        public string Identifier { get; set; }

        public double PositionX { get; set; } = 200;

        public double PositionY { get; set; } = 200;

        // 0 keeps the storyboard window's size (a plain window gets the default size).
        public double Width { get; set; }

        public double Height { get; set; }
    }
}

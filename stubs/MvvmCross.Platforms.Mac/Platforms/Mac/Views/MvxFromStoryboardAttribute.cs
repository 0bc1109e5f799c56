// Stand-in for MvvmCross's Mac platform: marks a view controller as a scene of a storyboard (by default the one named
// like the class); the scene's identifier is the class name.
using System;

namespace MvvmCross.Platforms.Mac.Views
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFromStoryboardAttribute : Attribute
    {
        public MvxFromStoryboardAttribute(string storyboardName = null)
        {
            StoryboardName = storyboardName;
        }

        public string StoryboardName { get; }
    }
}

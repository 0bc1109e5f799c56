/*
 * MvvmCross messenger message with no payload beyond its sender; the type itself is the signal.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class AppWillMiniaturizeMessage : MvxMessage
    {
        public AppWillMiniaturizeMessage(object sender)
            : base(sender)
        {
        }
    }
}

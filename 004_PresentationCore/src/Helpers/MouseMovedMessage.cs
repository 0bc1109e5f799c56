/*
 * Messenger message with no payload; only the sender travels with it.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class MouseMovedMessage : MvxMessage
    {
        public MouseMovedMessage(object sender)
            : base(sender)
        {
        }
    }
}

/*
 * Payload-free messenger message; subscribers get only the sender, signalling sleep.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class SleepMessage : MvxMessage
    {
        public SleepMessage(object sender) : base(sender)
        {
        }
    }
}

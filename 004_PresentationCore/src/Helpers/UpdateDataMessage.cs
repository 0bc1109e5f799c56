/*
 * Payload-free messenger message; subscribers get only the sender, signalling a data update.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class UpdateDataMessage : MvxMessage
    {
        public UpdateDataMessage(object sender) : base(sender)
        {
        }
    }
}

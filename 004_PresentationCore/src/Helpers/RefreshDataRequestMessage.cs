/*
 * Messenger message with no payload beyond its sender, asking subscribers to refresh data.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class RefreshDataRequestMessage : MvxMessage
    {
        public RefreshDataRequestMessage(object sender) : base(sender)
        {
        }
    }
}

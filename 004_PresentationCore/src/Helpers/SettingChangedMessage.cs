/*
 * Payload-free messenger message signalling a setting change; only the sender travels with it.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class SettingChangedMessage : MvxMessage
    {
        public SettingChangedMessage(object sender) : base(sender)
        {
        }
    }
}

/*
 * Messenger message about a paginator's state. A new message means enabled and visible until the
 * sender changes the settable flags.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class PaginatorMessage : MvxMessage
    {
        public PaginatorMessage(object sender) : base(sender)
        {
            Enable = true;
            Hidden = false;
        }

        public bool Enable { get; set; }
        public bool Hidden { get; set; }
    }
}

/*
 * Messenger message publishing a new page size, which is read-only after construction; the
 * constructor does not check the value.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class PaginatorPageSizeChangedMessage : MvxMessage
    {
        public PaginatorPageSizeChangedMessage(object sender, int pageSize) : base(sender)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; }
    }
}

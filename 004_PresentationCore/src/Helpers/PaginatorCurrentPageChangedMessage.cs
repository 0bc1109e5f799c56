/*
 * Messenger message reporting a paginator page change; the new page number is fixed at
 * construction.
 */
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class PaginatorCurrentPageChangedMessage : MvxMessage
    {
        public PaginatorCurrentPageChangedMessage(object sender, int currentPage)
            : base(sender)
        {
            CurrentPage = currentPage;
        }

        public int CurrentPage { get; }
    }
}

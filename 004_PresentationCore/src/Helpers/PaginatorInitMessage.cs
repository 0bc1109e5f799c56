/*
 * Messenger message that carries a PaginationInfo from its sender, so subscribers can set up
 * paging; the info is fixed at construction.
 */
using Domain;
using MvvmCross.Plugin.Messenger;

namespace Presentation.Core.Helpers
{
    public class PaginatorInitMessage : MvxMessage
    {
        public PaginatorInitMessage(object sender, PaginationInfo paginationInfo) : base(sender)
        {
            PaginationInfo = paginationInfo;
        }

        public PaginationInfo PaginationInfo { get; }
    }
}

using Foundation;
using Presentation.Mac.Controls;

namespace Presentation.Mac.Views.PostLogin
{
    partial class TablePaginatorView
    {
        [Outlet]
        TablePaginator Paginator { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (Paginator != null)
            {
                Paginator.Dispose();
                Paginator = null;
            }
        }
    }
}

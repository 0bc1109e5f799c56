using AppKit;
using Foundation;
using Presentation.Mac.Controls;
using Presentation.Mac.Views.PostLogin.Helpers.Cells;

namespace Presentation.Mac.Views.PostLogin.CustomerUser
{
    partial class CustomerAppsView
    {
        [Outlet]
        ConnectCell AppsViewContainer { get; set; }

        [Outlet]
        FenleLioButton BackButton { get; set; }

        [Outlet]
        NSTextField MyAppsLabel { get; set; }

        [Outlet]
        FenleLioTextField SearchTextField { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (AppsViewContainer != null)
            {
                AppsViewContainer.Dispose();
                AppsViewContainer = null;
            }

            if (BackButton != null)
            {
                BackButton.Dispose();
                BackButton = null;
            }

            if (SearchTextField != null)
            {
                SearchTextField.Dispose();
                SearchTextField = null;
            }

            if (MyAppsLabel != null)
            {
                MyAppsLabel.Dispose();
                MyAppsLabel = null;
            }
        }
    }
}

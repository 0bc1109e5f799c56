using AppKit;
using Foundation;
using Presentation.Mac.Controls;

namespace Presentation.Mac.Views.PostLogin.CustomerUser
{
    partial class CustomerMachinesView
    {
        [Outlet]
        NSTextField AllComputersLabel { get; set; }

        [Outlet]
        FenleLioTextField FilterTextField { get; set; }

        [Outlet]
        NSLayoutConstraint FilterTextFieldWidthConstraint { get; set; }

        [Outlet]
        FenleLioButton GeneralMyAppsButton { get; set; }

        [Outlet]
        NSView MachinesViewContainer { get; set; }

        [Outlet]
        FenleLioButton MyAppsButton { get; set; }

        [Outlet]
        FenleLioTextField SearchTextField { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (AllComputersLabel != null)
            {
                AllComputersLabel.Dispose();
                AllComputersLabel = null;
            }

            if (FilterTextField != null)
            {
                FilterTextField.Dispose();
                FilterTextField = null;
            }

            if (FilterTextFieldWidthConstraint != null)
            {
                FilterTextFieldWidthConstraint.Dispose();
                FilterTextFieldWidthConstraint = null;
            }

            if (GeneralMyAppsButton != null)
            {
                GeneralMyAppsButton.Dispose();
                GeneralMyAppsButton = null;
            }

            if (MachinesViewContainer != null)
            {
                MachinesViewContainer.Dispose();
                MachinesViewContainer = null;
            }

            if (MyAppsButton != null)
            {
                MyAppsButton.Dispose();
                MyAppsButton = null;
            }

            if (SearchTextField != null)
            {
                SearchTextField.Dispose();
                SearchTextField = null;
            }
        }
    }
}

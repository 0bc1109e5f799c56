using AppKit;
using Foundation;

using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Controls.PullUpButtonControl;

namespace Presentation.Mac.Views.PostLogin
{
    partial class PostLoginShellView
    {
        [Outlet]
        private NSImageView BackgroundImage { get; set; }

        [Outlet]
        private NSView BottomContainerView { get; set; }

        [Outlet]
        private PullUpButton ConnectWithUsButton { get; set; }

        [Outlet]
        private PullUpButton ContactButton { get; set; }

        [Outlet]
        private NSLayoutConstraint ContentTopConstraint { get; set; }

        [Outlet]
        private NSTextField CopyrightLabel { get; set; }

        [Outlet]
        private BaseNsButton CustomerDomainsButton { get; set; }

        [Outlet]
        private NSImageView LogoImage { get; set; }

        [Outlet]
        private NSView MainContainerView { get; set; }

        [Outlet]
        private NSView MainView { get; set; }

        [Outlet]
        private BaseNsButton MyDomainsButton { get; set; }

        [Outlet]
        private NSTextField PoweredByLabel { get; set; }

        [Outlet]
        private NSLayoutConstraint RefreshDataContainerTrailingConstraint { get; set; }

        [Outlet]
        private NSView RefreshDataContainerView { get; set; }

        [Outlet]
        private NSLayoutConstraint SpaceBtwContactAndConnect { get; set; }

        [Outlet]
        private NSLayoutConstraint SpaceBtwContactAndSupport { get; set; }

        [Outlet]
        private NSLayoutConstraint SpaceBtwSupportAndConnect { get; set; }

        [Outlet]
        private PullUpButton SupportButton { get; set; }

        [Outlet]
        private NSView TabsView { get; set; }

        [Outlet]
        private NSView TimeoutContainerView { get; set; }

        [Outlet]
        private NSView UserProfileContainerView { get; set; }

        [Outlet]
        private NSTextField VersionLabel { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (BackgroundImage != null)
            {
                BackgroundImage.Dispose();
                BackgroundImage = null;
            }

            if (BottomContainerView != null)
            {
                BottomContainerView.Dispose();
                BottomContainerView = null;
            }

            if (ConnectWithUsButton != null)
            {
                ConnectWithUsButton.Dispose();
                ConnectWithUsButton = null;
            }

            if (ContactButton != null)
            {
                ContactButton.Dispose();
                ContactButton = null;
            }

            if (ContentTopConstraint != null)
            {
                ContentTopConstraint.Dispose();
                ContentTopConstraint = null;
            }

            if (CopyrightLabel != null)
            {
                CopyrightLabel.Dispose();
                CopyrightLabel = null;
            }

            if (LogoImage != null)
            {
                LogoImage.Dispose();
                LogoImage = null;
            }

            if (MainContainerView != null)
            {
                MainContainerView.Dispose();
                MainContainerView = null;
            }

            if (MainView != null)
            {
                MainView.Dispose();
                MainView = null;
            }

            if (PoweredByLabel != null)
            {
                PoweredByLabel.Dispose();
                PoweredByLabel = null;
            }

            if (RefreshDataContainerTrailingConstraint != null)
            {
                RefreshDataContainerTrailingConstraint.Dispose();
                RefreshDataContainerTrailingConstraint = null;
            }

            if (RefreshDataContainerView != null)
            {
                RefreshDataContainerView.Dispose();
                RefreshDataContainerView = null;
            }

            if (SpaceBtwContactAndConnect != null)
            {
                SpaceBtwContactAndConnect.Dispose();
                SpaceBtwContactAndConnect = null;
            }

            if (SpaceBtwContactAndSupport != null)
            {
                SpaceBtwContactAndSupport.Dispose();
                SpaceBtwContactAndSupport = null;
            }

            if (SpaceBtwSupportAndConnect != null)
            {
                SpaceBtwSupportAndConnect.Dispose();
                SpaceBtwSupportAndConnect = null;
            }

            if (SupportButton != null)
            {
                SupportButton.Dispose();
                SupportButton = null;
            }

            if (TabsView != null)
            {
                TabsView.Dispose();
                TabsView = null;
            }

            if (TimeoutContainerView != null)
            {
                TimeoutContainerView.Dispose();
                TimeoutContainerView = null;
            }

            if (UserProfileContainerView != null)
            {
                UserProfileContainerView.Dispose();
                UserProfileContainerView = null;
            }

            if (VersionLabel != null)
            {
                VersionLabel.Dispose();
                VersionLabel = null;
            }

            if (CustomerDomainsButton != null)
            {
                CustomerDomainsButton.Dispose();
                CustomerDomainsButton = null;
            }

            if (MyDomainsButton != null)
            {
                MyDomainsButton.Dispose();
                MyDomainsButton = null;
            }
        }
    }
}

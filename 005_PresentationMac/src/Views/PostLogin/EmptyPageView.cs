/*
 * Shows a placeholder page for a screen with nothing to list: a title, a centered description that
 * can hold a clickable link, and a confirm button. Setting Type drives the whole page. Its setter
 * rebuilds the description and then the title from switches over EmptyPageType, so Type must be
 * set only after the outlets are connected; ViewDidLoad does this by assigning the enum's default
 * value. The confirm button forwards to ButtonCommand, and a link click in the description reaches
 * LinkClicked through the exported text view delegate selector and runs LinkCommand. The owner
 * assigns both commands.
 */
using System;
using System.Windows.Input;
using AppKit;
using Application.Context;
using Common.Enums;
using Foundation;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Views.PostLogin
{
    [Register("EmptyPageView")]
    public partial class EmptyPageView : NSViewController, INSTextViewDelegate
    {
        /// <summary>
        /// Backing field for Type. The property setter is the only writer in this class, so every
        /// change also refreshes both labels.
        /// </summary>
        EmptyPageType _type;

        public EmptyPageView(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Runs with a null parameter when the confirm button is activated. It may stay null,
        /// because ConfirmButtonOnActivated calls it with ?.
        /// </summary>
        public ICommand ButtonCommand { get; set; }

        /// <summary>
        /// Runs with a null parameter on any link click in the description, whatever link or
        /// character index was clicked.
        /// </summary>
        public ICommand LinkCommand { get; set; }

        public EmptyPageType Type
        {
            get => _type;
            // Each assignment re-renders both labels, even when the new value equals the old one,
            // because nothing compares the values before writing.
            set
            {
                // Written before either helper runs, because SetDescription and SetTitle switch on
                // Type and would otherwise render the previous value.
                _type = value;
                SetDescription();
                SetTitle();
            }
        }

        [Outlet]
        FenleLioButton ConfirmButton { get; set; }

        [Outlet]
        NSTextField DescriptionLabel { get; set; }

        [Outlet]
        NSTextField TitleLabel { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            InitializeUI();

            // Renders the page for the enum's default value, so the labels show that case's text
            // until the owner sets another Type. This must come after InitializeUI, which lets the
            // description show links.
            Type = default(EmptyPageType);
            // The button runs an MvvmCross command that wraps ConfirmButtonOnActivated instead of
            // being bound to ButtonCommand directly. ButtonCommand can therefore be assigned or
            // replaced after load, and its current value is read at each press.
            ConfirmButton.Command = new MvvmCross.Commands.MvxCommand(ConfirmButtonOnActivated);
        }

        void ConfirmButtonOnActivated()
        {
            ButtonCommand?.Execute(null);
        }

        void InitializeUI()
        {
            // The button starts hidden, and nothing in this class sets Hidden back to false, so
            // ButtonCommand is reached only if the owner shows the button.
            ConfirmButton.Hidden = true;
            ConfirmButton.Title = "Proceed to FenleLio";
            ConfirmButton.FontSize = 13;

            FixForLinksWorks();
        }

        void FixForLinksWorks()
        {
            // An NSTextField treats link attributes as clickable only when it is selectable and
            // allows text attributes. Editable stays false so the user still cannot change the
            // text.
            DescriptionLabel.Selectable = true;
            DescriptionLabel.Editable = false;
            DescriptionLabel.AllowsEditingTextAttributes = true;
        }

        /// <summary>
        /// Writes the title for the current Type into TitleLabel. Any EmptyPageType value not listed
        /// here leaves the previous title on screen.
        /// </summary>
        void SetTitle()
        {
            switch (Type)
            {
                case EmptyPageType.NoDomainApps:
                    TitleLabel.StringValue = "No apps reporting in";
                    break;

                case EmptyPageType.NoWorkSpaceCustomerUser:
                    TitleLabel.StringValue = "Welcome to FenleLio!";
                    break;

                case EmptyPageType.NoWorkSpaceCustomerAdmin:
                    TitleLabel.StringValue = "Welcome to FenleLio!";
                    break;

                case EmptyPageType.NoSentryCustomerAdmin:
                case EmptyPageType.NoSentrySpAdminUser:
                case EmptyPageType.NoDesktopsPersonalUser:
                case EmptyPageType.NoDesktopsBusinessUser:
                case EmptyPageType.NoMyDomainsSpAdminUser:
                    TitleLabel.StringValue = "No computers reporting in";
                    break;

                case EmptyPageType.NoCustomerDomainsSpAdminUser:
                    TitleLabel.StringValue = "No Customer Domains Added";
                    break;

                case EmptyPageType.NoDomainDesktopsAndUsers:
                    TitleLabel.StringValue = "No data reporting in";
                    break;

                case EmptyPageType.NoDomainDesktops:
                    TitleLabel.StringValue = "No computers reporting in";
                    break;

                case EmptyPageType.NoAppsAssignmentsOnWeb:
                case EmptyPageType.NoApps:
                    TitleLabel.StringValue = "No apps";
                    break;

                case EmptyPageType.NoComputersAssigned:
                    TitleLabel.StringValue = "No computers assigned";
                    break;

                case EmptyPageType.NoAppsAssigned:
                    TitleLabel.StringValue = "No apps assigned";
                    break;
            }
        }

        void SetDescription()
        {
            // Starts as an empty attributed string, so a Type that no case below handles clears
            // the description. SetTitle differs here: it keeps its old text for such a Type.
            NSAttributedString attributedString = new NSAttributedString();
            // A fresh builder on each call. Each case appends regular or bold 16-point runs and
            // optional links, sets centered alignment and calls Build.
            var sb = new AttributedStringHelper();

            switch (Type)
            {
                case EmptyPageType.NoDomainApps:
                    // Link runs get the shared link color and a bold font. The click is not routed
                    // by URL in this class, because LinkClicked ignores which link was hit and
                    // only runs LinkCommand.
                    attributedString = sb
                        .Add("Please check Active Directory or ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .AddLink("add apps", "https://www.fenlelio.example/docs/addapp", DesignHelper.Colors.Link, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoWorkSpaceCustomerUser:
                    // The text before Environment.NewLine forms the first line, and the second Add
                    // starts the next line of the same centered paragraph.
                    attributedString = sb
                        .Add("No workspace resources have been assigned to you." + Environment.NewLine, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .Add("Please contact your company administrator for assistance", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoWorkSpaceCustomerAdmin:
                    attributedString = sb
                        .Add("No workspace resources have been assigned to you." + Environment.NewLine, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .Add("Complete assignments on Web.", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoDesktopsPersonalUser:
                    // The personal and business cases differ only in the bold plan word. Regular
                    // and bold runs alternate so that only that word and the final word are
                    // emphasized.
                    attributedString = sb
                        .Add("Your desktops will appear here after you've successfully" + Environment.NewLine, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .Add("completed all the FenleLio ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .Add("BASIC", DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .Add(" onboarding steps on ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .Add("Web", DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoDesktopsBusinessUser:
                    attributedString = sb
                        .Add("Your desktops will appear here after you've successfully" + Environment.NewLine, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .Add("completed all the FenleLio ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .Add("BUSINESS", DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .Add(" onboarding steps on ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .Add("Web", DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoMyDomainsSpAdminUser:
                    // The text depends on the signed-in user's domain origin, read from the
                    // application context at the moment Type is set. If the origin changes later,
                    // the description stays as it was until Type is assigned again.
                    attributedString = ApplicationContext.Instance.UserInfo.DomainOrigin == DomainOrigin.FenleLio ?
                        sb
                        .Add("Please ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .AddLink("add FenleLio SecureConnect", "https://www.fenlelio.example/docs/addsecureconnect", DesignHelper.Colors.Link, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build() :
                        sb
                        .Add("Please check Active Directory or ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .AddLink("add computers", "https://www.fenlelio.example", DesignHelper.Colors.Link, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoSentryCustomerAdmin:
                // Both admin kinds share one description here and one title in SetTitle.
                case EmptyPageType.NoSentrySpAdminUser:
                    attributedString = sb
                        .Add("Complete domain onboarding with ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .AddLink("Sentry installation", "https://www.fenlelio.example/docs/installsentry", DesignHelper.Colors.Link, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoCustomerDomainsSpAdminUser:
                    attributedString = sb
                        .Add("Please add ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .AddLink("customer domains", "https://www.fenlelio.example/docs/addcustomerdomain", DesignHelper.Colors.Link, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoDomainDesktopsAndUsers:
                    attributedString = sb
                        .Add("Please check Active Directory or ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .AddLink("add computers & users", "https://www.fenlelio.example", DesignHelper.Colors.Link, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoDomainDesktops:
                    attributedString = sb
                        .Add("Please check Active Directory or ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .AddLink("add computers", "https://www.fenlelio.example", DesignHelper.Colors.Link, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoComputersAssigned:
                    attributedString = sb
                        .Add("Change view or ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .AddLink("Manage assignments", "https://www.fenlelio.example", DesignHelper.Colors.Link, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoAppsAssignmentsOnWeb:
                    // These last cases add no link run, so LinkClicked cannot fire for them.
                    attributedString = sb
                        .Add("Please proceed with Resource Assignments on Web", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoApps:
                    attributedString = sb
                        .Add("No apps. Please go to Resource Assignments in order to manage applications", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;

                case EmptyPageType.NoAppsAssigned:
                    attributedString = sb
                        .Add("Please contact your company administrator for assistance", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                        .SetAlignment(NSTextAlignment.Center)
                        .Build();
                    break;
            }

            // Replaces the whole label contents, including the centered alignment that the builder
            // set.
            DescriptionLabel.AttributedStringValue = attributedString;
        }

        [Export("textView:clickedOnLink:atIndex:")]
        [Preserve(Conditional = true)]
        public bool LinkClicked(NSTextView textView, NSObject link, nuint charIndex)
        {
            LinkCommand.Execute(null);
            return false;
        }

        void ReleaseDesignerOutlets()
        {
            // Disposes each connected outlet and clears its property. The null checks make any
            // later call do nothing.
            if (TitleLabel != null)
            {
                TitleLabel.Dispose();
                TitleLabel = null;
            }

            if (DescriptionLabel != null)
            {
                DescriptionLabel.Dispose();
                DescriptionLabel = null;
            }

            if (ConfirmButton != null)
            {
                ConfirmButton.Dispose();
                ConfirmButton = null;
            }
        }
    }
}

/*
 * Table controller for customer domains, with Domain, Computers, Applications and Users columns.
 * The constructor installs the data source and delegate. ViewDidLoad titles the columns, makes
 * only Domain sortable, fixes the column order and marks Domain as sorted ascending.
 * ViewWillAppear then right-aligns every header except the leftmost. No width floors are
 * overridden here, so the base controller's values apply.
 */
using System;
using AppKit;
using Foundation;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.TableDataSource;
using Domain.CustomerDomain;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableViews
{
    [Register("DomainsView")]
    public class DomainsView : BaseTableViewController<CustomerDomain>, ITableView
    {
        /// <summary>
        /// The data source and delegate are get-only properties, so they can only be set here.
        /// </summary>
        public DomainsView(IntPtr handle) : base(handle)
        {
            TableViewDataSource = new DomainsTableDataSource();
            TableViewDelegate = new DomainsTableDelegate();
        }

        /// <summary>
        /// Refers to the outlet, so it stays null until the storyboard connects it.
        /// </summary>
        protected override NSTableView TableView => DomainsTableView;

        protected override BaseTableViewDataSource<CustomerDomain> TableViewDataSource { get; }

        protected override BaseTableViewDelegate<CustomerDomain> TableViewDelegate { get; }

        public NSTableColumn[] Columns { get; private set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The array order is the display order that the reordering loop below enforces.
            Columns = new NSTableColumn[] { DomainColumn, ComputersColumn, ApplicationsColumn, UsersColumn };
            // Without the storyboard the columns come untitled; the delegate picks each cell by
            // its column's title, and the sort by the column's key ...
            DomainColumn.Title = "Domain";
            // Only Domain gets a sort prototype; the other three headers carry no sort descriptor
            // and clicking them does not reorder the rows.
            DomainColumn.SortDescriptorPrototype = new NSSortDescriptor("Domain", true);
            ComputersColumn.Title = "Computers";
            ApplicationsColumn.Title = "Applications";
            UsersColumn.Title = "Users";
            // ... and in the order of Columns, which is the storyboard's.
            foreach (var column in Columns)
            {
                // Removing and re-adding each column appends it at the end, leaving the table in
                // the Columns array order.
                DomainsTableView.RemoveColumn(column);
                DomainsTableView.AddColumn(column);
            }

            // Marks Domain as sorted ascending from the start.
            ShowSorting(DomainColumn, true);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Skips the leftmost column, which after ViewDidLoad is Domain, so its header keeps
            // its original styling.
            bool first = true;
            // Reads the table's live column list, so it depends on the reordering in ViewDidLoad
            // to know which column comes first.
            foreach (var column in TableView.TableColumns())
            {
                if (first)
                {
                    first = false;
                    continue;
                }
                // Headers that are not FenleLioHeaderCell are left unchanged.
                if (column.HeaderCell is FenleLioHeaderCell cell)
                    cell.AttributedStringValue = new AttributedStringHelper().Add(cell.Title, NSColor.FromRgba(0.34f, 0.44f, 0.529f, 1f), DesignHelper.Font.CTIBMPlexSans(FontType.Medium, 16))
                                                      .SetAlignment(NSTextAlignment.Right)
                                                      .Build();
            }

        }

        [Outlet]
        private NSTableColumn ApplicationsColumn { get; set; }

        [Outlet]
        private NSTableColumn ComputersColumn { get; set; }

        [Outlet]
        private NSTableColumn DomainColumn { get; set; }

        [Outlet]
        private NSTableView DomainsTableView { get; set; }

        [Outlet]
        private NSTableColumn UsersColumn { get; set; }

        /// <summary>
        /// Disposes each outlet and nulls it; the null checks make a second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (DomainsTableView != null)
            {
                DomainsTableView.Dispose();
                DomainsTableView = null;
            }

            if (DomainColumn != null)
            {
                DomainColumn.Dispose();
                DomainColumn = null;
            }

            if (ComputersColumn != null)
            {
                ComputersColumn.Dispose();
                ComputersColumn = null;
            }

            if (ApplicationsColumn != null)
            {
                ApplicationsColumn.Dispose();
                ApplicationsColumn = null;
            }

            if (UsersColumn != null)
            {
                UsersColumn.Dispose();
                UsersColumn = null;
            }
        }

    }
}

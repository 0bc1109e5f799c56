/*
 * Table controller for published apps: the constructor installs its data source and delegate,
 * ViewDidLoad titles the columns, gives the sortable ones their sort keys, puts the columns in a
 * fixed order and marks the initial sort, and ViewWillAppear widens and restyles the Group Name
 * column each time the view shows. ReleaseDesignerOutlets disposes the storyboard outlets.
 */
using System;
using AppKit;
using Foundation;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.TableDataSource;
using Domain.PublishedApp;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableViews
{
    [Register("AppsView")]
    public class AppsView : BaseTableViewController<CustomerPublishedApp>, ITableView
    {
        /// <summary>
        /// Overrides the base controller's width floors; the first column gets a larger one than
        /// the rest.
        /// </summary>
        protected override int MinColumnWidth => 140;
        protected override int MinFirstColumnWidth => 480;

        public AppsView(IntPtr handle) : base(handle)
        {
            // These properties are get-only, so the constructor is the only place they can be
            // assigned.
            TableViewDataSource = new AppsTableDataSource();
            TableViewDelegate = new AppsTableDelegate();
        }
        /// <summary>
        /// Backed by the storyboard outlet, so it is null until the outlets are connected.
        /// </summary>
        protected override NSTableView TableView => AppsTableView;

        protected override BaseTableViewDataSource<CustomerPublishedApp> TableViewDataSource { get; }

        protected override BaseTableViewDelegate<CustomerPublishedApp> TableViewDelegate { get; }

        public NSTableColumn[] Columns { get; private set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Connect is the third column and gets neither a title nor a sort prototype here, so
            // it cannot be sorted.
            Columns = new NSTableColumn[] { NameColumn, GroupNameColumn, ConnectColumn };
            // Without the storyboard the columns come untitled; the delegate picks each cell by
            // its column's title, and the sort by the column's key ...
            NameColumn.Title = "Name";
            // The key "Name" must match the case in AppsTableDataSource.Sort; a mismatched key
            // falls to its default branch and no sort happens.
            NameColumn.SortDescriptorPrototype = new NSSortDescriptor("Name", true);
            GroupNameColumn.Title = "Group Name";
            GroupNameColumn.SortDescriptorPrototype = new NSSortDescriptor("GroupName", true);
            // ... and in the order of Columns, which is the storyboard's.
            foreach (var column in Columns)
            {
                // Removing a column and adding it back appends it at the end, so after the loop
                // the table's columns follow the Columns array from left to right.
                AppsTableView.RemoveColumn(column);
                AppsTableView.AddColumn(column);
            }

            // Shows Name as sorted ascending before the user clicks any header.
            ShowSorting(NameColumn, true);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Set on every appearance, with MinWidth equal to Width, so the Group Name column
            // starts at 250 points and cannot shrink below that.
            GroupNameColumn.Width = 250f;
            GroupNameColumn.MinWidth = 250f;

            // Only a FenleLioHeaderCell header is restyled: its own title is redrawn left-aligned
            // in a fixed color at medium weight, size 16.
            if (GroupNameColumn.HeaderCell is FenleLioHeaderCell cell)
                cell.AttributedStringValue = new AttributedStringHelper().Add(cell.Title, NSColor.FromRgba(0.34f, 0.44f, 0.529f, 1f), DesignHelper.Font.CTIBMPlexSans(FontType.Medium, 16))
                                                  .SetAlignment(NSTextAlignment.Left)
                                                  .Build();
        }

        [Outlet]
        private NSTableView AppsTableView { get; set; }

        [Outlet]
        private NSTableColumn ConnectColumn { get; set; }

        [Outlet]
        private NSTableColumn GroupNameColumn { get; set; }

        [Outlet]
        private NSTableColumn NameColumn { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks make a repeated call do
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (AppsTableView != null)
            {
                AppsTableView.Dispose();
                AppsTableView = null;
            }

            if (ConnectColumn != null)
            {
                ConnectColumn.Dispose();
                ConnectColumn = null;
            }

            if (NameColumn != null)
            {
                NameColumn.Dispose();
                NameColumn = null;
            }

            if (GroupNameColumn != null)
            {
                GroupNameColumn.Dispose();
                GroupNameColumn = null;
            }
        }
    }
}

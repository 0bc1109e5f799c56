/*
 * Table controller for machines with an optional filter bar. ViewDidLoad hides the bar, titles and
 * orders the columns, styles the filter field and marks Computer Type as sorted. ShowFilter
 * reveals the bar and loads a combo box with the descriptions of the Kind enum. While the view is
 * visible, a change to the selected index is raised through OnFilterChanged, and hovering over the
 * field disables the table. Handlers are attached in ViewDidAppear and detached in
 * ViewDidDisappear, so they stay attached only while the view is on screen.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using Presentation.Core.Helpers;
using Presentation.Core.Helpers.Extensions;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.TableDataSource;
using Domain.Machine;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableViews
{
    [Register("MachinesView")]
    public class MachinesView : BaseTableViewController<Machine>, ITableView
    {
        /// <summary>
        /// Overrides the base controller's width floors; the first column's floor is larger than
        /// the others'.
        /// </summary>
        protected override int MinColumnWidth => 140;
        protected override int MinFirstColumnWidth => 430;

        protected override NSTableView TableView => MachinesTableView;

        protected override BaseTableViewDataSource<Machine> TableViewDataSource { get; }

        protected override BaseTableViewDelegate<Machine> TableViewDelegate { get; }

        /// <summary>
        /// A public delegate field rather than an event, so assigning to it replaces any handlers
        /// already attached; it receives the selected filter index.
        /// </summary>
        public EventHandler<int> OnFilterChanged;

        public NSTableColumn[] Columns { get; private set; }

        /// <summary>
        /// The data source and delegate are get-only, so they can only be created here.
        /// </summary>
        public MachinesView(IntPtr handle) : base(handle)
        {
            TableViewDataSource = new MachinesTableDataSource();
            TableViewDelegate = new MachinesTableDelegate();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The filter bar stays hidden until ShowFilter(true) is called.
            FilterView.Hidden = true;
            // Connect is last and gets no title or sort prototype, so it cannot be sorted.
            Columns = new NSTableColumn[] { ComputerTypeColumn, StatusColumn, IPColumn, ConnectColumn };
            // Without the storyboard the columns come untitled; the delegate picks each cell by
            // its column's title, and the sort by the column's key ...
            ComputerTypeColumn.Title = "Computer Type";
            // The sort key includes the space and is passed to the data source's Sort when the
            // header is clicked; Status and IP get no prototype and do not sort.
            ComputerTypeColumn.SortDescriptorPrototype = new NSSortDescriptor("Computer Type", true);
            StatusColumn.Title = "Status";
            IPColumn.Title = "IP";
            // ... and in the order of Columns, which is the storyboard's.
            foreach (var column in Columns)
            {
                // Removing and re-adding each column appends it at the end, so the table ends in
                // the Columns array order.
                MachinesTableView.RemoveColumn(column);
                MachinesTableView.AddColumn(column);
            }

            FilterByLabel.TextColor = DesignHelper.Colors.Inactive;
            // The shared bordered style is applied first; the clear border colors set next replace
            // it, so the field shows no visible border in either state.
            DesignHelper.SetBorderedTextField(FilterTextField);
            FilterTextField.BorderColor = NSColor.Clear;
            FilterTextField.FocusedBorderColor = NSColor.Clear;
            FilterTextField.InactiveTextColor = DesignHelper.Colors.DarkText;
            FilterTextField.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 16);

            // Marks Computer Type as sorted ascending before any user action.
            ShowSorting(ComputerTypeColumn, true);
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Subscribed on each appearance and removed in ViewDidDisappear; without that removal,
            // every reappearance would add another copy of each handler.
            FilterTextField.PropertyChanged += OnFilterTextFieldPropertyChanged;
            FilterTextField.OnMouseEntered += OnFilterTextFieldMouseEntered;
            FilterTextField.OnMouseExited += OnFilterTextFieldMouseExited;
        }

        private void OnFilterTextFieldMouseExited(object sender, EventArgs e)
        {
            // The table is enabled again once the pointer leaves the filter field.
            TableView.Enabled = true;
        }

        private void OnFilterTextFieldMouseEntered(object sender, EventArgs e)
        {
            // While the pointer is over the filter field, the table is disabled so it cannot take
            // clicks.
            TableView.Enabled = false;
        }

        private void OnFilterTextFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to SelectedIndex changes; changes to any other property are ignored.
            if (e.PropertyName == nameof(FilterTextField.SelectedIndex))
                OnFilterChanged?.Invoke(this, FilterTextField.SelectedIndex);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Width and MinWidth are set together on every appearance, pinning the IP column at 80
            // points.
            IPColumn.Width = 80;
            IPColumn.MinWidth = 80;
            // Only a FenleLioHeaderCell header is restyled, with its own title drawn left-aligned
            // in a fixed color at medium weight, size 16.
            if (IPColumn.HeaderCell is FenleLioHeaderCell cell)
                cell.AttributedStringValue = new AttributedStringHelper().Add(cell.Title, NSColor.FromRgba(0.34f, 0.44f, 0.529f, 1f), DesignHelper.Font.CTIBMPlexSans(FontType.Medium, 16))
                                                  .SetAlignment(NSTextAlignment.Left)
                                                  .Build();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // Detaches the same three handlers attached in ViewDidAppear, keeping subscriptions
            // paired one to one.
            FilterTextField.PropertyChanged -= OnFilterTextFieldPropertyChanged;
            FilterTextField.OnMouseEntered -= OnFilterTextFieldMouseEntered;
            FilterTextField.OnMouseExited -= OnFilterTextFieldMouseExited;
        }
        /// <summary>
        /// With false the bar is hidden and the field is left as it was; with true the combo box is
        /// rebuilt on each call.
        /// </summary>
        public void ShowFilter(bool value)
        {
            FilterView.Hidden = !value;
            if (FilterView.Hidden)
                return;
            FilterTextField.Type = FenleLioTextFieldType.ComboBox2;
            FilterTextField.Placeholder = string.Empty;
            // The popup lists the descriptions of the Kind values, so each index refers to a Kind
            // description.
            FilterTextField.ComboBoxPopupView = new FenleLioComboBoxPopupView(EnumExtensions.GetDescriptions<Kind>());
            // Selects the first Kind description by default.
            FilterTextField.SelectedIndex = 0;
        }

        [Outlet]
        private NSTableColumn ComputerTypeColumn { get; set; }

        [Outlet]
        private NSTableColumn ConnectColumn { get; set; }

        [Outlet]
        private NSTextField FilterByLabel { get; set; }

        [Outlet]
        private FenleLioTextField FilterTextField { get; set; }

        [Outlet]
        private NSView FilterView { get; set; }

        [Outlet]
        private NSTableColumn IPColumn { get; set; }

        [Outlet]
        private NSTableView MachinesTableView { get; set; }

        [Outlet]
        private NSTableColumn StatusColumn { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks make repeated calls do
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ComputerTypeColumn != null)
            {
                ComputerTypeColumn.Dispose();
                ComputerTypeColumn = null;
            }

            if (ConnectColumn != null)
            {
                ConnectColumn.Dispose();
                ConnectColumn = null;
            }

            if (IPColumn != null)
            {
                IPColumn.Dispose();
                IPColumn = null;
            }

            if (MachinesTableView != null)
            {
                MachinesTableView.Dispose();
                MachinesTableView = null;
            }

            if (StatusColumn != null)
            {
                StatusColumn.Dispose();
                StatusColumn = null;
            }

            if (FilterView != null)
            {
                FilterView.Dispose();
                FilterView = null;
            }

            if (FilterByLabel != null)
            {
                FilterByLabel.Dispose();
                FilterByLabel = null;
            }

            if (FilterTextField != null)
            {
                FilterTextField.Dispose();
                FilterTextField = null;
            }
        }
    }
}

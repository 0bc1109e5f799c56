/*
 * Builds the view for each cell of the published-apps table. It reads the row's app from the
 * shared data source and picks a cell template by the column's title. The connect column attaches
 * its button handler once per reused cell. Pressing the button runs ConnectCommand on the data
 * source's selected item, but only while the table is enabled.
 */
using AppKit;
using Domain.PublishedApp;
using Presentation.Mac.Helpers.Extensions;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.Cells;
using System;
using Foundation;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableDataSource
{
    public class AppsTableDelegate : BaseTableViewDelegate<CustomerPublishedApp>
    {
        public AppsTableDelegate()
        {
            AutoSelectRow = true;
        }

        [Export("tableView:viewForTableColumn:row:")]
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var item = TableViewDataSource.DataSource[(int)row];
            switch (tableColumn.Title)
            {
                // Columns are matched by their displayed title, so a renamed header falls to the
                // default case and gets no view.
                case "Name":
                    var cell = (NSTableCellView)tableView.MakeView("AppNameCell", this);
                    cell.TextField.StringValue = item.Name ?? string.Empty;
                    cell.ImageView.Image = item.Icon.Data.GetImage();
                    return cell;
                case "Group Name":
                    var groupNameCell = (NSTableCellView)tableView.MakeView("GroupNameCell", this);
                    groupNameCell.TextField.StringValue = item?.PooledGroupName ?? string.Empty;
                    return groupNameCell;
                case "Assigned Users":
                    var assignedUsersCell = (NSTableCellView)tableView.MakeView("AssignedUsersCell", this);
                    // A count of zero shows an empty cell rather than "0"; for example, 3 users
                    // show "3".
                    assignedUsersCell.TextField.StringValue = item.NumberOfUsers != 0 ? item.NumberOfUsers.ToString() : string.Empty;
                    return assignedUsersCell;
                case "":
                    var connectCell = (ConnectCell)tableView.MakeView("ConnectCell", this);
                    UpdateButtonStateIfActivated(item, connectCell);
                    // MakeView reuses cells, and Tag 1 marks a button whose Activated handler is
                    // already attached. Returning here keeps a second handler from being added,
                    // which would run the command twice per click.
                    if (connectCell.Button.Tag == 1)
                        return connectCell;
                    connectCell.Button.Title = "Connect";
                    connectCell.Button.Activated += (_, _) =>
                    {
                        if (!tableView.Enabled)
                            return;
                        ActivatedButton = connectCell;
                        // The handler uses the selected item rather than the row's item, because a
                        // reused cell may now show a different row from the one it was first made
                        // for.
                        ConnectCommand?.ExecuteAsync(TableViewDataSource.SelectedItem);
                    };
                    connectCell.Button.Tag = 1;
                    return connectCell;
                default:
                    return null;
            }
        }
    }
}

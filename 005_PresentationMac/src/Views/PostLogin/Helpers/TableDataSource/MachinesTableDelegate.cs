/*
 * Fills the machines table one cell per row and column. It uses the row's machine from the shared
 * data source and chooses a template by the column title. The type image, status colors and row
 * tooltip follow the machine's state, and the IP field is drawn with rounded ends. The connect
 * button runs ConnectCommand on the selected machine, and its handler is attached only once per
 * reused cell.
 */
using System;
using AppKit;
using Domain.Machine;
using Foundation;
using static Presentation.Mac.Helpers.DesignHelper;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.Cells;
using Common.Enums;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableDataSource
{
    public class MachinesTableDelegate : BaseTableViewDelegate<Machine>
    {
        public MachinesTableDelegate()
        {
            AutoSelectRow = true;
        }

        private Lazy<NSImage> GroupMachineImage => new(Images.GroupMachines);
        private Lazy<NSImage> SingleMachineImage => new(Images.SingleMachine);
        private Lazy<NSImage> SecureConnectMachineImage => new(Images.SecureConnectMachine);
        private Lazy<NSImage> AzureMachineImage => new(Images.AzureMachine);

        [Export("tableView:viewForTableColumn:row:")]
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var item = TableViewDataSource.DataSource[(int)row];
            switch (tableColumn.Title)
            {
                case "Computer Type":
                    var machineTypeCell = (NSTableCellView)tableView.MakeView("MachineTypeCell", this);
                    // Patterns are tried in order, so pooled wins: a pooled machine reported by
                    // ControlUp and Azure-joined still shows the group image. Non-pooled ControlUp
                    // machines split on IsAzureJoined, and any other origin gets the
                    // single-machine image.
                    machineTypeCell.ImageView.Image = item switch
                    {
                        { IsPooled: true } => GroupMachineImage.Value,
                        { ReportedBy: MachineOrigin.ControlUp, IsAzureJoined: false } => SecureConnectMachineImage.Value,
                        { ReportedBy: MachineOrigin.ControlUp, IsAzureJoined: true } => AzureMachineImage.Value,
                        _ => SingleMachineImage.Value
                    };
                    machineTypeCell.TextField.StringValue = item.MachineName;
                    return machineTypeCell;
                case "Status":
                    var statusCell = (MachineStatusCell)tableView.MakeView("StatusCell", this);
                    var statusTextField = statusCell.TextField;
                    // Both branches set every color the cell uses, since a reused cell may still
                    // hold the other state's colors.
                    statusTextField.StringValue = item.IsActive ? "online" : "offline";
                    if (item.IsActive)
                    {
                        statusCell.TextField.TextColor = NSColor.White;
                        // Border and fill share one color, so the online box appears solid.
                        var color = NSColor.FromRgba(0.545f, 0.773f, 0.247f, 1f);
                        statusCell.Box.BorderColor = color;
                        statusCell.Box.FillColor = color;
                        statusTextField.AllowsExpansionToolTips = false;
                        // Passing true lets the table create the row view if none exists yet, so a
                        // stale tooltip is cleared even on a row still being laid out.
                        var rowView = tableView.GetRowView(row, true);
                        if (rowView != null)
                            rowView.ToolTip = null;
                    }
                    else
                    {
                        var color = NSColor.FromRgba(0.663f, 0.678f, 0.702f, 1f);
                        statusCell.TextField.TextColor = color;
                        statusCell.Box.BorderColor = color;
                        // A clear fill with a colored border leaves only an outline for offline
                        // machines.
                        statusCell.Box.FillColor = NSColor.Clear;

                        // The offline tooltip is put on the whole row view. The online branch
                        // clears it, so a reused row view does not carry it after the
                        // machine comes online.
                        var rowView = tableView.GetRowView(row, true);
                        if (rowView != null)
                            rowView.ToolTip = "This computer is marked OFFLINE either because it is shut down or RDP is not accessible";
                    }
                    return statusCell;
                case "IP":
                    var ipCell = (NSTableCellView)tableView.MakeView("IPCell", this);
                    var textField = ipCell.TextField;
                    // Null, empty or whitespace-only addresses show "N/A".
                    textField.StringValue = !string.IsNullOrWhiteSpace(item?.IpAddress) ? item?.IpAddress : "N/A";
                    // The layer has to be enabled before Layer can be used to set the corner
                    // radius.
                    textField.WantsLayer = true;
                    // Half the layer's height fully rounds both ends; for example, a field 20
                    // points high gets radius 10.
                    textField.Layer.CornerRadius = textField.Layer.Bounds.Height / 2;
                    return ipCell;
                case "":
                    var connectCell = (ConnectCell)tableView.MakeView("ConnectCell", this);
                    UpdateButtonStateIfActivated(item, connectCell);
                    // Tag 1 marks a reused button that already has its Activated handler, so the
                    // cell is returned as it is and no second handler is added.
                    if (connectCell.Button.Tag == 1)
                        return connectCell;
                    connectCell.Button.Title = "Connect";
                    connectCell.Button.Activated += (_, _) =>
                    {
                        // Clicks are ignored while the table is disabled.
                        if (!tableView.Enabled)
                            return;
                        ActivatedButton = connectCell;
                        // The command gets the data source's selected item, not the machine this
                        // cell was first built for.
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

/*
 * Supplies cells for the domains table. Each row's domain is read from the shared data source, and
 * the column title picks the template and the value shown. Unlike the apps and machines delegates,
 * it turns AutoSelectRow off.
 */
using System;
using AppKit;
using Domain.CustomerDomain;
using Foundation;
using Presentation.Mac.Views.PostLogin.Helpers.Base;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableDataSource
{
    public class DomainsTableDelegate : BaseTableViewDelegate<CustomerDomain>
    {
        public DomainsTableDelegate()
        {
            AutoSelectRow = false;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var item = TableViewDataSource.DataSource[(int)row];
            switch (tableColumn.Title)
            {
                case "Domain":
                    var domainCell = (NSTableCellView)tableView.MakeView("DomainCell", this);
                    domainCell.TextField.StringValue = item.DomainName;
                    return domainCell;
                case "Computers":
                    var computersCell = (NSTableCellView)tableView.MakeView("ComputersCell", this);
                    // Counts are shown as plain numbers, so zero displays as "0" rather than as an
                    // empty cell.
                    computersCell.TextField.StringValue = item.MachinesCount.ToString();
                    return computersCell;
                case "Applications":
                    var applicationsCell = (NSTableCellView)tableView.MakeView("ApplicationsCell", this);
                    applicationsCell.TextField.StringValue = item.ApplicationsCount.ToString();
                    return applicationsCell;
                case "Users":
                    var usersCell = (NSTableCellView)tableView.MakeView("UsersCell", this);
                    usersCell.TextField.StringValue = item.UsersCount.ToString();
                    return usersCell;
                // A column title not listed above gets no view.
                default:
                    return null;
            }
        }
    }
}

/*
 * Gives list tables shared row and selection behaviour when their last column holds a connect
 * cell. Rows have a fixed height and are reused by the "row" identifier. On each selection change,
 * the item goes to the data source and the selection command. The previous row's connect button is
 * hidden, and the new row's button is shown or hidden depending on any connection in progress.
 */
using System;
using AppKit;
using Application.Context;
using CoreGraphics;
using Domain;
using Domain.Machine;
using Domain.PublishedApp;
using Foundation;
using MvvmCross.Commands;
using Presentation.Mac.Controls;
using Presentation.Mac.Views.PostLogin.Helpers.Cells;

namespace Presentation.Mac.Views.PostLogin.Helpers.Base
{
    public abstract class BaseTableViewDelegate<T> : NSTableViewDelegate where T : class
    {
        /// <summary>
        /// Remembers the connect cell from the last selection so it can be hidden when another row
        /// is picked.
        /// </summary>
        private ConnectCell _previousButton;

        public BaseTableViewDataSource<T> TableViewDataSource { get; set; }

        /// <summary>
        /// Static, so one value is shared by every delegate of every item type; it holds the last
        /// cell marked busy.
        /// </summary>
        public static ConnectCell ActivatedButton { get; protected set; }

        public IMvxAsyncCommand<IRemoteResource> ConnectCommand { get; set; }

        public IMvxAsyncCommand<T> SelectionChangedCommand { get; set; }

        protected bool AutoSelectRow { get; set; }

        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            return 64;
        }

        public override AppKit.NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            // Reuses a row view with the "row" identifier when one exists; AutoSelectRow is copied
            // only onto newly created views.
            var view = tableView.MakeView("row", this);

            if (view == null)
            {
                view = new FenleLioTableRowView(tableView)
                {
                    AutoSelectRow = AutoSelectRow,
                    Identifier = "row",
                };
            }

            return view as AppKit.NSTableRowView;
        }

        [Export("tableViewSelectionDidChange:")]
        public virtual void SelectionDidChange(NSNotification notification)
        {
            // A busy button belongs to a connection in progress, so it stays visible when the
            // selection moves away.
            if (_previousButton != null && !_previousButton.Button.IsBusy)
            {
                _previousButton.Button.Hidden = true;
            }

            var tableView = notification.Object as NSTableView;

            var goodIndex = (int)tableView.SelectedRows.FirstIndex;
            // Rejects an empty or stale selection: in a 5-row table only indexes 0 to 4 pass.
            if (goodIndex < 0 || goodIndex > tableView.RowCount - 1)
            {
                return;
            }

            var currentItem = TableViewDataSource.DataSource[(int)tableView.SelectedRow];
            TableViewDataSource.SetSelectedItem(currentItem);

            SelectionChangedCommand?.Execute(currentItem);

            var rowView = tableView.GetRowView(goodIndex, false);

            var columnView = rowView.ViewAtColumn(rowView.NumberOfColumns - 1) as ConnectCell;

            if (columnView == null)
            {
                return;
            }

            if (!columnView.Button.IsBusy)
            {
                var remoteResource = ApplicationContext.Instance.ConnectingRemoteResource;

                // While another machine or app is connecting, an idle button is not offered. A
                // busy button falls through and stays visible.
                if (remoteResource is Machine || remoteResource is PublishedApp)
                {
                    columnView.Button.Hidden = true;
                    _previousButton = columnView;
                    return;
                }
            }
            columnView.Button.Hidden = false;
            _previousButton = columnView;
        }

        [Export("selectionShouldChangeInTableView:")]
        public override bool SelectionShouldChange(NSTableView tableView)
        {
            // When the table is disabled, the change is refused and the selected cell is disabled
            // too.
            if (tableView.SelectedCell != null)
            {
                tableView.SelectedCell.Enabled = tableView.Enabled;
            }
            return tableView.Enabled;
        }

        protected ConnectCell UpdateButtonStateIfActivated(IRemoteResource remoteResource, ConnectCell button)
        {
            // A cell counts as the connecting one only if Id, IsApplication and Name all match, so
            // an app and a machine with the same Id are told apart.
            if (ApplicationContext.Instance.ConnectingRemoteResource != null &&
                remoteResource.Id == ApplicationContext.Instance.ConnectingRemoteResource.Id &&
                remoteResource.IsApplication == ApplicationContext.Instance.ConnectingRemoteResource.IsApplication &&
                remoteResource.Name == ApplicationContext.Instance.ConnectingRemoteResource.Name)
            {
                button.Button.IsBusy = true;
                button.Button.Hidden = false;
                ActivatedButton = button;
            }
            else
            {
                button.Button.IsBusy = false;
                button.Button.Hidden = true;
            }

            return button;
        }
    }
}

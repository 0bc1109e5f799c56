using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using Presentation.Mac.Views.PostLogin.Helpers.TableDataSource;

namespace Presentation.Mac.Views.PostLogin.Helpers.Base
{
    /// <summary>
    /// Rows of a resource table. A click on a sortable column header reaches Sort with the column's
    /// sort key; subclasses map the key to a field and report it through OnSort, and sorting itself
    /// is left to whoever handles OnSort.
    /// </summary>
    public abstract class BaseTableViewDataSource<T> : NSTableViewDataSource where T : class
    {
        /// <summary>
        /// A delegate field rather than an event, so subclasses can raise it.
        /// </summary>
        public EventHandler<SortParam> OnSort;

        public List<T> DataSource { get; set; } = new List<T>();

        /// <summary>
        /// The row the pointer last selected; the connect buttons act on this item.
        /// </summary>
        public T SelectedItem { get; private set; }

        public void SetSelectedItem(T item)
        {
            SelectedItem = item;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return DataSource?.Count ?? 0;
        }

        [Export("tableView:sortDescriptorsDidChange:")]
        public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
        {
            // Only the primary descriptor counts; the table sorts by one column at a time.
            var descriptor = tableView.SortDescriptors.FirstOrDefault();
            if (descriptor != null)
            {
                Sort(descriptor.Key, descriptor.Ascending);
            }
        }

        protected abstract void Sort(string key, bool ascending);
    }
}

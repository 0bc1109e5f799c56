// Stand-in for Xamarin.Mac: view-based NSTableView. ReloadData asks the data source for the row count and the
// delegate for each row view and cell (all rows count as visible); selection changes reach the delegate's
// SelectionDidChange. MakeView reuses views given back by an earlier reload, else makes the class registered under
// the identifier, else (for a cell) the one cell class whose name ends with the identifier (a prototype named for its
// role, e.g. "StatusCell" of a class "MachineStatusCell"), else a plain NSTableCellView.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSTableView : NSControl
    {
        private readonly List<NSTableColumn> _columns = new List<NSTableColumn>();
        private readonly List<NSTableRowView> _rows = new List<NSTableRowView>();
        private readonly Dictionary<string, Stack<NSView>> _reuse = new Dictionary<string, Stack<NSView>>();
        private NSIndexSet _selection = new NSIndexSet();
        private NSSortDescriptor[] _sortDescriptors = Array.Empty<NSSortDescriptor>();
        private bool _loaded;
        private bool _askingForRowView;
        private NSTableViewDataSource _dataSource;
        private NSTableViewDelegate _delegate;

        public NSTableView() { }
        public NSTableView(CGRect frameRect) : base(frameRect) { }
        protected NSTableView(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSTableView(NSCoder coder) : base(coder) { }

        public NSTableViewDataSource DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                _loaded = false;
            }
        }

        public NSTableViewDelegate Delegate
        {
            get => _delegate;
            set
            {
                _delegate = value;
                _loaded = false;
            }
        }

        public bool AllowsMultipleSelection { get; set; }
        public nfloat RowHeight { get; set; } = 24;
        public NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public NSColor BackgroundColor { get; set; }

        // Setting the sort tells the data source, as a click on a sortable column header does.
        public NSSortDescriptor[] SortDescriptors
        {
            get => _sortDescriptors;
            set
            {
                var old = _sortDescriptors;
                _sortDescriptors = value ?? Array.Empty<NSSortDescriptor>();
                _dataSource?.SortDescriptorsChanged(this, old);
            }
        }

        // The row of the last right-click (-1 when it was outside the rows); read while its context menu is open.
        public nint ClickedRow { get; internal set; } = -1;

        public NSTableColumn[] TableColumns() => _columns.ToArray();

        public void AddColumn(NSTableColumn tableColumn)
        {
            if (tableColumn == null || _columns.Contains(tableColumn)) return;
            tableColumn.TableView?.RemoveColumn(tableColumn);
            _columns.Add(tableColumn);
            tableColumn.TableView = this;
        }

        public void RemoveColumn(NSTableColumn tableColumn)
        {
            if (_columns.Remove(tableColumn)) tableColumn.TableView = null;
        }

        public void ReloadData()
        {
            _loaded = true;
            foreach (var row in _rows)
            {
                foreach (var cell in row.Cells.Where(c => c != null))
                {
                    cell.RemoveFromSuperview();
                    GiveBack(cell);
                }
                row.RemoveFromSuperview();
                GiveBack(row);
            }
            _rows.Clear();
            var count = (int)(_dataSource?.GetRowCount(this) ?? 0);
            nfloat y = 0;
            for (var r = 0; r < count; r++)
            {
                _askingForRowView = true;
                NSTableRowView rowView;
                try { rowView = _delegate?.CoreGetRowView(this, r) ?? new NSTableRowView(); }
                finally { _askingForRowView = false; }
                var height = _delegate?.GetRowHeight(this, r) ?? RowHeight;
                rowView.Frame = new CGRect(0, y, Frame.Width, height);
                y += height;
                rowView.Cells = new NSView[_columns.Count];
                _rows.Add(rowView);
                AddSubview(rowView);
                for (var c = 0; c < _columns.Count; c++)
                {
                    var cell = _delegate?.GetViewForItem(this, _columns[c], r);
                    if (cell == null) continue;
                    rowView.Cells[c] = cell;
                    rowView.AddSubview(cell);
                }
                rowView.Selected = _selection.Contains((nuint)r);
                _delegate?.DidAddRowView(this, rowView, r);
            }
            var kept = _selection.Where(i => i < (nuint)count).ToArray();
            if (kept.Length != (int)_selection.Count) SetSelection(kept);
        }

        internal void EnsureLoaded()
        {
            if (!_loaded) ReloadData();
        }

        private void GiveBack(NSView view)
        {
            if (string.IsNullOrEmpty(view.Identifier)) return;
            if (!_reuse.TryGetValue(view.Identifier, out var stack)) _reuse[view.Identifier] = stack = new Stack<NSView>();
            stack.Push(view);
        }

        public nint RowCount
        {
            get
            {
                EnsureLoaded();
                return _rows.Count;
            }
        }

        public NSView MakeView(string identifier, NSObject owner)
        {
            if (_reuse.TryGetValue(identifier ?? string.Empty, out var stack) && stack.Count > 0)
                return stack.Pop();
            var type = NibLoader.FindType(identifier);
            if (type != null && typeof(NSView).IsAssignableFrom(type))
                return NibLoader.MakeView(type, identifier);
            if (_askingForRowView) return null;
            return NibLoader.MakeView(NibLoader.FindTypeEndingWith<NSTableCellView>(identifier) ?? typeof(NSTableCellView), identifier);
        }

        public NSTableRowView GetRowView(nint row, bool makeIfNecessary)
        {
            if (makeIfNecessary) EnsureLoaded();
            return row >= 0 && row < _rows.Count ? _rows[(int)row] : null;
        }


        public nint RowForView(NSView view)
        {
            for (var v = view; v != null; v = v.Superview)
                if (v is NSTableRowView rowView && _rows.Contains(rowView))
                    return _rows.IndexOf(rowView);
            return -1;
        }

        /// <summary>
        /// This always scrolls so that the row's top is at the origin of the clip view. AppKit
        /// scrolls only as far as needed, and not at all when the row is already visible.
        /// </summary>
        public void ScrollRowToVisible(nint row) => EnclosingScrollView?.ContentView.ScrollToPoint(new CGPoint(0, GetRowView(row, true)?.Frame.Y ?? 0));

        public nint SelectedRow => _selection.Count > 0 ? (nint)_selection.FirstIndex : -1;
        public NSIndexSet SelectedRows => NSIndexSet.FromArray(_selection.Select(i => (int)i).ToArray());

        public void SelectRow(nint row, bool byExtendingSelection) => SelectRows(new NSIndexSet((nuint)row), byExtendingSelection);

        public void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            EnsureLoaded();
            var rows = indexes.Where(i => i < (nuint)_rows.Count);
            var next = byExtendingSelection && AllowsMultipleSelection ? _selection.Concat(rows) : rows.Take(AllowsMultipleSelection ? int.MaxValue : 1);
            SetSelection(next.Distinct().ToArray());
        }

        public void DeselectRow(nint row)
        {
            if (_selection.Contains(row)) SetSelection(_selection.Where(i => i != (nuint)row).ToArray());
        }



        private void SetSelection(nuint[] rows)
        {
            var next = new NSMutableIndexSet();
            foreach (var r in rows) next.Add(r);
            if (next.SequenceEqual(_selection)) return;
            _selection = next;
            for (var i = 0; i < _rows.Count; i++) _rows[i].Selected = _selection.Contains((nuint)i);
            var n = new NSNotification("NSTableViewSelectionDidChangeNotification", this);
            if (!ObjCDispatch.Invoke(_delegate, "tableViewSelectionDidChange:", n)) _delegate?.SelectionDidChange(n);
            NSNotificationCenter.DefaultCenter.PostNotification(n);
        }

        // A click on a row: the delegate may refuse the change; the table then sends its action.
        internal void UserClickedRow(nint row)
        {
            if (!Enabled) return;
            EnsureLoaded();
            if (row < 0 || row >= _rows.Count) throw new ArgumentOutOfRangeException(nameof(row), $"The table has {_rows.Count} rows.");
            if (_delegate != null && (!_delegate.SelectionShouldChange(this) || !_delegate.ShouldSelectRow(this, row))) return;
            SelectRow(row, false);
            // ClickedRow is not updated for this click, so an action handler reading it sees -1 or
            // the row of an earlier right-click. AppKit gives the clicked row while the action is
            // being sent.
            PerformClick(this);
        }

        public override void PerformClick(NSObject sender)
        {
            if (Enabled) SendAction(Action, Target);
        }
    }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn() { }
        public NSTableColumn(string identifier) { Identifier = identifier; }
        protected NSTableColumn(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSTableColumn(NSCoder coder) { }

        public string Identifier { get; set; } = string.Empty;
        public NSTableHeaderCell HeaderCell { get; set; } = new NSTableHeaderCell();
        public string Title { get => HeaderCell?.Title ?? string.Empty; set { if (HeaderCell != null) HeaderCell.Title = value; } }
        public nfloat Width { get; set; } = 100;
        public nfloat MinWidth { get; set; } = 10;
        public NSSortDescriptor SortDescriptorPrototype { get; set; }
        public bool Hidden { get; set; }
        public NSTableView TableView { get; internal set; }
    }

    public class NSTableRowView : NSView
    {
        public NSTableRowView() { }
        protected NSTableRowView(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSTableRowView(NSCoder coder) : base(coder) { }

        internal NSView[] Cells { get; set; } = Array.Empty<NSView>();

        public NSColor BackgroundColor { get; set; }
        public NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public bool Emphasized { get; set; }
        public virtual bool Selected { get; set; }
        public nint NumberOfColumns => Cells.Length;

        public NSView ViewAtColumn(nint column) => column >= 0 && column < Cells.Length ? Cells[column] : null;

        public virtual void DrawSelection(CGRect dirtyRect) { }
    }

    public class NSTableCellView : NSView
    {
        public NSTableCellView() { }
        public NSTableCellView(CGRect frameRect) : base(frameRect) { }
        protected NSTableCellView(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSTableCellView(NSCoder coder) : base(coder) { }

        [Outlet] public NSTextField TextField { get; set; }
        [Outlet] public NSImageView ImageView { get; set; }
    }

    public class NSTableViewDataSource : NSObject
    {
        [Export("numberOfRowsInTableView:")] public virtual nint GetRowCount(NSTableView tableView) => 0;
        [Export("tableView:sortDescriptorsDidChange:")] public virtual void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors) { }
    }

    public class NSTableViewDelegate : NSObject
    {
        [Export("tableView:heightOfRow:")] public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => tableView.RowHeight;
        [Export("tableView:rowViewForRow:")] public virtual NSTableRowView CoreGetRowView(NSTableView tableView, nint row) => null;
        [Export("tableView:viewForTableColumn:row:")] public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        [Export("tableView:didAddRowView:forRow:")] public virtual void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
        [Export("selectionShouldChangeInTableView:")] public virtual bool SelectionShouldChange(NSTableView tableView) => true;
        [Export("tableView:shouldSelectRow:")] public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;
        [Export("tableViewSelectionDidChange:")] public virtual void SelectionDidChange(NSNotification notification) { }
    }

    public enum NSTableViewSelectionHighlightStyle : long
    {
        None = -1,
        Regular = 0,
        SourceList = 1,
    }
}

/*
 * Base controller for a combo box dropdown that lists strings in a table. It gives the table a
 * ComboBoxTableDataSource and one shared ComboBoxTableDelegate. Selection is kept as a list of
 * indexes, as a single index in single mode, and as SelectedItem text. A selection change from the
 * delegate goes through TableViewOnSelectionDidChange, then OnSelectionChanged, and then raises
 * OnSelectedItem. The delegate handler is subscribed only between ViewWillAppear and
 * ViewDidDisappear. Subclasses supply the table, the visible row limit and the mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;

namespace Presentation.Mac.Controls
{
    public abstract class ComboBoxPopupView : NSViewController
    {
        #region Computed Properties

        protected abstract Int32 MaxVisibleItems { get; }

        public abstract Boolean IsMultiselect { get; }

        protected abstract NSTableView InnerTableView { get; }

        #endregion

        #region Class Variables

        private int _selectedItemIndex;
        private readonly ComboBoxTableDelegate _delegate;
        private List<int> _selectedItemIndexes;

        #endregion

        #region Constructors

        /// <summary>
        /// IsMultiselect is read here, before any subclass constructor body runs, so overrides must
        /// not depend on state that the subclass constructor sets. An index of -1 means nothing is
        /// selected.
        /// </summary>
        public ComboBoxPopupView(String nibNameOrNull) : base(nibNameOrNull, null)
        {
            _selectedItemIndex = -1;
            _delegate = new ComboBoxTableDelegate();
            _delegate.IsMultiselect = IsMultiselect;
            // Goes through the setter, so the selection-changed path already runs once here, with
            // an empty list and before DataSource is set.
            SelectedItemIndexes = new List<int>();
            DataSource = new List<String>();
        }

        #endregion

        #region Computed Properties

        protected Int32 ItemsCount => DataSource?.Count ?? 0;

        /// <summary>
        /// E.g. MaxVisibleItems 8 with 3 items gives 3.
        /// </summary>
        public Int32 VisibleItemsCount => Math.Min(MaxVisibleItems, ItemsCount);

        public List<Int32> SelectedItemIndexes
        {
            get => _selectedItemIndexes;
            set
            {
                // A null list or the same list reference is ignored, so changing the current list
                // in place raises nothing.
                if (_selectedItemIndexes == value || value == null) return;

                _selectedItemIndexes = value;

                TableViewOnSelectionDidChange(this, _selectedItemIndexes);
                OnSelectedItemIndexes();
            }
        }

        protected virtual void OnSelectedItemIndexes()
        {

        }

        public String SelectedItem { get; set; }

        public virtual int AdditionalHeight => 16;

        public IList<String> DataSource { get; set; }

        #endregion

        #region Custom Events

        public event EventHandler OnSelectedItem;

        #endregion

        #region Custom Methods

        public int SelectedItemIndex
        {
            get => _selectedItemIndex;
            set
            {
                // Ignored in multiselect mode. SelectedItem is updated only for an in-range index,
                // so -1 keeps the previous text.
                if (_selectedItemIndex == value || IsMultiselect) return;

                _selectedItemIndex = value;

                if (_selectedItemIndex >= 0 && _selectedItemIndex <= DataSource.Count - 1)
                {
                    SelectedItem = DataSource[_selectedItemIndex];
                }
            }
        }

        protected void InitSelectedItemIndexes()
        {
            if (InnerTableView == null) return;

            // Gives the delegate a copy, so later edits to SelectedItemIndexes do not change what
            // the delegate holds.
            _delegate.SelectedItems = SelectedItemIndexes.ToList();
            InnerTableView.ReloadData();
        }

        protected void InitSelectedItemIndex()
        {
            if (InnerTableView == null) return;

            InnerTableView.ReloadData();
            if (SelectedItemIndex < 0) return;
            InnerTableView.SelectRow(SelectedItemIndex, false);

            var idx = SelectedItemIndex;

            // When the selected row lies at or past the visible window, it scrolls up to two rows
            // beyond it, clamped to the last row. E.g. MaxVisibleItems 5, selection 6 and 10 rows
            // scrolls to row 8; selection 8 of 10 scrolls to row 9.
            if (SelectedItemIndex + 1 >= MaxVisibleItems)
            {
                var lastItemIdx = (int)InnerTableView.DataSource.GetRowCount(InnerTableView) - 1;
                if (lastItemIdx - SelectedItemIndex >= 2)
                {
                    idx = SelectedItemIndex + 2;
                }
                else if (lastItemIdx - SelectedItemIndex >= 1)
                {
                    idx = SelectedItemIndex + 1;
                }
                else
                {
                    idx = lastItemIdx;
                }
            }

            InnerTableView.ScrollRowToVisible(idx);
        }

        #endregion

        #region Overriden Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            
            InitData(DataSource);
            // Stretches the single column to the view's width.
            InnerTableView.TableColumns()[0].Width = View.Frame.Width;

        }

        /// <summary>
        /// Each call replaces the table data source. A null selectedIndexes keeps the delegate's
        /// current selection.
        /// </summary>
        protected virtual void InitData(IList<string> data, List<int> selectedIndexes = null)
        {
            var dataSource = new ComboBoxTableDataSource(data);
            InnerTableView.DataSource = dataSource;
            _delegate.DataSource = dataSource;

            if (selectedIndexes != null)
            {
                _delegate.SelectedItems = selectedIndexes;
            }

            InnerTableView.Delegate = _delegate;
            InnerTableView.ReloadData();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (!IsMultiselect)
            {
                InitSelectedItemIndex();
            }
            else
            {
                InitSelectedItemIndexes();
            }

            // Subscribed on every appearance and removed in ViewDidDisappear, so repeated showings
            // do not add the handler twice.
            _delegate.OnSelectionDidChange += TableViewOnSelectionDidChange;
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            _delegate.OnSelectionDidChange -= TableViewOnSelectionDidChange;
        }

        private void TableViewOnSelectionDidChange(object sender, List<int> indexes)
        {
            OnSelectionChanged(indexes);
            OnSelectedItem?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// E.g. indexes [1,3] over ["A","B","C","D"] gives SelectedItem "B,D" and index 1. The
        /// field is written directly because the SelectedItemIndex setter ignores multiselect.
        /// </summary>
        protected virtual void OnSelectionChanged(List<int> indexes)
        {
            SelectedItem = string.Join(",", indexes.Select(index => DataSource[index]));
            // A new list reaches the setter, which calls TableViewOnSelectionDidChange again. The
            // nested assignment then sees the same reference and stops.
            SelectedItemIndexes = indexes;
            _selectedItemIndex = indexes.Any() ? indexes.First() : -1;
        }

        #endregion
    }
}

/*
 * Shows a searchable dropdown list for a combo box. Text typed into the search field filters the
 * base class's DataSource by case-insensitive substring, and the table is rebuilt with only the
 * matching items. Row i of the table is the i-th element of _searchedItems, so SearchChanged and
 * OnSelectionChanged translate between filtered row positions and full DataSource indexes.
 * Subclasses supply the search field and the clear button. Handlers are attached in ViewDidAppear
 * and removed in ViewDidDisappear, which also empties the search so the next showing starts with
 * the full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;
using Foundation;

namespace Presentation.Mac.Controls
{
    public abstract class BaseComboBoxSearchPopupView : ComboBoxPopupView, INSTextFieldDelegate
    {
        private const string NO_RESULT_FOUND_MESSAGE = "No results found";

        private NSView _noResultView;
        private NSTextField _noResultTitleTextField;

        /// <summary>
        /// Deferred LINQ query, so each enumeration re-reads SearchField.StringValue; null until
        /// the first search, and OnSelectionChanged then treats the whole DataSource as the
        /// filtered view.
        /// </summary>
        private IEnumerable<string> _searchedItems;

        protected abstract NSTextField SearchField { get; }
        protected abstract NSButton ClearSearch { get; }

        protected BaseComboBoxSearchPopupView(string nibNameOrNull) : base(nibNameOrNull)
        {

        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            _noResultView = new NSView();

            InnerTableView.AllowsMultipleSelection = true;
            SearchField.FocusRingType = NSFocusRingType.None;

            InitNotFoundView();
        }

        public override void ViewDidAppear()
        {
            SearchField.Changed += SearchChanged;
            ClearSearch.Activated += ClearSearchButtonOnActivated;

            base.ViewDidAppear();
        }

        public override void ViewDidDisappear()
        {
            SearchField.Changed -= SearchChanged;
            ClearSearch.Activated -= ClearSearchButtonOnActivated;

            // Setting StringValue in code does not raise Changed, so SearchChanged is called
            // directly to restore the unfiltered list and its selection.
            SearchField.StringValue = string.Empty;
            SearchChanged(SearchField, EventArgs.Empty);

            base.ViewDidDisappear();
        }

        private void SearchChanged(object sender, EventArgs e)
        {
            // Contains with an empty string is true, so an empty search matches everything; e.g.
            // ["Apple","Banana","Grape"] with "AP" gives ["Apple","Grape"].
            _searchedItems = DataSource.Where(item => item.ToLower().Contains(SearchField.StringValue?.ToLower()));

            var tempSelectedItems = new List<int>();

            var i = 0;

            // Maps the kept selection to filtered row positions: with SelectedItemIndexes {2} and
            // the filtered list above, "Grape" is full index 2 at row 1, so row 1 is preselected.
            // IndexOf returns the first match, so duplicate strings map to the earliest index.
            foreach (var searchedItem in _searchedItems)
            {
                var index = DataSource.IndexOf(searchedItem);

                if (IsMultiselect)
                {
                    if (index > -1 && SelectedItemIndexes.Contains(index))
                    {
                        tempSelectedItems.Add(i);
                    }
                }
                else
                {
                    // Single mode keeps only the first filtered row matching SelectedItemIndex,
                    // and stops scanning there.
                    if (index == SelectedItemIndex)
                    {
                        tempSelectedItems.Clear();
                        tempSelectedItems.Add(i);
                        break;
                    }
                }

                i++;
            }

            // Rebuilds the table's data source from a snapshot of the filtered items and hands the
            // selected row positions to the delegate.
            InitData(_searchedItems.ToList(), tempSelectedItems);

            _noResultView.Hidden = _searchedItems.Any();
            ClearSearch.Hidden = string.IsNullOrWhiteSpace(SearchField.StringValue);
        }

        /// <summary>
        /// Builds the "No results found" overlay once at load. It is opaque white so the empty
        /// table beneath it does not show, and it starts hidden until a search matches nothing.
        /// </summary>
        protected virtual void InitNotFoundView()
        {
            View.AddSubview(_noResultView);
            _noResultView.SetMargin(0, 40, 0, 0);

            _noResultView.WantsLayer = true;
            _noResultView.Layer.BackgroundColor = NSColor.White.CGColor;

            _noResultTitleTextField = new NSTextField
            {
                Editable = false,
                Bordered = false,
                AttributedStringValue = new AttributedStringHelper().Add(NO_RESULT_FOUND_MESSAGE, DesignHelper.Colors.Placeholder, DesignHelper.Font.CTIBMPlexSans(FontType.Medium, 14)).Build()
            };

            _noResultView.AddSubview(_noResultTitleTextField);

            _noResultTitleTextField.SetCenter();

            _noResultView.Hidden = true;
        }

        private void ClearSearchButtonOnActivated(object sender, EventArgs e)
        {
            SearchField.StringValue = string.Empty;
            SearchChanged(SearchField, e);
        }

        /// <summary>
        /// Indexes are row positions in the filtered list. Each visible item is added to or removed
        /// from SelectedItemIndexes by its full index, so selections hidden by the current filter
        /// are kept.
        /// </summary>
        protected override void OnSelectionChanged(List<int> indexes)
        {
            if (DataSource == null) return;

            if (_searchedItems == null)
                _searchedItems = DataSource;

            // Single mode clears first, so only the newly chosen row survives.
            if (!IsMultiselect)
                SelectedItemIndexes.Clear();

            if (_searchedItems.Any())
            {
                var i = 0;

                foreach (var searchedItem in _searchedItems)
                {
                    var index = DataSource.IndexOf(searchedItem);

                    if (index >= 0)
                    {
                        if (indexes.Contains(i) && !SelectedItemIndexes.Contains(index))
                        {
                            SelectedItemIndexes.Add(index);
                        }

                        if (!indexes.Contains(i) && SelectedItemIndexes.Contains(index))
                        {
                            SelectedItemIndexes.Remove(index);
                        }

                        i++;
                    }
                }
            }
            else
            {
                // Assigning through the setter also runs TableViewOnSelectionDidChange, which
                // calls back into this method.
                SelectedItemIndexes = indexes;
            }

            if (!IsMultiselect)
            {
                SelectedItemIndex = SelectedItemIndexes.FirstOrDefault();
            }

            // Joins the text of every selected full index, e.g. {0,2} gives "Apple,Grape".
            SelectedItem = string.Join(",", SelectedItemIndexes.Select(index => DataSource[index]));
        }
    }
}

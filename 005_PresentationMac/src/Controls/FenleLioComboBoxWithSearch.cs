/*
 * Backs a drop-down list shown in a popup with a search field. A data source holds the item
 * strings, a delegate builds the cells and tracks the selected row indexes, and a row view draws
 * the hover tint. Two popup views set up a shared base for single and multi select. When a row is
 * clicked, SelectionDidChange clears every visible mark, recomputes the selection, repaints the
 * marks through SetSelection and raises OnSelectionDidChange. In the checkbox column, a checkbox
 * click toggles its row instead, found through the _checkBoxes map that is kept current as cells
 * are reused.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using MvvmCross.Commands;
using Presentation.Mac.Helpers;
using Presentation.Mac.CustomControls;
using System.Linq;

namespace Presentation.Mac.Controls
{
	/// <summary>
	/// Holds the item strings the table shows; the row count equals the item count.
	/// </summary>
	public class ComboBoxTableDataSource : NSTableViewDataSource
	{
		public List<string> Items;

		/// <summary>
		/// Copies the items into a new list; when items is null, Items is left unset.
		/// </summary>
		public ComboBoxTableDataSource(IEnumerable<string> items)
		{
			if (items == null)
				return;
			Items = items.ToList();
		}

		public override nint GetRowCount(NSTableView tableView)
		{
			return Items.Count;
		}
	}

	public class ComboBoxTableDelegate : NSTableViewDelegate
	{
		/// <summary>
		/// Lets a checkbox click be turned back into the row index that checkbox currently shows.
		/// </summary>
		private readonly Dictionary<int, FenleLioCheckBox> _checkBoxes;

		public ComboBoxTableDelegate()
		{
			SelectedItems = new List<int>();
			_checkBoxes = new Dictionary<int, FenleLioCheckBox>();
		}

		public ComboBoxTableDelegate(ComboBoxTableDataSource dataSource) : this()
		{
			DataSource = dataSource;
		}

		public ComboBoxTableDataSource DataSource { get; set; }

		/// <summary>
		/// When false, a click replaces the selection with that one row; when true, it toggles the
		/// row in SelectedItems.
		/// </summary>
		internal bool IsMultiselect { get; set; }

		private Lazy<NSImage> _checkImage => new Lazy<NSImage>(DesignHelper.Images.BlueCheck);

		/// <summary>
		/// Raised with a copy of the selected indexes after a click changes them.
		/// </summary>
		public event EventHandler<List<int>> OnSelectionDidChange;

		public override nfloat GetRowHeight(NSTableView tableView, nint row)
		{
			return 40;
		}

		public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
		{
			// Reuses a row view under the identifier "row" or makes a ComboBoxTableRowView, so
			// every row gets its hover tint.
			var rowView = tableView.MakeView("row", this);

			if (rowView == null)
			{
				rowView = new ComboBoxTableRowView
				{
					Identifier = "row"
				};
			}
			return rowView as NSTableRowView;
		}

		[Export("tableView:viewForTableColumn:row:")]
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Rows index into DataSource.Items, so DataSource must be set before the table draws
			// any row.
			var value = DataSource.Items[(int)row];

			switch (tableColumn.Identifier)
			{
				case "ComboBoxColumn":
					var view = (NSTableCellView)tableView.MakeView("ItemCell", this);
					// Marks the row if it is the table's selected row or is in SelectedItems; in
					// multi mode the table selection is cleared after each click, so SelectedItems
					// alone decides.
					view.ImageView.Image = row == tableView.SelectedRow || SelectedItems.Contains((int)row) ? _checkImage.Value : null;
					view.TextField.StringValue = value;
					return view;

				case "ComboBoxCheckColumn":
					var checkView = (ComboBoxCheckCell)tableView.MakeView("ItemCell", this);
					// Detaching before IsChecked is set and reattaching after keeps a reused cell
					// from holding the handler twice.
					checkView.CheckBox.Activated -= CheckBoxOnActivated;
					checkView.CheckBox.IsChecked = SelectedItems.Contains((int)row);
					checkView.CheckBox.Activated += CheckBoxOnActivated;

					checkView.TextField.StringValue = value;
					var index = (int)row;
					// Maps row index to the checkbox currently showing it; a reused checkbox is
					// first taken off the row it showed before.
					foreach (var staleRow in _checkBoxes.Where(x => x.Value == checkView.CheckBox).Select(x => x.Key).ToList())
						_checkBoxes.Remove(staleRow);
					// After the removal above, each checkbox is listed under one row index at
					// most.
					if (_checkBoxes.ContainsKey(index))
					{
						_checkBoxes[index] = checkView.CheckBox;
					}
					else
					{
						_checkBoxes.Add(index, checkView.CheckBox);
					}

					return checkView;
			}

			return null;
		}

		private void CheckBoxOnActivated(object sender, EventArgs e)
		{
			var checkbox = sender as FenleLioCheckBox;
			if (checkbox == null)
				return;

			var index = _checkBoxes.FirstOrDefault(x => x.Value == checkbox).Key;

			if (SelectedItems.Contains(index))
			{
				SelectedItems.Remove(index);
			}
			else
			{
				SelectedItems.Add(index);
			}

			// Handlers get a copy, so changing it leaves SelectedItems untouched.
			OnSelectionDidChange?.Invoke(this, SelectedItems.ToList());
		}

		internal List<int> SelectedItems { get; set; }

		public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row)
		{
			// Turns off the system highlight so DrawSelection returns early and only the check
			// marks show the selection.
			rowView.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
			rowView.Emphasized = false;
		}

		public override void SelectionDidChange(NSNotification notification)
		{
			var table = notification.Object as NSTableView;

			var selectedIndex = (int)table.SelectedRow;

			// A negative row means nothing is selected, as after the empty selection set below;
			// returning here stops that from counting as a click.
			if (selectedIndex < 0)
				return;

			// Wipes the marks on all visible rows so that SetSelection can repaint them from the
			// new list.
			ClearSelection(table);

			var items = new List<int>();
			if (!IsMultiselect)
			{
				// For example, clicking row 2 gives [2] and marks only row 2; SelectedItems is not
				// changed.
				items.Add(selectedIndex);
				SetSelection(table, items);
			}
			else
			{
				// For example, with SelectedItems [1, 3], clicking row 3 leaves [1] and clicking
				// row 0 gives [1, 3, 0].
				if (SelectedItems.Contains(selectedIndex))
				{
					SelectedItems.Remove(selectedIndex);
				}
				else
				{
					SelectedItems.Add(selectedIndex);
				}

				items = SelectedItems.ToList();
				SetSelection(table, items);
				// Clears the table's own selection so that clicking the same row again counts as a
				// new click and toggles it back.
				table.SelectRows(new NSMutableIndexSet(), false);
			}

			OnSelectionDidChange?.Invoke(this, items);
		}

		private void ClearSelection(NSTableView tableView)
		{
			// GetRowView with false does not create views, so only rows already on screen are
			// touched; other rows get their mark when GetViewForItem builds them.
			for (var i = 0; i < tableView.RowCount; i++)
			{
				var rowView = tableView.GetRowView(i, false);
				if (rowView != null)
				{
					if (rowView.ViewAtColumn(0) is ComboBoxCheckCell cell)
					{
						cell.CheckBox.IsChecked = false;
					}
					else if (rowView.ViewAtColumn(0) is NSTableCellView cellView)
					{
						cellView.ImageView.Image = null;
					}
				}
			}
		}

		protected void SetSelection(NSTableView tableView, List<int> indexes)
		{
			foreach (var index in indexes)
			{
				var rowView = tableView.GetRowView(index, false);
				if (rowView != null)
				{
					if (rowView.ViewAtColumn(0) is ComboBoxCheckCell cell)
					{
						cell.CheckBox.IsChecked = true;
					}
					else if (rowView.ViewAtColumn(0) is NSTableCellView cellView)
					{
						cellView.ImageView.Image = _checkImage.Value;
					}
				}
			}
		}
	}

	/// <summary>
	/// Row view that paints a light gray selection fill and changes its background as the mouse
	/// enters and leaves.
	/// </summary>
	public class ComboBoxTableRowView : NSTableRowView
	{
		private NSTrackingArea _trackingArea;

		public override void DrawSelection(CGRect dirtyRect)
		{
			if (SelectionHighlightStyle == NSTableViewSelectionHighlightStyle.None)
				return;

			var fillColor = NSColor.FromRgba(0.969f, 0.969f, 0.969f, 1);
			fillColor.SetStroke();
			fillColor.SetFill();

			var path = NSBezierPath.FromRoundedRect(dirtyRect, 0, 0);
			path.Fill();
			path.Stroke();
		}

		public override void ViewDidMoveToSuperview()
		{
			base.ViewDidMoveToSuperview();

			// InVisibleRect makes the area follow the row's visible rect, so the Bounds passed
			// here are not used for tracking.
			_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect, this, null);
			AddTrackingArea(_trackingArea);
		}

		public override void RemoveFromSuperview()
		{
			base.RemoveFromSuperview();
			if (_trackingArea != null)
			{
				RemoveTrackingArea(_trackingArea);
			}
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);

			// A translucent tint while hovered; MouseExited puts back plain white.
			BackgroundColor = NSColor.FromRgba(0.89f, 0.91f, 0.933f, 0.25f);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);

			BackgroundColor = NSColor.White;
		}
	}

	[Register(nameof(FenleLioComboBoxWithSearchPopupView))]
	public partial class FenleLioComboBoxWithSearchPopupView : BaseComboBoxSearchPopupView
	{
		public FenleLioComboBoxWithSearchPopupView() : base(nameof(FenleLioComboBoxWithSearchPopupView))
		{
		}

		public FenleLioComboBoxWithSearchPopupView(IList<string> options) : this()
		{
			DataSource = options;
		}

		protected override int MaxVisibleItems => 5;

		public override bool IsMultiselect => false;

		protected override NSTableView InnerTableView => TableView;

		public override int AdditionalHeight => 50;

		protected override NSTextField SearchField => SearchTextField;

		protected override NSButton ClearSearch => ClearSearchButton;

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			SearchTextField.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 14f);
		}
	}

	[Register(nameof(FenleLioComboBoxMultiSelectPopupView))]
	public partial class FenleLioComboBoxMultiSelectPopupView : BaseComboBoxSearchPopupView
	{
		/// <summary>
		/// True when every item is selected; decides whether the button next selects all or clears
		/// all.
		/// </summary>
		private bool _isAllSelected;

		protected override NSTextField SearchField => SearchTextField;

		protected override NSButton ClearSearch => ClearSearchButton;

		public FenleLioComboBoxMultiSelectPopupView() : base(nameof(FenleLioComboBoxMultiSelectPopupView))
		{
		}

		public FenleLioComboBoxMultiSelectPopupView(IList<string> options) : this()
		{
			DataSource = options;
		}

		protected override int MaxVisibleItems => 5;

		public override bool IsMultiselect => true;

		protected override NSTableView InnerTableView => TableView;

		public override int AdditionalHeight => 64;

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			InnerTableView.AllowsMultipleSelection = true;
			SelectAllButton.Command = new MvxCommand(SelectAllButtonOnActivated);
			DesignHelper.SetLinkButtonStyle(SelectAllButton);
			// A selection set before the view loaded gets its title now.
			OnSelectedItemIndexes();
		}

		protected override void OnSelectedItemIndexes()
		{
			if(DataSource != null && SelectedItemIndexes != null)
			{
				// For example, 3 selected of 3 items sets the flag and the title reads "Unselect
				// all"; if either list is null, the flag keeps its last value.
				_isAllSelected = SelectedItemIndexes.Count == DataSource.Count;
			}

			// The title follows the flag, so the button says what pressing it does.
			if(SelectAllButton != null)
			{
				SelectAllButton.Title = _isAllSelected ? "Unselect all" : "Select all";
			}
		}

		/// <summary>
		/// Toggles between no items and all items, then hands the new list to
		/// InitSelectedItemIndexes.
		/// </summary>
		private void SelectAllButtonOnActivated()
		{
			if (_isAllSelected)
			{
				SelectedItemIndexes = new List<int>();
				SelectAllButton.Title = "Select all";
			}
			else
			{
				// For distinct strings this gives 0 to n-1; a repeated string maps to its first
				// index each time.
				SelectedItemIndexes = DataSource.Select(item => DataSource.IndexOf(item)).ToList();
				SelectAllButton.Title = "Unselect all";
			}
			InitSelectedItemIndexes();
		}
	}
}

using AppKit;
using Foundation;

namespace Presentation.Mac.Controls
{
	public partial class FenleLioComboBoxWithSearchPopupView
	{
		[Outlet]
		private NSButton ClearSearchButton { get; set; }

		[Outlet]
		private NSTextField SearchTextField { get; set; }

		[Outlet]
		private NSTableView TableView { get; set; }

		private void ReleaseDesignerOutlets()
		{
			if (SearchTextField != null)
			{
				SearchTextField.Dispose();
				SearchTextField = null;
			}

			if (TableView != null)
			{
				TableView.Dispose();
				TableView = null;
			}

			if (ClearSearchButton != null)
			{
				ClearSearchButton.Dispose();
				ClearSearchButton = null;
			}
		}
	}

	public partial class FenleLioComboBoxMultiSelectPopupView
	{
		[Outlet]
		private NSButton ClearSearchButton { get; set; }

		[Outlet]
		private NSTextField SearchTextField { get; set; }

		[Outlet]
		private FenleLioButton SelectAllButton { get; set; }

		[Outlet]
		private NSTableView TableView { get; set; }

		private void ReleaseDesignerOutlets()
		{
			if (SearchTextField != null)
			{
				SearchTextField.Dispose();
				SearchTextField = null;
			}

			if (SelectAllButton != null)
			{
				SelectAllButton.Dispose();
				SelectAllButton = null;
			}

			if (TableView != null)
			{
				TableView.Dispose();
				TableView = null;
			}

			if (ClearSearchButton != null)
			{
				ClearSearchButton.Dispose();
				ClearSearchButton = null;
			}
		}
	}
}

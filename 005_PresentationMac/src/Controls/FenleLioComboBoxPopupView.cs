/*
 * Single-selection combo box popup that shows at most four rows and gives its outlet TableView to
 * the base class as the list to fill; options can be passed in at construction.
 */
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace Presentation.Mac.Controls
{
    [Register("FenleLioComboBoxPopupView")]
    public class FenleLioComboBoxPopupView : ComboBoxPopupView
    {
        public FenleLioComboBoxPopupView() : base("FenleLioComboBoxPopupView")
        {
        }

        public FenleLioComboBoxPopupView(IList<string> options) : this()
        {
            DataSource = options;
        }

        protected override int MaxVisibleItems => 4;

        public override bool IsMultiselect => false;

        protected override NSTableView InnerTableView => TableView;

        [Outlet]
        private NSTableView TableView { get; set; }

        /// <summary>
        /// Disposes the outlet table view and clears the reference.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (TableView != null)
            {
                TableView.Dispose();
                TableView = null;
            }
        }
    }
}

/*
 * Table cell used for combo box rows. It finds its check box and its separator line among its own
 * subviews on first access and caches whichever one it found.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using Presentation.Mac.CustomControls;

namespace Presentation.Mac.Controls
{
    [Register("ComboBoxCheckCell")]
    public class ComboBoxCheckCell : NSTableCellView
    {
        #region Computed Properties

        private FenleLioCheckBox _checkBox;
        /// <summary>
        /// Cast of FirstOrDefault: when no FenleLioCheckBox subview exists this returns null and
        /// retries on the next access.
        /// </summary>
        public FenleLioCheckBox CheckBox => _checkBox ?? (_checkBox = (FenleLioCheckBox)Subviews.FirstOrDefault(t => t is FenleLioCheckBox));

        private NSBox _line;
        /// <summary>
        /// First NSBox subview; like CheckBox, a null result is not cached, so the search runs
        /// again on the next access.
        /// </summary>
        public NSBox Line => _line ?? (_line = (NSBox)Subviews.FirstOrDefault(t => t is NSBox));

        #endregion

        #region Constructors

        public ComboBoxCheckCell(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ComboBoxCheckCell(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #endregion

        #region Private Methods

        private void Initialize()
        {
        }

        #endregion
    }
}

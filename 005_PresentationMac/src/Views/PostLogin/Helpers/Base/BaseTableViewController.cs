using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AppKit;
using Domain;
using Foundation;
using MvvmCross.Commands;
using Presentation.Core.Helpers;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;
using Presentation.Mac.Views.PostLogin.Helpers.TableDataSource;

namespace Presentation.Mac.Views.PostLogin.Helpers.Base
{
    /// <summary>
    /// Storyboard controller of one resource table. It hands the rows to its data source and
    /// delegate, reports header sorting through Order, shows a no-result message over an empty
    /// table and, when allowed, offers "Create shortcut" in the row context menu.
    /// </summary>
    public abstract class BaseTableViewController<T> : NSViewController, INotifyPropertyChanged where T : class
    {
        private List<T> _dataSource = new List<T>();
        private bool _shouldShowContextMenu;
        private NSAttributedString _noResultFoundTitle;
        private NSAttributedString _noResultFoundSubTitle;
        private NSView _noResultView;
        private NSTextField _noResultTitleLabel;
        private NSTextField _noResultSubTitleLabel;

        protected BaseTableViewController(IntPtr handle) : base(handle)
        {
            _noResultFoundTitle = new AttributedStringHelper()
                .Add("No results found", DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 18))
                .SetAlignment(NSTextAlignment.Center)
                .Build();
            _noResultFoundSubTitle = new AttributedStringHelper()
                .Add("Try a different search", DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 18))
                .SetAlignment(NSTextAlignment.Center)
                .Build();
        }

        #region Abstract members

        protected abstract NSTableView TableView { get; }

        protected abstract BaseTableViewDataSource<T> TableViewDataSource { get; }

        protected abstract BaseTableViewDelegate<T> TableViewDelegate { get; }

        protected virtual int MinColumnWidth => 100;

        protected virtual int MinFirstColumnWidth => 200;

        #endregion

        #region Properties

        /// <summary>
        /// A null list shows an empty table.
        /// </summary>
        public List<T> DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value ?? new List<T>();
                TableViewDataSource.DataSource = _dataSource;
                TableView?.ReloadData();
                UpdateNoResultView();
            }
        }

        public IMvxAsyncCommand<IRemoteResource> ConnectCommand
        {
            get => TableViewDelegate.ConnectCommand;
            set => TableViewDelegate.ConnectCommand = value;
        }

        public IMvxAsyncCommand<T> SelectionChangedCommand
        {
            get => TableViewDelegate.SelectionChangedCommand;
            set => TableViewDelegate.SelectionChangedCommand = value;
        }

        public IMvxCommand<IRemoteResource> CreateShortcutCommand { get; set; }

        /// <summary>
        /// Only rows that are remote resources can get a shortcut, so other tables never show the
        /// menu.
        /// </summary>
        public bool ShouldShowContextMenu
        {
            get => _shouldShowContextMenu;
            set
            {
                _shouldShowContextMenu = value;
                UpdateContextMenu();
            }
        }

        /// <summary>
        /// The sort chosen in the column headers; PropertyChanged is raised with nameof(Order) each
        /// time it changes.
        /// </summary>
        public OrderParam Order { get; private set; }

        public NSAttributedString NoResultFoundTitle
        {
            get => _noResultFoundTitle;
            set
            {
                _noResultFoundTitle = value;
                if (_noResultTitleLabel != null)
                    _noResultTitleLabel.AttributedStringValue = value ?? new NSAttributedString();
            }
        }

        public NSAttributedString NoResultFoundSubTitle
        {
            get => _noResultFoundSubTitle;
            set
            {
                _noResultFoundSubTitle = value;
                if (_noResultSubTitleLabel != null)
                    _noResultSubTitleLabel.AttributedStringValue = value ?? new NSAttributedString();
            }
        }

        #endregion

        #region Lifecycle

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            TableViewDelegate.TableViewDataSource = TableViewDataSource;
            TableViewDataSource.DataSource = _dataSource;
            TableViewDataSource.OnSort = OnSortChanged;
            TableView.DataSource = TableViewDataSource;
            TableView.Delegate = TableViewDelegate;

            var columns = TableView.TableColumns();
            for (var i = 0; i < columns.Length; i++)
            {
                columns[i].MinWidth = i == 0 ? MinFirstColumnWidth : MinColumnWidth;
            }

            InitializeNoResultView();
            UpdateContextMenu();
            TableView.ReloadData();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Shows or stops the spinner on the connect button that was clicked last. Once idle, the
        /// button stays visible only while its row is still selected.
        /// </summary>
        public void LoaderForConnectButton(bool isLoading)
        {
            var connectCell = BaseTableViewDelegate<T>.ActivatedButton;
            if (connectCell?.Button == null)
                return;

            connectCell.Button.IsBusy = isLoading;
            if (!isLoading)
            {
                var row = TableView.RowForView(connectCell);
                connectCell.Button.Hidden = row < 0 || row != TableView.SelectedRow;
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Marks the column as sorted in the given direction. The table then reports the change to
        /// its data source as a header click would.
        /// </summary>
        protected void ShowSorting(NSTableColumn column, bool ascending)
        {
            var key = column.SortDescriptorPrototype?.Key ?? column.Identifier;
            TableView.SortDescriptors = new[] { new NSSortDescriptor(key, ascending) };
        }

        #endregion

        #region Private methods

        private void OnSortChanged(object sender, SortParam sortParam)
        {
            Order = new OrderParam
            {
                OrderByField = sortParam.Field,
                OrderBy = sortParam.Ascending ? OrderBy.Asc : OrderBy.Desc
            };
            OnPropertyChanged(nameof(Order));
        }

        private void InitializeNoResultView()
        {
            _noResultTitleLabel = CreateLabel(_noResultFoundTitle);
            _noResultSubTitleLabel = CreateLabel(_noResultFoundSubTitle);

            _noResultView = new NSView { Hidden = true };
            View.AddSubview(_noResultView);
            _noResultView.SetMargin(0);

            _noResultView.AddSubview(_noResultTitleLabel);
            _noResultTitleLabel.SetCenter(0, -14);
            _noResultView.AddSubview(_noResultSubTitleLabel);
            _noResultSubTitleLabel.SetCenter(0, 14);
        }

        /// <summary>
        /// Selectable with attribute editing, so that links in the text can be clicked.
        /// </summary>
        private static NSTextField CreateLabel(NSAttributedString text)
        {
            return new NSTextField
            {
                AttributedStringValue = text ?? new NSAttributedString(),
                Editable = false,
                Selectable = true,
                AllowsEditingTextAttributes = true,
                Bordered = false,
                DrawsBackground = false
            };
        }

        private void UpdateNoResultView()
        {
            if (_noResultView != null)
                _noResultView.Hidden = _dataSource.Count > 0;
        }

        private void UpdateContextMenu()
        {
            if (TableView == null)
                return;

            if (!ShouldShowContextMenu || !typeof(IRemoteResource).IsAssignableFrom(typeof(T)))
            {
                TableView.Menu = null;
                return;
            }

            var menu = new NSMenu();
            menu.AddItem(new NSMenuItem("Create shortcut", OnCreateShortcut) { Image = NewImages.ShortcutMenu });
            TableView.Menu = menu;
        }

        /// <summary>
        /// Acts on the row that was right-clicked, which need not be the selected one.
        /// </summary>
        private void OnCreateShortcut(object sender, EventArgs e)
        {
            var row = (int)TableView.ClickedRow;
            if (row < 0 || row >= _dataSource.Count)
                return;

            CreateShortcutCommand?.Execute(_dataSource[row] as IRemoteResource);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

/*
 * Hosts a paged list screen that swaps between a storyboard-built table and an empty-page view
 * inside ViewContainer, driven by values bound from a BasePageWithPaginator view model.
 * ViewDidLoad styles the spinner, search field and total label, then binds view-model properties
 * to this controller's properties, whose setters store each value and pass it on to whichever
 * child controller exists. Assigning EmptyPageType is the only path that creates a child: None
 * builds the table, any other value builds the empty page, and each tears down the current
 * children first. Several values set before a child exists are kept in fields and copied into the
 * child when it is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using AppKit;
using Domain;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Binding.Views;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Views.PostLogin.Helpers.Base
{
    /// <summary>
    /// Subclasses supply the container, total label, optional search field and DataViewType; the
    /// view model must derive from BasePageWithPaginator over the same item type T that the table
    /// shows.
    /// </summary>
    public abstract class BaseDataViewController<TViewModel, T> : MvxViewController, IMvxMacView<TViewModel> where TViewModel : BasePageWithPaginator<T> where T : class
    {
        #region Fields

        bool _loaderForConnectButton;
        EmptyPageType _emptyPageType;
        bool _isBusy;
        int _totalCount;
        List<T> _dataSource;
        ICommand _emptyPageButtonCommand;
        ICommand _emptyPageLinkCommand;
        IMvxAsyncCommand<T> _selectionChangedCommand;
        IMvxAsyncCommand<IRemoteResource> _connectCommand;
        IMvxCommand<IRemoteResource> _createShortcutCommand;

        /// <summary>
        /// Every constructor creates this; InitializeUi dereferences it.
        /// </summary>
        readonly NSProgressIndicator _spinner;
        EmptyPageView _emptyPageView;

        #endregion

        #region Views

        protected abstract NSView ViewContainer { get; }
        protected abstract NSTextField TotalLabel { get; }
        protected abstract FenleLioTextField SearchField { get; }
        protected BaseTableViewController<T> TableViewController { get; private set; }

        #endregion
        #region Properties

        /// <summary>
        /// Chooses both the storyboard identifier for the table and the wording of the total label.
        /// </summary>
        protected abstract DataViewType DataViewType { get; }

        /// <summary>
        /// Hides the base property and casts it, so the result has the concrete view-model type.
        /// </summary>
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        /// <summary>
        /// Bound one way from the view model's IsButtonPressed; the value is kept even when no
        /// table exists, but only a table present at the time of setting receives it.
        /// </summary>
        public bool LoaderForConnectButton
        {
            get => _loaderForConnectButton;
            set
            {
                _loaderForConnectButton = value;
                TableViewController?.LoaderForConnectButton(value);
            }
        }

        public EmptyPageType EmptyPageType
        {
            get => _emptyPageType;
            set
            {
                _emptyPageType = value;
                // Both branches remove every existing child before building a new one, so only one
                // of the table or the empty page sits in ViewContainer; None also rebuilds the
                // table when one was already shown.
                if (_emptyPageType == EmptyPageType.None)
                {
                    RemoveEmptyPageView();
                    RemoveTableView();
                    InitTableView();
                }
                else
                {
                    RemoveTableView();
                    RemoveEmptyPageView();
                    InitEmptyPageView();
                }

                // Runs after the child swap, so overrides see the new view already in place.
                OnEmptyPageTypeChanged();
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => _isBusy = value;
        }

        public int TotalCount
        {
            get => _totalCount;
            set
            {
                // Skips repeated values; because the field starts at 0, assigning 0 first does not
                // refresh the label.
                if (_totalCount == value)
                {
                    return;
                }
                
                _totalCount = value;
                if (TotalLabel != null)
                {
                    UpdateTotalLabel();
                }
            }
        }

        public List<T> DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                
                // The list is stored even with no table, but a null list is not passed on, so the
                // table keeps its previous rows.
                if (TableViewController == null || _dataSource == null)
                {
                    return;
                }
                
                // Overrides run before the table receives the new list.
                OnDataSourceChanged();
                TableViewController.DataSource = _dataSource;
            }
        }

        public ICommand EmptyPageButtonCommand
        {
            get => _emptyPageButtonCommand;
            set
            {
                // Kept for an empty page built later, and applied now if one is already shown.
                _emptyPageButtonCommand = value;
                if (_emptyPageView != null)
                {
                    _emptyPageView.ButtonCommand = _emptyPageButtonCommand;
                }
            }
        }

        public ICommand EmptyPageLinkCommand
        {
            get => _emptyPageLinkCommand;
            set
            {
                _emptyPageLinkCommand = value;
                if (_emptyPageView != null)
                {
                    _emptyPageView.LinkCommand = _emptyPageLinkCommand;
                }
            }
        }

        public IMvxAsyncCommand<T> SelectionChangedCommand
        {
            get => _selectionChangedCommand;
            set
            {
                _selectionChangedCommand = value;
                // Reaches only a table that already exists when the command is assigned.
                if (TableViewController != null)
                {
                    TableViewController.SelectionChangedCommand = _selectionChangedCommand;
                }
            }
        }

        public IMvxAsyncCommand<IRemoteResource> ConnectCommand
        {
            get => _connectCommand;
            set
            {
                _connectCommand = value;
                if (TableViewController != null)
                {
                    TableViewController.ConnectCommand = _connectCommand;
                }
            }
        }

        public IMvxCommand<IRemoteResource> CreateShortcutCommand
        {
            get => _createShortcutCommand;
            set
            {
                _createShortcutCommand = value;
                if (TableViewController != null)
                {
                    TableViewController.CreateShortcutCommand = _createShortcutCommand;
                }
            }
        }

        #endregion

        #region Constructors

        protected BaseDataViewController()
        {
            _spinner = new NSProgressIndicator();
        }

        protected BaseDataViewController(NSCoder coder) : base(coder)
        {
            _spinner = new NSProgressIndicator();
        }
        
        protected BaseDataViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {
            _spinner = new NSProgressIndicator();
        }

        /// <summary>
        /// Creates the spinner, as every constructor does.
        /// </summary>
        protected BaseDataViewController(IntPtr handle) : base(handle)
        {
            _spinner = new NSProgressIndicator();
        }

        #endregion

        #region Overriden methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
          
            // Runs before bindings are applied, so setters fired by the bindings find the views
            // already styled.
            InitializeUi();

            var set = CreateBindingSet();
            InitializeBindings(set);
            set.Apply();
        }

        #endregion

        #region Public methods

        public MvxFluentBindingDescriptionSet<IMvxMacView<TViewModel>, TViewModel> CreateBindingSet()
        {
            // Uses this controller as the binding context owner, typed against its view-model
            // type.
            return MvxBindingContextOwnerExtensions.CreateBindingSet<IMvxMacView<TViewModel>, TViewModel>(this);
        }

        #endregion
        
        #region Protected methods

        protected virtual void InitializeUi()
        {
            _spinner.WantsLayer = true;
            _spinner.Hidden = false;
            _spinner.Style = NSProgressIndicatorStyle.Spinning;
            _spinner.ControlTint = NSControlTint.Graphite;
            
            if (SearchField != null)
            {
                SearchField.Icon = DesignHelper.Images.Search;
                SearchField.Type = FenleLioTextFieldType.Simple;
            }
            
            if (TotalLabel != null)
            {
                // The setter returns early when the count is already 0, so the explicit call below
                // is what first draws the label.
                TotalCount = 0;
                UpdateTotalLabel();
            }

            DesignHelper.SetBorderedTextField(SearchField);
        }

        protected virtual void InitializeBindings(MvxFluentBindingDescriptionSet<IMvxMacView<TViewModel>, TViewModel> set)
        {
            set.Bind(this).For(x => x.DataSource).To(vm => vm.DataSource);
            set.Bind(this).For(x => x.IsBusy).To(vm => vm.IsBusy);
            // One way, so the table's loader state is never written back to IsButtonPressed.
            set.Bind(this).For(x => x.LoaderForConnectButton).To(vm => vm.IsButtonPressed).OneWay();
            set.Bind(this).For(x => x.TotalCount).To(vm => vm.TotalCount);
            set.Bind(this).For(x => x.ConnectCommand).To(vm => vm.ConnectCommand);
            set.Bind(this).For(x => x.EmptyPageType).To(vm => vm.EmptyPageType);
            set.Bind(this).For(x => x.EmptyPageButtonCommand).To(vm => vm.EmptyPageButtonCommand);
            set.Bind(this).For(x => x.EmptyPageLinkCommand).To(vm => vm.EmptyPageLinkCommand);
            set.Bind(this).For(x => x.CreateShortcutCommand).To(vm => vm.CreateShortcutCommand);
            
            if (SearchField != null)
            {
                // Bound only when a subclass supplies a search field; two-way, as what the user
                // types is the search.
                set.Bind(SearchField).For(x => x.Text).To(vm => vm.Search).TwoWay();
            }
        }
        
        protected virtual void OnDataSourceChanged()
        {
        }
        
        protected virtual void OnEmptyPageTypeChanged()
        {
            if (SearchField != null)
            {
                // The search field shows only while the table is shown; any empty-page type hides
                // it.
                SearchField.Hidden = EmptyPageType != EmptyPageType.None;
            }
        }

        #endregion

        #region Private methods
        
        private void InitTableView()
        {
            // Machines maps to "MachinesView", Apps to "AppsView" and any other type to
            // "DomainsView", all from the PostLogin storyboard.
            var controller =
                NSStoryboard.FromName("PostLogin", null).InstantiateControllerWithIdentifier(DataViewType == DataViewType.Machines ? "MachinesView" : DataViewType == DataViewType.Apps ? "AppsView" : "DomainsView") as BaseTableViewController<T>;

            ViewContainer.AddSubview(controller.View);
            // A zero margin pins the table view to every edge of the container.
            controller.View.SetMargin(0);

            TableViewController = controller;
            // Copies the stored commands into the new table, as it did not exist when they were
            // first set.
            TableViewController.ConnectCommand = ConnectCommand;
            TableViewController.CreateShortcutCommand = CreateShortcutCommand;
            // Read once at creation; a later change to IsShortcutEnabled reaches the table only
            // when it is rebuilt.
            TableViewController.ShouldShowContextMenu = ViewModel.IsShortcutEnabled;
            TableViewController.PropertyChanged += TableViewControllerOnPropertyChanged;
            // Goes through the DataSource setter, so OnDataSourceChanged runs and the new table
            // gets the view model's current list.
            DataSource = ViewModel.DataSource;
        }

        private void RemoveTableView()
        {
            if (TableViewController != null)
            {
                // Unsubscribes before disposal so the removed controller no longer writes Order
                // into the view model.
                TableViewController.PropertyChanged -= TableViewControllerOnPropertyChanged;
                TableViewController.View.RemoveFromSuperview();
                TableViewController.Dispose();
                // Clearing the reference makes the command and data setters stop forwarding until
                // a new table is built.
                TableViewController = null;
            }
        }

        private void TableViewControllerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copies the table's sort order into the view model; other property changes from the
            // table are ignored.
            if (e.PropertyName == nameof(TableViewController.Order))
            {
                ViewModel.Order = TableViewController.Order;
            }
        }
        
        private void InitEmptyPageView()
        {
            var viewController = NSStoryboard.FromName("PostLogin", null).InstantiateControllerWithIdentifier("EmptyPageView") as EmptyPageView;

            ViewContainer.AddSubview(viewController.View);
            viewController.View.SetMargin(0);

            _emptyPageView = viewController;
            // Passes the type stored by the EmptyPageType setter, which is assigned before this
            // method runs.
            _emptyPageView.Type = _emptyPageType;
            _emptyPageView.ButtonCommand = EmptyPageButtonCommand;
            _emptyPageView.LinkCommand = EmptyPageLinkCommand;
        }

        private void RemoveEmptyPageView()
        {
            if (_emptyPageView == null)
            {
                return;
            }
            
            _emptyPageView.View.RemoveFromSuperview();
            _emptyPageView.Dispose();
            _emptyPageView = null;
        }

        protected virtual void UpdateTotalLabel()
        {
            if (TotalLabel == null)
            {
                return;
            }
            
            TotalLabel.Hidden = false;
            // For example, Machines with an admin BaseMachinesViewModel gives "All Computers ", a
            // non-admin or other view model gives "My Computers ", Apps gives "My Apps " and any
            // other type "All Domains ".
            var label =
                DataViewType == DataViewType.Machines ? 
                    ViewModel is BaseMachinesViewModel model && model.IsAdmin ? "All Computers " : "My Computers " : 
                    DataViewType == DataViewType.Apps ? "My Apps " : "All Domains ";
            // With a count of 12 this renders "All Computers (12)": the label in the regular
            // placeholder style and the count in bold dark text, both at size 14.
            TotalLabel.AttributedStringValue = new AttributedStringHelper()
                .Add(label, DesignHelper.Colors.Placeholder, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 14))
                .Add($"({_totalCount})", DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 14))
                .Build();
        }

        #endregion
    }
}

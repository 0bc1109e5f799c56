/*
 * Keeps a table paginator in sync with list view models over the messenger. PaginatorInitMessage
 * loads the total pages, page size and current page, and PaginatorMessage enables or hides the
 * paginator. When the page or page size changes, PaginatorCurrentPageChangedMessage or
 * PaginatorPageSizeChangedMessage is published. Subscriptions exist only between ViewAppeared and
 * ViewDisappeared.
 */
using MvvmCross.Plugin.Messenger;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using System;

namespace Presentation.Core.ViewModels.PostLogin
{
    public class TablePaginatorViewModel : BaseViewModel, IRegion
    {
        private readonly IMvxMessenger _messenger;
        private int _currentPage;
        private bool _enable;
        private int _itemsPerPage;
        private MvxSubscriptionToken _paginatorEnableToken;
        private MvxSubscriptionToken _subscriptionToken;
        private int _totalPages;
        private bool _isHidden;

        public TablePaginatorViewModel(IViewModelContext viewModelContext, IMvxMessenger messenger) : base(viewModelContext)
        {
            _messenger = messenger;
            // Starts hidden until a list reports its pagination.
            IsHidden = true;
        }

        public int TotalPages
        {
            get { return _totalPages; }
            set { SetProperty(ref _totalPages, value, CheckIfPaginatorNeeded); }
        }

        public bool Enable
        {
            get { return _enable; }
            set { SetProperty(ref _enable, value); }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set { SetProperty(ref _isHidden, value); }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            set { SetProperty(ref _currentPage, value, OnCurrentPageChanged); }
        }

        public int ItemsPerPage
        {
            get { return _itemsPerPage; }
            set { SetProperty(ref _itemsPerPage, value, OnItemsPerPageChanged); }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            _subscriptionToken = _messenger.Subscribe<PaginatorInitMessage>(OnPaginatorInit);
            _paginatorEnableToken = _messenger.Subscribe<PaginatorMessage>(OnPaginatorEnable);
        }

        private void OnPaginatorEnable(PaginatorMessage paginatorEnable)
        {
            Enable = paginatorEnable.Enable;
            CheckIfPaginatorNeeded();
            // A message can force the paginator hidden, but it cannot show it once
            // CheckIfPaginatorNeeded has hidden it.
            IsHidden = IsHidden || paginatorEnable.Hidden;
        }

        private void OnPaginatorInit(PaginatorInitMessage paginatorInit)
        {
            // Each assignment runs its setter callback, so loading these values can publish
            // page-size and current-page messages. The check is repeated afterwards with all three
            // values in place.
            TotalPages = paginatorInit.PaginationInfo.TotalPages;
            ItemsPerPage = paginatorInit.PaginationInfo.PageSize;
            CurrentPage = paginatorInit.PaginationInfo.CurrentPage;
            CheckIfPaginatorNeeded();
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Hidden only when the page size is 10 or less and there is at most one page. For example,
        /// 10 per page with 1 page hides it, while 25 per page with 1 page, or 10 per page with 3
        /// pages, shows it.
        /// </summary>
        private void CheckIfPaginatorNeeded()
        {
            IsHidden = ItemsPerPage <= 10 && TotalPages <= 1;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            _messenger.Unsubscribe<PaginatorInitMessage>(_subscriptionToken);
            _messenger.Unsubscribe<PaginatorMessage>(_paginatorEnableToken);
        }

        private void OnCurrentPageChanged()
        {
            _messenger.Publish(new PaginatorCurrentPageChangedMessage(this, CurrentPage));
        }

        private void OnItemsPerPageChanged()
        {
            _messenger.Publish(new PaginatorPageSizeChangedMessage(this, ItemsPerPage));
            CheckIfPaginatorNeeded();
        }
    }
}

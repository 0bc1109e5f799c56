/*
 * Shows the time of the last data sync and a success toast after a refresh the user asked for. The
 * refresh command raises a flag and publishes a RefreshDataRequestMessage. Every UpdateDataMessage
 * received while the view is shown updates LastSyncDateTime, and only the first one after a
 * request shows the toast and clears the flag.
 */
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Presentation.Core.Helpers;
using Presentation.Core.Services;
using Presentation.Core.Services.Branding;
using System;
using System.Threading.Tasks;
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.PostLogin
{
    public class RefreshDataViewModel : BaseViewModel, IRegion
    {
        private readonly IMvxMessenger _messenger;
        private readonly IBrandingDataProvider _brandingDataProvider;
        private readonly IDialogService _dialogService;

        private MvxSubscriptionToken _updateDataMessageToken;
        /// <summary>
        /// Tells user-requested refreshes apart from background updates; it stays true until an
        /// update message arrives.
        /// </summary>
        private bool _isRefreshDataRequest;
        private DateTime _lastSyncDateTime;
        private bool _shouldUseInvertedColors;

        public RefreshDataViewModel(IViewModelContext viewModelContext,
            IMvxMessenger messenger,
            IBrandingDataProvider brandingDataProvider) : base(viewModelContext)
        {
            _messenger = messenger;
            _brandingDataProvider = brandingDataProvider;
            _dialogService = viewModelContext.DialogService;
            RefreshDataRequestCommand = new MvxCommand(OnRefreshDataRequest);
        }

        public DateTime LastSyncDateTime
        {
            get { return _lastSyncDateTime; }
            set { SetProperty(ref _lastSyncDateTime, value); }
        }

        public bool ShouldUseInvertedColors
        {
            get { return _shouldUseInvertedColors; }
            set { SetProperty(ref _shouldUseInvertedColors, value); }
        }

        public IMvxCommand RefreshDataRequestCommand { get; }

        private void OnRefreshDataRequest()
        {
            _isRefreshDataRequest = true;
            _messenger.Publish(new RefreshDataRequestMessage(this));
        }

        private void OnUpdateDataMessage(UpdateDataMessage obj)
        {
            LastSyncDateTime = DateTime.Now;
            // Background updates change the timestamp without a toast.
            if (!_isRefreshDataRequest)
            {
                return;
            }

            // Marshals the toast to the main thread, whichever thread delivered the message.
            InvokeOnMainThread(() =>
            {
                _dialogService.ShowToast("System data is updated", ToastTypeEnum.Success, 2000);
            });
            _isRefreshDataRequest = false;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            _updateDataMessageToken = _messenger.Subscribe<UpdateDataMessage>(OnUpdateDataMessage);
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            _messenger.Unsubscribe<UpdateDataMessage>(_updateDataMessageToken);
        }

        public override async Task Initialize()
        {
            var branding = await _brandingDataProvider.GetBranding();

            // Inverted colors are turned on only when branding is active and asks for them;
            // nothing here turns them back off.
            if (branding.IsActive && branding.UseInvertedColorScheme)
            {
                ShouldUseInvertedColors = true;
            }
        }
    }
}

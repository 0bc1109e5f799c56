/*
 * Shows a generic message screen whose title, description, button text and behavior all come from
 * an InformationNavModel. Prepare copies the model's texts into bindable properties and keeps the
 * model, Initialize optionally runs its DoBeforeShowUi callback and reports any failure in an
 * error toast, and the two commands either close this screen or run the model's DoWhenGoBack
 * callback.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;

namespace Presentation.Core.ViewModels.Login
{
    public class InformationViewModel : BaseViewModel<InformationNavModel>, IRegion
    {
        private readonly IDialogService _dialogService;

        private InformationNavModel _informationNavigationParams;
        private string _title;
        private string _description;
        private string _buttonName;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string ButtonName
        {
            get => _buttonName;
            set => SetProperty(ref _buttonName, value);
        }

        /// <summary>
        /// These read the stored model on every access instead of copying its values in Prepare.
        /// </summary>
        public bool CanGoBack => _informationNavigationParams.CanGoBack;
        public bool HideDescription => _informationNavigationParams.HideDescription;
        public bool IsWarningDescription => _informationNavigationParams.IsWarningDescription;

        public IMvxAsyncCommand BackToLoginCommand { get; }
        public IMvxCommand BackCommand { get; }

        public InformationViewModel(IViewModelContext viewModelContext)
            : base(viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            BackToLoginCommand = new MvxAsyncCommand(BackToLoginAction);
            BackCommand = new MvxCommand(() => NavigationService.Close(this));
        }

        /// <summary>
        /// Does nothing when no DoWhenGoBack callback was supplied, and it never closes this screen
        /// itself.
        /// </summary>
        private async Task BackToLoginAction()
        {
            if (_informationNavigationParams.DoWhenGoBack != null)
            {
                await _informationNavigationParams.DoWhenGoBack();
            }
        }

        public override void Prepare(InformationNavModel parameter)
        {
            // On null, the texts and the stored model keep their defaults.
            if (parameter == null)
            {
                return;
            }

            _informationNavigationParams = parameter;

            Title = parameter.Title;
            Description = parameter.Description;
            ButtonName = parameter.ButtonName;
        }

        public override async Task Initialize()
        {
            // Without a pre-display callback, Initialize returns before base.Initialize is called.
            if (_informationNavigationParams.DoBeforeShowUi == null)
            {
                return;
            }

            await TryInvokeAsync(async () =>
                                 {
                                     await _informationNavigationParams.DoBeforeShowUi();
                                 },
                                 new InvokeAsyncParameter
                                 {
                                     OnException = exception =>
                                                   {
                                                       // Errors from DoBeforeShowUi reach this handler,
                                                       // which shows their message in an error toast.
                                                       _dialogService.ShowToast(exception.Message, ToastTypeEnum.Error, 2000);
                                                   }
                                 });

            await base.Initialize();
        }
    }
}

/*
 * Backs an empty-state page: navigation passes an EmptyPageType that Prepare stores in Type, and
 * the view uses it to choose what to show. The two commands open the same two fixed pages as the
 * paginated list's empty-page commands, through the platform service.
 */
using Application.Services;
using MvvmCross.Commands;
using Presentation.Core.Mvvm;


namespace Presentation.Core.ViewModels.PostLogin
{
    public class EmptyPageViewModel : BaseEnumViewModel<EmptyPageType>
    {
        private readonly IPlatformService _platformService;

        public EmptyPageType Type { get; set; }
        public IMvxCommand ButtonCommand { get; }
        public IMvxCommand LinkCommand { get; }

        public EmptyPageViewModel(IViewModelContext viewModelContext, IPlatformService platformService) : base(viewModelContext)
        {
            _platformService = platformService;
            ButtonCommand = new MvxCommand(OnCommand);
            LinkCommand = new MvxCommand(OnLink);
        }

        private void OnCommand()
        {
            _platformService.OpenURL("https://www.vendor.example");
        }
        private void OnLink()
        {
            _platformService.OpenURL("https://www.vendor.example/docs/installsentry");
        }

        public override void Prepare(EmptyPageType parameter)
        {
            Type = parameter;
        }
    }

}

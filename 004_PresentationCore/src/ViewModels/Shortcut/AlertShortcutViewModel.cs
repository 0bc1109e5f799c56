/*
 * Holds a title and description for a shortcut alert and copies them into bindable view model
 * properties when the view model is prepared. The model itself is read-only after construction,
 * and the view model's setters raise change notifications through SetProperty.
 */
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.Shortcut
{
    public class AlertShortcutModel
    {
        public string Title { get; }
        public string Description { get; }

        public AlertShortcutModel(string title, string description)
        {
            Title = title;
            Description = description;
        }
    }

    public class AlertShortcutViewModel : BaseViewModel<AlertShortcutModel>
    {
        public AlertShortcutViewModel(IViewModelContext viewModelContext) : base(viewModelContext)
        {
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        
        private string _description;
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
        
        /// <summary>
        /// Prepare reads parameter directly, so a null parameter throws, while null strings inside
        /// it are copied as they are.
        /// </summary>
        public override void Prepare(AlertShortcutModel parameter)
        {
            Title = parameter.Title;
            Description = parameter.Description;
        }
    }
}

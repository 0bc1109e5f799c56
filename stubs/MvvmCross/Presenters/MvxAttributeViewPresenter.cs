// Stand-in for MvvmCross's attribute-driven presenter: the presentation attribute on the view of a
// view model selects the registered show/close actions. The platform supplies the view lookup, the
// default attribute and the action registrations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public abstract class MvxAttributeViewPresenter : IMvxViewPresenter
    {
        private IDictionary<Type, MvxPresentationAttributeAction> _attributeTypesToActions;

        // Filled by RegisterAttributeTypes() on first use.
        public IDictionary<Type, MvxPresentationAttributeAction> AttributeTypesToActionsDictionary
        {
            get
            {
                if (_attributeTypesToActions == null)
                {
                    _attributeTypesToActions = new Dictionary<Type, MvxPresentationAttributeAction>();
                    RegisterAttributeTypes();
                }

                return _attributeTypesToActions;
            }
        }

        public abstract void RegisterAttributeTypes();

        // The view class that shows viewModelType.
        protected abstract Type GetViewType(Type viewModelType);

        // Used when the view class has no presentation attribute.
        protected abstract MvxBasePresentationAttribute CreatePresentationAttribute(Type viewModelType, Type viewType);

        public virtual MvxBasePresentationAttribute GetPresentationAttribute(Type viewModelType)
        {
            var viewType = GetViewType(viewModelType);
            var attribute = viewType.GetCustomAttributes(typeof(MvxBasePresentationAttribute), true)
                .OfType<MvxBasePresentationAttribute>()
                .FirstOrDefault() ?? CreatePresentationAttribute(viewModelType, viewType);

            attribute.ViewType ??= viewType;
            attribute.ViewModelType = viewModelType;
            return attribute;
        }

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            var attribute = GetPresentationAttribute(request.ViewModelType);
            return GetAction(attribute).ShowAction(attribute.ViewType, attribute, request);
        }

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint closeHint)
                return Close(closeHint.ViewModelToClose);

            return Task.FromResult(false);
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            var attribute = GetPresentationAttribute(viewModel.GetType());
            return GetAction(attribute).CloseAction(viewModel, attribute);
        }

        private MvxPresentationAttributeAction GetAction(MvxBasePresentationAttribute attribute)
        {
            if (!AttributeTypesToActionsDictionary.TryGetValue(attribute.GetType(), out var action))
                throw new KeyNotFoundException($"No presentation action registered for {attribute.GetType().Name}");

            return action;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Domain.Machine;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Views.PostLogin.Helpers.TableViews;

namespace Presentation.Mac.Views.PostLogin.Helpers.Base
{
    /// <summary>
    /// Computer list page. On top of the base page it has a filter combo box fed by the view
    /// model's FilterOptions, the "apps" buttons and, for roles with the additional filter, the
    /// computer kind filter inside the table.
    /// </summary>
    public abstract class BaseMachinesDataViewController<TViewModel> : BaseDataViewController<TViewModel, Machine>
        where TViewModel : BaseMachinesViewModel
    {
        /// <summary>
        /// Room for the combo box arrow and the field's insets beside the longest option.
        /// </summary>
        private const int FILTER_FIELD_PADDING = 56;

        private List<string> _filterOptions;

        protected BaseMachinesDataViewController(IntPtr handle) : base(handle)
        {
        }

        #region Views

        protected abstract FenleLioTextField FilterField { get; }

        protected abstract NSLayoutConstraint FilterFieldWidthConstraint { get; }

        protected abstract FenleLioButton AppsButton { get; }

        /// <summary>
        /// May be null on pages that have no general apps button.
        /// </summary>
        protected abstract FenleLioButton GeneralAppsButton { get; }

        #endregion

        /// <summary>
        /// The field is shown only when there are options and the list, not an empty page, is
        /// shown.
        /// </summary>
        public List<string> FilterOptions
        {
            get => _filterOptions;
            set
            {
                _filterOptions = value;
                UpdateFilterField();
            }
        }

        protected override void InitializeUi()
        {
            base.InitializeUi();

            if (FilterField != null)
            {
                FilterField.Type = FenleLioTextFieldType.ComboBox2;
                DesignHelper.SetBorderedTextField(FilterField);
                FilterField.Hidden = true;
            }

            DesignHelper.SetLinkButtonStyle(AppsButton);
            AppsButton.RightImage = DesignHelper.Images.RightSmallArrow;

            if (GeneralAppsButton != null)
            {
                DesignHelper.SetLinkButtonStyle(GeneralAppsButton);
                GeneralAppsButton.RightImage = DesignHelper.Images.RightSmallArrow;
            }
        }

        protected override void InitializeBindings(MvxFluentBindingDescriptionSet<IMvxMacView<TViewModel>, TViewModel> set)
        {
            base.InitializeBindings(set);

            set.Bind(AppsButton).For(v => v.Command).To(vm => vm.OpenApplicationsCommand);
            if (GeneralAppsButton != null)
            {
                set.Bind(GeneralAppsButton).For(v => v.Command).To(vm => vm.OpenApplicationsCommand);
            }

            if (FilterField != null)
            {
                // The options come first, so the selected index is applied to a filled popup; the
                // index is two-way, as the option the user picks is the filter.
                set.Bind(this).For(v => v.FilterOptions).To(vm => vm.FilterOptions);
                set.Bind(FilterField).For(v => v.SelectedIndex).To(vm => vm.SelectedIndex).TwoWay();
            }
        }

        /// <summary>
        /// A new table controller is made each time the list replaces an empty page, so its kind
        /// filter is set up again here.
        /// </summary>
        protected override void OnEmptyPageTypeChanged()
        {
            base.OnEmptyPageTypeChanged();

            if (TableViewController is MachinesView machinesView)
            {
                machinesView.OnFilterChanged = OnAdditionalFilterChanged;
                machinesView.ShowFilter(ViewModel.AdditionalFilter);
            }

            UpdateFilterField();
        }

        private void OnAdditionalFilterChanged(object sender, int index)
        {
            ViewModel.AdditionalFilterSelectedIndex = index;
        }

        private void UpdateFilterField()
        {
            if (FilterField == null)
                return;

            var hasOptions = _filterOptions is { Count: > 0 };
            FilterField.Hidden = !hasOptions || EmptyPageType != EmptyPageType.None;
            if (!hasOptions)
                return;

            FilterField.ComboBoxPopupView = new FenleLioComboBoxPopupView(_filterOptions);

            // Wide enough for the longest option, so the chosen text is never cut off.
            if (FilterFieldWidthConstraint != null)
            {
                var textWidth = _filterOptions.Max(option => (double)new NSAttributedString(option, FilterField.Font).Size.Width);
                FilterFieldWidthConstraint.Constant = (nfloat)textWidth + FILTER_FIELD_PADDING;
            }
        }
    }
}

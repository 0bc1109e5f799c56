/*
 * Typed layer over ShellViewController that exposes the view model as TViewModel and creates
 * fluent binding sets keyed on that type. Each constructor forwards to the matching base
 * constructor, so the base still sets up Regions.
 */
using System;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Foundation;

namespace Presentation.Mac.Helpers.MvvmCross
{
    public abstract class ShellViewController<TViewModel> : ShellViewController, IMvxMacView<TViewModel> where TViewModel : class, IMvxViewModel
    {
        public ShellViewController()
        {
        }

        public ShellViewController(IntPtr handle)
            : base(handle)
        {
        }

        protected ShellViewController(string nibName, NSBundle bundle)
            : base(nibName, bundle)
        {
        }

        public ShellViewController(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        /// Hides the untyped ViewModel; the setter stores into the base property, and the getter's
        /// cast throws if the base holds a view model of another type.
        /// </summary>
        public new TViewModel ViewModel
        {
            get
            {
                return (TViewModel)base.ViewModel;
            }
            set
            {
                base.ViewModel = value;
            }
        }

        public MvxFluentBindingDescriptionSet<IMvxMacView<TViewModel>, TViewModel> CreateBindingSet()
        {
            // Passes the interface type explicitly so bindings resolve against
            // IMvxMacView<TViewModel> and the typed ViewModel.
            return this.CreateBindingSet<IMvxMacView<TViewModel>, TViewModel>();
        }
    }
}

// Stand-in for MvvmCross's Mac view controller: a view controller whose data context (binding context) is its view
// model. The view's lifecycle reaches the view model: ViewDidLoad -> ViewCreated, ViewWillAppear -> ViewAppearing,
// ViewDidAppear -> ViewAppeared, ViewWillDisappear -> ViewDisappearing, ViewDidDisappear -> ViewDisappeared.
using System;
using AppKit;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Mac.Views
{
    public class MvxViewController : NSViewController, IMvxMacView, IMvxCanCreateMacView
    {
        public MvxViewController()
        {
        }

        public MvxViewController(IntPtr handle) : base(handle)
        {
        }

        public MvxViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {
        }

        public MvxViewController(NSCoder coder) : base(coder)
        {
        }

        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        public MvxViewModelRequest Request { get; set; }

        // The form of this.CreateBindingSet<TTarget, TSource>() that can be called without "this.".
        public MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>()
            where TTarget : class, IMvxBindingContextOwner
        {
            return MvxBindingContextOwnerExtensions.CreateBindingSet<TTarget, TSource>((TTarget)(object)this);
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // This stub only tells a view model that is already set that the view was created;
            // MvvmCross's view controller also loads the view model from Request when none is set.
            ViewModel?.ViewCreated();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            ViewModel?.ViewAppearing();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            ViewModel?.ViewAppeared();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            ViewModel?.ViewDisappearing();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            ViewModel?.ViewDisappeared();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                BindingContext?.ClearAllBindings();
            base.Dispose(disposing);
        }
    }

    public class MvxViewController<TViewModel> : MvxViewController, IMvxMacView<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        public MvxViewController()
        {
        }

        public MvxViewController(IntPtr handle) : base(handle)
        {
        }

        public MvxViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {
        }

        public MvxViewController(NSCoder coder) : base(coder)
        {
        }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public MvxFluentBindingDescriptionSet<IMvxMacView<TViewModel>, TViewModel> CreateBindingSet()
        {
            return this.CreateBindingSet<IMvxMacView<TViewModel>, TViewModel>();
        }
    }
}

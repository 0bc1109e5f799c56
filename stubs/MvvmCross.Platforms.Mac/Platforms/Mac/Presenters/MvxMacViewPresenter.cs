// Stand-in for MvvmCross's Mac presenter. The view of a view model is shown as its presentation attribute says: as the
// content of a new window, as the content of an open window, or as a sheet; a view without an attribute opens a window
// when none is open, else becomes the key window's content. Close finds the view controller showing the view model
// among the windows' contents (sheets included) and dismisses its sheet or closes its window. A view model whose view
// goes away for good (its window closes, its content is replaced) gets ViewDestroy.
using System;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Mac.Presenters
{
    public class MvxMacViewPresenter : MvxAttributeViewPresenter, IMvxMacViewPresenter, IMvxCanCreateMacView
    {
        static MvxMacViewPresenter()
        {
            // After the close has finished, so the view model sees ViewDisappeared first.
            NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, n =>
            {
                if ((n.Object as NSWindow)?.ContentViewController is IMvxMacView controller)
                    NSApplication.SharedApplication.BeginInvokeOnMainThread(() => Destroy(controller));
            });
        }

        public MvxMacViewPresenter(INSApplicationDelegate applicationDelegate)
        {
            ApplicationDelegate = applicationDelegate;
        }

        protected INSApplicationDelegate ApplicationDelegate { get; }

        public override void RegisterAttributeTypes()
        {
            // This stub registers only window, content and sheet presentations; MvvmCross's Mac
            // presenter also handles modal and tab presentations.
            AttributeTypesToActionsDictionary.Register<MvxWindowPresentationAttribute>(
                (viewType, attribute, request) => ShowWindowViewController(CreateViewController(request), attribute, request),
                (viewModel, attribute) => Close(viewModel));
            AttributeTypesToActionsDictionary.Register<MvxContentPresentationAttribute>(
                (viewType, attribute, request) => ShowContentViewController(CreateViewController(request), attribute, request),
                (viewModel, attribute) => Close(viewModel));
            AttributeTypesToActionsDictionary.Register<MvxSheetPresentationAttribute>(
                (viewType, attribute, request) => ShowSheetViewController(CreateViewController(request), attribute, request),
                (viewModel, attribute) => Close(viewModel));
        }

        protected override Type GetViewType(Type viewModelType)
        {
            return MvxMacViewsContainer.Current.GetViewType(viewModelType)
                   ?? throw new InvalidOperationException($"Could not find view for {viewModelType.FullName}");
        }

        protected override MvxBasePresentationAttribute CreatePresentationAttribute(Type viewModelType, Type viewType)
        {
            if (!NSApplication.SharedApplication.Windows.Any(w => w.IsVisible))
                return new MvxWindowPresentationAttribute();
            return new MvxContentPresentationAttribute();
        }

        protected virtual Task<bool> ShowWindowViewController(NSViewController viewController, MvxWindowPresentationAttribute attribute, MvxViewModelRequest request)
        {
            NSWindowController windowController;
            if (!string.IsNullOrEmpty(attribute.WindowControllerName))
            {
                var storyboard = NSStoryboard.FromName(attribute.StoryboardName ?? attribute.WindowControllerName, null);
                windowController = storyboard.InstantiateControllerWithIdentifier(attribute.WindowControllerName) as NSWindowController
                    ?? throw new InvalidOperationException($"{attribute.WindowControllerName} in storyboard {storyboard.Name} is not a window controller");
            }
            else
            {
                var frame = new CGRect(attribute.PositionX, attribute.PositionY,
                    attribute.Width > 0 ? attribute.Width : MvxWindowPresentationAttribute.DefaultWidth,
                    attribute.Height > 0 ? attribute.Height : MvxWindowPresentationAttribute.DefaultHeight);
                var style = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable;
                windowController = new MvxWindowController(new NSWindow(frame, style, NSBackingStore.Buffered, false));
            }

            var window = windowController.Window;
            window.Identifier = attribute.Identifier ?? viewController.GetType().Name;
            if (attribute.Width > 0 || attribute.Height > 0)
            {
                var frame = window.Frame;
                window.SetFrame(new CGRect(frame.X, frame.Y, attribute.Width > 0 ? attribute.Width : frame.Width, attribute.Height > 0 ? attribute.Height : frame.Height), true);
            }

            if (!string.IsNullOrEmpty(viewController.Title))
                window.Title = viewController.Title;

            windowController.ContentViewController = viewController;
            windowController.ShowWindow(null);
            return Task.FromResult(true);
        }

        protected virtual Task<bool> ShowContentViewController(NSViewController viewController, MvxContentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var window = FindWindow(attribute.WindowIdentifier);
            if (window == null)
                return ShowWindowViewController(viewController, new MvxWindowPresentationAttribute(), request);

            var previous = window.ContentViewController;
            if (!string.IsNullOrEmpty(viewController.Title))
                window.Title = viewController.Title;
            window.ContentViewController = viewController;
            if (previous != viewController && previous is IMvxMacView previousView)
                Destroy(previousView);
            return Task.FromResult(true);
        }

        protected virtual Task<bool> ShowSheetViewController(NSViewController viewController, MvxSheetPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var host = FindWindow(attribute.WindowIdentifier)?.ContentViewController
                ?? throw new InvalidOperationException($"No window to show {viewController.GetType().Name} as a sheet on");
            host.PresentViewControllerAsSheet(viewController);
            return Task.FromResult(true);
        }

        public override Task<bool> Close(IMvxViewModel viewModel)
        {
            foreach (var window in NSApplication.SharedApplication.Windows.Reverse())
            {
                var controller = window.ContentViewController;
                if (controller is not IMvxMacView view || view.ViewModel != viewModel)
                    continue;

                if (controller.PresentingViewController != null)
                    controller.PresentingViewController.DismissViewController(controller);
                else if (window.WindowController != null)
                    window.WindowController.Close();
                else
                    window.Close();
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        // The window with that identifier, else the key window (a sheet when one has the focus), else the main window,
        // else the last one on the screen.
        protected virtual NSWindow FindWindow(string identifier)
        {
            var app = NSApplication.SharedApplication;
            var windows = app.Windows;
            return (string.IsNullOrEmpty(identifier) ? null : windows.FirstOrDefault(w => w.Identifier == identifier && w.IsVisible) ?? windows.FirstOrDefault(w => w.Identifier == identifier))
                   ?? app.KeyWindow ?? app.MainWindow ?? windows.LastOrDefault(w => w.IsVisible);
        }

        private NSViewController CreateViewController(MvxViewModelRequest request)
        {
            return (NSViewController)this.CreateViewControllerFor(request);
        }

        private static void Destroy(IMvxMacView view)
        {
            view.ViewModel?.ViewDestroy(true);
            view.BindingContext?.ClearAllBindings();
        }
    }
}

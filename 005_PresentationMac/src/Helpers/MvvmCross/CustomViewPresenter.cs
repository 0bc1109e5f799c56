/*
 * Customises the MvvmCross macOS presenter so views can be shown into and closed out of named
 * regions of shell windows and sheets. Each shown window is recorded twice: in _navigations
 * against its content controller, and in the windows holder service. Both records are removed when
 * the window closes. Sheets are pushed on _modalStack when shown and popped when dismissed. A
 * RegionAttribute view goes into the top sheet while a sheet is open, otherwise into the first
 * tracked shell that has the region, and Close tries regions, then sheets, then windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Domain;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Presenters;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.ViewModels;
using NLog;
using Presentation.Core.Mvvm;
using Presentation.Core.ViewModels;
using Presentation.Mac.Services;
using Presentation.Mac.Views;

namespace Presentation.Mac.Helpers.MvvmCross
{
    public class CustomViewPresenter : MvxMacViewPresenter
    {
        /// <summary>
        /// Largest number of controllers a region list keeps; CleanStack trims a list before each
        /// add so it stays within this.
        /// </summary>
        private const int STACK_SIZE = 20;
        /// <summary>
        /// Controllers shown as sheets, newest on top; while any are present, ShowRegion targets
        /// only the top one.
        /// </summary>
        private readonly Stack<MvxViewController> _modalStack = new Stack<MvxViewController>();
        private readonly WindowsHolderService _windowsHolderService;
        /// <summary>
        /// Maps each shown window to its current content controller. Entries are added on show and
        /// removed in WillClose, and ShowContentViewController replaces the value.
        /// </summary>
        private readonly Dictionary<NSWindow, MvxViewController> _navigations = new Dictionary<NSWindow, MvxViewController>();

        public CustomViewPresenter(INSApplicationDelegate applicationDelegate, WindowsHolderService windowsHolderService) : base(applicationDelegate)
        {
            _windowsHolderService = windowsHolderService;
        }

        public override void RegisterAttributeTypes()
        {
            base.RegisterAttributeTypes();
            // Adds RegionAttribute to the handled attributes, so such views are shown through
            // ShowRegion and closed through the overridden Close, which routes IRegion view models
            // to CloseRegion.
            AttributeTypesToActionsDictionary.Register<RegionAttribute>(
                (viewType, attribute, request) =>
                ShowRegion(viewType, attribute, request),
                 (viewModel, attribute) =>
                {
                    return Close(viewModel);
            });
        }

        private Task<bool> ShowRegion(Type viewType, RegionAttribute attribute, MvxViewModelRequest request)
        {
            var vc = (MvxViewController)this.CreateViewControllerFor(request);

            // While a sheet is open, regions are looked up only in the top sheet, never in the
            // windows beneath it. If that sheet is not a shell declaring this region name, the
            // show fails.
            if (_modalStack.Count > 0)
            {
                // The view model is taken from the request only when it is an instance request;
                // otherwise null is assigned.
                vc.ViewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance;

                // The top sheet must be a ShellViewController that has this region.
                if (_modalStack.Peek() is not ShellViewController modalShell ||
                    !modalShell.Regions.ContainsKey(attribute.Name))
                    return Task.FromResult(false);

                return Task.FromResult(AddViewToRegion(modalShell, attribute.Name, vc));
            }
            else
            {
                // With no sheet open, the first tracked shell controller declaring the region name
                // receives the view; if none does, false is returned.
                var shellVc = _navigations.Values.OfType<ShellViewController>()
                    .FirstOrDefault(x => x.Regions.ContainsKey(attribute.Name));
                if (shellVc is not null)
                {
                    if (!AddViewToRegion(shellVc, attribute.Name, vc))
                        return Task.FromResult(false);

                    return Task.FromResult(true);
                }
            }

            return Task.FromResult(false);
        }

        private bool AddViewToRegion(ShellViewController shellViewController, string regionName, MvxViewController presentedVc)
        {
            // The TryGetValue result is not tested; IsEmpty on the returned pair is the guard
            // before the pair is used.
            shellViewController.Regions.TryGetValue(regionName, out var regionStack);

            if (regionStack.IsEmpty)
                return false;

            // Removing the entry whose view model has the same type keeps one controller per view
            // model type, so showing again moves it to the top: [A1, B1] showing A2 becomes [B1,
            // A2].
            RemoveSame(regionStack, presentedVc.ViewModel);

            // Trimming before the add keeps the list at STACK_SIZE or fewer. A full list of 20
            // drops its oldest entry to reach 19, and the add brings it back to 20.
            CleanStack();

            regionStack.Value.Add(presentedVc);

            // The region's host view is swapped to display the new controller's view, which is now
            // last in the list.
            shellViewController.SwapSubView(regionStack.Key, presentedVc.View);

            return true;
        }

        protected override async Task<bool> ShowWindowViewController(NSViewController viewController,
            MvxWindowPresentationAttribute attribute, MvxViewModelRequest request)
        {
            // Only one non-shortcut window is allowed. If one is already tracked, it is brought to
            // the front and false is returned without showing the new controller. The
            // deconstructed window is null when no entry matches.
            if (viewController is not IShortcutViewController)
            {
                var (window, mvxViewController) = _navigations
                    .FirstOrDefault(x => x.Value is not IShortcutViewController);

                if (window != null)
                {
                    window.MakeKeyAndOrderFront(null);
                    return false;
                }
            }

            bool output = await base.ShowWindowViewController(viewController, attribute, request);

            // The new controller is not yet in _navigations here, so this lookup finds an earlier
            // shortcut window. That window is closed if it asks to close when another shortcut
            // window opens.
            if (viewController is IShortcutViewController)
            {
                var controllerToClose = _navigations.Values.OfType<IShortcutViewController>().FirstOrDefault();

                if (controllerToClose != null && controllerToClose.ShouldCloseAfterReopenAnyShortcutWindow)
                    await Close(((MvxViewController) controllerToClose).ViewModel);
            }

            // Add throws if the window is already a key. The window is registered here and in the
            // holder service, and WillClose is hooked so all three are undone when it closes.
            _navigations.Add(viewController.View.Window, viewController as MvxViewController);

            _windowsHolderService.AddWindow(viewController.View.Window);

            WindowWithEventDelegate.WillCloseAdd(viewController.View.Window, WillClose);

            return output;
        }

        private void WillClose(object window, EventArgs e)
        {
            // Only windows still held by the holder service are handled; any other window is
            // ignored.
            var trackedWindow = _windowsHolderService.GetAllWindows().FirstOrDefault(x => Equals(x, window));

            if (trackedWindow is null)
                return;

            _navigations.TryGetValue(trackedWindow, out var viewController);

            // Closing the window cancels its view model's token so work tied to it can stop; a
            // source that is already cancelled is left alone.
            if (viewController is not null && 
                viewController.ViewModel is BaseViewModel bvm && 
                !bvm.CancellationTokenSource.IsCancellationRequested)
            {
                bvm.CancellationTokenSource?.Cancel();

            }

            // The _navigations lookup above must come before these removals, since it is the only
            // way to reach the view model.
            WindowWithEventDelegate.WillCloseRemove(trackedWindow, WillClose);

            _windowsHolderService.RemoveWindow(trackedWindow);

            _navigations.Remove(trackedWindow);
        }


        /// <summary>
        /// Show content view controller
        /// </summary>
        protected override async Task<bool> ShowContentViewController(NSViewController viewController, MvxContentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var baseOutput = await base.ShowContentViewController(viewController, attribute, request);

            // Only windows already tracked get their stored controller replaced, so region and
            // close lookups see the new content; untracked windows are not added here.
            if (baseOutput && _navigations.TryGetValue(viewController.View.Window, out _))
                _navigations[viewController.View.Window] = viewController as MvxViewController;

            return baseOutput;
        }

        protected override Task<bool> ShowSheetViewController(NSViewController viewController, MvxSheetPresentationAttribute attribute, MvxViewModelRequest request)
        {
            // Pushed before showing so the top of the stack is the sheet; CloseSheet pops one
            // entry per dismissal.
            _modalStack.Push(viewController as MvxViewController);

            return base.ShowSheetViewController(viewController, attribute, request);
        }

        public override async Task<bool> Close(IMvxViewModel viewModel)
        {
            // Region view models are closed only as regions, and the result is returned even when
            // false, with no fallback to sheets or windows.
            if (viewModel is IRegion)
                return await CloseRegion(viewModel);

            if (await CloseSheet(viewModel))
                return true;

            // The base close runs only when some held window shows this view model as its content
            // or in one of its regions; otherwise false is returned.
            if (!_windowsHolderService.GetAllWindows()
                    .Any(window => CheckIfWindowContainViewModel(window, viewModel)))
                return false;

            return await base.Close(viewModel);
        }

        private Task<bool> CloseRegion(IMvxViewModel viewModel)
        {
            // Only the first shell and region whose list holds this view model are changed.
            foreach (var (window, viewController) in _navigations)
            {
                if (viewController is ShellViewController shellViewController)
                {
                    var (_, (viewSubView, regionStack)) = shellViewController.Regions.FirstOrDefault(
                        region => region.Value.Value.Any(x => x.ViewModel == viewModel));

                    if (regionStack != null)
                    {
                        // After removal the region shows the newest remaining controller, or a
                        // blank view if none is left: from [A, B, C], closing C shows B, while
                        // closing B shows C.
                        regionStack.Remove(regionStack.FirstOrDefault(x => x.ViewModel == viewModel));

                        if (regionStack.Count == 0)
                        {
                            shellViewController.SwapSubView(viewSubView, new NSView());

                            return Task.FromResult(true);
                        }
                        else
                        {
                            shellViewController.SwapSubView(viewSubView, regionStack.Last().View);

                            return Task.FromResult(true);
                        }
                    }
                }
            }
            return Task.FromResult(false);
        }

        private Task<bool> CloseSheet(IMvxViewModel viewModel)
        {
            // Finds the first held window whose content controller is presenting a controller
            // bound to this view model; a null PresentedViewControllers makes the condition false.
            var rootViewController = _windowsHolderService.GetAllWindows().FirstOrDefault(
                window => window.ContentViewController?.PresentedViewControllers?.Length > 0 &&
                    window.ContentViewController.PresentedViewControllers.OfType<MvxViewController>()
                    .Any(vc => vc.ViewModel == viewModel))?.ContentViewController;

            if (rootViewController is null)
                return Task.FromResult(false);

            // The first controller that this root presents is dismissed, and the top of
            // _modalStack is popped to match.
            var viewControllerToClose = rootViewController.PresentedViewControllers.FirstOrDefault();

            if (viewControllerToClose is null)
                return Task.FromResult(false);

            rootViewController.DismissViewController(viewControllerToClose);

            _modalStack.Pop();

            return Task.FromResult(true);
        }

        private void RemoveSame(MutableKeyValuePair<NSView, List<MvxViewController>> regionStack, IMvxViewModel viewModel)
        {
            // Matches by runtime type, not by instance; a null view model matches entries whose
            // controller or view model is null.
            var vc = regionStack.Value.FirstOrDefault(x => x?.ViewModel?.GetType() == viewModel?.GetType());
            if (vc is null)
                return;

            regionStack.Value.Remove(vc);
        }

        private void CleanStack()
        {
            // Each shell window's region lists that hold STACK_SIZE or more lose index 0, the
            // oldest entry. The loop returns at the first entry that is not a shell.
            foreach (var window in _navigations)
            {
                switch (window.Value)
                {
                    case ShellViewController shellViewController:
                        foreach (var region in shellViewController.Regions)
                        {
                            var (_, vcList) = region.Value;
                            if (vcList.Count >= STACK_SIZE)
                            {
                                vcList.RemoveAt(0);
                            }
                        }
                        break;
                    default: return;
                }
            }
        }

        public async Task CloseWindowRelatedWithViewModel(IMvxViewModel viewModelToClose)
        {
            if (!_navigations.Keys.Any())
                return;

            // Acts on the first held and tracked window that shows the view model. Its open sheets
            // are closed first, then its own content view model is closed through the base
            // presenter, bypassing the routing in this class's Close.
            foreach (var window in _windowsHolderService.GetAllWindows())
            {
                if (_navigations.TryGetValue(window, out var activeViewController))
                {
                    if (!CheckIfWindowContainViewModel(window, viewModelToClose))
                        continue;

                    if (_modalStack.Count > 0)
                    {
                        // The count is read once before CloseSheet starts popping, so every open
                        // sheet gets a close here.
                        var sheetCount = _modalStack.Count;
                        for (var i = 0; i < sheetCount; i++)
                        {
                            // Each pass closes whichever sheet is now on top, since CloseSheet
                            // pops it from the stack.
                            var viewModel = _modalStack.Peek().ViewModel;
                            await CloseSheet(viewModel);
                        }
                    }

                    await base.Close(activeViewController.ViewModel);
                    return;
                }
            }
        }

        public async Task<bool> CloseMultiple(Stack<IMvxViewModel> viewModels)
        {
            var output = true;

            var count = viewModels.Count;
            // The count is read first because each Pop shrinks the stack; the stack is empty
            // afterwards.
            for (int i = 0; i < count; i++)
            {
                // The await sits on the right of &=, so every view model is still closed after a
                // failure: three closes where the second fails all run, and false is returned.
                output &= await Close(viewModels.Pop());
            }

            return output;
        }

        public void ShowWindow(IMvxViewModel viewModel)
        {
            // Brings to the front the first held window whose content view model is this one, or
            // which holds it in a region.
            foreach (var window in _windowsHolderService.GetAllWindows())
            {
                if ((window.ContentViewController as MvxViewController).ViewModel == viewModel ||
                    CheckIfWindowContainViewModel(window, viewModel))
                {
                    window.MakeKeyAndOrderFront(null);
                    return;
                }
            }
        }

        public void HideWindow(IMvxViewModel viewModel)
        {
            // Hides without closing the first window matched as in ShowWindow, so it stays
            // registered.
            foreach (var window in _windowsHolderService.GetAllWindows())
            {
                if ((window.ContentViewController as MvxViewController).ViewModel == viewModel ||
                    CheckIfWindowContainViewModel(window, viewModel))
                {
                    window.OrderOut(null);
                    return;
                }
            }
        }

        private bool CheckIfWindowContainViewModel(NSWindow window, IMvxViewModel viewModel)
        {
            // Windows absent from _navigations yield null and fall through to the default branch.
            var contentViewController = _navigations.GetValueOrDefault(window);
            switch (contentViewController)
            {
                // A shell matches on its own view model or on any controller in any of its region
                // lists.
                case ShellViewController shellViewController:
                {
                    if (shellViewController.ViewModel == viewModel)
                        return true;

                    foreach (var (_, regionStack) in shellViewController.Regions.Values)
                    {
                        if (regionStack.FirstOrDefault(x => x.ViewModel == viewModel) is not null)
                            return true;
                    }

                    break;
                }
                default:
                {
                    if (contentViewController?.ViewModel == viewModel)
                        return true;

                    break;
                }
            }

            return false;
        }
    }
}

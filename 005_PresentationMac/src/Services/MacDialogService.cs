/*
 * Shows alerts, confirmation dialogs and toasts over whichever window WindowsHolderService reports
 * as last focused or last added. Dialogs are added as subviews and are handed a
 * TaskCompletionSource, and the task returned to the caller is that source's task. Toasts are
 * built and placed on the main queue and removed after a delay. When the window has a presented
 * modal view controller, toasts go into a popover over it and dialogs go into its view, so they
 * appear above the modal.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using MvvmCross;
using CoreFoundation;
using Presentation.Core.Services;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.Dialogs;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Services
{
    public class MacDialogService : IDialogService
    {
        // Can be call from a view that does not have a reference to it's Windows, we use the last one invoked
        private NSWindow ActiveWindow
        {
            get
            {
                // Resolved again on every access, so a window that gains focus between two reads
                // changes the result.
                return Mvx.IoCProvider.Resolve<WindowsHolderService>().GetActiveOrLastWindow();
            }
        }

        public Task ShowAlert(string title, string message, string buttonTitle)
        {
            // Nothing in this class completes the source; it is handed to the dialog, so awaiting
            // the task waits on the dialog.
            var taskCompletion = new TaskCompletionSource<bool>();
            var dialog = new FenleLioDialog(title, message, buttonTitle, taskCompletion);
            AddDialogToView(dialog);

            return taskCompletion.Task;
        }

        public async Task<bool> ShowConfirmation(string title, string message, string confirmButtonTitle = null, string discardButtonTitle = null)
        {
	        // Awaiting here turns a synchronous throw from CreateDialog into a faulted task for
	        // the caller.
	        return await CreateDialog(title, message, confirmButtonTitle, discardButtonTitle, false); 
        }

        public async Task<bool> ShowDiscard(string title, string message, string confirmButtonTitle = null, string discardButtonTitle = null)
        {
	        return await CreateDialog(title, message, confirmButtonTitle, discardButtonTitle, true); 
        }

        /// <summary>
        /// The flag selects the discard variant: ShowConfirmation passes false and ShowDiscard
        /// passes true.
        /// </summary>
        private Task<bool> CreateDialog(string title, string message, string confirmButtonTitle, string discardButtonTitle, bool isDiscardButton)
        {
	        try
	        {
		        var taskCompletion = new TaskCompletionSource<bool>();
		        var dialog = new FenleLioDialog(title, message, confirmButtonTitle, discardButtonTitle, isDiscardButton, taskCompletion);
		        AddDialogToView(dialog);

		        return taskCompletion.Task;
	        }
	        catch (Exception exception)
	        {
		        // Writes the failure to the console and rethrows it unchanged.
		        Console.WriteLine(exception);
		        throw;
	        }
        }

        public void ShowToast(string message, ToastTypeEnum toastType = ToastTypeEnum.Success, int hideTime = 2000)
        {
	        // Blank or whitespace-only messages show no toast at all.
	        if (string.IsNullOrWhiteSpace(message))
		        return;
	        
	        NSColor toastColor;
            switch (toastType)
            {
                case ToastTypeEnum.Error:
                    toastColor = Helpers.DesignHelper.Colors.ErrorToast;
                    break;
                case ToastTypeEnum.Success:
                    toastColor = Helpers.DesignHelper.Colors.SuccessToast;
                    break;
                case ToastTypeEnum.Warning:
                    toastColor = Helpers.DesignHelper.Colors.WarningToast;
                    break;
                default:
                    // A value outside the three handled members throws before anything is
                    // dispatched.
                    throw new ArgumentOutOfRangeException(nameof(toastType), toastType, null);
            }
            
            // The view is passed as a factory, so it is created inside the main-queue block rather
            // than on the calling thread.
            DisplayToast(() => new CustomToastView(message)
		            .SetCornerRadius(4)
		            .SetPadding(new NSEdgeInsets(14, 24, 14, 24))
		            .SetColor(toastColor), hideTime);
        }

        private void DisplayToast(Func<NSView> makeToastView, int hideTime)
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                // The toast is sized to the active window, so it is made once a window that has
                // just appeared is registered.
                var toastView = makeToastView();

                // when there is a modal window on top of parent window, then we add toast to modal, instead of parent window
                var presentedModal = ActiveWindow.ContentViewController.PresentedViewControllers.LastOrDefault();
                // Only the last presented controller gets the toast; the window's own content view
                // is skipped in that case.
                if (presentedModal != null)
                {
                    ShowToastOverModal(presentedModal, toastView, hideTime);
                    return;
                }
                
                ActiveWindow.ContentView.AddSubview(toastView);

                // The delay continuation does not run on the main thread, so removal is dispatched
                // back to the main queue.
                Task.Delay(hideTime).ContinueWith(_ =>
                {
                    if (toastView is null)
                        return;

                    DispatchQueue.MainQueue.DispatchAsync(() =>
                    {
                        toastView.RemoveFromSuperview();
                        toastView?.Dispose();
                        toastView = null;
                    });
                });
            });
        }

        private void ShowToastOverModal(NSViewController presentedViewController, NSView toastView, int hideTime)
        {
            var popoverViewController = new EmptyViewController
            {
                View = toastView
            };
            // ApplicationDefined behavior leaves closing to the app, so the popover stays up until
            // the delayed Close below.
            var popover = new NSPopover
            {
                ContentViewController = popoverViewController,
                Behavior = NSPopoverBehavior.ApplicationDefined,
                Animates = true
            };
            
            // this hide popover anchor (arrow) in macOS 13+
            popover.SetValueForKey(NSObject.FromObject(true), new NSString("shouldHideAnchor"));
            // Anchored to the modal view's full bounds on its MaxY edge.
            popover.Show(presentedViewController.View.Bounds, presentedViewController.View, NSRectEdge.MaxYEdge);

            Task.Delay(hideTime).ContinueWith(_ =>
            {
                DispatchQueue.MainQueue.DispatchAsync(() =>
                {
                    // Close is dispatched to the main queue because the delay continuation runs
                    // elsewhere.
                    popover.Close();
                });
            });
        }

        private void AddDialogToView(FenleLioDialog dialog)
        {
            // A null dialog throws before any window is read.
            if (dialog == null) throw new ArgumentNullException(nameof(dialog));
            
            // when there is a modal window on top of parent window, then we add dialog to modal, instead of parent window
            if (ActiveWindow.ContentViewController.PresentedViewControllers.Length > 0)
                ActiveWindow.ContentViewController.PresentedViewControllers.LastOrDefault().View.AddSubview(dialog);
            else
                ActiveWindow.ContentView.AddSubview(dialog);

            dialog.SetMargin(0);
        }
    }
}

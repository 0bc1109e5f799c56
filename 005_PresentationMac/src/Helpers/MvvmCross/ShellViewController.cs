/*
 * Base shell controller for macOS that owns named regions, each pairing a container NSView with
 * the controllers shown in it. SwapSubView replaces everything inside a container with one target
 * view pinned to all four edges, and optionally resizes the container through subclass-supplied
 * height and width constraints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using MvvmCross.Platforms.Mac.Views;

namespace Presentation.Mac.Helpers.MvvmCross
{
    public abstract class ShellViewController : MvxViewController
    {
        /// <summary>
        /// Subclasses supply the storage: Initialize writes through this setter, so the setter must
        /// keep the value for Regions to hold anything.
        /// </summary>
        public abstract Dictionary<string, MutableKeyValuePair<NSView, List<MvxViewController>>> Regions { get; protected set; }

        /// <summary>
        /// Null by default, in which case SwapSubView leaves the container's size alone.
        /// </summary>
        protected virtual NSLayoutConstraint HeightLayoutConstraint { get; }
        protected virtual NSLayoutConstraint WidthLayoutConstraint { get; }

        public ShellViewController() => Initialize();

        public ShellViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        protected ShellViewController(string nibName, NSBundle bundle)
            : base(nibName, bundle)
        {
            Initialize();
        }
        
        public ShellViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Called from every constructor, so regions start as an empty dictionary whichever
            // initializer AppKit or code uses.
            Regions = new Dictionary<string, MutableKeyValuePair<NSView, List<MvxViewController>>>();
        }

        public void SwapSubView(NSView containerView, NSView targetView)
        {
            // A null container or target leaves the current content untouched.
            if (containerView == null || targetView == null)
                return;

            // Re-reads Subviews on each pass and removes the first one until the container is
            // empty.
            while (containerView.Subviews.Any())
                containerView.Subviews[0].RemoveFromSuperview();

            // Removes only constraints owned by the container, clearing the old edge pins before
            // new ones are added.
            containerView.RemoveConstraints(containerView.Constraints);

            if (HeightLayoutConstraint != null)
            {
                // Sizes the container to the target's current frame; a 400×300 target sets height
                // 300 and width 400.
                HeightLayoutConstraint.Constant = targetView.Frame.Height;
            }

            if (WidthLayoutConstraint != null)
            {
                WidthLayoutConstraint.Constant = targetView.Frame.Width;
            }

            // Turned off so autoresizing masks add no constraints that conflict with the
            // visual-format edge pins.
            targetView.TranslatesAutoresizingMaskIntoConstraints = false;

            containerView.AddSubview(targetView);

            var dict = NSDictionary.FromObjectAndKey(targetView, new NSString("target"));

            // "target" must match the dictionary key; with no metrics or spacing, the view fills
            // the container horizontally and vertically.
            containerView.AddConstraints(NSLayoutConstraint.FromVisualFormat("H:|[target]|", 0, null, dict));
            containerView.AddConstraints(NSLayoutConstraint.FromVisualFormat("V:|[target]|", 0, null, dict));
        }
    }
}

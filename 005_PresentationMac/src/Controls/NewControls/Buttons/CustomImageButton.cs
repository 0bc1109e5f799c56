/*
 * Shows a button whose image is tinted with a main colour. While the pointer is over it, the
 * button shows either a separate hover image or the same image in a hover colour. The untinted
 * image is kept in _originalImage, so every recolour starts from the source and never from an
 * already tinted copy. The mouse handlers write base.Image directly to skip the overridden setter,
 * which would otherwise record the tinted image as the original. MainColor, HoverColor and
 * HoverImage report changes through SetField.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Controls.NewControls.Buttons {
    [Register("CustomImageButton")]
    public class CustomImageButton : BaseNsButton, INotifyPropertyChanged {
        private NSImage _originalImage;
        private NSColor _mainColor = DesignHelper.Colors.Primary;
        private NSColor _hoverColor = DesignHelper.Colors.PrimaryHover;
        private NSImage _hoverImage;

        public NSColor MainColor {
            get => _mainColor;
            set {
                SetField(ref _mainColor, value, nameof(MainColor));
                // The image is retinted even when SetField finds the colour unchanged.
                Image = _originalImage.WithColor(value);
            }
        }

        public NSColor HoverColor {
            get => _hoverColor;
            // A new hover colour is not drawn at once; it shows on the next MouseEntered.
            set => SetField(ref _hoverColor, value);
        }

        public NSImage HoverImage {
            get => _hoverImage;
            set => SetField(ref _hoverImage, value);
        }

        public override NSImage Image {
            get => base.Image;
            set {
                // The caller's image is stored untinted, and only the tinted copy is shown.
                _originalImage = value;
                base.Image = value.WithColor(MainColor);
            }
        }

        public CustomImageButton(NSImage image, int width, int height) : this(width, height) {
            base.Image = image.WithColor(MainColor);
            _originalImage = image;
        }

        /// <summary>
        /// Only the public image constructor chains here, so every caller of this size constructor
        /// also supplies an image.
        /// </summary>
        CustomImageButton(int width, int height) : base(width, height) {
        }

        public CustomImageButton(IntPtr handle) : base(handle) {
            
        }

        [Export("initWithCoder:")]
        public CustomImageButton(NSCoder coder) : base(coder) {
            // A button loaded from a nib or storyboard must already have an image. Without one it
            // throws, because every later recolour needs _originalImage.
            if (Image == null) {throw new ArgumentException("The view should have set the image");}
            _originalImage = Image;
            base.Image = Image.WithColor(MainColor);
        }

        public override void MouseEntered(NSEvent theEvent) {
            base.MouseEntered(theEvent);
            // A hover image takes priority over the original image, and it is tinted with
            // HoverColor as well.
            if (HoverImage != null) {
                base.Image = HoverImage.WithColor(HoverColor);
                return;
            }
            base.Image = _originalImage.WithColor(HoverColor);
        }

        public override void MouseExited(NSEvent theEvent) {
            base.MouseExited(theEvent);
            // Leaving always shows the original image in MainColor, even if a hover image was
            // displayed.
            base.Image = _originalImage.WithColor(MainColor);
        }
        // INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises no event when the default comparer finds the values equal. For
        /// example, assigning the same HoverColor instance twice notifies only once.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}

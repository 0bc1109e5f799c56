/*
 * Extension helpers for AppKit images. Two of them redraw an existing image into a new NSImage of
 * the same size through a drawing callback: one applies a colour tint and one sets an
 * interpolation quality. The third decodes raw bytes into an image.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;

namespace Presentation.Mac.Helpers.Extensions
{
    public static class ImageExtensions
    {
        public static NSImage WithColor(this NSImage sourceImage, NSColor tintColor)
        {
            return NSImage.ImageWithSize(sourceImage.Size, false, (CGRect rect) =>
            {
                // The image is drawn using the tint's alpha as its opacity. Filling with
                // SourceAtop then paints the tint only over those drawn pixels, so transparent
                // areas stay clear.
                sourceImage.Draw(rect, CGRect.Empty, NSCompositingOperation.SourceOver, tintColor.AlphaComponent);

                tintColor.Set();

                NSGraphics.RectFill(rect, NSCompositingOperation.SourceAtop);

                return true;
            });
        }

        public static NSImage SetImageInterpolation(this NSImage image, NSImageInterpolation interpolation = NSImageInterpolation.Default)
        {
            return NSImage.ImageWithSize(image.Size, false, (CGRect rect) =>
            {
                NSGraphicsContext.CurrentContext.ImageInterpolation = interpolation;

                image.Draw(rect, CGRect.Empty, NSCompositingOperation.SourceOver, 1);

                return true;
            });
        }

        public static NSImage GetImage(this byte[] image)
        {
            // Null, empty or undecodable bytes all fall back to the empty app icon, and the stream
            // is disposed in finally on every path.
            if(image is null || !image.Any()) 
                return DesignHelper.Images.EmptyAppIcon;

            var stream = new MemoryStream(image);
            try
            {
                return NSImage.FromStream(stream);
            }
            catch (Exception)
            {
                return DesignHelper.Images.EmptyAppIcon;
            }
            finally
            {
                stream.Dispose();
            }
        }
    }
}

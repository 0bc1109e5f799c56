/*
 * Builds an opaque NSColor from a six-digit hex string with an optional leading '#'. The receiver
 * is never read, and fewer than six digits makes the range slicing throw.
 */
using System;
using AppKit;

namespace Presentation.Mac.Helpers.Extensions
{
    public static class NsColorExtensions
    {
        public static NSColor FromHex(this NSColor color, string hexValue)
        {
            hexValue = hexValue.TrimStart('#');

            float r = Convert.ToInt32(hexValue[..2], 16) / 255.0f;

            float g = Convert.ToInt32(hexValue[2..4], 16) / 255.0f;

            float b = Convert.ToInt32(hexValue[4..6], 16) / 255.0f;

            return NSColor.FromRgba(r, g, b, 1.0f);
        }
    }
}

/*
 * Binding converter that turns a byte array into an NSImage by wrapping the bytes in NSData; it
 * converts one way only.
 */
using System;
using System.Globalization;
using AppKit;
using Foundation;
using MvvmCross.Converters;

namespace Presentation.Mac.Helpers.Converters
{
    public class ByteToImageConverter : IMvxValueConverter
    {
        /// <summary>
        /// Anything that is not a byte array gives no image.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            if (bytes == null)
                return null;
            // The bytes reach NSImage unchecked, so whether a picture results depends on what
            // NSImage can decode.
            return new NSImage(NSData.FromArray(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

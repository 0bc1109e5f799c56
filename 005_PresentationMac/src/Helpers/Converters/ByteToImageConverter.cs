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
        /// Anything that is not a byte array becomes null here, so image creation gets no data.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = new NSImage(NSData.FromArray(value as byte[]));
            return image;
        }

        /// <summary>
        /// One-way binding only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

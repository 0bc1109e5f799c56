/*
 * MvvmCross one-way converter that turns a bound value into a new searchable popup view on each
 * conversion. ConvertBack throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Presentation.Mac.Controls;
using MvvmCross.Converters;

namespace Presentation.Mac.Helpers.Converters
{
    public class FenleLioComboBoxWthSearchPopupViewConversion : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a List<string> is used as the data; any other value, including null, gives an
            // empty popup.
            if (value is List<string> dataSource)
            {
                return new FenleLioComboBoxWithSearchPopupView(dataSource);
            }

            return new FenleLioComboBoxWithSearchPopupView();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

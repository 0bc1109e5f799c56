/*
 * Binding converter that creates a new FenleLioComboBoxPopupView on each call, filled from a bound
 * List<string> when one is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross.Converters;
using Presentation.Mac.Controls;

namespace Presentation.Mac.Helpers.Converters
{
    public class FenleLioComboBoxPopupViewConversion : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an actual List<string> matches; null, arrays or other sequences get a popup
            // built with the parameterless constructor.
            if (value is List<string> list)
            {
                return new FenleLioComboBoxPopupView(list);
            }

            return new FenleLioComboBoxPopupView();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

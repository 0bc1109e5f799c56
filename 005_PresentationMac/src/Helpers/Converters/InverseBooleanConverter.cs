/*
 * Binding converter that returns the negation of a bound boolean, so true binds as false and false
 * as true.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Presentation.Mac.Helpers.Converters
{
    public class InverseBooleanConverter : MvxValueConverter<bool, bool>
    {
        protected override bool Convert(
            bool value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return !value;
        }
    }
}

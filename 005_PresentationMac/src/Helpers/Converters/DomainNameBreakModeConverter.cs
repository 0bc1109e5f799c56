/*
 * Shortens long strings for display: values shorter than 60 characters pass through unchanged, and
 * so do null and blank ones.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Presentation.Mac.Helpers.Converters
{
    public class DomainNameBreakModeConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(
            string value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            if (value.Length < 60)
            {
                return value;
            }

            // The length argument reduces to 4, so this is the last four characters; a
            // 70-character value becomes its first 50, "...", and those four, 57 characters in
            // all.
            var lastString = value.Substring(value.Length - 4, value.Length - (value.Length - 4));

            return $"{value.Substring(0, 50)}...{lastString}";
        }
    }
}

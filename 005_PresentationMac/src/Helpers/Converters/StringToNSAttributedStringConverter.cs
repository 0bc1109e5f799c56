/*
 * Splits a bound string into a regular leading part and a semibold final part, both CTIBMPlexSans
 * at size 14, and joins them with AttributedStringHelper.
 */
using System;
using System.Globalization;
using System.Linq;
using Foundation;
using MvvmCross.Converters;

namespace Presentation.Mac.Helpers.Converters
{
    public class StringToNSAttributedStringConverter : MvxValueConverter<string, NSAttributedString>
    {
        protected override NSAttributedString Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or blank input gives an attributed string built with no parts.
            if (string.IsNullOrWhiteSpace(value))
            {
                return new AttributedStringHelper()
                    .Build();
            }

            string regularPart;

            var isToExist = value.Contains("to");
            if (isToExist)
            {
                // The regular part runs through the first "to", and the bold part is whatever
                // follows the last "to"; e.g. "Send to Alice" gives "Send to" and " Alice".
                regularPart = value.Substring(0, value.IndexOf("to", StringComparison.Ordinal) + 2);
            }
            else
            {
                // Input with no space has no regular part, so the whole word is bold.
                var index = value.LastIndexOf(' ');
                regularPart = index < 0 ? string.Empty : value.Remove(index).TrimEnd() + " ";
            }

            // Without "to", the bold part is the last space-separated word, so "Hello big world"
            // gives "Hello big " and "world".
            return new AttributedStringHelper()
                .Add(regularPart, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 14))
                .Add(
                    isToExist ? value.Split("to", StringSplitOptions.None).Last() : value.Split(' ').Last(),
                    DesignHelper.Font.CTIBMPlexSans(FontType.SemiBold, 14))
                .Build();
        }
    }
}

/*
 * AppKit formatter that keeps only the digits of typed text and hands them back as an NSString.
 */
using System.Text.RegularExpressions;
using Foundation;

namespace Presentation.Mac.Helpers
{
    public class NumericFormatter : NSFormatter
    {
        public override string StringFor(NSObject value)
            => value as NSString;

        public override bool GetObjectValue(out NSObject obj, string str, out NSString error)
        {
            // Every run of digits is joined in order, so "12-34 a5" becomes "12345" and text with
            // no digits becomes an empty string; parsing never reports a failure.
            var matches = Regex.Matches(str, @"\d+");

            string result = string.Empty;

            foreach (var match in matches)
                result += match?.ToString();

            obj = new NSString(result);

            error = null;

            return true;
        }
    }
}

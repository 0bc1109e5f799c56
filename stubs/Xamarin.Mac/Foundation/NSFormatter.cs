// Stand-in for Xamarin.Mac: NSFormatter and NSNumberFormatter (the text a field shows and the value it stands for).
using System.Globalization;

namespace Foundation
{
    public abstract class NSFormatter : NSObject
    {
        public abstract string StringFor(NSObject value);

        public abstract bool GetObjectValue(out NSObject obj, string str, out NSString error);
    }

    public class NSNumberFormatter : NSFormatter
    {
        /// <summary>
        /// This stub has no NumberStyle or other settings, which the real formatter has; text comes
        /// from NSNumber.ToString in invariant culture, while GetObjectValue parses in the current
        /// culture.
        /// </summary>
        public override string StringFor(NSObject value) => (value as NSNumber)?.ToString() ?? value?.ToString();

        public override bool GetObjectValue(out NSObject obj, string str, out NSString error)
        {
            if (string.IsNullOrEmpty(str))
            {
                obj = null;
                error = null;
                return true;
            }
            if (double.TryParse(str, NumberStyles.Float, CultureInfo.CurrentCulture, out var d))
            {
                obj = NSNumber.FromDouble(d);
                error = null;
                return true;
            }
            obj = null;
            error = new NSString("Invalid number");
            return false;
        }
    }
}

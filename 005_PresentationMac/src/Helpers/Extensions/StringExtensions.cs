/*
 * Converts an HTML string into an attributed string by parsing its bytes as UTF-8 HTML through
 * Foundation.
 */
using System;
using Foundation;

namespace Presentation.Mac.Helpers.Extensions
{
    public static class StringExtensions
    {
        public static NSAttributedString GetAttributedStringFromHtml(this string html)
        {
            if (html == null)
                return new NSAttributedString();

            // Null input and any exception from parsing both yield an empty attributed string, so
            // callers never get null back.
            try
            {
                var error = new NSError();
                var dict  = new NSDictionary();

                return new NSAttributedString(NSData.FromString(html), new NSAttributedStringDocumentAttributes
                {
                    DocumentType = NSDocumentType.HTML,
                    StringEncoding = NSStringEncoding.UTF8,
                }, out dict, out error);
            }
            catch (Exception)
            {
                return new NSAttributedString();
            }
        }
    }
}

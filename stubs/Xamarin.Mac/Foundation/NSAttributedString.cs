// Stand-in for Xamarin.Mac: attributed strings. The text is kept with its attribute runs; HTML documents are read as
// plain text (tags dropped, entities decoded, links kept as "NSLink" attributes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;
using CoreText;

namespace Foundation
{
    public class NSAttributedString : NSObject
    {
        internal sealed class Run
        {
            public int Start;
            public int Length;
            public Dictionary<string, object> Attributes;
        }

        internal readonly StringBuilder Text = new StringBuilder();
        internal readonly List<Run> Runs = new List<Run>();

        public NSAttributedString() { }

        public NSAttributedString(string str) { Text.Append(str); }

        public NSAttributedString(string str, NSStringAttributes attributes)
        {
            Text.Append(str);
            AddRun(0, Text.Length, attributes?.Values);
        }

        public NSAttributedString(string str, CTStringAttributes attributes)
        {
            Text.Append(str);
            AddRun(0, Text.Length, attributes?.Values);
        }

        public NSAttributedString(string str, NSFont font = null, NSColor foregroundColor = null, NSColor backgroundColor = null,
            NSParagraphStyle paragraphStyle = null)
            : this(str, new NSStringAttributes { Font = font, ForegroundColor = foregroundColor, BackgroundColor = backgroundColor, ParagraphStyle = paragraphStyle })
        {
        }

        public NSAttributedString(NSData data, NSAttributedStringDocumentAttributes options, out NSDictionary docAttributes, out NSError error)
        {
            docAttributes = new NSDictionary();
            error = null;
            var source = data?.ToString() ?? string.Empty;
            if (options?.DocumentType != NSDocumentType.HTML)
            {
                Text.Append(source);
                return;
            }
            var html = Regex.Replace(source, @"<(script|style)[^>]*>.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<br\s*/?>|</p>|</div>|</li>", "\n", RegexOptions.IgnoreCase);
            var pos = 0;
            foreach (Match m in Regex.Matches(html, @"<a\s[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                AppendHtmlText(html.Substring(pos, m.Index - pos));
                var start = Text.Length;
                AppendHtmlText(m.Groups[2].Value);
                AddRun(start, Text.Length - start, new Dictionary<string, object> { ["NSLink"] = new NSUrl(WebUtility.HtmlDecode(m.Groups[1].Value)) });
                pos = m.Index + m.Length;
            }
            AppendHtmlText(html.Substring(pos));
            var trimmed = Text.ToString().Trim('\n');
            Text.Clear().Append(trimmed);
        }

        private void AppendHtmlText(string html)
            => Text.Append(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", string.Empty)));

        internal void AddRun(int start, int length, Dictionary<string, object> attributes)
        {
            if (attributes == null || attributes.Count == 0) return;
            Runs.Add(new Run { Start = start, Length = length, Attributes = new Dictionary<string, object>(attributes) });
        }

        public string Value => Text.ToString();
        public nint Length => Text.Length;

        // The attributes in force at an index (later runs win), as AppKit's attribute lookup gives them.
        public NSStringAttributes GetAttributes(nint location)
        {
            // An index outside the string gives empty attributes here; AppKit raises an
            // out-of-range exception.
            var result = new NSStringAttributes();
            foreach (var run in Runs.Where(r => location >= r.Start && location < r.Start + r.Length))
                foreach (var kv in run.Attributes)
                    result.Values[kv.Key] = kv.Value;
            return result;
        }

        // Text metrics from the point size of the first font in the string (no glyphs are laid out here).
        public CGRect BoundingRectWithSize(CGSize size, NSStringDrawingOptions options)
        {
            // The options argument is ignored, so the text wraps to the given width even without
            // UsesLineFragmentOrigin, where AppKit measures a single line.
            var attributes = GetAttributes(0);
            var textSize = NSStringDrawing.Measure(Value, attributes.Font?.PointSize ?? attributes.CTFont?.Size ?? 13);
            var width = size.Width > 0 ? Math.Min((double)textSize.Width, size.Width) : (double)textSize.Width;
            var lines = width > 0 ? Math.Ceiling((double)textSize.Width / width) : 1;
            var height = textSize.Height * (nfloat)Math.Max(1, lines);
            if (size.Height > 0) height = (nfloat)Math.Min((double)height, size.Height);
            return new CGRect(0, 0, (nfloat)width, height);
        }

        public CGSize Size => BoundingRectWithSize(CGSize.Empty, 0).Size;

        public override string ToString() => Value;
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() { }
        public NSMutableAttributedString(string str) : base(str) { }
        public NSMutableAttributedString(string str, NSStringAttributes attributes) : base(str, attributes) { }
        public NSMutableAttributedString(string str, CTStringAttributes attributes) : base(str, attributes) { }
        public NSMutableAttributedString(NSAttributedString other)
        {
            if (other != null) Append(other);
        }

        public void Append(NSAttributedString other)
        {
            var offset = Text.Length;
            Text.Append(other.Text);
            foreach (var run in other.Runs)
                AddRun(offset + run.Start, run.Length, run.Attributes);
        }

        /// <summary>
        /// The range is not checked against the length here; AppKit raises an out-of-range
        /// exception for a range past the end.
        /// </summary>
        public void AddAttributes(NSStringAttributes attributes, NSRange range)
            => AddRun((int)range.Location, (int)range.Length, attributes?.Values);

        public void AddAttributes(CTStringAttributes attributes, NSRange range)
            => AddRun((int)range.Location, (int)range.Length, attributes?.Values);
    }

    public enum NSDocumentType
    {
        Unknown,
        PlainText,
        RTF,
        RTFD,
        HTML,
        MacSimpleText,
        DocFormat,
        WordML,
        OfficeOpenXml,
        WebArchive,
        OpenDocument,
    }

    public enum NSStringEncoding : ulong
    {
        ASCIIStringEncoding = 1,
        UTF8 = 4,
        Unicode = 10,
    }

    public class NSAttributedStringDocumentAttributes
    {
        public NSDocumentType DocumentType { get; set; }
        public NSStringEncoding? StringEncoding { get; set; }
    }
}

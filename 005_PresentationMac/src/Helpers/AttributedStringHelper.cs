using AppKit;
using CoreText;
using Foundation;

namespace Presentation.Mac.Helpers
{
    /// <summary>
    /// Fluent builder of attributed text. Each part carries its font and colour for both AppKit and
    /// Core Text, so the result draws the same in text fields and in CATextLayers. Alignment, line
    /// height and SetTextColor apply to the whole text when Build runs.
    /// </summary>
    public class AttributedStringHelper
    {
        private readonly NSMutableAttributedString _text = new NSMutableAttributedString();
        private readonly NSMutableParagraphStyle _paragraphStyle = new NSMutableParagraphStyle();
        private NSColor _textColor;

        public AttributedStringHelper Add(string text, CTFont font) => Add(text, null, font);

        /// <summary>
        /// A null colour leaves the part in the text field's own colour.
        /// </summary>
        public AttributedStringHelper Add(string text, NSColor color, CTFont font)
        {
            text ??= string.Empty;
            var start = (int)_text.Length;
            _text.Append(new NSAttributedString(text, new CTStringAttributes { Font = font }));
            SetColor(color, new NSRange(start, text.Length));
            return this;
        }

        /// <summary>
        /// The part opens the url when clicked, provided the label is selectable and allows
        /// editing of text attributes.
        /// </summary>
        public AttributedStringHelper AddLink(string text, string url, NSColor color, CTFont font)
        {
            var start = (int)_text.Length;
            Add(text, color, font);
            _text.AddAttributes(new NSStringAttributes { Link = new NSUrl(url) }, new NSRange(start, (int)_text.Length - start));
            return this;
        }

        /// <summary>
        /// One line per item, each starting with a bullet; the lines take the given AppKit font.
        /// </summary>
        public AttributedStringHelper CreateBulletList(string[] items, NSFont font)
        {
            for (var i = 0; i < items.Length; i++)
            {
                var line = "\u2022  " + items[i] + (i < items.Length - 1 ? "\n" : string.Empty);
                _text.Append(new NSAttributedString(line, new NSStringAttributes { Font = font }));
            }

            return this;
        }

        public AttributedStringHelper SetAlignment(NSTextAlignment alignment)
        {
            _paragraphStyle.Alignment = alignment;
            return this;
        }

        /// <summary>
        /// Replaces the colours of all parts, including those added later.
        /// </summary>
        public AttributedStringHelper SetTextColor(NSColor color)
        {
            _textColor = color;
            return this;
        }

        /// <summary>
        /// The value is a multiple of the font's natural line height: 1.5 gives one and a half
        /// lines.
        /// </summary>
        public AttributedStringHelper SetLineHeight(float lineHeight)
        {
            _paragraphStyle.LineHeightMultiple = lineHeight;
            return this;
        }

        /// <summary>
        /// The result is an NSMutableAttributedString, so callers may cast it and append more text.
        /// </summary>
        public NSAttributedString Build()
        {
            var all = new NSRange(0, (int)_text.Length);
            _text.AddAttributes(new NSStringAttributes { ParagraphStyle = _paragraphStyle }, all);
            SetColor(_textColor, all);
            return _text;
        }

        // AppKit reads the NSColor attribute and Core Text the CGColor one, so both are set.
        private void SetColor(NSColor color, NSRange range)
        {
            if (color == null)
                return;

            _text.AddAttributes(new NSStringAttributes { ForegroundColor = color }, range);
            _text.AddAttributes(new CTStringAttributes { ForegroundColor = color.CGColor }, range);
        }
    }
}

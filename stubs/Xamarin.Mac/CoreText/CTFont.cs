// Stand-in for Xamarin.Mac: Core Text fonts and string attributes (names and sizes kept; no glyphs).
using System;
using System.Collections.Generic;
using CoreGraphics;

namespace CoreText
{
    public class CTFontDescriptor
    {
        public CTFontDescriptor(string name, nfloat size)
        {
            Name = name;
            Size = size;
        }

        public string Name { get; }
        public nfloat Size { get; }
    }

    public class CTFont : IDisposable
    {
        public CTFont(string name, nfloat size)
        {
            // FamilyName gives back the name as passed; Core Text reports the family of the font
            // it resolved, for example without a style suffix.
            FamilyName = name;
            Size = size;
        }

        public CTFont(CTFontDescriptor descriptor, nfloat size) : this(descriptor.Name, size) { }

        public string FamilyName { get; }
        public nfloat Size { get; }
        // Typical proportions of a text face: ascent 0.8 and descent 0.2 of the point size.
        public nfloat AscentMetric => Size * 0.8f;
        public nfloat DescentMetric => Size * 0.2f;

        public CTFontDescriptor GetFontDescriptor() => new CTFontDescriptor(FamilyName, Size);

        public void Dispose() { }
    }

    public class CTStringAttributes
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public CTFont Font { get => Get<CTFont>("NSFont"); set => Values["NSFont"] = value; }
        public CGColor ForegroundColor { get => Get<CGColor>("CTForegroundColor"); set => Values["CTForegroundColor"] = value; }

        private T Get<T>(string key) where T : class => Values.TryGetValue(key, out var v) ? v as T : null;
    }
}

// Stand-in for Xamarin.Mac: colours, fonts, images, shadows, paths and the graphics context. Values are kept; drawing
// does nothing. A named image is blank and carries its name; a named colour is a plain colour carrying its name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSColor : NSObject
    {
        private NSColor(nfloat r, nfloat g, nfloat b, nfloat a, string name = null)
        {
            RedComponent = r;
            GreenComponent = g;
            BlueComponent = b;
            AlphaComponent = a;
            Name = name;
        }

        public nfloat RedComponent { get; }
        public nfloat GreenComponent { get; }
        public nfloat BlueComponent { get; }
        public nfloat AlphaComponent { get; }
        public string Name { get; }
        public CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);

        public static NSColor White { get; } = new NSColor(1, 1, 1, 1, "White");
        public static NSColor Black { get; } = new NSColor(0, 0, 0, 1, "Black");
        public static NSColor Clear { get; } = new NSColor(0, 0, 0, 0, "Clear");
        public static NSColor Gray { get; } = new NSColor(0.5f, 0.5f, 0.5f, 1, "Gray");
        public static NSColor ControlText { get; } = new NSColor(0, 0, 0, 0.85f, "ControlText");

        public static NSColor FromRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);
        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromCalibratedRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);

        // An asset-catalog colour: there is no catalog here, so the colour is plain (opaque black) and keeps its name.
        public static NSColor FromName(string name) => new NSColor(0, 0, 0, 1, name);

        public NSColor ColorWithAlphaComponent(nfloat alpha) => new NSColor(RedComponent, GreenComponent, BlueComponent, alpha, Name);

        public NSColor BlendedColor(nfloat fraction, NSColor color)
        {
            nfloat Mix(nfloat a, nfloat b) => a + (b - a) * fraction;
            return new NSColor(Mix(RedComponent, color.RedComponent), Mix(GreenComponent, color.GreenComponent),
                Mix(BlueComponent, color.BlueComponent), Mix(AlphaComponent, color.AlphaComponent));
        }

        /// <summary>
        /// AppKit's set sets both the fill and the stroke colour, but here it sets only the fill
        /// colour, so StrokeColor keeps its earlier value.
        /// </summary>
        public void Set() => SetFill();
        public void SetFill() => NSGraphicsContext.CurrentContext.FillColor = this;
        public void SetStroke() => NSGraphicsContext.CurrentContext.StrokeColor = this;

        public override bool Equals(object obj) => obj is NSColor c && c.RedComponent == RedComponent && c.GreenComponent == GreenComponent
                                                   && c.BlueComponent == BlueComponent && c.AlphaComponent == AlphaComponent && c.Name == Name;
        public override int GetHashCode() => HashCode.Combine(RedComponent, GreenComponent, BlueComponent, AlphaComponent, Name);
        public override string ToString() => Name ?? $"NSColor({RedComponent}, {GreenComponent}, {BlueComponent}, {AlphaComponent})";
    }

    public class NSFont : NSObject
    {
        private NSFont(string name, nfloat size)
        {
            FontName = name;
            PointSize = size;
        }

        public static nfloat SystemFontSize => 13;

        public string FontName { get; }
        public string FamilyName => FontName;
        public nfloat PointSize { get; }

        // A font of that name and size (no font files are read here, so any name gives a font).
        public static NSFont FromFontName(string fontName, nfloat fontSize) => new NSFont(fontName, fontSize);
        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont", fontSize);

        public override bool Equals(object obj) => obj is NSFont f && f.FontName == FontName && f.PointSize == PointSize;
        public override int GetHashCode() => HashCode.Combine(FontName, PointSize);
        public override string ToString() => $"{FontName} {PointSize}pt";
    }

    public class NSImage : NSObject
    {
        private static readonly ConcurrentDictionary<string, NSImage> Named = new ConcurrentDictionary<string, NSImage>();
        private readonly Func<CGRect, bool> _drawingHandler;

        public NSImage() { }

        public NSImage(CGSize size) { Size = size; }

        public NSImage(NSData data)
        {
            Data = data;
            Size = PngSize(data?.ToArray());
        }

        private NSImage(CGSize size, Func<CGRect, bool> drawingHandler) : this(size) { _drawingHandler = drawingHandler; }

        public string Name { get; private set; }
        public CGSize Size { get; set; }
        public NSData Data { get; }

        // The same instance for the same name, as AppKit's named-image cache gives.
        // The art a nib would have given a decoded image view or button: a blank placeholder.
        public static NSImage NibPlaceholder() => new NSImage(new CGSize(16, 16));

        /// <summary>
        /// Any non-null name gives a blank image carrying that name, made once and then shared.
        /// AppKit returns null when no image of that name exists.
        /// </summary>
        public static NSImage ImageNamed(string name) => name == null ? null : Named.GetOrAdd(name, n => new NSImage { Name = n });
        public static NSImage ImageNamed(NSImageName name) => ImageNamed("NS" + name);

        public static NSImage ImageWithSize(CGSize size, bool flipped, Func<CGRect, bool> drawingHandler) => new NSImage(size, drawingHandler);

        public static NSImage FromStream(Stream stream) => stream == null ? null : new NSImage(NSData.FromStream(stream));

        /// <summary>
        /// The hints and reference context are ignored. The result is a new CGImage built only from
        /// the rect's width and height, whereas AppKit renders the image's content into it.
        /// </summary>
        public CGImage AsCGImage(ref CGRect proposedDestRect, NSGraphicsContext referenceContext, NSDictionary hints)
        {
            if (proposedDestRect.IsEmpty) proposedDestRect = new CGRect(CGPoint.Empty, Size);
            return new CGImage((nint)(double)proposedDestRect.Width, (nint)(double)proposedDestRect.Height);
        }

        public void Draw(CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha) { }

        public void Draw(CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha,
            bool respectContextIsFlipped, NSDictionary hints) { }

        // Width and height from a PNG header; other formats keep a zero size.
        private static CGSize PngSize(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return CGSize.Empty;
            int Read(int at) => (bytes[at] << 24) | (bytes[at + 1] << 16) | (bytes[at + 2] << 8) | bytes[at + 3];
            return new CGSize(Read(16), Read(20));
        }

        public override string ToString() => Name ?? $"NSImage({Size.Width}x{Size.Height})";
    }

    public enum NSImageName
    {
        GoLeftTemplate,
        GoRightTemplate,
    }

    public class NSShadow : NSObject
    {
    }

    public class NSBezierPath : NSObject
    {
        public CGRect Bounds { get; private set; }
        public nfloat LineWidth { get; set; } = 1;

        /// <summary>
        /// The corner radii are ignored, so the path keeps only the rect as its bounds.
        /// </summary>
        public static NSBezierPath FromRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius) => new NSBezierPath { Bounds = rect };

        public void Fill() { }
        public void Stroke() { }
    }

    public static class NSGraphics
    {
        public static void RectFill(CGRect rect) { }
        public static void RectFill(CGRect rect, NSCompositingOperation op) { }
    }

    // The drawing state of the current context (colours, interpolation); there is one context, since nothing draws.
    public class NSGraphicsContext : NSObject
    {
        /// <summary>
        /// This is never null here. In AppKit the current context is per thread and is null when no
        /// drawing is under way.
        /// </summary>
        public static NSGraphicsContext CurrentContext { get; } = new NSGraphicsContext();

        public NSImageInterpolation ImageInterpolation { get; set; }
        public CGContext GraphicsPort { get; } = new CGContext();
        public CGContext CGContext => GraphicsPort;
        internal NSColor FillColor { get; set; }
        internal NSColor StrokeColor { get; set; }

    }

    /// <summary>
    /// Every property here can be set, even on NSParagraphStyle. In AppKit that class is immutable
    /// and only NSMutableParagraphStyle allows changes.
    /// </summary>
    public class NSParagraphStyle : NSObject
    {
        public NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public NSLineBreakMode LineBreakMode { get; set; }
        public nfloat LineSpacing { get; set; }
        public nfloat MinimumLineHeight { get; set; }
        public nfloat MaximumLineHeight { get; set; }
        public nfloat LineHeightMultiple { get; set; }
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
    }

    public class NSStringAttributes
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public NSFont Font { get => Get<NSFont>("NSFont"); set => Set("NSFont", value); }
        public NSColor ForegroundColor { get => Get<NSColor>("NSColor"); set => Set("NSColor", value); }
        public NSColor BackgroundColor { get => Get<NSColor>("NSBackgroundColor"); set => Set("NSBackgroundColor", value); }
        public NSParagraphStyle ParagraphStyle { get => Get<NSParagraphStyle>("NSParagraphStyle"); set => Set("NSParagraphStyle", value); }
        public NSUrl Link { get => Get<NSUrl>("NSLink"); set => Set("NSLink", value); }
        internal CoreText.CTFont CTFont => Get<CoreText.CTFont>("NSFont");

        private T Get<T>(string key) where T : class => Values.TryGetValue(key, out var v) ? v as T : null;

        private void Set(string key, object value)
        {
            if (value == null) Values.Remove(key);
            else Values[key] = value;
        }
    }

    public static class NSStringDrawing
    {
        // Text metrics without glyphs: an average advance of 0.55 em per character and a line height of 1.2 em.
        internal static CGSize Measure(string text, nfloat pointSize)
        {
            var lines = (text ?? string.Empty).Split('\n');
            var longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new CGSize(longest * pointSize * 0.55f, lines.Length * pointSize * 1.2f);
        }

        public static CGSize StringSize(this string str, NSStringAttributes attributes)
            => Measure(str, attributes?.Font?.PointSize ?? NSFont.SystemFontSize);
    }

    public enum NSCompositingOperation : ulong
    {
        Clear = 0,
        Copy = 1,
        SourceOver = 2,
        SourceIn = 3,
        SourceOut = 4,
        SourceAtop = 5,
    }

    public enum NSImageInterpolation : ulong
    {
        Default = 0,
        None = 1,
        Low = 2,
        Medium = 4,
        High = 3,
    }

    [Flags]
    public enum NSStringDrawingOptions : ulong
    {
        UsesLineFragmentOrigin = 1,
        UsesFontLeading = 2,
        DisableScreenFontSubstitution = 4,
        UsesDeviceMetrics = 8,
        OneShot = 16,
        TruncatesLastVisibleLine = 32,
    }
}

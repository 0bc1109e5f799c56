// Stand-in for Xamarin.Mac: CoreGraphics colours, paths, images and the drawing context. Values are kept; nothing is drawn.
using System;
using System.Collections.Generic;

namespace CoreGraphics
{
    public class CGColor : IEquatable<CGColor>
    {
        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            Components = new[] { red, green, blue, alpha };
        }

        public CGColor(nfloat gray, nfloat alpha)
        {
            // A gray colour is kept as four RGB-style components in this stub; Core Graphics gives
            // it two, gray and alpha.
            Components = new[] { gray, gray, gray, alpha };
        }

        public CGColor(CGColor source, nfloat alpha)
        {
            Components = new[] { source.Components[0], source.Components[1], source.Components[2], alpha };
        }

        public nfloat[] Components { get; }
        public nfloat Alpha => Components[3];

        public bool Equals(CGColor other) => other != null && Components[0] == other.Components[0] && Components[1] == other.Components[1]
                                             && Components[2] == other.Components[2] && Components[3] == other.Components[3];
        public override bool Equals(object obj) => Equals(obj as CGColor);
        public override int GetHashCode() => HashCode.Combine(Components[0], Components[1], Components[2], Components[3]);
        public override string ToString() => $"CGColor({Components[0]}, {Components[1]}, {Components[2]}, {Components[3]})";
    }

    public class CGPath : IDisposable
    {
        public CGPath() { }

        public CGRect BoundingBox { get; private set; }

        /// <summary>
        /// The corner sizes are ignored and the path has no elements, only its bounding box.
        /// </summary>
        public static CGPath FromRoundedRect(CGRect rect, nfloat cornerWidth, nfloat cornerHeight) => new CGPath { BoundingBox = rect };

        public void Dispose() { }
    }

    public class CGImage : IDisposable
    {
        public CGImage(nint width, nint height)
        {
            Width = width;
            Height = height;
        }

        public nint Width { get; }
        public nint Height { get; }

        public void Dispose() { }
    }

    // A drawing context that keeps its state stack and current settings; strokes and fills draw nothing.
    public class CGContext : IDisposable
    {
        private readonly Stack<(nfloat lineWidth, CGColor stroke)> _saved = new Stack<(nfloat, CGColor)>();

        public nfloat LineWidth { get; private set; } = 1;
        public CGColor StrokeColor { get; private set; }
        public CGPoint CurrentPoint { get; private set; }

        /// <summary>
        /// Only line width and stroke colour are saved and restored; Core Graphics saves the whole
        /// graphics state.
        /// </summary>
        public void SaveState() => _saved.Push((LineWidth, StrokeColor));

        public void RestoreState()
        {
            if (_saved.Count == 0) return;
            (LineWidth, StrokeColor) = _saved.Pop();
        }

        public void SetLineWidth(nfloat width) => LineWidth = width;
        public void SetStrokeColor(CGColor color) => StrokeColor = color;
        public void MoveTo(nfloat x, nfloat y) => CurrentPoint = new CGPoint(x, y);
        /// <summary>
        /// Only moves the current point; no path is built for StrokePath to draw.
        /// </summary>
        public void AddLineToPoint(nfloat x, nfloat y) => CurrentPoint = new CGPoint(x, y);
        public void StrokePath() { }

        public void Dispose() { }
    }
}

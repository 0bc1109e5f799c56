// Stand-in for Xamarin.Mac: Core Animation layers. Every property keeps what is set; layers form a tree; a
// sublayer with a width or height autoresizing mask grows with its superlayer; added animations are kept by key
// (nothing moves on screen).
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
    public interface ICALayerDelegate { }

    public class CALayer : NSObject
    {
        private readonly List<CALayer> _sublayers = new List<CALayer>();
        private readonly Dictionary<string, CAAnimation> _animations = new Dictionary<string, CAAnimation>();
        private CGRect _frame;
        private CGRect _bounds;

        public CALayer() { }
        public CALayer(IntPtr handle) : base(handle) { }

        public CGRect Frame
        {
            get => _frame;
            set
            {
                _frame = value;
                Bounds = new CGRect(Bounds.Location, value.Size);
            }
        }

        public CGRect Bounds
        {
            get => _bounds;
            // Setting Bounds leaves Frame as it was in this stub; in Core Animation the frame's
            // size follows the bounds.
            set
            {
                var oldSize = _bounds.Size;
                _bounds = value;
                foreach (var layer in _sublayers.ToArray()) layer.ResizeWithOldSuperlayerSize(oldSize, value.Size);
            }
        }

        public CAAutoresizingMask AutoresizingMask { get; set; }
        public CGColor BackgroundColor { get; set; }
        public CGColor BorderColor { get; set; }
        public nfloat BorderWidth { get; set; }
        public nfloat CornerRadius { get; set; }
        public CACornerMask MaskedCorners { get; set; } = CACornerMask.MinXMinYCorner | CACornerMask.MaxXMinYCorner | CACornerMask.MinXMaxYCorner | CACornerMask.MaxXMaxYCorner;
        public bool MasksToBounds { get; set; }
        public float Opacity { get; set; } = 1;
        public bool Hidden { get; set; }
        public CGImage Contents { get; set; }
        public nfloat ContentsScale { get; set; } = 1;
        public CALayer Mask { get; set; }
        public NSObject WeakDelegate { get; set; }
        public ICALayerDelegate Delegate { get => WeakDelegate as ICALayerDelegate; set => WeakDelegate = value as NSObject; }
        public CGColor ShadowColor { get; set; }
        public CGSize ShadowOffset { get; set; } = new CGSize(0, -3);
        public float ShadowOpacity { get; set; }
        public nfloat ShadowRadius { get; set; } = 3;
        public CALayer SuperLayer { get; private set; }

        public CALayer[] Sublayers
        {
            get => _sublayers.Count == 0 ? null : _sublayers.ToArray();
            set
            {
                foreach (var l in _sublayers.ToArray()) l.RemoveFromSuperLayer();
                if (value != null) foreach (var l in value) AddSublayer(l);
            }
        }

        public void AddSublayer(CALayer layer)
        {
            if (layer == null) return;
            layer.RemoveFromSuperLayer();
            _sublayers.Add(layer);
            layer.SuperLayer = this;
        }

        public void RemoveFromSuperLayer()
        {
            SuperLayer?._sublayers.Remove(this);
            SuperLayer = null;
        }

        /// <summary>
        /// Does nothing in this stub; Core Animation lays out the layer and its sublayers here when
        /// they are marked as needing layout.
        /// </summary>
        public void LayoutIfNeeded() { }

        private void ResizeWithOldSuperlayerSize(CGSize oldSize, CGSize newSize)
        {
            var frame = _frame;
            if (AutoresizingMask.HasFlag(CAAutoresizingMask.WidthSizable)) frame.Width += newSize.Width - oldSize.Width;
            if (AutoresizingMask.HasFlag(CAAutoresizingMask.HeightSizable)) frame.Height += newSize.Height - oldSize.Height;
            if (frame != _frame) Frame = frame;
        }

        /// <summary>
        /// A null key is stored under the empty string, so a second null-keyed animation replaces
        /// the first and its key shows in AnimationKeys; Core Animation adds a nil-keyed animation
        /// without replacing any other and lists no key for it.
        /// </summary>
        public void AddAnimation(CAAnimation animation, string key) => _animations[key ?? string.Empty] = animation;
        public void RemoveAnimation(string key) => _animations.Remove(key ?? string.Empty);
        public string[] AnimationKeys => _animations.Count == 0 ? null : _animations.Keys.ToArray();
    }

    public class CAShapeLayer : CALayer
    {
        public CGPath Path { get; set; }
        public CGColor FillColor { get; set; }
        public CGColor StrokeColor { get; set; }
        public nfloat LineWidth { get; set; } = 1;
    }

    public class CATextLayer : CALayer
    {
        public string String { get; set; }
        // Starts empty, as a layer whose text Interface Builder would have set.
        public NSAttributedString AttributedString { get; set; } = new NSAttributedString(string.Empty);
        public nfloat FontSize { get; set; } = 36;
        public CGColor ForegroundColor { get; set; }
        public bool Wrapped { get; set; }
        public CATextLayerTruncationMode TextTruncationMode { get; set; }

        public NSFont Font { get; private set; }

        public void SetFont(NSFont font) => Font = font;
    }

    public class CAGradientLayer : CALayer
    {
        public CGColor[] Colors { get; set; }
        public CGPoint StartPoint { get; set; } = new CGPoint(0.5f, 0);
        public CGPoint EndPoint { get; set; } = new CGPoint(0.5f, 1);
        public CAGradientLayerType LayerType { get; set; }
    }

    public class CAAnimation : NSObject
    {
        public double Duration { get; set; }
        public float RepeatCount { get; set; }
    }

    public class CABasicAnimation : CAAnimation
    {
        private CABasicAnimation(string keyPath) { KeyPath = keyPath; }

        public static CABasicAnimation FromKeyPath(string path) => new CABasicAnimation(path);

        public string KeyPath { get; }
        public NSObject From { get; private set; }
        public NSObject To { get; private set; }

        public void SetFrom(NSObject value) => From = value;
        public void SetTo(NSObject value) => To = value;
    }

    /// <summary>
    /// Only the two sizable flags exist here; Core Animation's margin flags (1, 4, 8, 32) are
    /// absent, so a resize never moves a sublayer's origin.
    /// </summary>
    [Flags]
    public enum CAAutoresizingMask : uint
    {
        WidthSizable = 2,
        HeightSizable = 16,
    }

    [Flags]
    public enum CACornerMask : ulong
    {
        MinXMinYCorner = 1,
        MaxXMinYCorner = 2,
        MinXMaxYCorner = 4,
        MaxXMaxYCorner = 8,
    }

    public enum CAGradientLayerType
    {
        Axial,
        Radial,
        Conic,
    }

    public enum CATextLayerTruncationMode
    {
        None,
        Start,
        End,
        Middle,
    }
}

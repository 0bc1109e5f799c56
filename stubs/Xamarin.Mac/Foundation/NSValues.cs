// Stand-in for Xamarin.Mac: Foundation value classes (NSString, NSNumber, NSData, NSUrl, NSError, NSCoder, NSNull).
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Foundation
{
    public class NSString : NSObject
    {
        private readonly string _value;

        public NSString(string value) { _value = value ?? string.Empty; }

        public nint Length => _value.Length;

        public static implicit operator NSString(string value) => value == null ? null : new NSString(value);
        public static implicit operator string(NSString value) => value?._value;

        public override bool Equals(object obj) => obj is NSString s && s._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value;
        public override string Description => _value;
    }

    public class NSNumber : NSObject
    {
        /// <summary>
        /// Every number, integer or not, is held as a double, so a long beyond 2^53 such as
        /// 9007199254740993 reads back rounded to 9007199254740992, where a real NSNumber keeps
        /// 64-bit integers exact.
        /// </summary>
        private readonly double _value;
        private readonly bool _isBool;

        private NSNumber(double value, bool isBool) { _value = value; _isBool = isBool; }

        public static NSNumber FromBoolean(bool value) => new NSNumber(value ? 1 : 0, true);
        public static NSNumber FromInt32(int value) => new NSNumber(value, false);
        public static NSNumber FromInt64(long value) => new NSNumber(value, false);
        public static NSNumber FromFloat(float value) => new NSNumber(value, false);
        public static NSNumber FromDouble(double value) => new NSNumber(value, false);

        public bool BoolValue => _value != 0;
        public int Int32Value => (int)_value;
        public float FloatValue => (float)_value;
        public double DoubleValue => _value;

        public override bool Equals(object obj) => obj is NSNumber n && n._value.Equals(_value);
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _isBool ? (BoolValue ? "1" : "0") : _value.ToString(CultureInfo.InvariantCulture);
        public override string Description => ToString();
    }

    public class NSNull : NSObject
    {
        public static NSNull Null { get; } = new NSNull();
        public override string ToString() => "<null>";
    }

    public class NSData : NSObject
    {
        private readonly byte[] _bytes;

        private NSData(byte[] bytes) { _bytes = bytes ?? Array.Empty<byte>(); }

        public static NSData FromArray(byte[] bytes) => new NSData((byte[])bytes.Clone());
        public static NSData FromString(string s) => new NSData(Encoding.UTF8.GetBytes(s ?? string.Empty));
        public static NSData FromStream(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new NSData(copy.ToArray());
        }

        public nuint Length => (nuint)_bytes.Length;
        public byte[] ToArray() => (byte[])_bytes.Clone();
        public override string ToString() => Encoding.UTF8.GetString(_bytes);
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string urlString) { AbsoluteString = urlString; }

        public string AbsoluteString { get; }
        public string Scheme => Uri.TryCreate(AbsoluteString, UriKind.Absolute, out var u) ? u.Scheme : null;
        public string Path => Uri.TryCreate(AbsoluteString, UriKind.Absolute, out var u) ? (u.IsFile ? u.LocalPath : u.AbsolutePath) : AbsoluteString;

        public override bool Equals(object obj) => obj is NSUrl u && u.AbsoluteString == AbsoluteString;
        public override int GetHashCode() => AbsoluteString?.GetHashCode() ?? 0;
        public override string ToString() => AbsoluteString;
    }

    public class NSError : NSObject
    {
        public NSError() { }

        public NSError(NSString domain, nint code, NSDictionary userInfo = null)
        {
            Domain = domain;
            Code = code;
            UserInfo = userInfo;
        }

        public string Domain { get; }
        public nint Code { get; }
        public NSDictionary UserInfo { get; }
        /// <summary>
        /// Without an NSLocalizedDescription entry this gives Domain, "error" and Code, e.g.
        /// "NSCocoaErrorDomain error 4", where Foundation builds its own "operation couldn't be
        /// completed" sentence.
        /// </summary>
        public string LocalizedDescription => UserInfo?["NSLocalizedDescription"]?.ToString() ?? $"{Domain} error {Code}";
        public override string ToString() => LocalizedDescription;
    }

    // What a nib or storyboard hands to initWithCoder: constructors; it carries no archived values here.
    public class NSCoder : NSObject
    {
    }
}

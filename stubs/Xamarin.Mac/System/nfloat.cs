// Stand-in for Xamarin.Mac: System.nfloat, the native floating-point type (64-bit double here).
using System.Globalization;

namespace System
{
    public readonly struct nfloat : IComparable, IComparable<nfloat>, IEquatable<nfloat>, IFormattable
    {
        private readonly double _v;

        public nfloat(double v) { _v = v; }
        public nfloat(float v) { _v = v; }

        public static readonly nfloat MaxValue = new nfloat(double.MaxValue);
        public static readonly nfloat MinValue = new nfloat(double.MinValue);
        public static readonly nfloat Epsilon = new nfloat(double.Epsilon);
        public static readonly nfloat NaN = new nfloat(double.NaN);
        public static readonly nfloat PositiveInfinity = new nfloat(double.PositiveInfinity);
        public static readonly nfloat NegativeInfinity = new nfloat(double.NegativeInfinity);
        public static int Size => 8;

        public static bool IsNaN(nfloat f) => double.IsNaN(f._v);
        public static bool IsInfinity(nfloat f) => double.IsInfinity(f._v);

        public static implicit operator nfloat(sbyte v) => new nfloat(v);
        public static implicit operator nfloat(byte v) => new nfloat(v);
        public static implicit operator nfloat(char v) => new nfloat(v);
        public static implicit operator nfloat(short v) => new nfloat(v);
        public static implicit operator nfloat(ushort v) => new nfloat(v);
        public static implicit operator nfloat(int v) => new nfloat(v);
        public static implicit operator nfloat(uint v) => new nfloat(v);
        public static implicit operator nfloat(long v) => new nfloat(v);
        public static implicit operator nfloat(ulong v) => new nfloat(v);
        public static implicit operator nfloat(float v) => new nfloat(v);
        public static explicit operator nfloat(double v) => new nfloat(v);
        public static explicit operator nfloat(decimal v) => new nfloat((double)v);

        public static implicit operator double(nfloat v) => v._v;
        public static explicit operator float(nfloat v) => (float)v._v;
        public static explicit operator int(nfloat v) => (int)v._v;
        public static explicit operator long(nfloat v) => (long)v._v;
        public static explicit operator uint(nfloat v) => (uint)v._v;
        public static explicit operator short(nfloat v) => (short)v._v;
        public static explicit operator byte(nfloat v) => (byte)v._v;
        public static explicit operator decimal(nfloat v) => (decimal)v._v;

        public static nfloat operator +(nfloat v) => v;
        public static nfloat operator -(nfloat v) => new nfloat(-v._v);
        public static nfloat operator ++(nfloat v) => new nfloat(v._v + 1);
        public static nfloat operator --(nfloat v) => new nfloat(v._v - 1);
        public static nfloat operator +(nfloat a, nfloat b) => new nfloat(a._v + b._v);
        public static nfloat operator -(nfloat a, nfloat b) => new nfloat(a._v - b._v);
        public static nfloat operator *(nfloat a, nfloat b) => new nfloat(a._v * b._v);
        public static nfloat operator /(nfloat a, nfloat b) => new nfloat(a._v / b._v);
        public static nfloat operator %(nfloat a, nfloat b) => new nfloat(a._v % b._v);
        public static bool operator ==(nfloat a, nfloat b) => a._v == b._v;
        public static bool operator !=(nfloat a, nfloat b) => a._v != b._v;
        public static bool operator <(nfloat a, nfloat b) => a._v < b._v;
        public static bool operator >(nfloat a, nfloat b) => a._v > b._v;
        public static bool operator <=(nfloat a, nfloat b) => a._v <= b._v;
        public static bool operator >=(nfloat a, nfloat b) => a._v >= b._v;

        public int CompareTo(nfloat other) => _v.CompareTo(other._v);
        /// <summary>
        /// Any object that is not an nfloat, null included, compares as greater here and nothing is
        /// thrown; Xamarin.Mac's nfloat, like double.CompareTo(object), returns 1 only for null and
        /// throws ArgumentException for an object of another type.
        /// </summary>
        public int CompareTo(object obj) => obj is nfloat f ? CompareTo(f) : 1;
        public bool Equals(nfloat other) => _v.Equals(other._v);
        public override bool Equals(object obj) => obj is nfloat f && Equals(f);
        public override int GetHashCode() => _v.GetHashCode();
        public override string ToString() => _v.ToString(CultureInfo.CurrentCulture);
        public string ToString(string format) => _v.ToString(format, CultureInfo.CurrentCulture);
        public string ToString(string format, IFormatProvider provider) => _v.ToString(format, provider);
    }
}

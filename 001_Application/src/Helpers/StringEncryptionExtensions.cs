/*
 * Converts between a plain string and a SecureString in both directions.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Application.Helpers
{
    public static class StringEncryptionExtensions
    {
        /// <summary>
        /// Appends each character in turn, then makes the result read-only; an empty string gives
        /// an empty SecureString.
        /// </summary>
        public static SecureString ToSecureString(this string input)
        {
            var secure = new SecureString();
            foreach (var c in input)
            {
                secure.AppendChar(c);
            }

            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(this SecureString input)
        {
            var insecure = string.Empty;
            // Copies the secret into an unmanaged BSTR and reads a managed copy from it; the
            // finally block zeroes and frees the BSTR even when the read fails.
            var valuePtr = Marshal.SecureStringToBSTR(input);
            try
            {
                insecure = Marshal.PtrToStringBSTR(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(valuePtr);
            }

            return insecure;
        }
    }
}

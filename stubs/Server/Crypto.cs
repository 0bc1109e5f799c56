// Stands in for the vendor's sign-in/management service: its decryption of the client's hybrid-
// encrypted data, its password sealing for connector requests, and its Azure AD token check.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Crypto
    {
        static readonly byte[] SealKey = RandomNumberGenerator.GetBytes(32);

        // HybridEncryptedData {Data, Key, Iv}: Data is AES-CBC (PKCS7) ciphertext in base64 under
        // the base64 AES Key and Iv. (The real service receives Key wrapped with its RSA key; this
        // stand-in takes it as it is.) Without Key and Iv, Data is the base64 UTF-8 plaintext.
        public static string OpenHybrid(JsonNode data)
        {
            try
            {
                var cipher = Convert.FromBase64String(Req.Str(data, "Data") ?? "");
                var key = Req.Str(data, "Key");
                var iv = Req.Str(data, "Iv");
                if (string.IsNullOrEmpty(key) && string.IsNullOrEmpty(iv))
                    return Encoding.UTF8.GetString(cipher);
                using var aes = Aes.Create();
                aes.Key = Convert.FromBase64String(key);
                return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, Convert.FromBase64String(iv)));
            }
            catch (Exception e) when (e is FormatException or CryptographicException or ArgumentException)
            {
                return null;
            }
        }

        // The "password hash" the client passes on to getconnectoruri: the password sealed with a
        // key that lives only as long as this process.
        public static string Seal(string text)
        {
            using var aes = Aes.Create();
            aes.Key = SealKey;
            var iv = RandomNumberGenerator.GetBytes(16);
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? ""), iv);
            var result = new byte[iv.Length + cipher.Length];
            iv.CopyTo(result, 0);
            cipher.CopyTo(result, iv.Length);
            return Convert.ToBase64String(result);
        }

        public static string Unseal(string sealedText)
        {
            try
            {
                var bytes = Convert.FromBase64String(sealedText ?? "");
                using var aes = Aes.Create();
                aes.Key = SealKey;
                return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
            }
            catch (Exception e) when (e is FormatException or CryptographicException or ArgumentException)
            {
                return null;
            }
        }

        // The login an Azure AD token was issued for, or null. For now a token is the text
        // "azure:<login>"; the Azure AD stand-in's tokens are checked here once it exists.
        public static string AzureTokenLogin(string token) =>
            token != null && token.StartsWith("azure:", StringComparison.Ordinal) ? token["azure:".Length..] : null;
    }
}

// Stands in for the vendor's sign-in/management service: its decryption of the client's hybrid-
// encrypted data and its password sealing for connector requests.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Crypto
    {
        static readonly byte[] SealKey = RandomNumberGenerator.GetBytes(32);

        // The private half of the key the client's HybridEncryptionService encrypts with. It is
        // this stand-in's own test key, not a secret of any real service.
        const string HybridPrivateKey = @"-----BEGIN PRIVATE KEY-----
MIIEvgIBADANBgkqhkiG9w0BAQEFAASCBKgwggSkAgEAAoIBAQC0yv4Z4iINAr1C
Wg20fZ4r5XloXO36GsRZfT2e5vSWkevpKPCUxD2ltvXrGvbBF2j6ANkeIdOo0EVd
Xe5gvDlMPBnxgz4MxvLNd3F/XjmdbaVRXh1lbAM0ETqeDz5s7pXNY+Vg5N4MxNV6
bdJ6kxTCXah2LRC5E9Tq8U8Z7xiDvUEApcyJ9zE/A2ZciUweALusrIpi5oPLHFT3
wXgrKd5Cw75iiyjpmM04fGIbGL5wcGxbix+pqo9gEBBIbFNUFD395C1Puf84sFmj
h0TKkLoqGm/6muQpf28jBfcvnQRvwsjx0eqkyUzNTDc3A9r+9lAwV+aFBaDs5yR5
+RWBwQL/AgMBAAECggEAWRr9PuuNpcT2W5f/zjfld7QbcNzwa4a6xHJuJv2kift0
fs+vN1s7GQxCSzRYbpWnpyQ43lmEtNyle116yhGq2dB7ZuWs9OYvMCZQ+ZoKonUy
eBZ/PYgNUiG1tsZDmbPDgF3eZTGX4Uo3/yXWiZQpNJytlUUjy1wjYgI53snRVsff
o/UVbTRMvB+kbnOC2Lmm+C1Ko4jnMtiJijbhb5FeSQHLYaoW5NalrhFSR1zqTyf/
/7twZ1VFMYXPpCnOQHPsSYOWdMiZxDaGbeWi2TVwaaNJvkv/6yxzyoJf69i8UA0F
1sMlqtp4ld4EhOXzSTofA6zbuTxTQMfbCzWXSSjFaQKBgQD19nzt65uOl/36VILw
/UOSF3O5EtaWADuJHRIGRZjkJlKpLMC7B0EenWMky2uTjWR9kM9XhhwLK7//a8O0
pVBnfy1yZmUPfA7Wbo9pVeFJLOqMe6uYoFo8OkGdfFEaJl9GEDOG1Nu8sZFPNpkx
X7mImSCgwfsqtC901ct2vs8deQKBgQC8K7DjpCA/4GlGnzSijyh0DpF+jypRtlI+
bqkPRnhLQQ2kPUPJAEbuY6CjIzZhshV8X17HL4fm/oqqkBQHJMaAv6o0OKeJUfFE
Ngqll0MnPa4JeHYqs+GK4CB2QywVtmwRWmeRuqGAbclmKV1HXwl7waaDQG9YtbgE
MuGM8FmeNwKBgQDCyki6K8NwNFMBs3hX3ltrEYOmaJLlDJ4ZwpoJuYiR9v+z1ytz
cxVRZ5ejBi7WFj4la0+pox4Ggsl1QSUmpV19+axGU21py/f8Pmb5JvhZ+WZvh2mo
YCXWWNSqIlAgg48kb6Q+/chgMchAkZ7VCVhoI81BQx7k/PowbzjJe+ePEQKBgQCq
5/PtjjBMVALKReeEjgnr/x9el6GUPchNNC0Q1qyDjT5aodpjQYErHAnWojDOYvTo
1aY7u4vv3dkMOXg3VMuGPI7Wh26DZo1/qqXY6J3xki/0IhkRh/eeLxrMzw3HWryk
tjvDPINbJlv6Ei/KlyMB6EzYgTmglMvh5GS/ob2D2QKBgCnvLSe969igoYwSeL2V
lLUsaEUzXJLLWM/tyfXsR8CVwyx3kBp9CuGCgI7qkaXXE4pndkkIZW8eygYbig0c
VBrOl4hXk4+qEsN0zCA737nJQpsM6xFmHUzKjWR2SoyMnTR8IzQan215vuAC/zaL
YT8IGZNR2cF+gQZOxeLANBuS
-----END PRIVATE KEY-----";

        // HybridEncryptedData {Data, Key, Iv}: Key is the AES key encrypted with the RSA key above
        // (OAEP, SHA-256); Data is AES-CBC (PKCS7) ciphertext; all three are Base64.
        public static string OpenHybrid(JsonNode data)
        {
            try
            {
                using var rsa = RSA.Create();
                rsa.ImportFromPem(HybridPrivateKey);
                using var aes = Aes.Create();
                aes.Key = rsa.Decrypt(Convert.FromBase64String(Req.Str(data, "Key") ?? ""), RSAEncryptionPadding.OaepSHA256);
                var plain = aes.DecryptCbc(Convert.FromBase64String(Req.Str(data, "Data") ?? ""), Convert.FromBase64String(Req.Str(data, "Iv") ?? ""));
                return Encoding.UTF8.GetString(plain);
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
    }
}

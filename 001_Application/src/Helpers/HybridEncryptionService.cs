using System;
using System.Security.Cryptography;
using System.Text;
using Application.Dto;

namespace Application.Helpers
{
	/// <summary>
	/// Encrypts a secret for the server alone: the text with a new AES key, and that key with the
	/// server's RSA public key (OAEP, SHA-256). All three parts are Base64.
	/// </summary>
	public static class HybridEncryptionService
	{
		private const string ServerPublicKey = @"-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAtMr+GeIiDQK9QloNtH2e
K+V5aFzt+hrEWX09nub0lpHr6SjwlMQ9pbb16xr2wRdo+gDZHiHTqNBFXV3uYLw5
TDwZ8YM+DMbyzXdxf145nW2lUV4dZWwDNBE6ng8+bO6VzWPlYOTeDMTVem3SepMU
wl2odi0QuRPU6vFPGe8Yg71BAKXMifcxPwNmXIlMHgC7rKyKYuaDyxxU98F4Kyne
QsO+Yoso6ZjNOHxiGxi+cHBsW4sfqaqPYBAQSGxTVBQ9/eQtT7n/OLBZo4dEypC6
Khpv+prkKX9vIwX3L50Eb8LI8dHqpMlMzUw3NwPa/vZQMFfmhQWg7OckefkVgcEC
/wIDAQAB
-----END PUBLIC KEY-----";

		public static HybridEncryptedData EncryptData(string plain)
		{
			using var aes = Aes.Create();
			aes.KeySize = 256;
			aes.GenerateKey();
			aes.GenerateIV();

			using var rsa = RSA.Create();
			rsa.ImportFromPem(ServerPublicKey);

			return new HybridEncryptedData
			{
				Data = Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV)),
				Key = Convert.ToBase64String(rsa.Encrypt(aes.Key, RSAEncryptionPadding.OaepSHA256)),
				Iv = Convert.ToBase64String(aes.IV)
			};
		}
	}
}

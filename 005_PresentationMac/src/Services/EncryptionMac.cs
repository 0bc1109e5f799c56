/*
 * Encrypts and decrypts strings and byte arrays for the app's IEncryption contract. String methods
 * UTF-8 encode their text and pass it with key bytes to the shared Encrypt or Decrypt. They then
 * turn the ciphertext into or out of Base64, and the byte methods skip that step. Overloads
 * without a key argument use the built-in Key field, so only a call given the same key bytes can
 * read their output back. Both private workers configure Rijndael the same way, which is what lets
 * each undo the other.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Application;
using Application.Services;
using NLog;

namespace Presentation.Mac.Services
{
    internal class EncryptionMac : IEncryption
    {
        /// <summary>
        /// Built-in key for the one-argument EncryptString and DecryptString; its UTF-8 byte count
        /// must pass the length check in Encrypt and Decrypt.
        /// </summary>
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("SecretPassphrase");

        public string EncryptString(string input, string key)
        {
	        var inputBytes = Encoding.UTF8.GetBytes(input);
	        var keyBytes = Encoding.UTF8.GetBytes(key);

            var encryptedBytes = Encrypt(inputBytes, keyBytes);
            // PKCS7 padding rounds the ciphertext up to the next 16-byte block and always adds at
            // least one byte: 5 input bytes give 16 ciphertext bytes and 24 Base64 characters,
            // while 16 input bytes give 32 bytes and 44 characters.
            return Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length);
		}

        public string DecryptString(string cipherText)
        {
            var decryptedData = Decrypt(Convert.FromBase64String(cipherText), Key);
            return Encoding.UTF8.GetString(decryptedData);
        }

        public string DecryptString(string encryptedData, string key)
        {
	        var encryptedBytes = Convert.FromBase64String(encryptedData);
	        var keyBytes = Encoding.UTF8.GetBytes(key);
	        
	        var decryptedData = Decrypt(encryptedBytes, keyBytes);
	        
	        return Encoding.UTF8.GetString(decryptedData);
        }
        
        /// <summary>
        /// Returns raw ciphertext with no Base64 step, so the bytes must go back through
        /// DecryptData rather than DecryptString.
        /// </summary>
        public byte[] EncryptData(byte[] inputData, string key)
        {
	        var keyBytes = Encoding.UTF8.GetBytes(key);

	        return Encrypt(inputData, keyBytes);
        }
        
        public byte[] DecryptData(byte[] encryptedData, string key)
        {
	        var keyBytes = Encoding.UTF8.GetBytes(key);
	        
	        return Decrypt(encryptedData, keyBytes);
        }

        public string EncryptString(string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            var encryptedData = Encrypt(data, Key);
            
            return Convert.ToBase64String(encryptedData, 0, encryptedData.Length);
        }

        private static byte[] Encrypt(byte[] data, byte[] key)
        {
            // The check counts UTF-8 bytes, not characters, so a key with non-ASCII characters
            // reaches the required length with fewer characters.
            if (key.Length != AppConstants.ENCRYPTION_KEY_LENGTH) throw new ArgumentException($@"Key must have length of {AppConstants.ENCRYPTION_KEY_LENGTH} characters.");

            byte[] encryptedDataBytes = null;

            try
            {
                var csp = new RijndaelManaged();
                csp.Key = key;
                csp.BlockSize = 128;
                csp.Mode = CipherMode.CBC;
                // The IV takes the key bytes, and with a 128-bit block the IV must be 16 bytes.
                // Any other length makes this assignment throw a CryptographicException, which is
                // caught below.
                csp.IV = csp.Key;
                csp.Padding = PaddingMode.PKCS7;

                var encryptor = csp.CreateEncryptor();

                encryptedDataBytes = encryptor.TransformFinalBlock(data, 0, data.Length);
            }
            catch (FormatException ex)
            {
                LogManager.GetLogger(nameof(EncryptionMac)).Error(ex);
            }
            catch (CryptographicException ex)
            {
                LogManager.GetLogger(nameof(EncryptionMac)).Error(ex);
            }

            // Null when a FormatException or CryptographicException was caught and logged; the
            // public methods here pass that result on as is.
            return encryptedDataBytes;
        }

        private static byte[] Decrypt(byte[] encryptedData, byte[] key)
        {
            if (key.Length != AppConstants.ENCRYPTION_KEY_LENGTH) throw new ArgumentException($@"Key must have length of {AppConstants.ENCRYPTION_KEY_LENGTH} characters.");

            byte[] decryptedData = null;

            try
            {
                var csp = new RijndaelManaged();
                csp.Key = key;
                csp.BlockSize = 128;
                csp.Mode = CipherMode.CBC;
                csp.IV = csp.Key;
                csp.Padding = PaddingMode.PKCS7;
                
                var decryptor = csp.CreateDecryptor();

                decryptedData = decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            }
            catch (FormatException ex)
            {
                LogManager.GetLogger(nameof(EncryptionMac)).Error(ex);
            }
            catch (CryptographicException ex)
            {
                LogManager.GetLogger(nameof(EncryptionMac)).Error(ex);
            }

            return decryptedData;
        }
    }
}

/*
 * Declares string and byte-array encryption and decryption; the string methods come with and
 * without an explicit key, and the byte-array methods always take one.
 */
namespace Application.Services
{
    public interface IEncryption
    {
        string EncryptString(string text);
        string EncryptString(string input, string key);
        string DecryptString(string cipherText);
        string DecryptString(string encryptedData, string key);
        
        byte[] EncryptData(byte[] inputData, string key);
        byte[] DecryptData(byte[] encryptedData, string key);
    }
}

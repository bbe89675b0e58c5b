/*
 * Encrypts a UTF-8 string with AES under the given key and returns Base64 of a fresh random IV
 * followed by the cipher text. Decryption reverses this with the same key, taking the IV from the
 * first block-size bytes. StatePersister uses it for its file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// AES encryption of strings. Each call uses a new IV, which is stored in front of the cipher text;
    /// the result is written in Base64.
    /// </summary>
    public class EncryptData
    {
        public EncryptData(byte[] key)
        {
            Key = key;
        }

        public byte[] Key { get; }

        public string EncryptStringToBytes(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentException("There is nothing to encrypt.", nameof(plainText));
            }

            using (Aes aes = Aes.Create())
            {
                // The key must be 16, 24 or 32 bytes long, or the Key setter throws;
                // StatePersister passes a 32-byte SHA-256 hash.
                aes.Key = Key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    // With the default CBC mode and PKCS7 padding, a 5-byte text fills one 16-byte
                    // block, so the output is 16 IV bytes plus 16 cipher bytes, which is 32 bytes
                    // or 44 Base64 characters.
                    byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    output.Write(cipherBytes, 0, cipherBytes.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public string DecryptStringFromBytes(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentException("There is nothing to decrypt.", nameof(cipherText));
            }

            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                // AES has a 128-bit block, so the first 16 bytes are the IV; shorter input makes
                // Array.Copy throw ArgumentException.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plainBytes = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }
    }
}

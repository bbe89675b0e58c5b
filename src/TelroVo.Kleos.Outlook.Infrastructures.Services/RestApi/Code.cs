/*
 * Init makes a PKCE pair and keeps it in two static properties: a 128-character random verifier
 * from the alphabet, and its challenge, the SHA-256 hash of the verifier's UTF-8 bytes in unpadded
 * base64url. Each call replaces both values together, so Init must run before either is read.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The PKCE pair of a browser sign-in: a random verifier and its S256 challenge.
    /// </summary>
    public static class Code
    {
        private const string Alphabet = "abcdefghijklmnopqrstuvwxyz123456789";
        private const int VerifierLength = 128;

        public static string CodeVerifier { get; set; }
        public static string CodeChallenge { get; set; }

        public static void Init()
        {
            CodeVerifier = RandomVerifier();
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(CodeVerifier));
                // Base64url form: '+' becomes '-', '/' becomes '_', and padding is removed, so the
                // 32-byte hash gives 43 characters.
                CodeChallenge = Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_").TrimEnd('=');
            }
        }

        private static string RandomVerifier()
        {
            // Bytes beyond the largest multiple of the alphabet's size are dropped, so every character is equally likely.
            int limit = 256 - (256 % Alphabet.Length);
            StringBuilder verifier = new StringBuilder(VerifierLength);
            byte[] buffer = new byte[VerifierLength];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                // One buffer may yield fewer than 128 accepted bytes, so the loop refills it until
                // the verifier is full.
                while (verifier.Length < VerifierLength)
                {
                    random.GetBytes(buffer);
                    foreach (byte b in buffer)
                    {
                        if (b < limit && verifier.Length < VerifierLength)
                        {
                            // With 35 characters the limit is 245; byte 200 gives index 25, 'z'.
                            verifier.Append(Alphabet[b % Alphabet.Length]);
                        }
                    }
                }
            }
            return verifier.ToString();
        }
    }
}

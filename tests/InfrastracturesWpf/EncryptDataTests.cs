/*
 * Tests EncryptData, which is built from a byte key and turns strings into Base64 text and back
 * again. Every test derives the same key by hashing a fixed string with SHA-256, so the key
 * repeats across runs. The tests cover the round trip, the Base64 output, different output for two
 * encryptions of one input, and an ArgumentException when either method gets null or empty input.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;

namespace AddIn_Test_Project.Tests.InfrastracturesWpf
{
    /// <summary>
    /// Unit tests for the <see cref="EncryptData"/> encryption helper.
    /// </summary>
    [TestClass]
    public class EncryptDataTests
    {
        /// <summary>
        /// SHA-256 always yields 32 bytes, whatever the length of the input string.
        /// </summary>
        private static byte[] CreateKey()
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes("unit-test-key"));
            }
        }

        [TestMethod]
        public void Key_Property_ReturnsConstructorValue()
        {
            byte[] key = CreateKey();
            EncryptData encryptData = new EncryptData(key);

            // CollectionAssert compares element by element, so this passes whether Key returns the
            // array passed in or an equal copy.
            CollectionAssert.AreEqual(key, encryptData.Key);
        }

        [TestMethod]
        public void EncryptStringToBytes_ThenDecrypt_RoundTripsOriginalString()
        {
            EncryptData encryptData = new EncryptData(CreateKey());

            // EncryptStringToBytes returns a string, and that string is what
            // DecryptStringFromBytes accepts. The two methods are used as a pair with the same
            // key.
            string encrypted = encryptData.EncryptStringToBytes("Hello, Kleos Outlook!");
            string decrypted = encryptData.DecryptStringFromBytes(encrypted);

            Assert.AreEqual("Hello, Kleos Outlook!", decrypted);
        }

        [TestMethod]
        public void EncryptStringToBytes_ProducesBase64Output()
        {
            EncryptData encryptData = new EncryptData(CreateKey());

            string encrypted = encryptData.EncryptStringToBytes("some data");

            // Base64-encoded payload should be decodable into a non-empty buffer.
            byte[] decoded = Convert.FromBase64String(encrypted);
            Assert.IsTrue(decoded.Length > 0);
        }

        [TestMethod]
        public void EncryptStringToBytes_ProducesDifferentCipherTextEachCall()
        {
            // A random IV should make each encryption produce a distinct ciphertext.
            EncryptData encryptData = new EncryptData(CreateKey());

            string first = encryptData.EncryptStringToBytes("same input");
            string second = encryptData.EncryptStringToBytes("same input");

            // Equal input and an equal key must still give different strings, so no test can
            // compare ciphertext against a fixed expected value.
            Assert.AreNotEqual(first, second);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void EncryptStringToBytes_NullInput_Throws()
        {
            EncryptData encryptData = new EncryptData(CreateKey());

            // ExpectedException matches the exact exception type by default, so a derived
            // exception such as ArgumentNullException would fail this test.
            encryptData.EncryptStringToBytes(null);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void EncryptStringToBytes_EmptyInput_Throws()
        {
            EncryptData encryptData = new EncryptData(CreateKey());

            encryptData.EncryptStringToBytes(string.Empty);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void DecryptStringFromBytes_NullInput_Throws()
        {
            EncryptData encryptData = new EncryptData(CreateKey());

            encryptData.DecryptStringFromBytes(null);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void DecryptStringFromBytes_EmptyInput_Throws()
        {
            EncryptData encryptData = new EncryptData(CreateKey());

            encryptData.DecryptStringFromBytes(string.Empty);
        }
    }
}

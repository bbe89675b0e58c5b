using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi;

namespace AddIn_Test_Project.Tests.RestApiServices
{
/// <summary>
/// Unit tests for the <see cref="Code"/> class that implements
/// the PKCE (Proof Key for Code Exchange) verifier / challenge generation
/// helper.
///
///   - CodeVerifier : a 128 character string composed of lowercase letters
///                    (a-z) and digits (1-9)
///   - CodeChallenge: Base64-url-safe encoding of the SHA256 hash of the
///                    verifier (trailing padding is stripped)
/// </summary>
[TestClass]
public class CodeTests
{
    #region Init

    /// <summary>
    /// Verifies that <see cref="Code.Init"/> populates both the code verifier
    /// and the code challenge (neither value should be null).
    /// </summary>
    [TestMethod]
    public void Init_PopulatesCodeVerifierAndChallenge()
    {
        // Clearing the static fields first proves Init sets them rather than a previous test
        // having left values behind.
        Code.CodeVerifier = null;
        Code.CodeChallenge = null;

        Code.Init();

        Assert.IsFalse(string.IsNullOrEmpty(Code.CodeVerifier));
        Assert.IsFalse(string.IsNullOrEmpty(Code.CodeChallenge));
    }

    /// <summary>
    /// Verifies that the generated code verifier has the expected fixed
    /// length of 128 characters.
    /// </summary>
    [TestMethod]
    public void Init_CodeVerifier_IsExpectedLength()
    {
        Code.Init();
        Assert.AreEqual(128, Code.CodeVerifier.Length);
    }

    /// <summary>
    /// Verifies that the code verifier only contains characters from the
    /// allowed set (lowercase letters and digits 1-9).
    /// </summary>
    [TestMethod]
    public void Init_CodeVerifier_UsesAllowedCharacters()
    {
        Code.Init();
        // The digit 0 is left out of this set, so a zero in the verifier fails the test.
        const string allowed = "abcdefghijklmnopqrstuvwxyz123456789";

        string verifier = Code.CodeVerifier;
        for (int i = 0; i < verifier.Length; i++)
        {
            char c = verifier[i];
            Assert.IsTrue(allowed.IndexOf(c) >= 0,
                string.Format("Character '{0}' is not in the allowed set.", c));
        }
    }

    /// <summary>
    /// Verifies that the code challenge is URL-safe Base64 with padding
    /// stripped (no '=' characters and '-' / '_' instead of '+' / '/').
    /// </summary>
    [TestMethod]
    public void Init_CodeChallenge_IsUrlSafeBase64WithoutPadding()
    {
        Code.Init();

        string challenge = Code.CodeChallenge;

        foreach (char c in challenge)
        {
            // Char.IsLetterOrDigit also accepts non-ASCII letters, so this loop only rules out
            // '+', '/', '=' and other symbols.
            bool isUrlSafe =
                char.IsLetterOrDigit(c) ||
                c == '-' ||
                c == '_';

            Assert.IsTrue(isUrlSafe,
                string.Format("Character '{0}' is not URL-safe Base64.", c));
        }

        Assert.IsFalse(Code.CodeChallenge.EndsWith("="),
            "Code challenge should have padding stripped.");
    }

    /// <summary>
    /// Verifies that two consecutive calls to <see cref="Code.Init"/>
    /// produce different code verifier / challenge values (sanity check on
    /// randomness).
    /// </summary>
    [TestMethod]
    public void Init_GeneratesDifferentValuesOnEachCall()
    {
        Code.Init();
        string firstVerifier = Code.CodeVerifier;
        string firstChallenge = Code.CodeChallenge;

        // The short pause keeps the two calls apart in time, in case generation is seeded from the
        // clock.
        Thread.Sleep(20);

        Code.Init();

        // Code holds static state, so each Init overwrites the previous values; the first pair
        // must be captured before the second call.
        Assert.AreNotEqual(firstVerifier, Code.CodeVerifier);
        Assert.AreNotEqual(firstChallenge, Code.CodeChallenge);
    }

    /// <summary>
    /// Verifies that the code challenge is the Base64 (URL-safe) encoding
    /// of the SHA256 hash of the code verifier, as defined by the PKCE
    /// (RFC 7636) specification.
    /// </summary>
    [TestMethod]
    public void Init_CodeChallenge_IsDeterministicForVerifier()
    {
        Code.Init();

        string verifier = Code.CodeVerifier;
        string challenge = Code.CodeChallenge;

        // The hash is taken over the UTF-8 bytes; for this ASCII-only verifier those equal the
        // ASCII bytes.
        byte[] verifierBytes = Encoding.UTF8.GetBytes(verifier);
        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] hash = sha256.ComputeHash(verifierBytes);
            // A SHA-256 hash is 32 bytes, which is 44 Base64 characters with one '=' of padding,
            // so the trimmed challenge is 43 characters.
            string expectedChallenge = Convert.ToBase64String(hash)
                .Replace("+", "-")
                .Replace("/", "_")
                .TrimEnd('=');

            Assert.AreEqual(expectedChallenge, challenge);
        }
    }

    #endregion
}
}

/*
 * Pins how FileUtility.IsEmail classifies a path string. The expected answer depends only on
 * whether the extension after the last dot of the final path segment is .msg or .eml, compared
 * without regard to case. The cases cover full, relative and bare paths, multi-dot and
 * hidden-style names, and look-alike extensions. They also cover missing or empty extensions,
 * directories, forward slashes, null input and repeated calls. Every test is a stateless static
 * call on a literal, so no setup or ordering is needed.
 */
using System;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using TelroVo.Kleos.Outlook.Commons;

namespace AddIn_Test_Project.Tests.Commons
{
    [TestClass]
    public class FileUtilityTests
    {
        [TestMethod]
        public void IsEmail_MsgExtensionLowercase_ReturnsTrue()
        {
            Assert.IsTrue(FileUtility.IsEmail(@"C:\folder\message.msg"));
        }

        [TestMethod]
        public void IsEmail_EmlExtensionLowercase_ReturnsTrue()
        {
            Assert.IsTrue(FileUtility.IsEmail(@"C:\folder\message.eml"));
        }

        [TestMethod]
        public void IsEmail_MsgExtensionUppercase_ReturnsTrue()
        {
            // An uppercase extension must pass, so the extension test cannot be a case-sensitive
            // comparison.
            Assert.IsTrue(FileUtility.IsEmail(@"C:\folder\MESSAGE.MSG"));
        }

        [TestMethod]
        public void IsEmail_EmlExtensionMixedCase_ReturnsTrue()
        {
            // Mixed case inside the extension must pass too, so the test cannot rest on an
            // all-lower or all-upper match.
            Assert.IsTrue(FileUtility.IsEmail(@"C:\folder\Message.EmL"));
        }

        [TestMethod]
        public void IsEmail_NonEmailExtension_ReturnsFalse()
        {
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\document.txt"));
        }

        [TestMethod]
        public void IsEmail_PdfExtension_ReturnsFalse()
        {
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\document.pdf"));
        }

        [TestMethod]
        public void IsEmail_NoExtension_ReturnsFalse()
        {
            // No dot anywhere in the last segment means there is no extension to match.
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\document"));
        }

        [TestMethod]
        public void IsEmail_JustFileName_WithMsgExtension_ReturnsTrue()
        {
            // A bare file name with no directory part must still be classified by its extension
            // alone.
            Assert.IsTrue(FileUtility.IsEmail("message.msg"));
        }

        [TestMethod]
        public void IsEmail_RelativePath_WithMsgExtension_ReturnsTrue()
        {
            // The dots in . and .. belong to directory segments, not to the final name, so they
            // never count as the extension.
            Assert.IsTrue(FileUtility.IsEmail(@".\subfolder\note.msg"));
            Assert.IsTrue(FileUtility.IsEmail(@"..\out\note.eml"));
        }

        [TestMethod]
        public void IsEmail_PathWithSpacesAndUnicode_ReturnsTrue()
        {
            // Spaces and non-ASCII characters in directory or file names must not affect the
            // result.
            Assert.IsTrue(FileUtility.IsEmail("C:\\My Documents\\Posta\\\u00e8\u00e9.msg"));
            Assert.IsTrue(FileUtility.IsEmail("C:\\folder\\\u4e2d\u6587 file.eml"));
        }

        [TestMethod]
        public void IsEmail_MultiDotFileName_ConsidersLastSegmentOnly()
        {
            // Only the final extension matters, so .backup.eml should be recognized
            Assert.IsTrue(FileUtility.IsEmail(@"C:\folder\archive.backup.eml"));
            Assert.IsTrue(FileUtility.IsEmail(@"C:\folder\my.email.message.msg"));

            // It should NOT be fooled by an .msg before the final extension
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\my.msg.txt"));
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\my.eml.bak"));
        }

        [TestMethod]
        public void IsEmail_TrailingDot_HasEmptyExtension_ReturnsFalse()
        {
            // Path.GetExtension gives no extension when the name ends in a dot, so nothing here
            // can match .msg or .eml.
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\file."));
            Assert.IsFalse(FileUtility.IsEmail("file."));
        }

        [TestMethod]
        public void IsEmail_DotMsgFileName_StartingWithDot_ReturnsTrue()
        {
            // Path.GetExtension(".msg") is ".msg", so this should be recognized
            Assert.IsTrue(FileUtility.IsEmail(".msg"));
            Assert.IsTrue(FileUtility.IsEmail(".eml"));
            Assert.IsTrue(FileUtility.IsEmail(".MSG"));
        }

        [TestMethod]
        public void IsEmail_ExtensionLikeButDifferent_ReturnsFalse()
        {
            // These cases rule out prefix and suffix matching: .msgx starts with .msg and .amsg
            // ends with msg, yet neither may pass.
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\file.msgx"));
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\file.emlx"));
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\file.amsg"));
        }

        [TestMethod]
        public void IsEmail_EmptyString_ReturnsFalse()
        {
            // Empty input has no extension and must give false rather than throw, unlike the null
            // case below.
            Assert.IsFalse(FileUtility.IsEmail(string.Empty));
        }

        [TestMethod]
        public void IsEmail_DirectoryPathEndingWithSlash_ReturnsFalse()
        {
            // A trailing backslash leaves an empty last segment, and folder has no dot, so neither
            // path has an extension.
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\"));
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder"));
        }

        [TestMethod]
        public void IsEmail_HiddenFileWithMsgExtension_ReturnsTrue()
        {
            // Path.GetExtension(".hidden.msg") is ".msg" (hidden file prefix does not
            // interfere with the extension detection). The overall check remains true.
            Assert.IsTrue(FileUtility.IsEmail(@"C:\folder\.hidden.msg"));
            Assert.IsTrue(FileUtility.IsEmail(@"C:\folder\.hidden.eml"));
        }

        [TestMethod]
        public void IsEmail_OnlyHiddenWithoutSecondExtension_TreatsLeadingDotAsExtension()
        {
            // ".hidden" has no second dot, so Path.GetExtension treats ".hidden" as the
            // whole extension - it is not an .msg/.eml file.
            Assert.IsFalse(FileUtility.IsEmail(@"C:\folder\.hidden"));
        }

        [TestMethod]
        public void IsEmail_PathWithForwardSlashes_ReturnsTrue()
        {
            // System.IO.Path on Windows accepts forward slashes as separators, so the last segment
            // is still spool.msg or spool.eml.
            Assert.IsTrue(FileUtility.IsEmail("/var/mail/spool.msg"));
            Assert.IsTrue(FileUtility.IsEmail("/var/mail/spool.eml"));
        }

        // A null string throws NullReferenceException rather than
        // the more conventional ArgumentNullException.
        [TestMethod]
        [ExpectedException(typeof(NullReferenceException))]
        public void IsEmail_NullPath_ThrowsNullReferenceException()
        {
            // The test passes only if this call throws NullReferenceException; any other outcome,
            // including returning false, fails it.
            FileUtility.IsEmail(null);
        }

        // Only the .msg/.eml check on the last extension matters, regardless of case,
        // and repeated calls give the same answer.
        [TestMethod]
        public void IsEmail_VariousEmailLikePaths_AreIdempotent()
        {
            // Every case variant of both extensions, plus deeper directory paths, must be
            // recognized.
            string[] emailPaths =
            {
                "a.msg", "a.MSG", "a.Msg",
                "a.eml", "a.EML", "a.eMl",
                @"C:\path\sub\folder\file.msg",
                @"C:\path\sub\folder\file.eml"
            };

            foreach (var path in emailPaths)
            {
                // The message names the failing path, so a failure inside the loop points to the
                // exact input.
                Assert.IsTrue(FileUtility.IsEmail(path), "Expected '" + path + "' to be recognized as an email file.");
                // Calling it twice must give the exact same answer (no hidden state)
                Assert.IsTrue(FileUtility.IsEmail(path));
            }
        }
    }
}

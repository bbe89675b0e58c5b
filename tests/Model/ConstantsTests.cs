/*
 * Asserts the literal string value of each shared constant, so changing or renaming any value
 * makes one of these tests fail.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Model;

namespace AddIn_Test_Project.Tests.Model
{
 /// <summary>
 /// Pins the values of the document, identity and environment keys, the separator
 /// and the mail unique id namespace, asserted verbatim.
 /// </summary>
 [TestClass]
 public class ConstantsTests
 {
 [TestMethod]
 public void DocumentKeys_HaveExpectedValues()
 {
 // These key strings are checked letter for letter, including their case.
 Assert.AreEqual("KleosDocIds", Constants.KLEOS_DOC_IDS_KEY);
 Assert.AreEqual("KleosDocTitles", Constants.KLEOS_DOC_TITLES_KEY);
 Assert.AreEqual("KleosDocFileNames", Constants.KLEOS_DOC_FILENAMES_KEY);
 }

 [TestMethod]
 public void IdentityKeys_HaveExpectedValues()
 {
 Assert.AreEqual("KleosUserId", Constants.USER_ID_KEY);
 Assert.AreEqual("KleosLawfirm", Constants.LAWFIRM_KEY);
 Assert.AreEqual("KleosCaseId", Constants.CASE_ID_KEY);
 }

 [TestMethod]
 public void Separator_HasExpectedValue()
 {
 Assert.AreEqual("[SEP]", Constants.SEPARATOR);
 }

 [TestMethod]
 public void EnvironmentKeys_HaveExpectedValues()
 {
 // The environment keys are lower-case with underscores, unlike the other keys, and each is
 // checked exactly.
 Assert.AreEqual("authority_uri", Constants.AUTHORITY_URI_KEY);
 Assert.AreEqual("baseaddress_uri", Constants.BASEADDRESS_URI_KEY);
 Assert.AreEqual("kfo_version", Constants.KFO_VERSION_KEY);
 Assert.AreEqual("kfo_download", Constants.KFO_DOWNLOAD_KEY);
 Assert.AreEqual("kfo_download_server", Constants.KFO_DOWNLOAD_SERVER_KEY);
 Assert.AreEqual("office_addin_bff_url", Constants.KOBFF_HOSTNAME_KEY);
 }

 [TestMethod]
 public void MailUniqueIdNamespace_IsExpected()
 {
 // The whole namespace string is compared, including the property-name suffix after the last
 // slash.
 Assert.AreEqual(
 "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-KleosId",
 Constants.MAIL_UNIQUE_ID_NAMESPACE);
 }
 }
}

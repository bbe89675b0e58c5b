/*
 * Tests for the token request DTO: each test creates it with new, then checks that all fields
 * start null except client_type, that values set in an initializer read back unchanged, and that
 * the properties can also be read through the ITokenInfoRequest interface.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi;

namespace AddIn_Test_Project.Tests.RestApiServices
{
 /// <summary>
 /// Verifies the property contract of the <see cref="TokenInfoRequest"/> DTO:
 /// grant type, credentials, scope, refresh token and client type.
 /// </summary>
 [TestClass]
 public class TokenInfoRequestTests
 {
 [TestMethod]
 public void Defaults_AreNullOrZero()
 {
 TokenInfoRequest request = new TokenInfoRequest();

 Assert.IsNull(request.grant_type);
 Assert.IsNull(request.username);
 Assert.IsNull(request.password);
 Assert.IsNull(request.client_id);
 Assert.IsNull(request.client_secret);
 Assert.IsNull(request.scope);
 Assert.IsNull(request.refresh_token);
 // An unset client_type is expected to read as ClientType.None.
 Assert.AreEqual(ClientType.None, request.client_type);
 }

 [TestMethod]
 public void Properties_GetAndSet()
 {
 // Sample values that differ from each other, so a property that returned the wrong field would
 // fail its assertion.
 TokenInfoRequest request = new TokenInfoRequest
 {
 grant_type = "password",
 username = "user@example.com",
 password = "secret",
 client_id = "client",
 client_secret = "client-secret",
 scope = "openid profile",
 refresh_token = "refresh",
 client_type = ClientType.OutlookDesktop
 };

 Assert.AreEqual("password", request.grant_type);
 Assert.AreEqual("user@example.com", request.username);
 Assert.AreEqual("secret", request.password);
 Assert.AreEqual("client", request.client_id);
 Assert.AreEqual("client-secret", request.client_secret);
 Assert.AreEqual("openid profile", request.scope);
 Assert.AreEqual("refresh", request.refresh_token);
 Assert.AreEqual(ClientType.OutlookDesktop, request.client_type);
 }

 [TestMethod]
 public void TokenInfoRequest_ImplementsITokenInfoRequest()
 {
 // The variable has the interface type, so these reads go through ITokenInfoRequest, not the
 // class.
 ITokenInfoRequest contract = new TokenInfoRequest
 {
 grant_type = "password",
 username = "user",
 scope = "openid"
 };

 Assert.AreEqual("password", contract.grant_type);
 Assert.AreEqual("user", contract.username);
 Assert.AreEqual("openid", contract.scope);
 }
 }
}

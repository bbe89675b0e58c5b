/*
 * Tests that build each case DTO with new and check its default values, then set every property in
 * an object initializer and read each one back unchanged.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Model.Cases;

namespace AddIn_Test_Project.Tests.Model
{
 /// <summary>
 /// Pins the simple POCO contracts of the case-related DTOs: the case data object,
 /// the paged count container, and the case search parameter.
 /// </summary>
 [TestClass]
 public class CasesDtoTests
 {
 [TestMethod]
 public void WKCaseDto_Defaults_AreSensible()
 {
 WKCaseDto dto = new WKCaseDto();

 Assert.AreEqual(0, dto.Id);
 Assert.AreEqual(0, dto.InternalId);
 Assert.IsNull(dto.Caption);
 Assert.IsNull(dto.Description);
 Assert.IsNull(dto.DescriptionLong);
 // The hours and fees caps, the creation date and the group id are nullable, so a new object has
 // no value in them rather than zero.
 Assert.IsFalse(dto.CapOnHours.HasValue);
 Assert.IsFalse(dto.CapOnFees.HasValue);
 Assert.IsFalse(dto.CreationDate.HasValue);
 Assert.IsFalse(dto.GroupId.HasValue);
 }

 [TestMethod]
 public void WKCaseDto_PropertiesRoundTrip()
 {
 // A fresh Guid makes sure the group id is read back from the object and not matched by a fixed
 // default.
 Guid groupId = Guid.NewGuid();
 DateTime creationDate = new DateTime(2024, 1, 15);

 WKCaseDto dto = new WKCaseDto
 {
 Id = 1,
 InternalId = 2,
 Caption = "Caption",
 Description = "Short",
 DescriptionLong = "Long description",
 CapOnHours = 12.5,
 CapOnFees = 999.99,
 CreationDate = creationDate,
 GroupId = groupId
 };

 Assert.AreEqual(1, dto.Id);
 Assert.AreEqual(2, dto.InternalId);
 Assert.AreEqual("Caption", dto.Caption);
 Assert.AreEqual("Short", dto.Description);
 Assert.AreEqual("Long description", dto.DescriptionLong);
 // The casts make both sides the same nullable type for the generic AreEqual overload.
 Assert.AreEqual((double?)12.5, dto.CapOnHours);
 Assert.AreEqual((double?)999.99, dto.CapOnFees);
 Assert.AreEqual((DateTime?)creationDate, dto.CreationDate);
 Assert.AreEqual((Guid?)groupId, dto.GroupId);
 }

 [TestMethod]
 public void WKTotalCountResultDto_Defaults_AreSensible()
 {
 WKTotalCountResultDto dto = new WKTotalCountResultDto();

 Assert.IsNull(dto.Data);
 Assert.AreEqual(0, dto.TotalCount);
 }

 [TestMethod]
 public void WKTotalCountResultDto_PropertiesRoundTrip()
 {
 // Two items with different ids let the enumerator check below confirm that order is kept.
 WKCaseDto[] items = { new WKCaseDto { Id = 1 }, new WKCaseDto { Id = 2 } };

 WKTotalCountResultDto dto = new WKTotalCountResultDto
 {
 Data = items,
 TotalCount = 42
 };

 // TotalCount is stored on its own: it is 42 while Data holds two items.
 Assert.AreEqual(42, dto.TotalCount);
 Assert.IsNotNull(dto.Data);
 // Data is walked with an enumerator, so the test only needs it to be enumerable, and it checks
 // that both items come back in the order given.
 using (System.Collections.Generic.IEnumerator<WKCaseDto> enumerator = dto.Data.GetEnumerator())
 {
 Assert.IsTrue(enumerator.MoveNext());
 Assert.AreEqual(1, enumerator.Current.Id);
 Assert.IsTrue(enumerator.MoveNext());
 Assert.AreEqual(2, enumerator.Current.Id);
 }
 }

 [TestMethod]
 public void SearchCaseParameterInfo_PropertiesRoundTrip()
 {
 DateTime dateFrom = new DateTime(2024, 1, 1);
 DateTime dateTo = new DateTime(2024, 12, 31);

 SearchCaseParameterInfo info = new SearchCaseParameterInfo
 {
 SearchValue = "needle",
 DateFrom = dateFrom,
 DateTo = dateTo
 };

 Assert.AreEqual("needle", info.SearchValue);
 Assert.AreEqual(dateFrom, info.DateFrom);
 Assert.AreEqual(dateTo, info.DateTo);
 }
 }
}

/*
 * Tests for the document DTOs: the generic paged result, the search result, and the search
 * parameters with their sort conditions. Each test builds an object with new or an object
 * initializer and reads the properties back. The sort order test checks the enum's numeric values.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Kleos.Outlook.Model.Documents;

namespace AddIn_Test_Project.Tests.Model
{
 /// <summary>
 /// Pins the document-related DTOs: paged-result container, document search result,
 /// document search parameters with embedded sort conditions, and the sort order enum.
 /// </summary>
 [TestClass]
 public class DocumentsDtoTests
 {
 [TestMethod]
 public void WKPagedResultDto_Items_DefaultsToEmptyList()
 {
 // Items is expected to start as a non-null empty list, so callers can read Count or add items
 // without a null check.
 WKPagedResultDto<string> dto = new WKPagedResultDto<string>();

 Assert.IsNotNull(dto.Items);
 Assert.AreEqual(0, dto.Items.Count);
 }

 [TestMethod]
 public void WKPagedResultDto_Items_SetterReplacesList()
 {
 // Setting Items replaces the default list, and the test checks that the given order is kept.
 WKPagedResultDto<string> dto = new WKPagedResultDto<string>
 {
 Items = new List<string> { "a", "b" }
 };

 Assert.AreEqual(2, dto.Items.Count);
 Assert.AreEqual("a", dto.Items[0]);
 Assert.AreEqual("b", dto.Items[1]);
 }

 [TestMethod]
 public void WKPagedResultDto_PropertiesRoundTrip()
 {
 WKPagedResultDto<string> dto = new WKPagedResultDto<string>
 {
 TotalCount = 100,
 CurrentPage = 3
 };

 Assert.AreEqual(100, dto.TotalCount);
 Assert.AreEqual(3, dto.CurrentPage);
 }

 [TestMethod]
 public void WKDocumentSearchResultDto_PropertiesRoundTrip()
 {
 DateTime created = new DateTime(2024, 5, 1);
 DateTime modified = new DateTime(2024, 6, 1);

 WKDocumentSearchResultDto dto = new WKDocumentSearchResultDto
 {
 Id = 1,
 DocId = 2,
 DocName = "doc",
 DocDescription = "desc",
 DocSize = 1024,
 DocExt = "pdf",
 CreationDate = created,
 LastModifiedDate = modified,
 PdfAvailable = true,
 FolderID = 7,
 TypologyString = "TypeA"
 };

 Assert.AreEqual(1, dto.Id);
 Assert.AreEqual(2, dto.DocId);
 Assert.AreEqual("doc", dto.DocName);
 Assert.AreEqual("desc", dto.DocDescription);
 Assert.AreEqual(1024, dto.DocSize);
 Assert.AreEqual("pdf", dto.DocExt);
 Assert.AreEqual(created, dto.CreationDate);
 // LastModifiedDate is nullable and needs a cast, while CreationDate is compared directly as a
 // plain DateTime.
 Assert.AreEqual((DateTime?)modified, dto.LastModifiedDate);
 Assert.IsTrue(dto.PdfAvailable);
 Assert.AreEqual((int?)7, dto.FolderID);
 Assert.AreEqual("TypeA", dto.TypologyString);
 }

 [TestMethod]
 public void WKDocumentSearchDto_Defaults_AreSensible()
 {
 WKDocumentSearchDto dto = new WKDocumentSearchDto();

 // CaseId is not nullable and defaults to 0, while folder, search text, paging and sort conditions
 // default to null.
 Assert.AreEqual(0, dto.CaseId);
 Assert.IsNull(dto.FolderId);
 Assert.IsNull(dto.SearchValue);
 Assert.IsNull(dto.Page);
 Assert.IsNull(dto.PageSize);
 Assert.IsNull(dto.SortConditions);
 }

 [TestMethod]
 public void WKDocumentSearchDto_PropertiesRoundTrip()
 {
 WKDocumentSearchDto dto = new WKDocumentSearchDto
 {
 CaseId = 10,
 FolderId = 5,
 SearchValue = "needle",
 Page = 2,
 PageSize = 25,
 SortConditions = new List<WKSortCondition>
 {
 new WKSortCondition { PropertyName = "Name", Order = WKSortOrder.Ascending, UseProvider = true }
 }
 };

 Assert.AreEqual(10, dto.CaseId);
 Assert.AreEqual((int?)5, dto.FolderId);
 Assert.AreEqual("needle", dto.SearchValue);
 Assert.AreEqual((int?)2, dto.Page);
 Assert.AreEqual((int?)25, dto.PageSize);
 Assert.AreEqual(1, dto.SortConditions.Count);
 Assert.AreEqual("Name", dto.SortConditions[0].PropertyName);
 Assert.AreEqual(WKSortOrder.Ascending, dto.SortConditions[0].Order);
 Assert.IsTrue(dto.SortConditions[0].UseProvider);
 }

 [TestMethod]
 public void WKSortOrder_HasExpectedValues()
 {
 // Pins the numeric values of the sort order members.
 Assert.AreEqual(0, (int)WKSortOrder.Ascending);
 Assert.AreEqual(1, (int)WKSortOrder.Descending);
 }
 }
}

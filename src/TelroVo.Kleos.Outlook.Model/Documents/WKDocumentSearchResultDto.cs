/*
 * Holds one found document with its names, size, dates, PDF availability and folder. The
 * last-modified date and folder may be null. The creation date always has a value,
 * DateTime.MinValue when unset.
 */
using System;

namespace TelroVo.Kleos.Outlook.Model.Documents
{
    public class WKDocumentSearchResultDto
    {
        public int Id { get; set; }
        public int DocId { get; set; }
        public string DocName { get; set; }
        public string DocDescription { get; set; }
        public int DocSize { get; set; }
        public string DocExt { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool PdfAvailable { get; set; }
        public int? FolderID { get; set; }
        public string TypologyString { get; set; }
    }
}

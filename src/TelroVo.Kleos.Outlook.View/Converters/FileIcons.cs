/*
 * Holds the one table from file extension to icon resource name that the file converters share.
 * ForFileName cuts a name down to its extension and hands it to ForExtension. ForExtension
 * normalises the extension and looks it up, and any miss falls back to Unknown. The converters use
 * only Unknown directly, for empty input.
 */
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// The icon of a file by its extension.
    /// </summary>
    internal static class FileIcons
    {
        /// <summary>
        /// Returned for every extension that is not in the table, including names without a dot.
        /// </summary>
        public const string Unknown = "file_unknown.xaml";

        /// <summary>
        /// Keys are lower-case and have no dot, because ForExtension brings every lookup into that
        /// form. Several extensions share one icon, such as the image formats or both PowerPoint
        /// extensions.
        /// </summary>
        private static readonly Dictionary<string, string> IconByExtension = new Dictionary<string, string>
        {
            { "doc", "file_doc.xaml" },
            { "new", "file_doc.xaml" },
            { "docx", "file_docx.xaml" },
            { "xls", "file_xls.xaml" },
            { "xlsx", "file_xlsx.xaml" },
            { "ppt", "file_pptx.xaml" },
            { "pptx", "file_pptx.xaml" },
            { "pdf", "file_pdf.xaml" },
            { "pdfcopy", "file_pdf.xaml" },
            { "txt", "file_text.xaml" },
            { "xml", "file_html.xaml" },
            { "htm", "file_html.xaml" },
            { "html", "file_html.xaml" },
            { "jura_document", "file_html.xaml" },
            { "einvoicedocument", "file_html.xaml" },
            { "msg", "file_email.xaml" },
            { "eml", "file_email.xaml" },
            { "pctefilingfinal", "file_email.xaml" },
            { "jpg", "file_image.xaml" },
            { "jpeg", "file_image.xaml" },
            { "png", "file_image.xaml" },
            { "gif", "file_image.xaml" },
            { "bmp", "file_image.xaml" },
            { "tif", "file_image.xaml" },
            { "tiff", "file_image.xaml" },
            { "zip", "file_compressed.xaml" },
            { "rar", "file_compressed.xaml" },
            { "7z", "file_compressed.xaml" },
        };

        /// <summary>
        /// The icon for an extension given with or without its dot.
        /// </summary>
        public static string ForExtension(string extension)
        {
            string icon;
            // TrimStart removes every leading dot, and ToLowerInvariant ignores the user's
            // culture. So ".DOCX" becomes "docx" and gives file_docx.xaml, while "docm" misses and
            // gives Unknown.
            return IconByExtension.TryGetValue(extension.TrimStart('.').ToLowerInvariant(), out icon) ? icon : Unknown;
        }

        /// <summary>
        /// The icon for a file name: its extension is what follows the last dot.
        /// </summary>
        public static string ForFileName(string fileName)
        {
            int dot = fileName.LastIndexOf('.');
            // Only the last dot counts. "Report.v2.PDF" gives "PDF", which gives the PDF icon.
            // "archive.tar.gz" gives "gz", which is not in the table. A name with no dot, or
            // ending in a dot (an empty extension), gives Unknown.
            return dot < 0 ? Unknown : ForExtension(fileName.Substring(dot + 1));
        }
    }
}

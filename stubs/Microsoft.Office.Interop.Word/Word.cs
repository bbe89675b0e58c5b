// Stands in for Word's object model of the Word primary interop assembly (Microsoft.Office.Interop.Word): the
// members the add-in calls to convert a Word document to PDF. Word cannot be had here: the document is handed to
// LibreOffice (soffice --headless --convert-to pdf) where that is on the machine; otherwise the export throws.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat
    {
        wdExportFormatPDF = 17
    }

    public class Application
    {
        public Documents Documents { get; } = new Documents();

        public void Quit()
        {
        }
    }

    public class Documents
    {
        public Document Open(object FileName)
        {
            return new Document((string)FileName);
        }
    }

    public class Document
    {
        private readonly string _path;

        internal Document(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Writes the document as PDF to the given file, converted by LibreOffice.
        /// </summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var start = new ProcessStartInfo("soffice", "--headless --convert-to pdf --outdir \"" + folder + "\" \"" + _path + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                Process process;
                try
                {
                    process = Process.Start(start);
                }
                catch (Win32Exception ex)
                {
                    throw new COMException("Word is not installed, and LibreOffice (soffice), which converts in its place, is not on this machine.", ex);
                }

                string error;
                using (process)
                {
                    var errorRead = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    error = errorRead.Result;
                }

                var pdf = Path.Combine(folder, Path.GetFileNameWithoutExtension(_path) + ".pdf");
                if (!File.Exists(pdf))
                {
                    throw new COMException("The document could not be converted to PDF. " + error);
                }

                File.Copy(pdf, OutputFileName, true);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        public void Close(object SaveChanges)
        {
        }
    }
}

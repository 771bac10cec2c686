/*
 * Registers an uploaded PDF in a quantities job. The PDF is opened once to read each page's size
 * and rotation, and one page model is built per source page. The file and its pages are appended
 * to the document only after the whole file has been read. Page numbers continue from the pages
 * already in the document, so several PDFs form one consecutive sequence; AddPdfFile is the
 * path-based entry to the same routine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EldaDor.Pdf;

namespace EldaDor
{
    /// <summary>
    /// PDF файловете се добавят към работата като поредни страници.
    /// </summary>
    public static class QuantitiesImporter
    {
        public static QuantitiesDocumentModel CreateEmpty()
        {
            return new QuantitiesDocumentModel();
        }

        /// <summary>
        /// Returns only the pages added by this call; a file with zero pages is rejected with
        /// InvalidDataException.
        /// </summary>
        public static List<QuantityPageModel> AddPdf(QuantitiesDocumentModel document, string fileName, byte[] content)
        {
            if (document == null) throw new ArgumentNullException("document");

            // A null name becomes an empty string, and Size falls back to 0 when no content is
            // given.
            var file = new PdfFileModel { Name = fileName ?? string.Empty, Content = content, Size = content != null ? content.LongLength : 0L };
            var pages = new List<QuantityPageModel>();

            using (var pdf = PdfiumDocument.Open(content))
            {
                var count = pdf.PageCount;
                if (count <= 0) throw new InvalidDataException("Файлът „" + fileName + "“ няма страници.");

                // Pages are gathered in a local list first, so an exception while reading leaves
                // the document without a half-added file.
                for (var index = 0; index < count; index++)
                {
                    var info = pdf.GetPageInfo(index);
                    pages.Add(new QuantityPageModel
                    {
                        FileId = file.Id,
                        SourcePageIndex = index,
                        SourceDocumentName = file.Name,
                        Width = info.Width,
                        Height = info.Height,
                        Rotation = info.Rotation
                    });
                }
            }

            document.Files.Add(file);
            foreach (var page in pages)
            {
                // Numbering continues across the whole job: with 3 pages already present, a 2-page
                // PDF gets page numbers 4 and 5.
                page.PageNumber = document.Pages.Count + 1;
                document.Pages.Add(page);
            }
            // A job whose title is still blank takes it from this file's name without extension,
            // e.g. "Plan-A.pdf" gives "Plan-A".
            if (string.IsNullOrWhiteSpace(document.Title))
                document.Title = Path.GetFileNameWithoutExtension(file.Name);

            return pages;
        }

        public static List<QuantityPageModel> AddPdfFile(QuantitiesDocumentModel document, string path)
        {
            return AddPdf(document, Path.GetFileName(path), File.ReadAllBytes(path));
        }
    }
}

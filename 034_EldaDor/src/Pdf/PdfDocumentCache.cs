/*
 * Keeps one open PdfiumDocument per embedded file id and reuses it while the file's content is
 * unchanged; otherwise it disposes the old document and opens a new one. The page overload finds
 * the page's file in the quantities document and goes through the same path. All dictionary access
 * happens under one lock. The cache owns the documents, so Clear or Dispose closes every document
 * it has handed out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EldaDor.Pdf
{
    public sealed class PdfDocumentCache : IDisposable
    {
        public PdfiumDocument Get(PdfFileModel file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            lock (_sync)
            {
                // Reuse requires Content to compare equal with ==; any other content replaces the
                // entry.
                if (_documents.TryGetValue(file.Id, out var document) && document.Content == file.Content)
                    return document;
                // The old document is disposed before reopening, so a caller still holding it must
                // not use it afterwards.
                document?.Dispose();
                document = PdfiumDocument.Open(file.Content);
                _documents[file.Id] = document;
                return document;
            }
        }

        public PdfiumDocument Get(QuantitiesDocumentModel document, QuantityPageModel page)
        {
            var file = document.FindFile(page.FileId);
            // A page whose file id has no embedded file throws an exception that names the page
            // number, instead of returning null.
            if (file == null) throw new InvalidOperationException(
                $"Липсва вграденият PDF на страница {page.PageNumber}.");
            return Get(file);
        }

        public void Clear()
        {
            lock (_sync)
            {
                foreach (var document in _documents.Values) document.Dispose();
                _documents.Clear();
            }
        }

        public void Dispose() => Clear();

        private readonly Dictionary<Guid, PdfiumDocument> _documents = new Dictionary<Guid, PdfiumDocument>();
        private readonly object _sync = new object();
    }
}

/*
 * Writes a quantities document to XML bytes and reads it back, and makes compact XML snapshots for
 * the undo history. ToBytes and ToSnapshot both swap document.Files during serialization and
 * restore it in a finally block, so the caller's document keeps its full file list even if writing
 * fails. FromBytes checks the root element before deserializing, then validates embedded files and
 * renumbers pages. FromSnapshot skips validation because the caller supplies the files, and only
 * renumbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace EldaDor
{
    // Записване и четене на документа с количества като XML чрез XmlSerializer.
    // Снимките за историята се пазят без байтовете на PDF файловете.

    public static class QuantitiesSerializer
    {
        /// <summary>
        /// FromBytes refuses this root so that older packages go through the conversion path.
        /// </summary>
        public const string PrototypeRootName = "TakeoffSessionPackage";

        /// <summary>
        /// One serializer instance is shared by all calls.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(QuantitiesDocumentModel));

        public static byte[] ToBytes(QuantitiesDocumentModel document)
        {
            if (document == null) throw new ArgumentNullException("document");

            var originalFiles = document.Files;
            // Only files referenced by some page are written, so unused PDFs are left out of the
            // saved bytes but stay in memory.
            var used = new HashSet<Guid>(document.Pages.Select(x => x.FileId));
            // FormatVersion stays 1 on the caller's document after saving; FromBytes rejects
            // anything above 1.
            document.FormatVersion = 1;
            document.Files = originalFiles.Where(x => used.Contains(x.Id)).ToList();
            // Size is refreshed from the bytes so that Validate can detect truncated content on
            // load; this change remains on the file objects.
            foreach (var file in document.Files) file.Size = file.Content != null ? file.Content.Length : 0L;
            try
            {
                using (var stream = new MemoryStream())
                {
                    // The writer is disposed before ToArray so all buffered output reaches the
                    // stream; the encoding is UTF-8 with a byte order mark.
                    using (var writer = XmlWriter.Create(stream, CreateWriterSettings(indent: true)))
                        Serializer.Serialize(writer, document, CreateNamespaces());
                    return stream.ToArray();
                }
            }
            finally
            {
                document.Files = originalFiles;
            }
        }

        public static QuantitiesDocumentModel FromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                throw new InvalidDataException("Файлът е празен.");

            // Checking the root first gives a specific message for old packages and for other XML
            // before the serializer is tried.
            string root = ReadRootName(bytes);
            if (root == PrototypeRootName)
                throw new InvalidDataException("Файлът е от прототипа PE Quantities - отваря се с преобразуване в новия формат.");
            if (root != "QuantitiesDocument")
                throw new InvalidDataException("Файлът не е документ с количества.");

            QuantitiesDocumentModel document;
            try
            {
                using (var stream = new MemoryStream(bytes))
                    document = Serializer.Deserialize(stream) as QuantitiesDocumentModel;
            }
            catch (InvalidOperationException ex)
            {
                // XmlSerializer reports bad content as InvalidOperationException wrapping the real
                // cause, so the innermost message is shown.
                throw new InvalidDataException("Файлът е повреден: " + InnermostMessage(ex), ex);
            }

            if (document == null)
                throw new InvalidDataException("Файлът не е документ с количества.");
            if (document.FormatVersion > 1)
                throw new InvalidDataException("Файлът е създаден с по-нова версия на програмата. Обновете Project Estimator, за да го отворите.");

            // Validate runs before Normalize, so a missing file is reported with the page number
            // as stored.
            Validate(document);
            Normalize(document);
            return document;
        }

        public static QuantitiesDocumentModel Load(string path)
        {
            return FromBytes(File.ReadAllBytes(path));
        }

        // Снимка на състоянието без байтовете на файловете; при възстановяване
        // файловете се подават отделно.

        public static string ToSnapshot(QuantitiesDocumentModel document)
        {
            var files = document.Files;
            document.Files = new List<PdfFileModel>();
            try
            {
                var text = new StringBuilder();
                using (var writer = XmlWriter.Create(text, CreateWriterSettings(indent: false)))
                    Serializer.Serialize(writer, document, CreateNamespaces());
                return text.ToString();
            }
            finally
            {
                document.Files = files;
            }
        }

        public static QuantitiesDocumentModel FromSnapshot(string snapshot, List<PdfFileModel> files)
        {
            QuantitiesDocumentModel document;
            using (var stream = new StringReader(snapshot))
                document = (QuantitiesDocumentModel)Serializer.Deserialize(stream);
            // Files are not part of the snapshot; a null list becomes an empty one. The cast
            // throws if the text is not a document.
            document.Files = files ?? new List<PdfFileModel>();
            Normalize(document);
            return document;
        }

        private static void Validate(QuantitiesDocumentModel document)
        {
            // Size 0 means unknown and is not checked; otherwise it must equal the byte count, so
            // Size 1000 with 900 bytes is rejected.
            foreach (var file in document.Files)
            {
                if (file.Content == null || file.Content.Length == 0)
                    throw new InvalidDataException(string.Format("Вграденият PDF „{0}“ е празен.", file.Name));
                if (file.Size > 0 && file.Size != file.Content.Length)
                    throw new InvalidDataException(string.Format(
                        "Вграденият PDF „{0}“ е непълен (повреден файл).", file.Name));
            }
            // Every page must reference an embedded file by FileId.
            foreach (var page in document.Pages)
                if (document.FindFile(page.FileId) == null)
                    throw new InvalidDataException(string.Format(
                        "Липсва вграденият PDF на страница {0}.", page.PageNumber));
        }

        // Подрежда страниците и ги пренумерира последователно заедно с markup-ите и калибрациите им.
        private static void Normalize(QuantitiesDocumentModel document)
        {
            var ordered = document.Pages.OrderBy(x => x.PageNumber).ToList();
            // Each distinct old number maps to the position of its first page in sorted order;
            // pages 2, 5 and 9 become 1, 2 and 3, and a markup on page 5 moves to page 2.
            // Duplicate numbers map to the first position.
            var renumber = new Dictionary<int, int>();
            for (int i = 0; i < ordered.Count; i++)
                if (!renumber.ContainsKey(ordered[i].PageNumber))
                    renumber[ordered[i].PageNumber] = i + 1;
            // Nothing changes when the numbers are already 1..n with no duplicates.
            if (renumber.All(x => x.Key == x.Value) && renumber.Count == ordered.Count)
                return;
            // Markups and calibrations on numbers that have no page keep their numbers.
            foreach (var markup in document.Markups)
                if (renumber.ContainsKey(markup.PageNumber))
                    markup.PageNumber = renumber[markup.PageNumber];
            foreach (var calibration in document.Calibrations)
                if (renumber.ContainsKey(calibration.PageNumber))
                    calibration.PageNumber = renumber[calibration.PageNumber];
            document.Pages.Clear();
            foreach (var page in ordered) document.Pages.Add(page);
            MarkupOperations.Renumber(document.Pages);
        }

        // Чете само името на коренния елемент, без DTD.
        internal static string ReadRootName(byte[] bytes)
        {
            try
            {
                using (var stream = new MemoryStream(bytes))
                using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                {
                    // MoveToContent skips the declaration, comments and whitespace; only the local
                    // name is returned, so a prefix is ignored. Empty or malformed input becomes
                    // InvalidDataException.
                    reader.MoveToContent();
                    return reader.LocalName;
                }
            }
            catch (XmlException ex)
            {
                throw new InvalidDataException("Файлът не е XML документ с количества: " + ex.Message, ex);
            }
        }

        private static XmlWriterSettings CreateWriterSettings(bool indent)
        {
            return new XmlWriterSettings { Encoding = new UTF8Encoding(true), Indent = indent };
        }

        private static XmlSerializerNamespaces CreateNamespaces()
        {
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding xsi
            // and xsd declarations to the root.
            namespaces.Add(string.Empty, string.Empty);
            return namespaces;
        }

        /// <summary>
        /// Walks the InnerException chain and returns the last message, e.g. the parser's own text
        /// rather than the serializer's generic wrapper.
        /// </summary>
        private static string InnermostMessage(Exception exception)
        {
            string message = exception.Message;
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
                message = inner.Message;
            return message;
        }
    }
}

/*
 * Turns an acts document into indented UTF-8 XML and back, and reuses the same bytes as text for
 * undo snapshots. Writing stamps FormatVersion 1 and drops namespace declarations. Reading first
 * peeks at the root element name with DTDs prohibited, then deserializes and rejects newer format
 * versions. It then normalizes the result so lists and strings are non-null, blank entries are
 * gone, act ids are unique and sketch values lie within fixed ranges. Every reading failure
 * surfaces as an InvalidDataException carrying a user-facing message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PEActs
{
    // Файлът с актовете е XML: UTF-8 с отстъпи и без излишните
    // пространства от имена.
    public static class ActsSerializer
    {
        public const string RootName = "ActsDocument";
        /// <summary>
        /// Built once and shared by all reads and writes.
        /// </summary>
        static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ActsDocumentModel));

        public static byte[] ToBytes(ActsDocumentModel document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            // Writing overwrites the document's FormatVersion with 1, so the caller's object is
            // changed as a side effect.
            document.FormatVersion = 1;
            using (var stream = new MemoryStream())
            {
                // The encoding emits a byte order mark, and Entitize writes carriage returns
                // inside values as character references instead of raw characters.
                var settings = new XmlWriterSettings
                {
                    Encoding = new UTF8Encoding(true),
                    Indent = true,
                    IndentChars = "  ",
                    NewLineChars = "\r\n",
                    NewLineHandling = NewLineHandling.Entitize
                };
                // The writer is disposed before ToArray so all buffered output reaches the stream.
                using (var writer = XmlWriter.Create(stream, settings))
                    Serializer.Serialize(writer, document, EmptyNamespaces());
                return stream.ToArray();
            }
        }

        public static ActsDocumentModel FromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                throw new InvalidDataException("Файлът е празен.");
            // The root name is checked before deserializing, so other XML, or text that is not XML
            // at all, gets the plain wrong-file message instead of a serializer error.
            if (ReadRootName(bytes) != RootName)
                throw new InvalidDataException("Файлът не е документ с актове по Наредба № 3.");
            ActsDocumentModel model;
            try
            {
                using (var stream = new MemoryStream(bytes))
                    model = Serializer.Deserialize(stream) as ActsDocumentModel;
            }
            catch (InvalidOperationException exception)
            {
                // XmlSerializer wraps the actual cause in an InvalidOperationException, so the
                // innermost exception's message is shown.
                throw new InvalidDataException("Файлът е повреден: " + InnermostMessage(exception), exception);
            }
            if (model == null)
                throw new InvalidDataException("Файлът не е документ с актове по Наредба № 3.");
            // Files with a higher format version are refused rather than partly read.
            if (model.FormatVersion > 1)
                throw new InvalidDataException("Файлът е създаден с по-нова версия на програмата. Обновете Project Estimator, за да го отворите.");
            Normalize(model);
            return model;
        }

        public static ActsDocumentModel Load(string path)
        {
            return FromBytes(File.ReadAllBytes(path));
        }

        public static void Save(ActsDocumentModel document, string path)
        {
            File.WriteAllBytes(path, ToBytes(document));
        }

        // Моментна снимка за отмяна и повтаряне: същото, което се пише във
        // файла, като текст. Обратното минава през същото четене на файл.
        public static string ToSnapshot(ActsDocumentModel document)
        {
            // Snapshots are the exact file text, so two documents compare equal in the undo stack
            // exactly when they would save to the same bytes.
            return Encoding.UTF8.GetString(ToBytes(document));
        }

        public static ActsDocumentModel FromSnapshot(string snapshot)
        {
            // Restoring a snapshot runs the full FromBytes path, including the root check and
            // Normalize.
            return FromBytes(Encoding.UTF8.GetBytes(snapshot));
        }

        // Прочетеният документ се привежда в ред: празните списъци и текстове
        // се попълват, празните записи се махат, повтарящите се или липсващи
        // идентификатори на актове се подменят с нови.
        static void Normalize(ActsDocumentModel document)
        {
            // Runs after every load, so code working on the model can rely on non-null lists and
            // strings.
            document.Title = document.Title ?? string.Empty;
            document.Site = document.Site ?? new List<ActValueModel>();
            document.Persons = document.Persons ?? new List<ActPersonModel>();
            document.Acts = document.Acts ?? new List<ActModel>();
            // Site entries without a key are dropped, since lookups match on key.
            document.Site.RemoveAll(x => x == null || string.IsNullOrWhiteSpace(x.Key));
            document.Persons.RemoveAll(x => x == null);
            document.Acts.RemoveAll(x => x == null);
            foreach (var value in document.Site)
                value.Value = NormalizeNewLines(value.Value);
            foreach (var person in document.Persons)
            {
                person.Role = person.Role ?? string.Empty;
                person.Name = person.Name ?? string.Empty;
                person.Note = person.Note ?? string.Empty;
            }
            // Ids are compared ignoring case. The first occurrence keeps its id, and each later
            // duplicate or blank one gets a new GUID, so ids "a" and "A" count as duplicates and
            // the second is replaced.
            var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var act in document.Acts)
            {
                if (string.IsNullOrWhiteSpace(act.Id) || !ids.Add(act.Id))
                {
                    act.Id = Guid.NewGuid().ToString("D");
                    ids.Add(act.Id);
                }
                // Form ids pass through ActForms.NormalizeId, and the rules then compare the
                // normalized value.
                act.Form = ActForms.NormalizeId(act.Form);
                act.Date = (act.Date ?? string.Empty).Trim();
                act.Title = act.Title ?? string.Empty;
                act.OnlySections = act.OnlySections ?? string.Empty;
                act.Fields = act.Fields ?? new List<ActValueModel>();
                act.Tables = act.Tables ?? new List<ActTableModel>();
                act.Sketches = act.Sketches ?? new List<SketchModel>();
                act.Attachments = act.Attachments ?? new List<ActAttachmentModel>();
                act.Sources = act.Sources ?? new List<string>();
                // Numbers below 1 become 1.
                if (act.Number < 1)
                    act.Number = 1;
                // Fields and tables without keys are removed because nothing can address them by
                // key.
                act.Fields.RemoveAll(x => x == null || string.IsNullOrWhiteSpace(x.Key));
                act.Tables.RemoveAll(x => x == null || string.IsNullOrWhiteSpace(x.Key));
                act.Sketches.RemoveAll(x => x == null);
                act.Attachments.RemoveAll(x => x == null);
                act.Sources.RemoveAll(x => x == null);
                foreach (var field in act.Fields)
                    field.Value = NormalizeNewLines(field.Value);
                foreach (var table in act.Tables)
                {
                    table.Rows = table.Rows ?? new List<ActTableRowModel>();
                    table.Rows.RemoveAll(x => x == null);
                    foreach (var row in table.Rows)
                    {
                        row.Cells = row.Cells ?? new List<string>();
                        for (int i = 0; i < row.Cells.Count; i++)
                            row.Cells[i] = NormalizeNewLines(row.Cells[i]);
                    }
                }
                foreach (var attachment in act.Attachments)
                    attachment.Caption = attachment.Caption ?? string.Empty;
                foreach (var sketch in act.Sketches)
                    NormalizeSketch(sketch);
            }
        }

        // Скицата идва от файла, затова стойностите ѝ се ограничават в разумни
        // граници: размерите - между 10 и 2000, мащабът - не отрицателен
        // (0 = според размерите), цветовете - нормализирани.
        static void NormalizeSketch(SketchModel sketch)
        {
            sketch.Key = sketch.Key ?? string.Empty;
            sketch.Caption = sketch.Caption ?? string.Empty;
            sketch.Shapes = sketch.Shapes ?? new List<SketchShape>();
            // The negated comparisons also catch NaN, which fails every comparison. A width of 5,
            // 3000 or NaN becomes 170, and an out-of-range height becomes 110.
            if (!(sketch.Width >= 10) || sketch.Width > 2000)
                sketch.Width = 170;
            if (!(sketch.Height >= 10) || sketch.Height > 2000)
                sketch.Height = 110;
            // A negative or NaN scale becomes 0.
            if (!(sketch.Scale >= 0))
                sketch.Scale = 0;
            // Фигурите с по-малко точки, отколкото изисква видът им, се махат.
            sketch.Shapes.RemoveAll(x => x == null || x.Points.Count < SketchGeometry.MinimumPoints(x.Kind));
            // Stroke falls back to black and a blank fill stays empty. A weight outside (0, 5]
            // becomes 0.35, a size outside [1, 50] becomes 2.5, and a NaN or infinite angle
            // becomes 0.
            foreach (var shape in sketch.Shapes)
            {
                shape.Stroke = SketchColors.Normalize(shape.Stroke, "#000000");
                shape.Fill = string.IsNullOrWhiteSpace(shape.Fill) ? string.Empty : SketchColors.Normalize(shape.Fill, string.Empty);
                shape.Text = NormalizeNewLines(shape.Text);
                if (!(shape.Weight > 0) || shape.Weight > 5)
                    shape.Weight = 0.35;
                if (!(shape.Size >= 1) || shape.Size > 50)
                    shape.Size = 2.5;
                if (double.IsNaN(shape.Angle) || double.IsInfinity(shape.Angle))
                    shape.Angle = 0;
            }
        }

        // Новите редове в паметта винаги са "\n", за да съвпада прочетеното с
        // написаното.
        static string NormalizeNewLines(string text)
        {
            // CRLF pairs are replaced first so each becomes one line break, not two; a lone CR is
            // converted afterwards.
            return (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
        }

        /// <summary>
        /// Any XML error while reaching the first element yields an empty name, which FromBytes
        /// reports as a wrong file. Because DTDs are prohibited, a file that declares one also
        /// fails here.
        /// </summary>
        static string ReadRootName(byte[] bytes)
        {
            try
            {
                using (var stream = new MemoryStream(bytes))
                using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                {
                    // MoveToContent skips the declaration, comments and whitespace to land on the
                    // root element.
                    reader.MoveToContent();
                    return reader.LocalName;
                }
            }
            catch (XmlException)
            {
                return string.Empty;
            }
        }

        static XmlSerializerNamespaces EmptyNamespaces()
        {
            var namespaces = new XmlSerializerNamespaces();
            // Mapping an empty prefix to an empty namespace stops the serializer from adding its
            // default xsi and xsd declarations.
            namespaces.Add(string.Empty, string.Empty);
            return namespaces;
        }

        static string InnermostMessage(Exception exception)
        {
            while (exception.InnerException != null)
                exception = exception.InnerException;
            return exception.Message;
        }
    }
}

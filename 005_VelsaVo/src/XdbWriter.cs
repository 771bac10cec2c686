/*
 * Serializes an XdbDocument to UTF-8 XML with a byte order mark, two-space indentation and CRLF
 * line ends. Root attributes, Информация, Параметри and the five sections are written in that
 * fixed order. Each leaf keeps the attribute order and note form it was read with, which is what
 * lets XdbRoundTrip compare bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace VelsaVo
{
    /// <summary>Пише базите с анализи.</summary>
    public static class XdbWriter
    {
        /// <summary>Сериализира базата.</summary>
        public static byte[] Write(XdbDocument document)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Write(document, stream);
                // The writer is disposed inside the inner Write, which flushes it into the stream
                // before ToArray copies the bytes.
                return stream.ToArray();
            }
        }

        public static void WriteFile(XdbDocument document, string path)
        {
            File.WriteAllBytes(path, Write(document));
        }

        public static void Write(XdbDocument document, Stream stream)
        {
            if (document == null) throw new ArgumentNullException("document");

            // NewLineHandling.Replace also writes line breaks inside notes as CRLF, and
            // CloseOutput false leaves the caller's stream open.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(true),
                Indent = true,
                IndentChars = "  ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace,
                CloseOutput = false
            };

            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("XDB");

                // Атрибутите на корена вървят в реда, в който са получени.
                foreach (XdbAttribute attribute in document.RootAttributes)
                    writer.WriteAttributeString(attribute.Name, attribute.Value);

                // Информация is written only when it has attributes or a note, so a file without
                // it stays without it.
                if (document.Info.Attributes.Count > 0 || document.Info.NoteForm != XdbNoteForm.None)
                    WriteLeaf(writer, "Информация", document.Info);

                if (document.HasParameters)
                {
                    writer.WriteStartElement("Параметри");
                    foreach (XdbElement parameter in document.Parameters)
                        WriteLeaf(writer, "Параметър", parameter);
                    writer.WriteEndElement();
                }

                // Sections follow the order of XdbDocument.Sections, not the order in which they
                // were read.
                foreach (XdbSection section in document.Sections)
                    WriteSection(writer, section);

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        private static void WriteSection(XmlWriter writer, XdbSection section)
        {
            if (section.FormForWriting == XdbSectionForm.Missing) return;

            writer.WriteStartElement(section.Name);
            foreach (XdbRow row in section.Rows)
                WriteLeaf(writer, "Ред", row);
            writer.WriteEndElement();
        }

        private static void WriteLeaf(XmlWriter writer, string name, XdbElement element)
        {
            writer.WriteStartElement(name);
            foreach (XdbAttribute attribute in element.Attributes)
                writer.WriteAttributeString(attribute.Name, attribute.Value ?? string.Empty);

            // With no note form the element gets no content, so XmlWriter closes it as an empty
            // element.
            if (element.NoteForm == XdbNoteForm.CData) writer.WriteCData(element.Note ?? string.Empty);
            else if (element.NoteForm == XdbNoteForm.Text) writer.WriteString(element.Note ?? string.Empty);

            writer.WriteEndElement();
        }
    }
}

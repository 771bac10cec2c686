/*
 * Parses an XDB version 2 database from a file, byte array or stream into an XdbDocument.
 * ReadDocument checks the XDB root and its version, then hands each child section to the reader
 * for its kind. Every such reader starts on the element's start tag and returns with the reader
 * past its end, which the loop in ReadDocument relies on. Each element records whether it was
 * self-closed, open, text or CDATA, so XdbWriter can reproduce the same form. Any format problem,
 * malformed XML included, surfaces as XdbFormatException.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace VelsaVo
{
    /// <summary>Чете базите с анализи.</summary>
    public static class XdbReader
    {
        public static XdbDocument ReadFile(string path)
        {
            return Read(File.ReadAllBytes(path));
        }

        public static XdbDocument Read(byte[] content)
        {
            // Null or empty content is rejected with XdbFormatException before any XML parsing.
            if (content == null || content.Length == 0) throw new XdbFormatException("Файлът е празен.");
            using (MemoryStream stream = new MemoryStream(content, false))
                return Read(stream);
        }

        public static XdbDocument Read(Stream stream)
        {
            // Whitespace between elements, comments and processing instructions are dropped, so
            // they neither reach the document nor come back on writing. DTDs are refused outright,
            // and the caller's stream stays open.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                IgnoreWhitespace = true,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                DtdProcessing = DtdProcessing.Prohibit,
                CloseInput = false
            };

            try
            {
                using (XmlReader reader = XmlReader.Create(stream, settings))
                    return ReadDocument(reader);
            }
            catch (XmlException ex)
            {
                // Only XmlException is translated here; other exceptions, such as those from
                // reading the stream, pass through unchanged.
                throw new XdbFormatException(string.Format("Файлът не е валиден XML: {0}", ex.Message), ex);
            }
        }

        private static XdbDocument ReadDocument(XmlReader reader)
        {
            XdbDocument result = new XdbDocument();
            System.Collections.Generic.List<string> seen = new System.Collections.Generic.List<string>();

            // MoveToContent skips the XML declaration and lands on the root element.
            reader.MoveToContent();
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "XDB")
                throw new XdbFormatException(string.Format("Файлът не е база с анализи: коренът е „{0}“, а се очаква „{1}“.", reader.Name, "XDB"));

            ReadAttributes(reader, result.RootAttributes);
            // The version is checked before any section is read, so a file of another version
            // fails even if its sections look valid.
            EnsureSupportedVersion(result);

            if (reader.IsEmptyElement) return result;

            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    Advance(reader);
                    continue;
                }

                string name = reader.Name;
                // Sections may come in any order, but each name only once; a second occurrence of
                // the same name is rejected.
                if (seen.Contains(name)) throw new XdbFormatException(string.Format("Секцията „{0}“ се среща повече от веднъж.", name));
                seen.Add(name);

                if (name == "Информация") ReadLeaf(reader, result.Info);
                else if (name == "Параметри") ReadParameters(reader, result);
                else if (name == "СМР") ReadSection(reader, result.Cmp);
                else if (name == "Труд") ReadSection(reader, result.Work);
                else if (name == "Материали") ReadSection(reader, result.Materials);
                else if (name == "Механизация") ReadSection(reader, result.Mechanization);
                else if (name == "Услуги") ReadSection(reader, result.Services);
                else throw new XdbFormatException(string.Format("Непознат елемент „{0}“ - файлът не е във формата XDB версия 2.", name));
            }

            return result;
        }

        private static void EnsureSupportedVersion(XdbDocument document)
        {
            string version = null;
            foreach (XdbAttribute attribute in document.RootAttributes)
                if (attribute.Name == "версия") version = attribute.Value;

            if (version != "2")
                throw new XdbFormatException(string.Format("Неподдържана версия на формата: „{0}“. Поддържа се версия {1}.", version ?? string.Empty, "2"));
        }

        private static void ReadParameters(XmlReader reader, XdbDocument document)
        {
            EnsureNoAttributes(reader);
            document.HasParameters = true;

            // HasParameters is set even for an empty or self-closed section, so the writer emits
            // the section again.
            if (reader.IsEmptyElement) { reader.Read(); return; }

            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType != XmlNodeType.Element) { Advance(reader); continue; }
                if (reader.Name != "Параметър") throw new XdbFormatException(string.Format("Непознат елемент „{0}“ в секция „{1}“.", reader.Name, "Параметри"));

                XdbElement parameter = new XdbElement();
                ReadLeaf(reader, parameter);
                document.Parameters.Add(parameter);
            }
            reader.Read();
        }

        private static void ReadSection(XmlReader reader, XdbSection section)
        {
            EnsureNoAttributes(reader);

            if (reader.IsEmptyElement)
            {
                // The form records whether the section was self-closed or open. A section absent
                // from the file is never touched here.
                section.Form = XdbSectionForm.SelfClosed;
                reader.Read();
                return;
            }

            section.Form = XdbSectionForm.Open;
            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType != XmlNodeType.Element) { Advance(reader); continue; }
                if (reader.Name != "Ред") throw new XdbFormatException(string.Format("Непознат елемент „{0}“ в секция „{1}“.", reader.Name, section.Name));

                XdbRow row = new XdbRow();
                ReadLeaf(reader, row);
                section.Rows.Add(row);
            }
            reader.Read();
        }

        private static void ReadLeaf(XmlReader reader, XdbElement target)
        {
            string name = reader.Name;
            ReadAttributes(reader, target.Attributes);

            if (reader.IsEmptyElement)
            {
                // A self-closed element has no note at all, which the writer reproduces by writing
                // no content.
                target.NoteForm = XdbNoteForm.None;
                target.Note = null;
                reader.Read();
                return;
            }

            StringBuilder content = new StringBuilder();
            bool isCData = false;

            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Element)
                    throw new XdbFormatException(string.Format("Непознат елемент „{0}“ в „{1}“.", reader.Name, name));

                // Text, CDATA and significant whitespace are joined in order, and one CDATA part
                // marks the whole note as CDATA. Whitespace-only content is dropped by the
                // settings, so "<Ред> </Ред>" yields an empty text note rather than no note.
                if (reader.NodeType == XmlNodeType.CDATA)
                {
                    isCData = true;
                    content.Append(reader.Value);
                }
                else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.SignificantWhitespace)
                {
                    content.Append(reader.Value);
                }
                Advance(reader);
            }
            reader.Read();

            target.Note = content.ToString();
            target.NoteForm = isCData ? XdbNoteForm.CData : XdbNoteForm.Text;
        }

        private static void ReadAttributes(XmlReader reader, System.Collections.Generic.List<XdbAttribute> attributes)
        {
            if (!reader.MoveToFirstAttribute()) return;
            do
            {
                attributes.Add(new XdbAttribute(reader.Name, reader.Value));
            } while (reader.MoveToNextAttribute());
            // MoveToElement puts the reader back on the element, so IsEmptyElement and the
            // following Read apply to it.
            reader.MoveToElement();
        }

        private static void EnsureNoAttributes(XmlReader reader)
        {
            if (reader.HasAttributes)
                throw new XdbFormatException(string.Format("Секцията „{0}“ носи атрибути, които форматът не предвижда.", reader.Name));
        }

        private static void Advance(XmlReader reader)
        {
            // At end of input the reader stays on a node that is never an end element, so without
            // this check the section loops would never end.
            if (!reader.Read()) throw new XdbFormatException("Файлът свършва преждевременно.");
        }
    }
}

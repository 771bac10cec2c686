/*
 * Turns the text of one analysis into resource records and back, and maps the four resource tags
 * to XdbResourceKind values. Parse and Format cut and join records on '|' only, leaving each
 * record's own fields to XdbResourceRecord.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelsaVo
{
    /// <summary>
    /// Кодира и декодира съдържанието на един анализ. Записите са разделени
    /// от '|', а полетата им - от '^'.
    /// </summary>
    public static class XdbAnalysisCodec
    {
        /// <summary>Разделители от формата XDB.</summary>
        public const char RecordSeparator = '|';
        public const char FieldSeparator = '^';

        /// <summary>Полетата на един запис.</summary>
        public const int FieldCount = 9;

        /// <summary>Разбива съдържанието на записите, полетата непроменени.</summary>
        public static List<XdbResourceRecord> Parse(string analysis)
        {
            List<XdbResourceRecord> result = new List<XdbResourceRecord>();
            // Null or empty text gives no records. Any other text gives one record per
            // '|'-separated part, empty parts included, so "a||b" yields three records.
            if (string.IsNullOrEmpty(analysis)) return result;

            foreach (string part in analysis.Split(RecordSeparator))
                result.Add(XdbResourceRecord.FromRaw(part));

            return result;
        }

        /// <summary>Сглобява съдържанието на анализ от записите.</summary>
        public static string Format(IEnumerable<XdbResourceRecord> records)
        {
            StringBuilder line = new StringBuilder();
            // Null records give an empty string, as does an empty sequence, which Parse reads back
            // as no records.
            if (records == null) return string.Empty;

            foreach (XdbResourceRecord record in records)
            {
                if (line.Length > 0) line.Append(RecordSeparator);
                line.Append(record.ToText());
            }
            return line.ToString();
        }

        /// <summary>Не може да се въведе в полето - ще пръсне формата.</summary>
        public static bool ContainsSeparator(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            // Text holding either separator would be split at that point when the analysis is
            // parsed again.
            return text.IndexOf(RecordSeparator) >= 0 || text.IndexOf(FieldSeparator) >= 0;
        }

        /// <summary>
        /// The match is exact and case-sensitive, and any other tag, null included, gives Unknown.
        /// TagFromKind maps the four kinds back to the same tags and gives an empty string for
        /// anything else.
        /// </summary>
        public static XdbResourceKind KindFromTag(string tag)
        {
            switch (tag)
            {
                case "be-an-tr-p": return XdbResourceKind.Work;
                case "be-an-mt-p": return XdbResourceKind.Material;
                case "be-an-mh-p": return XdbResourceKind.Mechanization;
                case "be-an-us-p": return XdbResourceKind.Service;
                default: return XdbResourceKind.Unknown;
            }
        }

        public static string TagFromKind(XdbResourceKind kind)
        {
            switch (kind)
            {
                case XdbResourceKind.Work: return "be-an-tr-p";
                case XdbResourceKind.Material: return "be-an-mt-p";
                case XdbResourceKind.Mechanization: return "be-an-mh-p";
                case XdbResourceKind.Service: return "be-an-us-p";
                default: return string.Empty;
            }
        }
    }
}

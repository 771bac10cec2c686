/*
 * Converts estimate templates to and from script text. Parse runs ScriptParser and maps each
 * parsed template into a fresh model through ToModel. BuiltInTemplates does the same for every
 * embedded resource under ResourcePrefix. Format writes the reverse: a СМЕТКА header, РАЗДЕЛ and
 * РЕД lines with quoted fields, and a closing КРАЙ. A row's rounding settings are stored inside
 * its query text as a ЗАКРЪГЛИ clause rather than as separate fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SysaRio;

namespace EldaDor
{
    /// <summary>A named estimate template stored as ordinary сметка script.</summary>
    public sealed class EstimateTemplateInfo
    {
        public string Name { get; set; }
        public QuantityEstimateModel Estimate { get; set; }
    }

    /// <summary>Converts between estimate models and the surface-syntax template DSL.</summary>
    public static class EstimateTemplateText
    {
        private const string ResourcePrefix = "EldaDor.Estimate.Templates.";

        public static List<EstimateTemplateInfo> Parse(string text, List<ScriptDiagnostic> diagnostics)
        {
            var program = ScriptParser.Parse(text ?? string.Empty);
            // Diagnostics are optional, and templates are returned even when the parser reported
            // problems.
            if (diagnostics != null) diagnostics.AddRange(program.Diagnostics);
            return program.Templates.Select(ToModel).ToList();
        }

        /// <summary>Built-in templates from embedded resources.</summary>
        public static List<EstimateTemplateInfo> BuiltInTemplates()
        {
            var assembly = typeof(EstimateTemplateText).Assembly;
            var list = new List<EstimateTemplateInfo>();
            // Ordinal sorting gives a fixed template order whatever the culture or the resource
            // listing order.
            foreach (var name in assembly.GetManifestResourceNames()
                         .Where(x => x.StartsWith(ResourcePrefix, StringComparison.Ordinal))
                         .OrderBy(x => x, StringComparer.Ordinal))
            {
                using (var stream = assembly.GetManifestResourceStream(name))
                {
                    if (stream == null) continue;
                    // UTF-8 is the default, and a byte-order mark overrides it. Parse diagnostics
                    // from built-in resources are discarded.
                    using (var reader = new StreamReader(stream, Encoding.UTF8, true))
                        list.AddRange(Parse(reader.ReadToEnd(), null));
                }
            }
            return list;
        }

        /// <summary>
        /// Only code, name, unit, query and note are copied; null section and template names become
        /// empty.
        /// </summary>
        public static EstimateTemplateInfo ToModel(EstimateTemplate template)
        {
            var estimate = new QuantityEstimateModel();
            foreach (var source in template.Sections)
            {
                var section = new EstimateSectionModel { Name = source.Name ?? string.Empty };
                foreach (var row in source.Rows)
                    section.Rows.Add(new EstimateRowModel
                    {
                        Code = row.Code, Name = row.Name, Unit = row.Unit,
                        Query = row.QueryText, Note = row.Note
                    });
                estimate.Sections.Add(section);
            }
            return new EstimateTemplateInfo { Name = template.Name ?? string.Empty, Estimate = estimate };
        }

        /// <summary>
        /// Lines end in CRLF. For example, code "1.1", name "Бетон", unit "куб.м" and an empty
        /// query give РЕД „1.1“; „Бетон“; „куб.м“; РЪЧНО 0. A null estimate writes only the header
        /// and КРАЙ.
        /// </summary>
        public static string Format(QuantityEstimateModel estimate, string name)
        {
            var text = new StringBuilder();
            text.Append("СМЕТКА ").Append(Quote(name)).Append("\r\n");
            if (estimate != null)
                foreach (var section in estimate.Sections)
                {
                    text.Append("РАЗДЕЛ ").Append(Quote(section.Name)).Append("\r\n");
                    foreach (var row in section.Rows)
                    {
                        text.Append("РЕД ").Append(Quote(row.Code)).Append("; ")
                            .Append(Quote(row.Name)).Append("; ").Append(Quote(row.Unit)).Append("; ")
                            .Append(QueryText(row));
                        if (!string.IsNullOrWhiteSpace(row.Note)) text.Append("; БЕЛЕЖКА ").Append(Quote(row.Note));
                        text.Append("\r\n");
                    }
                }
            text.Append("КРАЙ\r\n");
            return text.ToString();
        }

        private static string QueryText(EstimateRowModel row)
        {
            string query = OneLine(row.Query);
            if (query.Length == 0) return "РЪЧНО 0";
            // Negative Decimals means no stored rounding, so the query is written unchanged.
            if (row.Decimals < 0) return query;
            var parsed = ScriptParser.ParseEstimateQuery(query, null);
            // Rounding is appended only to a query that parses as an expression query without its own
            // decimals. For example, Decimals 2 with RoundUp gives "... ЗАКРЪГЛИ 2 НАГОРЕ".
            // Unparsable queries are left untouched.
            if (parsed == null || parsed.Kind != EstimateQueryKind.Expression || parsed.Decimals >= 0) return query;
            return query + " ЗАКРЪГЛИ " + row.Decimals.ToString(CultureInfo.InvariantCulture)
                + (row.RoundUp ? " НАГОРЕ" : string.Empty);
        }

        /// <summary>
        /// Flattens the text to one line and doubles single braces, while an adjacent "{}" pair is
        /// kept as is; "a{b}" becomes "a{{b}}". The body is wrapped in „…“ unless it already
        /// contains “ or ”. In that case it is wrapped in straight quotes, and any straight quote
        /// inside becomes an apostrophe.
        /// </summary>
        public static string Quote(string text)
        {
            text = OneLine(text);
            var builder = new StringBuilder(text.Length + 2);
            for (int index = 0; index < text.Length; index++)
            {
                char value = text[index];
                if (value == '{' && index + 1 < text.Length && text[index + 1] == '}')
                {
                    builder.Append("{}");
                    index++;
                    continue;
                }
                if (value == '{' || value == '}') builder.Append(value);
                builder.Append(value);
            }
            string body = builder.ToString();
            return body.IndexOf('“') < 0 && body.IndexOf('”') < 0
                ? "„" + body + "“"
                : "\"" + body.Replace('"', '\'') + "\"";
        }

        private static string OneLine(string text)
        {
            // CRLF, a lone CR and a lone LF each become one space before trimming; null gives
            // empty.
            return (text ?? string.Empty).Replace("\r\n", " ").Replace('\r', ' ')
                .Replace('\n', ' ').Trim();
        }
    }
}

/*
 * Turns template text into an ActForm in a single pass over its lines. The current section and the
 * keys of the latest field-bearing line are carried from one line to the next. Lines starting with
 * @ set header values or switch section, and "~ " lines are hints attached to the latest fields.
 * Bracketed lines declare tables, sketches and signatures, and all other lines become text whose
 * {name} placeholders are rewritten to section-qualified tokens. Problems go into the optional
 * error list instead of being thrown, so a malformed template still yields a partial form.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PEActs
{
    public static class ActFormParser
    {
        /// <summary>
        /// Group 1 is the text inside one pair of braces that has no braces inside it.
        /// </summary>
        private static readonly Regex FieldPattern = new Regex(@"\{([^{}]+)\}", RegexOptions.Compiled);
        /// <summary>
        /// Group 1 is the block word and group 2 is everything up to the closing bracket. The
        /// bracket must be the last character of the line.
        /// </summary>
        private static readonly Regex BlockPattern = new Regex(@"^\[(таблица|скица|подписи|подпис)\s+(.*)\]$", RegexOptions.Compiled);

        public static ActForm Parse(string text, IList<string> errors)
        {
            ActForm form = new ActForm();
            string section = string.Empty;
            List<string> lastFields = new List<string>();

            // Each line is split on '\n' and then has '\r' trimmed, so both LF and CRLF text parse
            // the same way.
            foreach (string raw in (text ?? string.Empty).Split('\n'))
            {
                // Only trailing characters are trimmed. The checks on line[0] below depend on
                // leading characters being kept.
                string line = raw.TrimEnd('\r', ' ');
                // Dropping a leading byte-order mark lets an @ directive on the very first line be
                // recognised.
                if (line.Length > 0 && line[0] == '\uFEFF')
                {
                    line = line.Substring(1);
                }

                if (line.Trim().Length == 0) { continue; }

                if (line[0] == '@')
                {
                    // The directive is the text up to the first space, and the value is the
                    // trimmed remainder.
                    int sp = line.IndexOf(' ');
                    string key = sp < 0 ? line : line.Substring(0, sp);
                    string rest = sp < 0 ? string.Empty : line.Substring(sp + 1).Trim();
                    switch (key)
                    {
                        case "@образец": form.Id = rest; break;
                        case "@приложение": form.Annex = rest; break;
                        case "@изменения": form.Amendments = rest; break;
                        case "@вид": form.Kind = rest; break;
                        case "@име": form.Name = rest; break;
                        case "@кратко": form.ShortName = rest; break;
                        case "@основание": form.Basis = rest; break;
                        // The first word becomes the section id and the rest its name. Clearing
                        // lastFields stops a hint in the new section from attaching to a field
                        // from the previous one.
                        case "@раздел":
                        {
                            int space = rest.IndexOf(' ');
                            section = space < 0 ? rest : rest.Substring(0, space);
                            form.Sections.Add(new ActFormSection { Id = section, Name = space < 0 ? string.Empty : rest.Substring(space + 1).Trim() });
                            lastFields.Clear();
                            break;
                        }
                        // Returns to no section, so later keys are bare names.
                        case "@общо": section = string.Empty; lastFields.Clear(); break;
                        case "@страница":
                            form.Lines.Add(new ActFormLine { Kind = ActFormLineKind.PageBreak, Section = section });
                            break;
                        // An unknown directive is reported and the line is skipped, but parsing
                        // goes on.
                        default: AddError(errors, "Непознато: " + line); break;
                    }
                    continue;
                }

                ActFormLine parsed = new ActFormLine { Section = section };

                // The space after "~" is required. The hint is appended, joined by a space, to the
                // last field of the most recent field line, and it is also kept as a line of its
                // own. After "{a} {b}", for example, only b gets the hint.
                if (line.StartsWith("~ ", StringComparison.Ordinal))
                {
                    parsed.Kind = ActFormLineKind.Hint;
                    parsed.Text = line.Substring(2);
                    if (lastFields.Count > 0)
                    {
                        ActFormField last = form.Field(lastFields[lastFields.Count - 1]);
                        if (last != null)
                        {
                            last.Hint = last.Hint.Length == 0 ? parsed.Text : last.Hint + " " + parsed.Text;
                        }
                    }

                    form.Lines.Add(parsed);
                    continue;
                }

                if (line[0] == '[')
                {
                    Match b = BlockPattern.Match(line);
                    // An unmatched bracket line is reported and left out of Lines entirely.
                    if (!b.Success)
                    {
                        AddError(errors, "Непознат ред: " + line);
                        continue;
                    }

                    ParseBlock(form, parsed, section, b.Groups[1].Value, b.Groups[2].Value, errors);
                    form.Lines.Add(parsed);
                    continue;
                }

                // At most one layout prefix is stripped, and it must be followed by a space.
                // Anything else stays plain text.
                if (line.StartsWith("^^ ", StringComparison.Ordinal)) { parsed.Kind = ActFormLineKind.Title; line = line.Substring(3); }
                else if (line.StartsWith("^ ", StringComparison.Ordinal)) { parsed.Kind = ActFormLineKind.Center; line = line.Substring(2); }
                else if (line.StartsWith("> ", StringComparison.Ordinal)) { parsed.Kind = ActFormLineKind.Right; line = line.Substring(2); }
                else if (line.StartsWith("## ", StringComparison.Ordinal)) { parsed.Kind = ActFormLineKind.Heading; line = line.Substring(3); }

                // TakeFields replaces lastFields only when this line has placeholders, so a hint
                // after a plain text line still goes to the earlier fields.
                parsed.Text = TakeFields(form, section, line, lastFields);
                form.Lines.Add(parsed);
            }

            // A missing @образец is reported, but the form is still returned.
            if (form.Id.Length == 0)
            {
                AddError(errors, "Образецът няма @образец");
            }

            return form;
        }

        /// <summary>
        /// Splits the body at its first colon into a trimmed name and the raw tail. With no colon
        /// the tail is empty.
        /// </summary>
        private static void ParseBlock(ActForm form, ActFormLine line, string section, string what, string body, IList<string> errors)
        {
            int colon = body.IndexOf(':');
            string name = (colon < 0 ? body : body.Substring(0, colon)).Trim();
            string tail = colon < 0 ? string.Empty : body.Substring(colon + 1);

            // Without a colon, splitting the empty tail on '|' still yields one column with an
            // empty heading.
            if (what == "таблица")
            {
                ActFormTable table = new ActFormTable { Name = name, Section = section, Key = KeyOf(section, name) };
                foreach (string col in tail.Split('|'))
                {
                    table.Columns.Add(col.Trim());
                }

                form.Tables.Add(table);
                line.Kind = ActFormLineKind.Table;
                line.Ref = table.Key;
                return;
            }

            // The tail after the colon becomes the sketch caption.
            if (what == "скица")
            {
                ActFormSketch sketch = new ActFormSketch { Name = name, Caption = tail.Trim(), Section = section, Key = KeyOf(section, name) };
                form.Sketches.Add(sketch);
                line.Kind = ActFormLineKind.Sketch;
                line.Ref = sketch.Key;
                return;
            }

            // Each "label=value" part adds a signer. The value is looked up first as a key in the
            // current section and then as a key given in full. Only fields from earlier lines
            // exist at this point, so a signature line must come after its field. An unknown value
            // is reported, and the signer is kept with an empty Field.
            if (what == "подписи")
            {
                line.Kind = ActFormLineKind.Signatures;
                line.Label = name;
                foreach (string part in tail.Split('|'))
                {
                    int eq = part.IndexOf('=');
                    ActFormSigner signer = new ActFormSigner { Label = (eq < 0 ? part : part.Substring(0, eq)).Trim() };
                    string value = eq < 0 ? string.Empty : part.Substring(eq + 1).Trim();
                    if (value.Length > 0)
                    {
                        if (form.Field(KeyOf(section, value)) != null) { signer.Field = KeyOf(section, value); }
                        else if (form.Field(value) != null) { signer.Field = value; }
                        else { AddError(errors, string.Format("Образец {0}: подпис за непознато поле „{1}“", form.Id, value)); }
                    }

                    line.Signers.Add(signer);
                }

                return;
            }

            // Any other match is the single "подпис" form, and the whole body becomes its text.
            line.Kind = ActFormLineKind.Signature;
            line.Text = body.Trim();
        }

        // Полетата от реда се превръщат в токени {ключ}, а в lastFields се връща списъкът им — подсказките след това следват тях.
        private static string TakeFields(ActForm form, string section, string line, List<string> lastFields)
        {
            // The text between matches is copied unchanged, and each placeholder is replaced by
            // its key in braces.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int pos = 0;
            List<string> keys = new List<string>();

            foreach (Match m in FieldPattern.Matches(line))
            {
                bool optional, longText;
                string name = CleanName(m.Groups[1].Value, out optional, out longText);
                string key = KeyOf(section, name);
                // For example, in section "A" the line "Дата: {дата?}" becomes "Дата: {A/дата}"
                // and adds an optional field "A/дата" named "дата".
                sb.Append(line, pos, m.Index - pos).Append('{').Append(key).Append('}');
                pos = m.Index + m.Length;
                keys.Add(key);

                // Същото име се ползва на няколко места в текста — полето се създава от първото.
                if (form.Field(key) == null)
                {
                    // The optional and long-text flags and the context come from the first
                    // occurrence only. Markers on later occurrences are ignored.
                    form.Fields.Add(new ActFormField { Key = key, Name = name, Section = section, IsOptional = optional, IsLongText = longText, Context = ContextOf(line, name) });
                }
            }

            sb.Append(line, pos, line.Length - pos);
            if (keys.Count > 0)
            {
                lastFields.Clear();
                lastFields.AddRange(keys);
            }

            return sb.ToString();
        }

        // Изречението, от което е взето полето.
        private static string ContextOf(string line, string fieldName)
        {
            // For example, the line "{a} и {b}" with field "b" gives "… и [b]". The field is
            // compared after the markers are stripped, so "b?" also matches.
            return FieldPattern.Replace(line, delegate(Match match)
            {
                bool optional;
                bool longText;
                return CleanName(match.Groups[1].Value, out optional, out longText) == fieldName ? "[" + fieldName + "]" : "…";
            });
        }

        // "дата?" е незадължително, "забележки*" е поле за дълъг текст.
        private static string CleanName(string raw, out bool optional, out bool longText)
        {
            string name = raw.Trim();
            optional = false;
            longText = false;
            // Any mix of trailing markers is stripped. For example, "бележки*?" sets both flags
            // and leaves "бележки".
            while (name.EndsWith("?", StringComparison.Ordinal) || name.EndsWith("*", StringComparison.Ordinal))
            {
                if (name.EndsWith("?", StringComparison.Ordinal)) { optional = true; }
                else { longText = true; }

                name = name.Substring(0, name.Length - 1);
            }

            return name;
        }

        private static string KeyOf(string section, string name)
        {
            // A null or empty section gives the bare name, which is how keys outside any section
            // are formed.
            return string.IsNullOrEmpty(section) ? name : section + "/" + name;
        }

        private static void AddError(IList<string> errors, string error)
        {
            // With a null list the messages are dropped. Load passes null, so errors in the
            // built-in templates go unreported.
            if (errors != null) { errors.Add(error); }
        }
    }
}

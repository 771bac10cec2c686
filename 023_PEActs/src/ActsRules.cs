/*
 * Creates acts from a chosen form or as copies of existing ones, prefilling fields from the
 * document's site data, and runs the checks that produce the builder's list of issues. Check walks
 * every act, reports unknown forms and repeated numbers, and runs CheckAct on each act. It then
 * runs the cross-act checks for technological order, order-book deadlines and the forms mandatory
 * for the site category. The date, section and field helpers (ParseDate, DateOf, FilledSections,
 * EmptyFields) feed those checks. Nothing here changes the acts being checked; each finding
 * becomes an ActIssue flagged as an error or a warning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PEActs
{
    // Правилата по Наредба № 3: какво да бъде свързано, какво няма как да е
    // наред и какво трябва да се провери преди издаването. Тук нищо не се
    // поправя само - строителят остава с последната дума за всеки акт.
    public static class ActsRules
    {
        // Нов акт по избран образец, попълнен от „Строеж и участници“.
        public static ActModel CreateAct(ActsDocumentModel document, ActForm form, string date)
        {
            // NextNumber is asked with this form's id; a null date is stored as an empty string so
            // later Trim and Length calls need no null check.
            var act = new ActModel
            {
                Form = form.Id,
                Number = document.NextNumber(form.Id),
                Date = date ?? string.Empty
            };
            // Only blank fields are filled here because overwrite is false, and FillFromSite skips
            // the date field.
            FillFromSite(document, form, act, false);
            // FillFromSite never writes the date field, so the act date is copied into it here,
            // but only when the form has such a field and a date was given.
            if (form.Field("Дата") != null && act.Date.Length > 0)
                act.SetField("Дата", act.Date);
            return act;
        }

        // Полетата по данните за строежа се извеждат веднъж. Тук само се
        // допълват празните, а когато се иска да се опресни - и различните.
        public static int FillFromSite(ActsDocumentModel document, ActForm form, ActModel act, bool overwrite)
        {
            // Returns how many fields were written, counting only the calls where SetField
            // returned true.
            int count = 0;
            foreach (var field in form.Fields)
            {
                if (field.Name == "Дата")
                    continue;
                // The site value is looked up by the field's Name but written under its Key, so
                // every form field sharing a Name receives the same site value.
                string value = document.SiteValue(field.Name);
                // An empty site value never clears an existing field, even when overwrite is true.
                if (value.Length == 0)
                    continue;
                // Without overwrite, a field holding only whitespace counts as empty and gets
                // filled.
                if (!overwrite && act.GetField(field.Key).Trim().Length > 0)
                    continue;
                if (act.SetField(field.Key, value))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Copies an act under a fresh number from NextNumber for the same form. Fields and table
        /// rows are rebuilt as new objects and sketches go through Clone, so editing the copy does
        /// not touch the source's values. Attachments keep only their captions, and the source list
        /// is copied entry by entry.
        /// </summary>
        public static ActModel Duplicate(ActsDocumentModel document, ActModel source)
        {
            var act = new ActModel
            {
                Form = source.Form,
                Number = document.NextNumber(source.Form),
                Date = source.Date,
                Title = source.Title,
                OnlySections = source.OnlySections
            };
            foreach (var field in source.Fields)
                act.Fields.Add(new ActValueModel(field.Key, field.Value));
            foreach (var table in source.Tables)
            {
                var copy = new ActTableModel { Key = table.Key };
                foreach (var row in table.Rows)
                    copy.Rows.Add(new ActTableRowModel { Cells = new List<string>(row.Cells) });
                act.Tables.Add(copy);
            }
            foreach (var sketch in source.Sketches)
                act.Sketches.Add(sketch.Clone());
            foreach (var attachment in source.Attachments)
                act.Attachments.Add(new ActAttachmentModel { Caption = attachment.Caption });
            act.Sources.AddRange(source.Sources);
            return act;
        }

        // Датата е свободен текст. Разпознава се само дд.мм.гггг (или д.м.гггг),
        // с или без „г.“ накрая; иначе резултатът е празен.
        public static DateTime? ParseDate(string text)
        {
            // Trailing 'г', dots and spaces are stripped first, so a value written as dd.mm.yyyy
            // followed by " г." reduces to dd.mm.yyyy before parsing. With the invariant culture,
            // d.M accepts one- or two-digit day and month.
            var normal = (text ?? string.Empty).Trim().TrimEnd('г', '.', ' ');
            if (DateTime.TryParseExact(normal, new[] { "d.M.yyyy", "dd.MM.yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return date;
            // Any other shape, including an empty string or a value with a time part, yields null
            // rather than an exception.
            return null;
        }

        // Датата на акта: датата на акта или полето „Дата“, при обр. 4 -
        // датата на заверката, иначе първата попълнена дата на раздел.
        public static string DateOf(ActModel act, ActForm form)
        {
            // A whitespace-only act Date falls through to the field lookups below.
            if (!string.IsNullOrWhiteSpace(act.Date))
                return act.Date.Trim();
            string field = act.GetField("Дата").Trim();
            if (field.Length > 0)
                return field;
            if (form == null)
                return string.Empty;
            // For form 4 the certification field is returned even when blank; section dates are
            // never consulted for that form.
            if (form.Id == "4")
                return act.GetField("Дата на заверката").Trim();
            // Sections are tried in form order, so an act with dates in sections II and III
            // reports the date of II.
            foreach (var section in form.Sections)
            {
                string date = act.GetField(section.Id + "/Дата").Trim();
                if (date.Length > 0)
                    return date;
            }
            return string.Empty;
        }

        // Разделите, които действително са попълнени: ако е написано поне
        // едно поле, клетка или скица.
        public static List<string> FilledSections(ActModel act, ActForm form)
        {
            // A section is listed once, in form order, as soon as any of three sources marks it.
            // These are a non-blank field keyed with the section id and a slash, a table of that
            // section with at least one row, or a sketch slot of that section with at least one
            // shape.
            var result = new List<string>();
            foreach (var section in form.Sections)
            {
                string prefix = section.Id + "/";
                bool filled = false;
                foreach (var value in act.Fields)
                {
                    if (value.Key.StartsWith(prefix, StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(value.Value))
                        filled = true;
                }
                foreach (var table in form.Tables)
                {
                    var rows = act.GetTable(table.Key);
                    // A table row counts even when all its cells are empty.
                    if (table.Section == section.Id && rows != null && rows.Rows.Count > 0)
                        filled = true;
                }
                foreach (var sketchSlot in form.Sketches)
                {
                    var sketch = act.GetSketch(sketchSlot.Key);
                    if (sketchSlot.Section == section.Id && sketch != null && sketch.Shapes.Count > 0)
                        filled = true;
                }
                if (filled)
                    result.Add(section.Id);
            }
            return result;
        }

        /// <summary>
        /// An empty section id means content outside any section and is always shown; an act with
        /// no OnlySections restriction shows every section.
        /// </summary>
        public static bool IsSectionShown(ActModel act, string section)
        {
            if (string.IsNullOrEmpty(section))
                return true;
            var only = act.GetOnlySections();
            return only.Count == 0 || only.Contains(section);
        }

        // Празните полета от разделите, за които се съставя актът. Не е
        // нередност - строителят може да попълни по-късно - но в „Проверка“
        // се вижда какво липсва.
        public static List<string> EmptyFields(ActModel act, ActForm form)
        {
            // When the act is limited to chosen sections, those are checked even while still
            // empty. Otherwise only sections that already hold something are checked, so an
            // untouched section does not fill the list.
            var only = act.GetOnlySections();
            var shown = only.Count > 0 ? only : FilledSections(act, form);
            var result = new List<string>();
            foreach (var field in form.Fields)
            {
                if (field.IsOptional)
                    continue;
                // Fields with no section are always checked.
                if (field.Section.Length > 0 && !shown.Contains(field.Section))
                    continue;
                if (act.GetField(field.Key).Trim().Length == 0)
                    result.Add(field.Key);
            }
            return result;
        }

        /// <summary>
        /// Per-act checks run first and cross-act checks after, so issues appear in that order.
        /// </summary>
        public static List<ActIssue> Check(ActsDocumentModel document)
        {
            var issues = new List<ActIssue>();
            // Document-level issues pass a null act and therefore carry an empty ActId.
            if (document.Site.Count == 0 && document.Persons.Count == 0)
                Add(issues, false, null, "Няма „Строеж и участници“ - новите актове не могат да се попълват оттам.");
            var numbers = new HashSet<string>();
            foreach (var act in document.Acts)
            {
                var form = ActForms.Find(act.Form);
                if (form == null)
                {
                    Add(issues, true, act, $"Акт № {act.Number}: непознат образец „{act.Form}“.");
                    // An act with an unknown form is reported once and skipped by every later
                    // check that needs its form.
                    continue;
                }
                string name = form.TitleOf(act.Number);
                // Uniqueness is keyed by form id and number, so number 1 under two different forms
                // is not a repeat.
                if (!numbers.Add(form.Id + "#" + act.Number))
                    Add(issues, true, act, name + ": номерът се повтаря.");
                CheckAct(issues, document, act, form, name);
            }
            CheckOrder(issues, document);
            CheckOrderBook(issues, document);
            CheckMandatory(issues, document);
            return issues;
        }

        // Полетата от заглавието на акта: те трябва да са същите като в
        // „Строеж и участници“.
        static readonly string[] HeaderFields =
            { "Строеж", "Местонахождение", "Възложител", "Строител", "Проектант", "Консултант (строителен надзор)" };

        /// <summary>
        /// Structural mismatches with the form are added as errors; missing or inconsistent content
        /// is only a warning.
        /// </summary>
        static void CheckAct(List<ActIssue> issues, ActsDocumentModel document, ActModel act, ActForm form, string name)
        {
            // An empty date is allowed here; only a non-empty one that ParseDate cannot read is an
            // error.
            if (act.Date.Trim().Length > 0 && ParseDate(act.Date) == null)
                Add(issues, true, act, $"{name}: датата „{act.Date}“ трябва да е дд.мм.гггг.");
            foreach (string section in act.GetOnlySections())
            {
                if (!form.HasSection(section))
                    Add(issues, true, act, $"{name}: образец {form.Id} няма раздел „{section}“.");
            }
            foreach (var field in act.Fields)
            {
                // The Дата key is tolerated even on forms that lack that field.
                if (form.Field(field.Key) == null && field.Key != "Дата")
                    Add(issues, true, act, $"{name}: образец {form.Id} няма поле „{field.Key}“.");
            }
            foreach (var table in act.Tables)
            {
                var def = form.Table(table.Key);
                if (def == null)
                {
                    Add(issues, true, act, $"{name}: образец {form.Id} няма таблица „{table.Key}“.");
                    continue;
                }
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // Each row must have exactly one cell per column. For a three-column table, a
                    // row with two or four cells is an error, numbered from 1 in the message.
                    if (table.Rows[i].Cells.Count != def.Columns.Count)
                        Add(issues, true, act, $"{name}: таблица „{def.Name}“, ред {i + 1} - {table.Rows[i].Cells.Count} клетки, а колоните са {def.Columns.Count}.");
                }
            }
            foreach (var sketch in act.Sketches)
            {
                // Sketches with an empty key are not matched against the form.
                if (sketch.Key.Length > 0 && form.Sketch(sketch.Key) == null)
                    Add(issues, true, act, $"{name}: образец {form.Id} няма скица „{sketch.Key}“.");
            }
            // DateOf falls back through the field and section dates, so this warns only when none
            // of them holds text.
            if (DateOf(act, form).Length == 0)
                Add(issues, false, act, name + ": няма дата.");
            var empty = EmptyFields(act, form);
            if (empty.Count > 0)
            {
                // По няколко стойности са достатъчни, за да е ясно изброяването.
                var shown = empty.Count > 6 ? empty.GetRange(0, 6) : empty;
                // Example: nine empty fields give a message with the count 9, the first six keys
                // and an ellipsis.
                Add(issues, false, act, $"{name}: {empty.Count} непопълнени полета - {string.Join(", ", shown)}{(empty.Count > 6 ? "…" : string.Empty)}");
            }
            // Skipped when the act names its sections, because EmptyFields then checks those
            // sections directly.
            if (form.Sections.Count > 0 && act.GetOnlySections().Count == 0 && FilledSections(act, form).Count == 0)
                Add(issues, false, act, name + ": нито един раздел не е попълнен.");
            foreach (string header in HeaderFields)
            {
                if (form.Field(header) == null)
                    continue;
                // Both sides are whitespace-collapsed, and a blank on either side means no
                // comparison, so only two differing non-empty texts raise a warning.
                string mine = Simplify(act.GetField(header));
                string norm = Simplify(SiteField(document, header));
                if (mine.Length > 0 && norm.Length > 0 && mine != norm)
                    Add(issues, false, act, $"{name}: „{header}“ се различава от „Строеж и участници“.");
            }
            // Всеки раздел с дата - не по-рано от предишния раздел с дата.
            DateTime? last = null;
            // Empty or unreadable section dates are skipped, so each date is compared with the
            // last readable one. With sections I, II and III where II is blank, III is compared
            // with I.
            string lastName = string.Empty;
            foreach (var section in form.Sections)
            {
                var date = ParseDate(act.GetField(section.Id + "/Дата"));
                if (date == null)
                    continue;
                if (last != null && date < last)
                    Add(issues, false, act, $"{name}: раздел {section.Id} е с дата преди раздел {lastName}.");
                // last moves forward even after a warning, so each out-of-order section is
                // reported against its nearest readable predecessor.
                last = date;
                lastName = section.Id;
            }
        }

        // Актовете се съставят в технологичен ред. Датата е свободен текст,
        // затова се сравняват само дати, които се четат, и няма сигнал, когато
        // някоя липсва или е нечетлива.
        static void CheckOrder(List<ActIssue> issues, ActsDocumentModel document)
        {
            // Every ordered pair of acts is visited. A warning is raised only from the act whose
            // form ranks lower, when its date is later than the other's, so each conflict appears
            // once.
            foreach (var act in document.Acts)
            {
                var form = ActForms.Find(act.Form);
                if (form == null)
                    continue;
                var date = ParseDate(DateOf(act, form));
                if (date == null)
                    continue;
                foreach (var other in document.Acts)
                {
                    var otherForm = ActForms.Find(other.Form);
                    // Equal ranks are skipped, so two acts of the same form never conflict here.
                    if (otherForm == null || ActForms.RankOf(form.Id) >= ActForms.RankOf(otherForm.Id))
                        continue;
                    var otherDate = ParseDate(DateOf(other, otherForm));
                    if (otherDate != null && date > otherDate)
                        Add(issues, false, act, $"{form.TitleOf(act.Number)} ({date:dd.MM.yyyy}) е след {otherForm.TitleOf(other.Number)} ({otherDate:dd.MM.yyyy}), а по технологичния ред е преди него.");
                }
            }
        }

        // Заповедната книга (обр. 4) се заверява не по-късно от 3 дни след
        // раздел II на всеки акт по обр. 2 и 2а.
        static void CheckOrderBook(List<ActIssue> issues, ActsDocumentModel document)
        {
            // A book is checked only if its certification date is readable, and each form 2 or 2а
            // act only if its section II date is readable.
            const int MaximumWorkDays = 3;
            foreach (var book in document.Acts)
            {
                if (book.Form != "4")
                    continue;
                var signed = ParseDate(book.GetField("Дата на заверката"));
                if (signed == null)
                    continue;
                foreach (var act in document.Acts)
                {
                    if (act.Form != "2" && act.Form != "2а")
                        continue;
                    var source = ParseDate(act.GetField("II/Дата"));
                    if (source == null)
                        continue;
                    // The gap is whole days between the two dates, truncated. With section II on
                    // day 1, a book on day 4 gives 3 and passes, while day 5 gives 4 and warns. A
                    // book certified before the section gives a negative gap and no warning.
                    int gap = (int)(signed.Value - source.Value).TotalDays;
                    if (gap > MaximumWorkDays)
                        Add(issues, false, book, $"Заповедната книга е заверена {gap} дни след раздел II на {ActForms.Find(act.Form).TitleOf(act.Number)} - срокът е {MaximumWorkDays} дни (чл. 7, ал. 3, т. 4).");
                }
            }
        }

        // Задължителните образци за категорията на строежа (чл. 2, ал. 2).
        // Изискване с няколко образеца, разделени с „/“, е изпълнено, ако е
        // съставен който и да е от тях.
        static void CheckMandatory(List<ActIssue> issues, ActsDocumentModel document)
        {
            // A category of 0 from ParseCategory stops the check with a single warning instead of
            // reporting every form as missing.
            int category = ActForms.ParseCategory(SiteField(document, "Категория"));
            if (category == 0)
            {
                Add(issues, false, null, "Категорията на строежа не е известна - задължителните образци (чл. 2, ал. 2) не са проверени. Попълнете „Категория“ в „Строеж и участници“.");
                return;
            }
            var present = new HashSet<string>();
            // Presence is by form id alone, so any act of a form satisfies its requirement
            // regardless of content.
            foreach (var act in document.Acts)
                present.Add(act.Form);
            var missing = new List<string>();
            foreach (string requirement in ActForms.MandatoryForms(category))
            {
                bool any = false;
                // A requirement such as 10/11 passes when either id is present; the missing list
                // keeps the requirement text as written.
                foreach (string option in requirement.Split('/'))
                {
                    if (present.Contains(option))
                        any = true;
                }
                if (!any)
                    missing.Add(requirement);
            }
            if (missing.Count > 0)
                Add(issues, false, null, $"Задължителни за {category} категория по чл. 2, ал. 2, още не съставени: обр. {string.Join(", ", missing)} (10 и 11 - при спиране и продължаване на строителството, 16 - когато се назначава ДПК, 17 - когато се изисква 72-часова проба).");
        }

        /// <summary>
        /// The first site entry with the exact key wins; a missing key or a null value gives an
        /// empty string.
        /// </summary>
        static string SiteField(ActsDocumentModel document, string name)
        {
            foreach (var field in document.Site)
            {
                if (field.Key == name)
                    return field.Value ?? string.Empty;
            }
            return string.Empty;
        }

        static string Simplify(string text)
        {
            // Collapses every whitespace run, line breaks included, to one space and trims, so
            // texts that differ only in layout compare equal.
            return Regex.Replace(text ?? string.Empty, @"\s+", " ").Trim();
        }

        static void Add(List<ActIssue> issues, bool isError, ActModel act, string message)
        {
            issues.Add(new ActIssue { IsError = isError, ActId = act != null ? act.Id : string.Empty, Message = message });
        }
    }
}

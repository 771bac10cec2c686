/*
 * Presents every act of one form as a single grid and keeps that grid in sync with the act model.
 * Columns builds the column list fresh on each call: number, date, the form's own non-shared
 * fields, then one column per table column. IsTabular, HasRows, RowCount, AddRow and RemoveRow are
 * all derived from that list. A row is either a row of the act's table or one line of a
 * newline-separated long-text field. GetCell and SetCell address a cell by column and row index,
 * and SetCommon pushes a shared site value into every act of the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PEActs {
    /// <summary>
    /// Табличный вид формы — «ровно одна таблица, по строке на каждый документ».
    /// Это не отдельная структура раздела: та же модель акта, такие же поля, работы
    /// и файлы, только отображение и правка.
    /// </summary>
    public static class ActsTable {
        /// <summary>
        /// Limits only Field and TableCell columns; the number and date columns that every grid
        /// gets are not counted.
        /// </summary>
        const int MaximumOwnColumns = 9;

        /// <summary>
        /// Form ids whose long-text fields are split into one line per row instead of being shown
        /// as a single cell.
        /// </summary>
        static readonly string[] ListForms = { "7", "8", "14" };

        /// <summary>
        /// A form qualifies only if it has no sections or sketches, at most one table, and between
        /// 1 and MaximumOwnColumns own columns.
        /// </summary>
        public static bool IsTabular(ActForm form) {
            if (form == null || form.Sections.Count > 0 || form.Sketches.Count > 0 || form.Tables.Count > 1) return false;
            int n = 0;
            foreach (var c in Columns(form)) if (c.Kind == ActTableColumnKind.Field || c.Kind == ActTableColumnKind.TableCell) n++;
            return n > 0 && n <= MaximumOwnColumns;
        }

        public static List<ActForm> TabularForms() {
            var res = new List<ActForm>();
            foreach (var f in ActForms.All) if (IsTabular(f)) res.Add(f);
            return res;
        }

        // Поле считается общим с площадкой, если работы используют его для строки
        // «Подписи», или оно одно из заранее известных полей площадки. Остальное, например
        // дата, относится к факту.
        public static List<ActFormField> CommonFields(ActForm form) {
            // Collects field keys that some line's signers point at; an empty key means the signer
            // names no field.
            var signed = new HashSet<string>();
            foreach (var line in form.Lines) foreach (var s in line.Signers) if (s.Field.Length > 0) signed.Add(s.Field);
            var res = new List<ActFormField>();
            foreach (var f in form.Fields) {
                if (f.Section.Length > 0 || f.Key == "Дата") continue;
                // Signer links are matched by Key, while the known site list is matched by Name.
                if (signed.Contains(f.Key) || Array.IndexOf(ActsDocumentModel.KnownSiteFields, f.Name) >= 0) res.Add(f);
            }
            return res;
        }

        /// <summary>
        /// The order is number, date, own fields, then table columns; shared fields and sectioned
        /// fields never become columns.
        /// </summary>
        public static List<ActTableColumn> Columns(ActForm form) {
            var cols = new List<ActTableColumn> {
                new ActTableColumn { Kind = ActTableColumnKind.Number, Header = "№" },
                new ActTableColumn { Kind = ActTableColumnKind.Date, Header = "Дата" }
            };
            var common = new HashSet<string>();
            foreach (var f in CommonFields(form)) common.Add(f.Key);

            // Строки таблицы договора, подитоживания и т.п. — по одной колонке на графу.
            System.Action addTables = () => {
                // This body runs only at the call below, so table columns always come after the
                // field columns.
                foreach (var tableDef in form.Tables) {
                    for (int i = 0; i < tableDef.Columns.Count; i++) {
                        string h = tableDef.Columns[i];
                        // Numbering columns are not editable because Renumber rewrites them from
                        // the row position.
                        if (h.StartsWith("№", StringComparison.Ordinal)) continue;
                        // A column whose header contains the word for name is also marked long,
                        // and in SetCell its first row can drive the act title.
                        bool isName = h.ToLowerInvariant().Contains("наименование");
                        cols.Add(new ActTableColumn {
                            Kind = ActTableColumnKind.TableCell,
                            Header = h, Key = tableDef.Key, CellIndex = i,
                            IsName = isName, IsLong = isName, IsPerRow = true
                        });
                    }
                }
            };
            foreach (var f in form.Fields) {
                if (f.Section.Length > 0 || f.Key == "Дата" || common.Contains(f.Key)) continue;
                cols.Add(new ActTableColumn {
                    Kind = ActTableColumnKind.Field, Header = f.Name, Key = f.Key,
                    IsLong = f.IsLongText,
                    // Длинный текст спецификации по строке у каждой работы.
                    IsPerRow = f.IsLongText && Array.IndexOf(ListForms, form.Id) >= 0
                });
            }
            addTables();
            return cols;
        }

        public static string GetCell(ActModel act, ActForm form, ActTableColumn column) { return GetCell(act, form, column, 0); }

        /// <summary>
        /// Per-row cells come from a line of the field or a row of the table, and other columns
        /// exist only in row 0. For example, a field "a\nb" gives "b" at row 1 and "" at row 2.
        /// </summary>
        public static string GetCell(ActModel act, ActForm form, ActTableColumn column, int rowIndex) {
            if (column.Kind == ActTableColumnKind.Field && column.IsPerRow) {
                var lines = act.GetField(column.Key).Split('\n');
                return rowIndex < lines.Length ? lines[rowIndex] : "";
            }
            if (column.Kind == ActTableColumnKind.TableCell) {
                var t = act.GetTable(column.Key);
                // A missing table, row or cell reads as an empty string, so the grid can show rows
                // that other columns created.
                if (t == null || rowIndex >= t.Rows.Count || column.CellIndex >= t.Rows[rowIndex].Cells.Count) return "";
                return t.Rows[rowIndex].Cells[column.CellIndex] ?? "";
            }
            // Number, date and plain fields hold one value per act, so rows below the first are
            // blank.
            return rowIndex > 0 ? "" : GetOwn(act, form, column);
        }

        /// <summary>
        /// Number and date come from the act's own properties; any other column kind reads the
        /// field under its key.
        /// </summary>
        static string GetOwn(ActModel act, ActForm form, ActTableColumn column) {
            switch (column.Kind) {
                case ActTableColumnKind.Number: return act.Number.ToString();
                case ActTableColumnKind.Date: return ActsRules.DateOf(act, form);
                default: return act.GetField(column.Key);
            }
        }

        /// <summary>Есть ли у формы построчные данные — и значит строки таблицы.</summary>
        public static bool HasRows(ActForm form) {
            if (form == null) return false;
            foreach (var c in Columns(form)) if (c.IsPerRow) return true;
            return false;
        }

        /// <summary>
        /// The count is never below 1, so row 0 always exists, and it is the largest of the table
        /// row counts and per-row field line counts. An empty field splits into one element and so
        /// counts as one row.
        /// </summary>
        public static int RowCount(ActModel act, ActForm form) {
            int count = 1;
            foreach (var tableDef in form.Tables) {
                var t = act.GetTable(tableDef.Key);
                if (t != null) count = Math.Max(count, t.Rows.Count);
            }
            foreach (var c in Columns(form)) {
                if (c.Kind == ActTableColumnKind.Field && c.IsPerRow) count = Math.Max(count, act.GetField(c.Key).Split('\n').Length);
            }
            return count;
        }

        /// <summary>Добавить строку. Возвращает её номер.</summary>
        public static int AddRow(ActModel act, ActForm form) {
            // -1 means the form has no per-row columns and so no rows to add.
            if (!HasRows(form)) return -1;
            // The new row's index equals the current row count, because rows are zero-based.
            int next = RowCount(act, form);
            if (form.Tables.Count == 1) {
                // Строка таблицы должна сразу содержать нумерацию — иначе по ней не находится строка.
                var tableDef = form.Tables[0];
                // Rows are padded until the index next exists. With no table yet, RowCount is 1,
                // so rows 0 and 1 are both created and 1 is returned.
                var t = act.EnsureTable(tableDef.Key);
                while (t.Rows.Count <= next) t.Rows.Add(NewRow(tableDef));
                // Renumbering right away writes the position into the new row's numbering columns.
                Renumber(tableDef, t);
            } else {
                foreach (var c in Columns(form)) {
                    if (c.Kind != ActTableColumnKind.Field || !c.IsPerRow) continue;
                    // Without exactly one table, only the first per-row field is extended. For
                    // example, "x" becomes "x\n", and the next RowCount is 2.
                    var lines = new List<string>(act.GetField(c.Key).Split('\n'));
                    while (lines.Count <= next) lines.Add(string.Empty);
                    SetLines(act, c.Key, lines);
                    return next;
                }
                return -1;
            }
            return next;
        }

        /// <summary>
        /// Removes the row from every table and every per-row field that reaches that index, and
        /// reports whether any of them changed.
        /// </summary>
        public static bool RemoveRow(ActModel act, ActForm form, int rowIndex) {
            if (!HasRows(form) || rowIndex < 0) return false;
            bool changed = false;
            foreach (var tableDef in form.Tables) {
                var t = act.GetTable(tableDef.Key);
                if (t == null || rowIndex >= t.Rows.Count) continue;
                t.Rows.RemoveAt(rowIndex);
                // A table left with no rows is dropped from the act; otherwise the remaining rows
                // are renumbered so numbering stays continuous.
                if (t.Rows.Count == 0) act.Tables.Remove(t); else Renumber(tableDef, t);
                changed = true;
            }
            foreach (var c in Columns(form)) {
                if (c.Kind != ActTableColumnKind.Field || !c.IsPerRow) continue;
                var lines = new List<string>(act.GetField(c.Key).Split('\n'));
                // Fields with fewer lines than the index are left untouched.
                if (rowIndex >= lines.Count) continue;
                lines.RemoveAt(rowIndex);
                SetLines(act, c.Key, lines);
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Stores a list of lines as one newline-joined field value.
        /// </summary>
        static void SetLines(ActModel act, string key, List<string> lines) {
            bool empty = true;
            foreach (var l in lines) if (!string.IsNullOrWhiteSpace(l)) empty = false;
            // The field is cleared only when it is blank with at most one line. Two or more blank
            // lines are kept as "\n" so rows added on purpose survive.
            act.SetField(key, empty && lines.Count <= 1 ? string.Empty : string.Join("\n", lines));
        }

        /// <summary>
        /// A new row has one empty cell per column in the table definition.
        /// </summary>
        static ActTableRowModel NewRow(ActFormTable definition) {
            var row = new ActTableRowModel();
            while (row.Cells.Count < definition.Columns.Count) row.Cells.Add(string.Empty);
            return row;
        }

        static bool IsNumberColumn(ActFormTable definition, int index) {
            return definition.Columns[index].StartsWith("№", StringComparison.Ordinal);
        }

        /// <summary>
        /// Numbering cells are ignored, so a row holding only its number still counts as empty.
        /// </summary>
        static bool IsEmptyRow(ActFormTable definition, ActTableRowModel row) {
            for (int i = 0; i < row.Cells.Count && i < definition.Columns.Count; i++) {
                if (!IsNumberColumn(definition, i) && !string.IsNullOrWhiteSpace(row.Cells[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Pads short rows to the definition's width and writes the one-based position into every
        /// numbering column, so row index 2 gets "3".
        /// </summary>
        static void Renumber(ActFormTable definition, ActTableModel table) {
            for (int r = 0; r < table.Rows.Count; r++) {
                var cells = table.Rows[r].Cells;
                while (cells.Count < definition.Columns.Count) cells.Add(string.Empty);
                for (int i = 0; i < definition.Columns.Count; i++) if (IsNumberColumn(definition, i)) cells[i] = (r + 1).ToString();
            }
        }

        public static bool SetCell(ActModel act, ActForm form, ActTableColumn column, string value) { return SetCell(act, form, column, 0, value); }

        public static bool SetCell(ActModel act, ActForm form, ActTableColumn column, int rowIndex, string value) {
            // CRLF becomes LF and the value is trimmed before comparison, so an edit that only
            // differs in line endings or surrounding spaces is not a change.
            value = (value ?? string.Empty).Replace("\r\n", "\n").Trim();
            // Rows below the first have no value for columns that are not per row.
            if (!column.IsPerRow && rowIndex > 0) return false;
            // The result is true only when something was written; an unchanged value returns
            // false.
            if (GetCell(act, form, column, rowIndex) == value) return false;

            switch (column.Kind) {
                case ActTableColumnKind.Number:
                    int n;
                    // Anything that is not a whole number of at least 1 is rejected and leaves the
                    // act number as it was.
                    if (!int.TryParse(value, out n) || n < 1) return false;
                    act.Number = n;
                    return true;

                case ActTableColumnKind.Date:
                    act.Date = value;
                    // The Дата field is kept equal to the act date, but only on forms that define
                    // that field.
                    if (form.Field("Дата") != null) act.SetField("Дата", value);
                    return true;

                case ActTableColumnKind.Field: {
                    // For a single-value field, the result is whatever SetField reports.
                    if (!column.IsPerRow) return act.SetField(column.Key, value);
                    var lines = new List<string>(act.GetField(column.Key).Split('\n'));
                    while (lines.Count <= rowIndex) lines.Add(string.Empty);
                    // A newline inside the value would split it into extra rows, so it is
                    // flattened to a space.
                    lines[rowIndex] = value.Replace('\n', ' ');
                    SetLines(act, column.Key, lines);
                    return true;
                }

                default: {
                    // A key with no table in the form writes nothing and returns false.
                    var tableDef = form.Table(column.Key);
                    if (tableDef == null) return false;
                    var t = act.EnsureTable(tableDef.Key);
                    while (t.Rows.Count <= rowIndex) t.Rows.Add(NewRow(tableDef));
                    var cells = t.Rows[rowIndex].Cells;
                    while (cells.Count < tableDef.Columns.Count) cells.Add(string.Empty);
                    // The old value is kept so the title check can tell whether the title still
                    // follows this cell.
                    string old = cells[column.CellIndex] ?? string.Empty;
                    cells[column.CellIndex] = value;
                    // Renumbering covers any rows that were just padded in.
                    Renumber(tableDef, t);
                    // Название первой строки ведёт за собой название акта — пока оно не задано вручную.
                    if (rowIndex == 0 && column.IsName && (string.IsNullOrWhiteSpace(act.Title) || act.Title == old))
                        act.Title = value.Split('\n')[0];
                    // A table reduced to one row with no content is removed, so an act that had
                    // its only row cleared carries no table.
                    if (t.Rows.Count == 1 && IsEmptyRow(tableDef, t.Rows[0])) act.Tables.Remove(t);
                    return true;
                }
            }
        }

        /// <summary>
        /// Правка общего (площадочного) поля. Новое значение распространяется на все
        /// документы: «Подписи» и остальные формы больше не расходятся.
        /// Чужая правка, сделанная в форме и не совпавшая с прежним значением площадки, не
        /// перезаписывается.
        /// </summary>
        public static bool SetCommon(ActsDocumentModel document, ActForm form, ActFormField field, string value) {
            // Normalised the same way as in SetCell.
            value = (value ?? string.Empty).Replace("\r\n", "\n").Trim();
            // The site value before the edit is what lets untouched copies in the acts be told
            // apart from manual edits.
            string previous = document.SiteValue(field.Name);
            bool changed = false;
            if (previous != value) {
                bool known = Array.IndexOf(ActsDocumentModel.KnownSiteFields, field.Name) >= 0;
                ActPersonModel person = null;
                // If several persons share this role, the last one found is the one updated or
                // removed.
                foreach (var p in document.Persons) if (p.Role == field.Name) person = p;
                if (person != null) {
                    // An empty value removes the person entry instead of storing a blank name.
                    if (value.Length == 0) document.Persons.Remove(person); else person.Name = value;
                } else if (known) {
                    // Known site fields are stored as site values, and an empty value removes
                    // every entry with this key.
                    if (value.Length == 0) document.Site.RemoveAll(v => v.Key == field.Name); else document.SetSiteValue(field.Name, value);
                } else if (value.Length > 0) {
                    // An unknown field with no matching person becomes a new person entry, but
                    // only when a value is given.
                    document.Persons.Add(new ActPersonModel { Role = field.Name, Name = value });
                }
                changed = true;
            }
            foreach (var act in document.Acts) {
                if (act.Form != form.Id) continue;
                string current = act.GetField(field.Key);
                if (current == value) continue;
                // Only blank copies or copies still equal to the old site value are overwritten.
                // For example, when "A" changes to "B", acts holding "A" or nothing get "B" and an
                // act holding "C" stays as it is.
                if (current.Trim().Length == 0 || current == previous) changed |= act.SetField(field.Key, value);
            }
            return changed;
        }

        /// <summary>Значение общего поля площадки.</summary>
        public static string GetCommon(ActsDocumentModel document, ActFormField field) {
            return document.SiteValue(field.Name);
        }
    }
}

/*
 * Turns a form template and one act's data into a list of pages, each holding text, frame and
 * sketch items with positions. Build makes a layout that already has one empty page, then walks
 * the template lines in order and sends each one to the paragraph, table, sketch or signature
 * routine. Every routine adds items to the current page and moves the shared vertical cursor _y
 * down. When something does not fit, NewPage starts a fresh page and puts the cursor back at the
 * top margin. Attachments are listed last, and each sketch without a key gets its own page after
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PEActs
{
    /// <summary>
    /// Чертае страниците на акт от модела и образеца. Редовете от образеца минават
    /// един по един и се поставят в колоната; таблиците продължават на нова страница.
    /// </summary>
    public sealed class ActLayout
    {
        public const double PageWidth = 595.28;
        public const double PageHeight = 841.89;
        public const double MarginLeft = 62;
        public const double MarginRight = 48;
        public const double MarginTop = 48;
        public const double MarginBottom = 50;
        /// <summary>
        /// Comes to 595.28 − 62 − 48 = 485.28 points, the width that every paragraph, table and
        /// sketch is laid out in.
        /// </summary>
        public const double ContentWidth = PageWidth - MarginLeft - MarginRight;
        public const double PointsPerMm = 72.0 / 25.4;
        /// <summary>
        /// These prefixes are joined to a table or sketch key and stored in the Target of the frame
        /// or sketch item for that table or sketch.
        /// </summary>
        public const string TableTarget = "table:";
        public const string SketchTarget = "sketch:";

        const double BodySize = 10.5, SmallSize = 8, TableSize = 9, TitleSize = 14;
        /// <summary>
        /// Every text line is its font size × 1.38 high, so a body line is 10.5 × 1.38 = 14.49
        /// points and a table line is 9 × 1.38 = 12.42.
        /// </summary>
        const double LineFactor = 1.38;
        /// <summary>
        /// Width of the blank for a short empty field. ColumnWidths also uses it as the smallest
        /// width the widest column may shrink to.
        /// </summary>
        const double ShortDots = 120;

        /// <summary>
        /// Matches {key} with no braces inside it, and group 1 is the key: "a {b} c" gives key "b".
        /// Braces that are nested or not closed stay as plain text.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex FieldPattern =
            new System.Text.RegularExpressions.Regex(@"\{([^{}]+)\}", System.Text.RegularExpressions.RegexOptions.Compiled);

        enum Alignment { Left, Center, Right }

        readonly IActTextMeasurer _measurer;
        readonly List<ActPage> _pages = new List<ActPage>();
        /// <summary>
        /// The page that items are added to. It is always the last entry in _pages.
        /// </summary>
        ActPage _page;
        /// <summary>
        /// Vertical cursor on the current page, counted down from the top edge. Every routine reads
        /// and advances it, so the order of calls sets the order of content on the page.
        /// </summary>
        double _y;

        ActLayout(IActTextMeasurer measurer)
        {
            _measurer = measurer;
            // The first page exists from the start, so _page is never null and Build never returns
            // an empty list.
            NewPage();
        }

        public static List<ActPage> Build(ActModel act, ActForm form, IActTextMeasurer measurer)
        {
            var builder = new ActLayout(measurer);
            // With no template, the act is shown as a single paragraph that names the unknown
            // form.
            if (form == null)
            {
                builder.Paragraph(new List<Token> { builder.Word("Непознат образец „" + act.Form + "“.", ActTextStyle.Normal, false, null) },
                    Alignment.Left, BodySize);
            }
            else
            {
                builder.Run(act, form);
            }
            return builder._pages;
        }

        void Run(ActModel act, ActForm form)
        {
            // True only just after a Title or Center line, because those cases skip the reset at
            // the end of the loop. A Text line that comes straight after them gets 6 points of
            // extra space; any other kind of line clears the flag.
            bool after = false;
            foreach (ActFormLine line in form.Lines)
            {
                // A hidden line is skipped before the switch, so it leaves `after` unchanged.
                if (!ActsRules.IsSectionShown(act, line.Section))
                {
                    continue;
                }
                switch (line.Kind)
                {
                    case ActFormLineKind.Right:
                        Paragraph(Tokens(line.Text, act, form, false), Alignment.Right, BodySize);
                        break;
                    case ActFormLineKind.Title:
                        _y += 10;
                        Paragraph(Tokens(line.Text, act, form, true), Alignment.Center, TitleSize);
                        after = true;
                        continue;
                    case ActFormLineKind.Center:
                        Paragraph(Tokens(line.Text, act, form, true), Alignment.Center, 11);
                        after = true;
                        continue;
                    case ActFormLineKind.Heading:
                        _y += 8;
                        Paragraph(Tokens(line.Text, act, form, true), Alignment.Left, 11);
                        _y += 2;
                        break;
                    case ActFormLineKind.Hint:
                        // Moves the hint 2.5 points up toward the line above. Paragraph adds 3
                        // points after it and 1.5 more follow here. The hint text is split into
                        // words only, so any {key} in it prints literally.
                        _y -= 2.5;
                        Paragraph(new List<Token>(Words(line.Text, ActTextStyle.Muted, false, null)), Alignment.Center, SmallSize);
                        _y += 1.5;
                        break;
                    case ActFormLineKind.Text:
                        if (after)
                        {
                            _y += 6;
                        }
                        Paragraph(Tokens(line.Text, act, form, false), Alignment.Left, BodySize);
                        break;
                    case ActFormLineKind.Table:
                        // When form.Table gives null, Table returns at once and nothing is drawn.
                        Table(act, form.Table(line.Ref));
                        break;
                    case ActFormLineKind.Sketch:
                        ActFormSketch sketch = form.Sketch(line.Ref);
                        if (sketch != null)
                        {
                            // If the act has no sketch with this key, GetSketch gives null and
                            // Sketch keeps a full-width area 60 mm high.
                            Sketch(act.GetSketch(sketch.Key), sketch.Key, sketch.Caption);
                        }
                        break;
                    case ActFormLineKind.Signatures:
                        Signatures(line, act);
                        break;
                    case ActFormLineKind.Signature:
                        Signature(line.Text);
                        break;
                    case ActFormLineKind.PageBreak:
                        NewPage();
                        break;
                }
                after = false;
            }
            // Runs after all template lines, so the attachment list always ends the act.
            Attachments(act);
        }

        void Attachments(ActModel act)
        {
            var lines = new List<string>();
            var sketches = new List<SketchModel>();
            foreach (ActAttachmentModel attachment in act.Attachments)
            {
                // Attachments with blank captions are left out of the numbered list.
                if (!string.IsNullOrWhiteSpace(attachment.Caption))
                {
                    lines.Add(attachment.Caption.Trim());
                }
            }
            foreach (SketchModel sketch in act.Sketches)
            {
                // Sketches with a key are placed by Sketch lines of the template. Only the keyless
                // ones are listed here and added as pages.
                if (string.IsNullOrEmpty(sketch.Key))
                {
                    sketches.Add(sketch);
                    lines.Add(string.IsNullOrWhiteSpace(sketch.Caption) ? "Скица" : sketch.Caption.Trim());
                }
            }
            if (lines.Count == 0)
            {
                return;
            }
            _y += 10;
            Paragraph(new List<Token> { Word("Приложения:", ActTextStyle.Normal, true, null) }, Alignment.Left, BodySize);
            for (int i = 0; i < lines.Count; i++)
            {
                Paragraph(new List<Token>(Words((i + 1) + ". " + lines[i], ActTextStyle.Normal, false, null)), Alignment.Left, BodySize);
            }
            // скиците без ключ отиват като страници след акта
            int number = lines.Count - sketches.Count;
            // Text attachments are numbered first and the sketches after them. With 2 captions and
            // 1 keyless sketch the list runs 1 to 3, and the sketch page is headed "Приложение 3".
            foreach (SketchModel sketch in sketches)
            {
                number++;
                NewPage();
                Paragraph(new List<Token> { Word("Приложение " + number, ActTextStyle.Normal, true, null) }, Alignment.Center, 11);
                _y += 6;
                Sketch(sketch, null, string.IsNullOrWhiteSpace(sketch.Caption) ? string.Empty : sketch.Caption.Trim());
            }
        }

        /// <summary>
        /// One word or blank of a paragraph. SpaceBefore adds a space only when the token is not
        /// first on its line. BreakBefore forces a new line. A DotsWidth above zero marks a blank
        /// to be drawn as dots. FillLine makes a blank take the rest of the line and one more full
        /// line. Width is set by Paragraph.
        /// </summary>
        sealed class Token
        {
            public string Text;
            public ActTextStyle Style;
            public bool Bold;
            public string Target;
            public bool SpaceBefore;
            public bool BreakBefore;
            public double DotsWidth;
            public bool FillLine;
            public double Width;
        }

        Token Word(string text, ActTextStyle style, bool bold, string target)
        {
            return new Token { Text = text, Style = style, Bold = bold, Target = target };
        }

        /// <summary>
        /// Splits on spaces and tabs and drops empty pieces; null text gives no tokens. The tokens
        /// are made lazily, only while the caller enumerates.
        /// </summary>
        IEnumerable<Token> Words(string text, ActTextStyle style, bool bold, string target)
        {
            bool first = true;
            string[] parts = (text ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                Token token = Word(part, style, bold, target);
                token.SpaceBefore = !first;
                first = false;
                yield return token;
            }
        }

        /// <summary>
        /// Думите от образеца, с мястото на всяко поле. Попълнено поле е стойността
        /// му; празно е линия за писане, а празно дълго поле запълва реда и още един.
        /// </summary>
        List<Token> Tokens(string text, ActModel act, ActForm form, bool bold)
        {
            var result = new List<Token>();
            int start = 0;
            foreach (System.Text.RegularExpressions.Match match in FieldPattern.Matches(text))
            {
                // Plain template text between the previous field and this one.
                AddStatic(result, text.Substring(start, match.Index - start), bold);
                start = match.Index + match.Length;
                string key = match.Groups[1].Value;
                ActFormField field = form.Field(key);
                // GetField returns an empty string for a key the act does not have, so a missing
                // field is treated as an empty field.
                string value = act.GetField(key).Trim();
                // True when the field sits right after a character that is not a space, as in
                // "№{n}". Its value or blank then joins the previous word with no gap.
                bool space = match.Index > 0 && !char.IsWhiteSpace(text[match.Index - 1]);
                if (value.Length == 0)
                {
                    // Only a long-text field becomes a full blank. An unknown key, where
                    // form.Field gives null, or a short field gets the 120-point blank.
                    bool dots = field != null && field.IsLongText;
                    result.Add(new Token
                    {
                        Style = ActTextStyle.Empty,
                        Target = key,
                        SpaceBefore = !space,
                        DotsWidth = dots ? ContentWidth : ShortDots,
                        FillLine = dots
                    });
                    continue;
                }
                // Each line of a multi-line value after the first starts with BreakBefore, so it
                // begins on a new output line.
                string[] lines = value.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    bool firstWord = true;
                    foreach (Token token in Words(lines[i], ActTextStyle.Value, bold, key))
                    {
                        if (firstWord)
                        {
                            token.BreakBefore = i > 0;
                            // Only the first word of the first value line takes the gluing rule.
                            // Later lines begin after a break, so a space has no effect there.
                            token.SpaceBefore = i == 0 && !space;
                            firstWord = false;
                        }
                        result.Add(token);
                    }
                }
            }
            AddStatic(result, text.Substring(start), bold);
            return result;
        }

        /// <summary>
        /// Text that follows a field joins it when it does not start with white space: "{a}, b"
        /// puts the comma straight after the value. At the start of a paragraph SpaceBefore is set,
        /// but Paragraph ignores it for the first token on a line.
        /// </summary>
        void AddStatic(List<Token> result, string text, bool bold)
        {
            if (text.Length == 0)
            {
                return;
            }
            bool space = !char.IsWhiteSpace(text[0]);
            bool first = true;
            foreach (Token token in Words(text, ActTextStyle.Normal, bold, null))
            {
                if (first)
                {
                    token.SpaceBefore = !space || result.Count == 0;
                    first = false;
                }
                result.Add(token);
            }
        }

        /// <summary>
        /// Standard paragraph: the full content width from the left margin, and 3 points of space
        /// after it.
        /// </summary>
        void Paragraph(List<Token> tokens, Alignment alignment, double size)
        {
            Paragraph(tokens, alignment, size, MarginLeft, ContentWidth);
            _y += 3;
        }

        void Paragraph(List<Token> tokens, Alignment alignment, double size, double left, double width)
        {
            double lineHeight = size * LineFactor;
            var line = new List<Token>();
            double lineWidth = 0;
            foreach (Token token in tokens)
            {
                // The gap is the width of one space at this size and weight. It counts only when
                // the line already holds a token.
                double gap = token.SpaceBefore && line.Count > 0 ? _measurer.Measure(" ", size, token.Bold) : 0;
                // A forced break sends out the current line. The token then starts the next line
                // with no gap before it.
                if (token.BreakBefore && line.Count > 0)
                {
                    Flush(line, lineWidth, alignment, size, left, width, lineHeight);
                    lineWidth = 0;
                    gap = 0;
                }
                if (token.DotsWidth > 0)
                {
                    double available = width - lineWidth - gap;
                    double wanted = Math.Min(token.DotsWidth, width);
                    // A blank goes to a new line when less than min(wanted, 60) points are left.
                    // For example, with lineWidth 440 of 485.28 and a gap of about 3, only about
                    // 42 points remain, so a short blank moves down and gets its full 120.
                    if (available < Math.Min(wanted, 60) && line.Count > 0)
                    {
                        Flush(line, lineWidth, alignment, size, left, width, lineHeight);
                        lineWidth = 0;
                        gap = 0;
                        available = width;
                    }
                    // A filling blank takes all the room that is left. A short blank shrinks to
                    // fit but never grows past its wanted width.
                    token.Width = token.FillLine ? available : Math.Min(wanted, available);
                    token.Text = Dots(token.Width, size);
                    line.Add(token);
                    lineWidth += gap + token.Width;
                    // After a long blank, its line is sent out and then one more full-width dotted
                    // line with the same target is added. The next token then starts on an empty
                    // line.
                    if (token.FillLine)
                    {
                        Flush(line, lineWidth, alignment, size, left, width, lineHeight);
                        var more = new Token { Style = ActTextStyle.Empty, Target = token.Target, Width = width, Text = Dots(width, size) };
                        line.Add(more);
                        Flush(line, width, alignment, size, left, width, lineHeight);
                        lineWidth = 0;
                    }
                    continue;
                }
                token.Width = _measurer.Measure(token.Text, size, token.Bold);
                // Greedy wrapping: a token that does not fit sends out the current line first.
                if (line.Count > 0 && lineWidth + gap + token.Width > width)
                {
                    Flush(line, lineWidth, alignment, size, left, width, lineHeight);
                    lineWidth = 0;
                    gap = 0;
                }
                // A word wider than the whole line is cut into the longest pieces that fit, each
                // on a line of its own, because the line is already empty here. Cutting stops at
                // one character even if that character is still too wide.
                while (token.Width > width && token.Text.Length > 1)
                {
                    int fit = FitLength(token.Text, size, token.Bold, width);
                    var part = new Token { Text = token.Text.Substring(0, fit), Style = token.Style, Bold = token.Bold, Target = token.Target };
                    part.Width = _measurer.Measure(part.Text, size, part.Bold);
                    line.Add(part);
                    Flush(line, part.Width, alignment, size, left, width, lineHeight);
                    token.Text = token.Text.Substring(fit);
                    token.Width = _measurer.Measure(token.Text, size, token.Bold);
                }
                line.Add(token);
                lineWidth += gap + token.Width;
            }
            if (line.Count > 0)
            {
                Flush(line, lineWidth, alignment, size, left, width, lineHeight);
            }
        }

        /// <summary>
        /// Shortens the text one character at a time from the end until the prefix fits. It returns
        /// at least 1 and calls Measure once per step.
        /// </summary>
        int FitLength(string text, double size, bool bold, double width)
        {
            int fit = text.Length;
            while (fit > 1 && _measurer.Measure(text.Substring(0, fit), size, bold) > width)
            {
                fit--;
            }
            return fit;
        }

        string Dots(double width, double size)
        {
            // The width of a dot is kept at 0.1 or more so the division below can never be by
            // zero. A blank always has at least 3 dots; if a dot measures 3 points, a width of 120
            // gives 40 dots.
            double dot = Math.Max(0.1, _measurer.Measure(".", size, false));
            return new string('.', Math.Max(3, (int)Math.Floor(width / dot)));
        }

        void Flush(List<Token> line, double lineWidth, Alignment alignment, double size, double left,
            double width, double lineHeight)
        {
            // Space is checked for each line, so a paragraph can break across pages between any
            // two of its lines.
            EnsureSpace(lineHeight);
            double x = left;
            if (alignment == Alignment.Center)
            {
                // Clamped to zero, so a line wider than the column starts at the left edge and
                // does not start left of it.
                x += Math.Max(0, (width - lineWidth) / 2);
            }
            else if (alignment == Alignment.Right)
            {
                x += Math.Max(0, width - lineWidth);
            }
            for (int i = 0; i < line.Count; i++)
            {
                Token token = line[i];
                // The first token of a line never gets a leading space, whatever its SpaceBefore
                // says.
                if (i > 0 && token.SpaceBefore)
                {
                    x += _measurer.Measure(" ", size, token.Bold);
                }
                _page.Items.Add(new ActPageItem
                {
                    Kind = ActItemKind.Text, X = x, Y = _y, Width = token.Width, Height = lineHeight,
                    Text = token.Text, Size = size, Bold = token.Bold, Style = token.Style, Target = token.Target
                });
                x += token.Width;
            }
            _y += lineHeight;
            // Clears the list the caller passed in, so the caller can go on filling the same list
            // for the next line.
            line.Clear();
        }

        // Таблица
        // ------------------------------------------------------------------

        void Table(ActModel act, ActFormTable definition)
        {
            // A Table line whose reference matches no table in the template draws nothing.
            if (definition == null)
            {
                return;
            }
            IList<string> columns = definition.Columns;
            double[] widths = ColumnWidths(columns);
            ActTableModel data = act.GetTable(definition.Key);
            var rows = new List<List<string>>();
            if (data != null)
            {
                foreach (ActTableRowModel row in data.Rows)
                {
                    rows.Add(row.Cells);
                }
            }
            // When the act has no rows for this table, three empty rows are drawn so there is
            // space to write in by hand. If the act has at least one row, only its own rows are
            // drawn.
            while (rows.Count < 3 && (data == null || data.Rows.Count == 0))
            {
                rows.Add(new List<string>());
            }
            _y += 4;
            double top = _y;
            // The outer frame is added to the page where the table starts, even when the rows go
            // on to later pages.
            ActPage startPage = _page;
            HeaderRow(columns, widths);
            foreach (List<string> row in rows)
            {
                var lines = new List<List<string>>();
                // Smallest row height: one table line of 12.42 points plus 6 of padding.
                double height = 18.42;
                for (int i = 0; i < columns.Count; i++)
                {
                    // The 7 points taken off are the 3.5-point padding on each side that Cell
                    // uses. Missing cells are drawn empty, and cells beyond the column count are
                    // ignored.
                    List<string> cell = Wrap(i < row.Count ? row[i] : string.Empty, TableSize, false, widths[i] - 7);
                    lines.Add(cell);
                    // A cell that wraps to 2 lines needs 2 × 9 × 1.38 + 6 = 30.84 points, and the
                    // tallest cell sets the height of the row.
                    height = Math.Max(height, cell.Count * TableSize * LineFactor + 6);
                }
                // A row that would cross the bottom margin moves to a new page, and the header is
                // drawn again above it.
                if (_y + height > PageHeight - MarginBottom)
                {
                    NewPage();
                    HeaderRow(columns, widths);
                }
                DrawRow(lines, widths, height, false, ActTextStyle.Value);
            }
            // When the table went on to other pages, the frame on the first page reaches down to
            // its bottom margin.
            double bottom = _page == startPage ? _y : PageHeight - MarginBottom;
            startPage.Items.Add(new ActPageItem
            {
                Kind = ActItemKind.Frame, X = MarginLeft, Y = top, Width = ContentWidth, Height = bottom - top,
                Weight = 0, Target = TableTarget + definition.Key
            });
            _y += 8;
        }

        /// <summary>
        /// A column named "Group: Name" goes under a spanning group cell. Neighbouring columns with
        /// the same group share that cell, so "Мярка: ед." and "Мярка: к-во" give one "Мярка" cell
        /// over two name cells. Columns with no group get one cell of full header height.
        /// </summary>
        void HeaderRow(IList<string> columns, double[] widths)
        {
            var groups = new string[columns.Count];
            var names = new string[columns.Count];
            bool groupRow = false;
            for (int i = 0; i < columns.Count; i++)
            {
                int split = columns[i].IndexOf(": ", StringComparison.Ordinal);
                groups[i] = split > 0 ? columns[i].Substring(0, split).Trim() : null;
                names[i] = split > 0 ? columns[i].Substring(split + 2).Trim() : columns[i];
                groupRow |= groups[i] != null;
            }
            // Same as TableSize × LineFactor, 9 × 1.38.
            const double lineHeight = 12.42;
            double nameHeight = TableSize * LineFactor + 6;
            var lines = new List<List<string>>();
            double height = nameHeight;
            for (int i = 0; i < columns.Count; i++)
            {
                lines.Add(Wrap(names[i], TableSize, true, widths[i] - 7));
                height = Math.Max(height, lines[i].Count * lineHeight + 6);
            }
            double group = groupRow ? lineHeight + 6 : 0;
            // Keeps space for the header and one more table line, so the header is not left alone
            // at the bottom of a page.
            EnsureSpace(group + height + lineHeight + 6);
            double x = MarginLeft;
            double top = _y;
            for (int i = 0; i < columns.Count; i++)
            {
                if (groups[i] == null)
                {
                    Cell(x, top, widths[i], group + height, lines[i], true, ActTextStyle.Normal, true);
                }
                else
                {
                    // A group cell is drawn only where a run of equal groups begins, and it is as
                    // wide as all the columns in that run. If the same group comes back after
                    // other columns, it gets a second cell.
                    if (i == 0 || groups[i - 1] != groups[i])
                    {
                        double span = 0;
                        int end = i;
                        while (end < columns.Count && groups[end] == groups[i])
                        {
                            span += widths[end];
                            end++;
                        }
                        Cell(x, top, span, group, new List<string> { groups[i] }, true, ActTextStyle.Normal, true);
                    }
                    Cell(x, top + group, widths[i], height, lines[i], true, ActTextStyle.Normal, true);
                }
                x += widths[i];
            }
            // Leaves the cursor under the header. Cell does not move it.
            _y = top + group + height;
        }

        void DrawRow(List<List<string>> cells, double[] widths, double height, bool bold, ActTextStyle style)
        {
            double x = MarginLeft;
            for (int i = 0; i < cells.Count; i++)
            {
                Cell(x, _y, widths[i], height, cells[i], bold, style, false);
                x += widths[i];
            }
            _y += height;
        }

        /// <summary>
        /// Draws a 0.5-weight border and then the lines, one table line apart. Centered cells are
        /// centered both ways with at least 3 points at the top and 3.5 at the side. Other cells
        /// start at the top left with that padding.
        /// </summary>
        void Cell(double x, double y, double width, double height, List<string> lines, bool bold, ActTextStyle style, bool centered)
        {
            _page.Items.Add(new ActPageItem { Kind = ActItemKind.Frame, X = x, Y = y, Width = width, Height = height, Weight = 0.5 });
            double lineHeight = TableSize * LineFactor;
            double textY = centered ? y + Math.Max(3, (height - lines.Count * lineHeight) / 2) : y + 3;
            foreach (string line in lines)
            {
                double w = _measurer.Measure(line, TableSize, bold);
                _page.Items.Add(new ActPageItem
                {
                    Kind = ActItemKind.Text,
                    X = centered ? x + Math.Max(3.5, (width - w) / 2) : x + 3.5,
                    Y = textY, Width = w, Height = lineHeight, Text = line, Size = TableSize, Bold = bold, Style = style
                });
                textY += lineHeight;
            }
        }

        /// <summary>
        /// Gives each column a weight from keywords in its lowercased name, including any group
        /// prefix, and shares the content width in proportion. Weights 0.55, 3.2, 1.15 and 1.6
        /// (total 6.5) give about 41.1, 238.9, 85.9 and 119.5 points.
        /// </summary>
        double[] ColumnWidths(IList<string> columns)
        {
            var weights = new double[columns.Count];
            double total = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                string name = columns[i].ToLowerInvariant();
                if (name.StartsWith("№", StringComparison.Ordinal))
                {
                    weights[i] = columns.Count <= 3 ? 1.2 : 0.55;
                }
                else if (name.Contains("наименование") || name.Contains("конструкции и смр") || name.Contains("водещи машини"))
                {
                    weights[i] = 3.2;
                }
                else if (name.Contains("забележка") || name.Contains("оценка"))
                {
                    weights[i] = 1.6;
                }
                else
                {
                    weights[i] = 1.15;
                }
                total += weights[i];
            }
            var widths = new double[columns.Count];
            int wide = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                widths[i] = ContentWidth * weights[i] / total;
                // When widths are equal, the first widest column is kept.
                if (widths[i] > widths[wide])
                {
                    wide = i;
                }
            }
            // Each other column grows to fit its longest header word in bold plus 9 points. The
            // extra width is taken from the widest column, but only while that column stays wider
            // than 120 points.
            for (int i = 0; i < columns.Count; i++)
            {
                if (i == wide)
                {
                    continue;
                }
                int split = columns[i].IndexOf(": ", StringComparison.Ordinal);
                string name = split > 0 ? columns[i].Substring(split + 2) : columns[i];
                double need = 0;
                foreach (string part in name.Split(' '))
                {
                    need = Math.Max(need, _measurer.Measure(part, TableSize, true) + 9);
                }
                if (need > widths[i] && widths[wide] - (need - widths[i]) > ShortDots)
                {
                    widths[wide] -= need - widths[i];
                    widths[i] = need;
                }
            }
            return widths;
        }

        /// <summary>
        /// Breaks text at '\n', then wraps each part greedily by words and cuts words that are too
        /// long with FitLength. Every part ends with its current line, even if empty, so empty or
        /// null text gives one empty string.
        /// </summary>
        List<string> Wrap(string text, double size, bool bold, double width)
        {
            var result = new List<string>();
            foreach (string part in (text ?? string.Empty).Split('\n'))
            {
                var line = new StringBuilder();
                foreach (string word in part.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string rest = word;
                    while (rest.Length > 0)
                    {
                        string candidate = line.Length == 0 ? rest : line + " " + rest;
                        if (_measurer.Measure(candidate, size, bold) <= width)
                        {
                            line.Length = 0;
                            line.Append(candidate);
                            rest = string.Empty;
                        }
                        else if (line.Length > 0)
                        {
                            result.Add(line.ToString());
                            line.Length = 0;
                        }
                        else
                        {
                            int fit = FitLength(rest, size, bold, width);
                            result.Add(rest.Substring(0, fit));
                            rest = rest.Substring(fit);
                        }
                    }
                }
                result.Add(line.ToString());
            }
            return result;
        }

        void Sketch(SketchModel sketch, string key, string caption)
        {
            double width = ContentWidth;
            // The sketch's Width and Height are taken as millimetres. The sketch is shown at
            // natural size when it is narrower than the column; otherwise it is scaled to the
            // content width and keeps its aspect ratio. A sketch of 100 × 50 mm is drawn at about
            // 283.5 × 141.7 points.
            double height = sketch != null ? width * sketch.Height / sketch.Width : 60 * PointsPerMm;
            if (sketch != null && sketch.Width * PointsPerMm < width)
            {
                width = sketch.Width * PointsPerMm;
                height = sketch.Height * PointsPerMm;
            }
            // 841.89 − 48 − 50 − 40 = 703.89 points. A taller sketch is scaled down in both
            // directions to this height.
            double maxHeight = PageHeight - MarginTop - MarginBottom - 40;
            if (height > maxHeight)
            {
                width *= maxHeight / height;
                height = maxHeight;
            }
            var captionLines = string.IsNullOrEmpty(caption) ? new List<string>()
                : Wrap(caption, SmallSize, false, ContentWidth);
            _y += 4;
            // The sketch and its caption are kept on one page.
            EnsureSpace(height + captionLines.Count * SmallSize * LineFactor + 6);
            _page.Items.Add(new ActPageItem
            {
                Kind = ActItemKind.Sketch, X = MarginLeft + (ContentWidth - width) / 2, Y = _y,
                Width = width, Height = height, Sketch = sketch, Target = key != null ? SketchTarget + key : null
            });
            _y += height + 3;
            foreach (string line in captionLines)
            {
                double w = _measurer.Measure(line, SmallSize, false);
                _page.Items.Add(new ActPageItem
                {
                    Kind = ActItemKind.Text, X = MarginLeft + Math.Max(0, (ContentWidth - w) / 2), Y = _y,
                    Width = w, Height = SmallSize * LineFactor, Text = line, Size = SmallSize, Style = ActTextStyle.Muted
                });
                _y += SmallSize * LineFactor;
            }
            _y += 6;
        }

        /// <summary>
        /// Линиите за подписите: за всеки подписващ етикет, линия и името в скоби,
        /// когато полето му е попълнено.
        /// </summary>
        void Signatures(ActFormLine line, ActModel act)
        {
            // Each signer takes one row of 10.5 × 1.9 = 19.95 points.
            const double row = BodySize * 1.9;
            _y += 8;
            // Keeps space for the label and every signer, so the whole block tends to start
            // together. Each signer is checked again below.
            EnsureSpace(row * (line.Signers.Count + 1));
            if (line.Label.Length > 0)
            {
                Paragraph(new List<Token> { Word(line.Label.EndsWith(":", StringComparison.Ordinal) ? line.Label : line.Label + ":",
                    ActTextStyle.Normal, false, null) }, Alignment.Left, BodySize);
            }
            foreach (ActFormSigner signer in line.Signers)
            {
                EnsureSpace(row);
                double x = MarginLeft + 24;
                string label = signer.Label + ".";
                AddText(label, x, _y + 4, BodySize, false, ActTextStyle.Normal, null);
                // The dotted line starts at least 22 points after the label's start. The name in
                // brackets goes 156 points further, just past the 150-point dots.
                x += Math.Max(22, _measurer.Measure(label, BodySize, false) + 6);
                AddText(Dots(150, BodySize), x, _y + 4, BodySize, false, ActTextStyle.Empty, null);
                x += 156;
                // A signer without a field, or whose field is empty, gets no name in brackets.
                string name = signer.Field.Length > 0 ? SignName(act.GetField(signer.Field)) : string.Empty;
                if (name.Length > 0)
                {
                    AddText("(" + name + ")", x, _y + 4, BodySize, false, ActTextStyle.Value, signer.Field);
                }
                _y += row;
            }
            _y += 4;
        }

        /// <summary>
        /// Draws a 250-point dotted line against the right margin, with the caption wrapped and
        /// centered below it in small muted text. The space above equals TitleSize, 14 points.
        /// </summary>
        void Signature(string caption)
        {
            double width = 250;
            const double row = BodySize * LineFactor;
            const double gap = TitleSize;
            List<string> lines = Wrap(caption, SmallSize, false, width);
            _y += gap;
            EnsureSpace(row + lines.Count * SmallSize * LineFactor + 4);
            double x = MarginLeft + ContentWidth - width;
            AddText(Dots(width, BodySize), x, _y, BodySize, false, ActTextStyle.Empty, null);
            _y += row;
            foreach (string line in lines)
            {
                double w = _measurer.Measure(line, SmallSize, false);
                AddText(line, x + Math.Max(0, (width - w) / 2), _y, SmallSize, false, ActTextStyle.Muted, null);
                _y += SmallSize * LineFactor;
            }
            _y += 4;
        }

        /// <summary>
        /// Името в кръглите скоби под подписа — първият ред до първата запетая
        /// и до „ — “, най-много 80 знака.
        /// </summary>
        public static string SignName(string value)
        {
            string name = (value ?? string.Empty).Split('\n')[0].Trim();
            int comma = name.IndexOf(',');
            if (comma > 0)
            {
                // "Name Surname, engineer" becomes "Name Surname". A comma at position 0 is not
                // cut.
                name = name.Substring(0, comma);
            }
            int dash = name.IndexOf(" — ", StringComparison.Ordinal);
            if (dash > 0)
            {
                // After the comma cut, "Name — site" also keeps only "Name". The dash must have
                // spaces on both sides.
                name = name.Substring(0, dash);
            }
            name = name.Trim();
            return name.Length > 80 ? name.Substring(0, 80) : name;
        }

        /// <summary>
        /// Adds a single line with no wrapping at the given point. Its width comes from the
        /// measurer.
        /// </summary>
        void AddText(string text, double x, double y, double size, bool bold, ActTextStyle style, string target)
        {
            _page.Items.Add(new ActPageItem
            {
                Kind = ActItemKind.Text, X = x, Y = y, Width = _measurer.Measure(text, size, bold), Height = size * LineFactor,
                Text = text, Size = size, Bold = bold, Style = style, Target = target
            });
        }

        void NewPage()
        {
            _page = new ActPage();
            _pages.Add(_page);
            // Each new page starts at the top margin, and it becomes the target of all later
            // items.
            _y = MarginTop;
        }

        void EnsureSpace(double height)
        {
            // Starts a new page when the height would cross the bottom margin, unless the cursor
            // is still within a point of the top margin. Content taller than a whole page is then
            // drawn as it is instead of opening blank pages without end.
            if (_y + height > PageHeight - MarginBottom && _y > MarginTop + 1)
            {
                NewPage();
            }
        }
    }
}

/*
 * Paints what the editor shows for each visible line: the current-line and runtime-error
 * backgrounds, find hits, syntax-colored text and wavy diagnostic marks. All of it is read fresh
 * from the ScriptEditor on every render. OnRender walks the visible lines top to bottom and places
 * everything with the text box's own character rectangles, so the drawing lines up with the box's
 * layout and caret. When the box cannot yet report its visible range, LayerRetry queues a limited
 * number of re-renders, and a successful render resets that count. LineText cuts one line out of
 * the full text without its line break.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SysaRio;

namespace SysaRioView
{
    /// <summary>
    /// Слоят под текстовото поле: фон на текущия ред и на реда с грешка при изпълнение,
    /// намерените при търсене, оцветеният текст и диагностиките като вълнички.
    /// Рисуват се само редовете в обхвата [първи видим … последен видим].
    /// </summary>
    internal sealed class EditorTextLayer : FrameworkElement
    {
        private readonly ScriptEditor _editor;
        public EditorTextLayer(ScriptEditor editor)
        {
            _editor = editor;
            // The layer takes no mouse input, so clicks fall through to the text box; clipping
            // keeps long lines from drawing past the layer's edge.
            IsHitTestVisible = false;
            ClipToBounds = true;
            SnapsToDevicePixels = true;
        }

        protected override void OnRender(DrawingContext context)
        {
            var box = _editor.Box;
            if (box.ActualWidth <= 0 || box.ActualHeight <= 0) return;
            var first = box.GetFirstVisibleLineIndex();
            var last = LayerRetry.LastLine(box);
            // A negative first line or an inverted range means the box's layout is not ready yet,
            // so a re-render is queued instead of drawing an empty frame.
            if (first < 0 || last < first) { LayerRetry.Schedule(this); return; }
            // Clears the attempt count so a later layout hiccup again gets its full set of
            // retries.
            LayerRetry.Done(this);
            var text = _editor.CurrentText;
            var spans = _editor.Spans;
            var caretLine = box.GetLineIndexFromCharacterIndex(box.CaretIndex);
            var hasSelection = box.SelectionLength > 0;
            var mode = TextOptions.GetTextFormattingMode(box);
            var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            // Спановете са сортирани по начало; движим указател напред с поредния видим ред,
            // така кадърът е линеен вместо квадратичен.
            var spanCursor = 0;

            for (var line = first; line <= last; line++)
            {
                var lineStart = box.GetCharacterIndexFromLineIndex(line);
                if (lineStart < 0 || lineStart > text.Length) continue;
                var origin = box.GetRectFromCharacterIndex(lineStart);
                if (origin.IsEmpty) continue;
                var band = new Rect(0, origin.Top, ActualWidth, origin.Height);
                // The current-line band appears only with no selection and focus inside the box,
                // so it never covers the selection highlight.
                if (line == caretLine && !hasSelection && box.IsKeyboardFocusWithin)
                    context.DrawRectangle(SyntaxColors.CurrentLine, null, band);
                // RuntimeErrorLine is 1-based while line is 0-based; the error band is drawn after
                // the caret band, so it wins when both apply.
                if (_editor.RuntimeErrorLine == line + 1)
                    context.DrawRectangle(SyntaxColors.ErrorLine, null, band);

                var lineText = LineText(text, lineStart);
                // Намереното в този ред се боядисва.
                foreach (var match in _editor.FindMatches)
                {
                    // Matches are (start, length) pairs. One that ends before this line or starts
                    // past its end is skipped, and one that spans lines is clipped and painted
                    // part by part. Example: match (10, 5) on a line starting at 12 with 20
                    // characters paints 12 to 15.
                    if (match.Key + match.Value <= lineStart || match.Key > lineStart + lineText.Length) continue;
                    var a = box.GetRectFromCharacterIndex(System.Math.Max(match.Key, lineStart));
                    var b = box.GetRectFromCharacterIndex(System.Math.Min(match.Key + match.Value, lineStart + lineText.Length));
                    if (!a.IsEmpty && !b.IsEmpty)
                        context.DrawRectangle(SyntaxColors.FindMatch, null,
                            new Rect(a.Left, origin.Top, System.Math.Max(2, b.Left - a.Left), origin.Height));
                }
                if (lineText.Length > 0)
                {
                    // The box's font size, formatting mode and DPI are used so the glyph widths
                    // match where the box puts its caret and selection.
                    var formatted = new FormattedText(lineText, System.Globalization.CultureInfo.CurrentUICulture,
                        FlowDirection.LeftToRight, _editor.TextTypeface, box.FontSize,
                        SyntaxColors.Ink, null, mode, dpi);
                    while (spanCursor < spans.Count && spans[spanCursor].End <= lineStart) spanCursor++;
                    // A span can cross a line end. It is clipped to this line, and the cursor
                    // stays on it so the next line colors the rest.
                    for (var s = spanCursor; s < spans.Count && spans[s].Start < lineStart + lineText.Length; s++)
                    {
                        var span = spans[s];
                        var from = System.Math.Max(span.Start, lineStart);
                        var to = System.Math.Min(span.End, lineStart + lineText.Length);
                        if (to <= from) continue;
                        formatted.SetForegroundBrush(SyntaxColors.For(span.Kind), from - lineStart, to - from);
                        if (SyntaxColors.IsStrong(span.Kind))
                            formatted.SetFontWeight(FontWeights.Medium, from - lineStart, to - from);
                    }
                    context.DrawText(formatted, origin.TopLeft);
                }
                // Squiggles are drawn after the text so they sit on top of it.
                DrawDiagnostics(context, box, lineStart, lineText.Length, origin);
            }
        }

        /// <summary>
        /// Диагностиките — вълничка точно под целта.
        /// </summary>
        private void DrawDiagnostics(DrawingContext context, TextBox box, int lineStart, int lineLength, Rect origin)
        {
            foreach (var diag in _editor.Diagnostics)
            {
                // A diagnostic with a column of zero or less has no place on the line and gets no
                // squiggle.
                if (diag.Column <= 0) continue;
                var from = diag.Offset;
                // A zero or negative length counts as one character, so a point problem still gets
                // a mark.
                var to = diag.Offset + System.Math.Max(1, diag.Length);
                if (to <= lineStart || from > lineStart + lineLength) continue;
                from = System.Math.Max(from, lineStart);
                to = System.Math.Min(to, lineStart + lineLength);
                var a = box.GetRectFromCharacterIndex(from);
                var b = to > from ? box.GetRectFromCharacterIndex(to) : Rect.Empty;
                if (a.IsEmpty) continue;
                // When there is no usable end rectangle, one character width is used; the mark is
                // then at least 4 units wide.
                var width = !b.IsEmpty && b.Left > a.Left ? b.Left - a.Left : _editor.CharWidth;
                var pen = diag.Severity == DiagnosticSeverity.Error ? SyntaxColors.ErrorPen : SyntaxColors.WarningPen;
                // The baseline sits 1.5 above the line's bottom and the peaks rise 2 above that,
                // so the mark stays inside the line band.
                DrawSquiggle(context, pen, a.Left, a.Left + System.Math.Max(width, 4), origin.Bottom - 1.5);
            }
        }

        /// <summary>Вълничка: равни зигзагчета между двете точки.</summary>
        private static void DrawSquiggle(DrawingContext context, Pen pen, double from, double to, double y)
        {
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(from, y), false, false);
                var up = true;
                // Steps 2 units along x and alternates between y - 2 and y; the 0.1 tolerance
                // absorbs rounding. Example: from 10 to 18 gives points at 12, 14, 16 and 18.
                for (var x = from + 2; x <= to + 0.1; x += 2)
                {
                    ctx.LineTo(new Point(x, up ? y - 2 : y), true, true);
                    up = !up;
                }
            }
            geometry.Freeze();
            context.DrawGeometry(null, pen, geometry);
        }

        /// <summary>Текстът на ред без краен CR/LF.</summary>
        internal static string LineText(string text, int start)
        {
            // Scans until CR, LF or the end of the text; a start equal to the text length yields
            // an empty string.
            var end = start;
            while (end < text.Length && text[end] != '\r' && text[end] != '\n') end++;
            return text.Substring(start, end - start);
        }
    }

    /// <summary>
    /// Първият OnRender понякога се случва, когато полето още не знае коя линия е първа.
    /// Тогава изчертаването се опитва пак след превъртане на dispatcher-а, с краен брой опити.
    /// </summary>
    internal static class LayerRetry
    {
        /// <summary>
        /// Elements that already have a re-render queued, so each element waits on at most one at a
        /// time.
        /// </summary>
        private static readonly HashSet<UIElement> Pending = new HashSet<UIElement>();
        private static readonly Dictionary<UIElement, int> Attempts = new Dictionary<UIElement, int>();

        public static void Schedule(UIElement element)
        {
            // After three queued attempts with no successful render, nothing more is queued until
            // Done clears the count.
            if (Attempts.TryGetValue(element, out var done) && done >= 3) return;
            if (!Pending.Add(element)) return;
            // done is 0 when there is no entry, so the first call records 1.
            Attempts[element] = done + 1;
            // Loaded priority runs after layout, by which time the box normally knows its visible
            // lines.
            element.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Action(() =>
            {
                Pending.Remove(element);
                // An element that is no longer loaded is not invalidated.
                if ((element as FrameworkElement)?.IsLoaded == true) element.InvalidateVisual();
            }));
        }

        public static void Done(UIElement element) => Attempts.Remove(element);

        /// <summary>
        /// Clamped to LineCount - 1 so the render loops never ask for a line past the end.
        /// </summary>
        public static int LastLine(TextBox box) => System.Math.Min(box.GetLastVisibleLineIndex(), box.LineCount - 1);
    }
}

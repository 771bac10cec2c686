/*
 * Draws the margin beside the script box: right-aligned numbers for the visible lines, with the
 * caret line in its own color, and a dot for each line found in the editor's ErrorLines. Like the
 * text layer, it places each row with the box's character rectangles and uses LayerRetry while the
 * visible lines are unknown. A left click finds the line at the pointer's height and selects that
 * line in the box.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SysaRio;

namespace SysaRioView
{
    /// <summary>
    /// Гутърът на редактора: номерата на видимите редове и точките за грешка или предупреждение
    /// по ред. Кликът върху номер селектира целия ред.
    /// </summary>
    internal sealed class EditorGutter : FrameworkElement
    {
        private readonly ScriptEditor _editor;

        public EditorGutter(ScriptEditor editor)
        {
            _editor = editor;
            ClipToBounds = true;
            SnapsToDevicePixels = true;
            Cursor = Cursors.Arrow;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Room for at least three digits, growing with the line count: 12500 lines gives 5
            // digits, so 5 * CharWidth + 26, which leaves space for the dot and padding.
            var digits = Math.Max(3, _editor.Box.LineCount.ToString(CultureInfo.InvariantCulture).Length);
            return new Size(digits * _editor.CharWidth + 26, 0);
        }

        protected override void OnRender(DrawingContext context)
        {
            var box = _editor.Box;
            // A transparent fill makes the whole margin hit-testable, so clicks between numbers
            // still arrive.
            context.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            var first = box.GetFirstVisibleLineIndex();
            var last = LayerRetry.LastLine(box);
            if (first < 0 || last < first) { LayerRetry.Schedule(this); return; }
            LayerRetry.Done(this);
            var caretLine = box.GetLineIndexFromCharacterIndex(box.CaretIndex);
            var errors = _editor.ErrorLines;
            var mode = TextOptions.GetTextFormattingMode(box);
            var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            for (var line = first; line <= last; line++)
            {
                var lineStart = box.GetCharacterIndexFromLineIndex(line);
                if (lineStart < 0) continue;
                var origin = box.GetRectFromCharacterIndex(lineStart);
                if (origin.IsEmpty) continue;
                var number = new FormattedText((line + 1).ToString(CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture, FlowDirection.LeftToRight, _editor.TextTypeface,
                    box.FontSize, line == caretLine ? SyntaxColors.CurrentLineNumber : SyntaxColors.LineNumber,
                    null, mode, dpi);
                // Numbers are right-aligned 10 units from the margin's right edge.
                context.DrawText(number, new Point(ActualWidth - 10 - number.Width, origin.Top));
                // ErrorLines is keyed by 1-based line number and gives the severity of the dot.
                if (errors.TryGetValue(line + 1, out var severity))
                    context.DrawEllipse(severity == DiagnosticSeverity.Error
                        ? SyntaxColors.ErrorMarker : SyntaxColors.WarningMarker,
                        null, new Point(7, origin.Top + origin.Height / 2), 3.2, 3.2);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var box = _editor.Box;
            var point = e.GetPosition(this);
            // The click's y is used directly in box coordinates with x fixed near the box's left
            // edge; true snaps to the nearest character, so a click on a short line still
            // resolves.
            var index = box.GetCharacterIndexFromPoint(new Point(4, point.Y), true);
            if (index < 0) return;
            var line = box.GetLineIndexFromCharacterIndex(index);
            var lineStart = box.GetCharacterIndexFromLineIndex(line);
            // Focus comes before Select so the selection shows as active.
            box.Focus();
            box.Select(lineStart, box.GetLineLength(line));
            e.Handled = true;
        }
    }
}

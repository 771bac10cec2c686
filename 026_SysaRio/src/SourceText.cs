/*
 * Holds the script text and a table of line-start offsets built once in the constructor.
 * GetPosition binary-searches that table to turn an offset into line and column, and GetLine and
 * Substring cut text by the same offsets, so all three agree with each other.
 */
using System;
using System.Collections.Generic;

namespace SysaRio
{
    /// <summary>
    /// Изходен текст с началата на редовете за бързо превеждане между отмествания и
    /// ред:колона (1 базиран ред и 1 базирана колона в UTF-16 знаци).
    /// </summary>
    public sealed class SourceText
    {
        private readonly string _text;
        private readonly List<int> _lineStarts = new List<int>();

        public SourceText(string text)
        {
            _text = text ?? string.Empty;
            // A leading byte-order mark is removed, so offset 0 is the first real character and
            // every column counts from there.
            if (_text.Length > 0 && _text[0] == '\uFEFF')
            {
                _text = _text.Substring(1);
            }

            _lineStarts.Add(0);
            for (int i = 0; i < _text.Length; i++)
            {
                char c = _text[i];
                // \r\n, a lone \r and a lone \n each end one line; for \r\n the index skips the
                // \n, so "a\r\nb" yields starts 0 and 3.
                if (c == '\r')
                {
                    if (i + 1 < _text.Length && _text[i + 1] == '\n')
                    {
                        i++;
                    }

                    _lineStarts.Add(i + 1);
                }
                else if (c == '\n')
                {
                    _lineStarts.Add(i + 1);
                }
            }
        }

        /// <summary>Текстът без BOM.</summary>
        public string Text
        {
            get { return _text; }
        }

        public int Length
        {
            get { return _text.Length; }
        }

        public int LineCount
        {
            // Text that ends in a newline counts a final empty line.
            get { return _lineStarts.Count; }
        }

        /// <summary>Изчислява 1 базираните ред и колона за отместване 0 базирано.</summary>
        public void GetPosition(int offset, out int line, out int column)
        {
            // Out-of-range offsets are clamped, so the end of the text maps to the position just
            // past the last character.
            offset = Math.Max(0, Math.Min(offset, _text.Length));
            int low = 0;
            int high = _lineStarts.Count - 1;
            while (low < high)
            {
                int mid = (low + high + 1) / 2;
                if (_lineStarts[mid] <= offset)
                {
                    low = mid;
                }
                else
                {
                    high = mid - 1;
                }
            }

            line = low + 1;
            column = offset - _lineStarts[low] + 1;
        }

        /// <summary>Текстът на 1 базирания ред без крайния знак за нов ред.</summary>
        public string GetLine(int line)
        {
            // A line outside 1..LineCount gives empty text rather than an exception.
            if (line < 1 || line > _lineStarts.Count)
            {
                return string.Empty;
            }

            int start = _lineStarts[line - 1];
            int end = line < _lineStarts.Count ? _lineStarts[line] : _text.Length;
            while (end > start && (_text[end - 1] == '\n' || _text[end - 1] == '\r'))
            {
                end--;
            }

            return _text.Substring(start, end - start);
        }

        /// <summary>Фрагментът със зададеното отместване и дължина, ограничен до текста.</summary>
        public string Substring(int start, int length)
        {
            // Both start and length are clamped, so any request returns a fragment, possibly an
            // empty one.
            start = Math.Max(0, Math.Min(start, _text.Length));
            length = Math.Max(0, Math.Min(length, _text.Length - start));
            return _text.Substring(start, length);
        }
    }
}

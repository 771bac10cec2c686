/*
 * Token and text-part records for script text: a token keeps its kind, text, position, a number
 * and optional parts, each either literal or expression, with a start and an end.
 */
namespace SysaRio
{
    using System.Collections.Generic;

    public sealed class TextPart
    {
        public bool IsExpression { get; set; }
        public string Literal { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
    }

    public sealed class Token
    {
        public TokenKind Kind { get; set; }
        public string Text { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }
        public bool IsUpper { get; set; }
        public double Number { get; set; }
        public List<TextPart> Parts { get; set; }

        /// <summary>
        /// One past the last character, so Offset 10 and Length 3 give 13.
        /// </summary>
        public int End { get { return Offset + Length; } }

        /// <summary>
        /// Needs a Word token with IsUpper set and an exact, case-sensitive text match; IsName is
        /// the same Word test with IsUpper clear.
        /// </summary>
        public bool IsWord(string word)
        {
            return Kind == TokenKind.Word && IsUpper && Text == word;
        }

        public bool IsName { get { return Kind == TokenKind.Word && !IsUpper; } }

        public override string ToString() { return Kind + " " + Text; }
    }
}

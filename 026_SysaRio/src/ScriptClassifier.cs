/*
 * Colours a script by running the lexer and mapping tokens to syntax kinds. The public Classify
 * tokenizes the whole text, and the private Classify walks the tokens. Inside that walk, WordKind
 * picks a word's kind, ColumnEnd merges a bracketed column name into one span, and AddText splits
 * quoted text around embedded expressions. AddText tokenizes and classifies those expressions
 * again by recursion. Spans always use offsets into the original text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    // A syntax colourer, not a checker: it never reads the values.
    public static class ScriptClassifier
    {
        public static List<ClassifiedSpan> Classify(string text)
        {
            List<ClassifiedSpan> spans = new List<ClassifiedSpan>();
            SourceText source = new SourceText(text ?? string.Empty);
            // Diagnostics go to a fresh list that is dropped, so malformed input still yields
            // spans, with bad tokens coloured as errors.
            List<Token> tokens = Lexer.Tokenize(source, new List<ScriptDiagnostic>());
            Classify(source, tokens, spans);
            return spans;
        }

        private static void Classify(SourceText source, List<Token> tokens, List<ClassifiedSpan> spans)
        {
            // Tokens not named in the switch, such as parentheses and operators, get no span.
            for (int i = 0; i < tokens.Count; i++)
            {
                Token token = tokens[i];
                switch (token.Kind)
                {
                    case TokenKind.NewLine:
                    case TokenKind.EndOfFile:
                        break;
                    case TokenKind.Word:
                        spans.Add(new ClassifiedSpan(token.Offset, token.Length, WordKind(tokens, i)));
                        break;
                    case TokenKind.Number:
                    case TokenKind.Code:
                        spans.Add(new ClassifiedSpan(token.Offset, token.Length, SyntaxKind.Number));
                        break;
                    case TokenKind.Text:
                        AddText(source, token, spans);
                        break;
                    case TokenKind.Comment:
                        spans.Add(new ClassifiedSpan(token.Offset, token.Length, SyntaxKind.Comment));
                        break;
                    case TokenKind.TightComma:
                    case TokenKind.Unknown:
                        spans.Add(new ClassifiedSpan(token.Offset, token.Length, SyntaxKind.Error));
                        break;
                    case TokenKind.LeftBracket:
                        // A valid column becomes one span up to its ], e.g. [Етаж 1], and i jumps
                        // to the ] so those tokens are not coloured again; otherwise the [ gets no
                        // span and the following tokens are classified one by one.
                        int end = ColumnEnd(tokens, i);
                        if (end > i)
                        {
                            spans.Add(new ClassifiedSpan(token.Offset, tokens[end].End - token.Offset, SyntaxKind.Column));
                            i = end;
                        }
                        break;
                }
            }
        }

        // How a word is coloured: a call, a table, a keyword, a field or a plain name.
        private static SyntaxKind WordKind(List<Token> tokens, int index)
        {
            Token token = tokens[index];
            bool call = index + 1 < tokens.Count && tokens[index + 1].Kind == TokenKind.LeftParen;

            // Lower-case words are never keywords, tables or fields: they are a function when
            // followed by ( and a plain name otherwise.
            if (!token.IsUpper)
                return call ? SyntaxKind.Function : SyntaxKind.Name;

            FunctionInfo info;
            // Upper-case words are checked in order: a known function followed by (, then a table,
            // then a keyword; any other word is a field.
            if (call && FunctionCatalog.TryGet(token.Text, out info)) return SyntaxKind.Function;
            if (Keywords.Tables.Contains(token.Text)) return SyntaxKind.Table;
            if (Keywords.All.Contains(token.Text)) return SyntaxKind.Keyword;
            return SyntaxKind.Field;
        }

        // The index of the ] closing a column name opened at the index, or -1.
        private static int ColumnEnd(List<Token> tokens, int open)
        {
            if (open + 1 >= tokens.Count || tokens[open + 1].Kind != TokenKind.Word) return -1;
            if (open > 0)
            {
                Token before = tokens[open - 1];
                // A [ that touches a lower-case word, ) or ] with no gap opens no column.
                if (before.End == tokens[open].Offset &&
                    ((before.Kind == TokenKind.Word && !before.IsUpper) || before.Kind == TokenKind.RightParen || before.Kind == TokenKind.RightBracket))
                    return -1;
            }
            for (int i = open + 1; i < tokens.Count; i++)
            {
                TokenKind kind = tokens[i].Kind;
                if (kind == TokenKind.RightBracket) return i;
                // Only words, numbers, codes, minus signs and dots may sit between the brackets;
                // anything else, including a line break or the end of input, means no column.
                if (kind != TokenKind.Word && kind != TokenKind.Number && kind != TokenKind.Code && kind != TokenKind.Minus && kind != TokenKind.Dot)
                    return -1;
            }
            return -1;
        }

        // A quoted text, with its expression parts coloured as statements.
        private static void AddText(SourceText source, Token token, List<ClassifiedSpan> spans)
        {
            int at = token.Offset;
            // Without parts the whole token is Text. Otherwise, only expression parts lying wholly
            // inside the token are used: the text before each part is Text, and the part is
            // re-tokenized over its own range.
            if (token.Parts != null)
                foreach (TextPart part in token.Parts)
                    if (part.IsExpression && part.Start >= at && part.End <= token.End)
                    {
                        if (part.Start > at) spans.Add(new ClassifiedSpan(at, part.Start - at, SyntaxKind.Text));
                        Classify(source, Lexer.Tokenize(source, part.Start, part.End, new List<ScriptDiagnostic>()), spans);
                        at = part.End;
                    }
            if (token.End > at) spans.Add(new ClassifiedSpan(at, token.End - at, SyntaxKind.Text));
        }
    }
}

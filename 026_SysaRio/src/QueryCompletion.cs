/*
 * Defines the estimate's keywords, each with a description, and the completion offered inside an
 * open quoted subject. Complete calls CompleteSubject once TryFindOpenLiteral has found the quote
 * the caret is in. CompleteSubject builds subject items from SubjectItems and passes them to
 * Result, which filters them by the text typed after the quote.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRio
{
    // Completion for the estimate's statements: what to offer at the cursor, and what it replaces.
    public static partial class QueryCompletion
    {
        // The estimate's own words, each with what it does.
        public static IList<KeyValuePair<string, string>> EstimateKeywords
        { get { return EstimateKeywordList; } }

        private static KeyValuePair<string, string> Pair(string key, string value)
        { return new KeyValuePair<string, string>(key, value); }

        /// <summary>
        /// Complete never reads this array directly; it offers the keywords in
        /// CompletionContext.Keywords, which a caller may fill from EstimateKeywords.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] EstimateKeywordList =
        {
            Pair("ОТ", "откъде: таблица или предмети в кавички - ПЛОЩ ОТ „Плочи*“"),
            Pair("КЪДЕТО", "условие към редовете - КЪДЕТО ВИСОЧИНА > 3"),
            Pair("И", "и двете условия; и предметите - ОТ „Колони*“ И „Шайби*“"),
            Pair("ИЛИ", "едното от условията"),
            Pair("НЕ", "обратното на условието"),
            Pair("СУМА", "сборът по редовете - СУМА ТЕГЛО ОТ АРМИРОВКА"),
            Pair("БРОЙ", "броят редове - БРОЙ ОТ „Колони*“"),
            Pair("СРЕДНО", "средното по редовете"),
            Pair("НАЙ-МАЛКО", "най-малката стойност"),
            Pair("НАЙ-МНОГО", "най-голямата стойност"),
            Pair("НЕТО", "количеството без отворите „Х — отвори“ - НЕТО „Зидария 25 см“"),
            Pair("ПО", "разгъва реда по стойностите на поле - ПО [Ниво]"),
            Pair("РЕД", "количеството на друг ред - РЕД 17 + РЕД 18"),
            Pair("РЪЧНО", "количество без измерване - РЪЧНО 12,5 „по оферта“"),
            Pair("ЗАКРЪГЛИ", "знаците на реда - ЗАКРЪГЛИ 0 [НАГОРЕ]"),
            Pair("НАГОРЕ", "закръгляне нагоре - ЗАКРЪГЛИ 0 НАГОРЕ"),
            Pair("МЕЖДУ", "в граници - Ø МЕЖДУ 10 И 16"),
            Pair("СЪДЪРЖА", "текстът съдържа - ПРЕДМЕТ СЪДЪРЖА „стена“"),
            Pair("ЗАПОЧВА", "текстът започва с - ПРЕДМЕТ ЗАПОЧВА С „Пл“"),
            Pair("В", "в списъка - Ø В [8; 10; 12]"),
            Pair("ИСТИНА", "да"),
            Pair("ЛЪЖА", "не"),
            Pair("НИЩО", "празна стойност"),
        };

        // Inside a quoted subject: offers the subjects, closing the quote when it is not closed yet.
        internal static CompletionResult CompleteSubject(string text, int caret, int literalStart, char opener, CompletionContext context)
        {
            int contentStart = literalStart + 1;
            // closeIndex is the closing quote on the same line, or -1; it decides whether items
            // add a closing quote and how far the replacement reaches.
            int closeIndex = FindLiteralEnd(text, contentStart, opener);
            // The prefix is the text between the opening quote and the caret, e.g. „Пло with the
            // caret at the end gives Пло.
            string prefix = text.Substring(contentStart, caret - contentStart);

            // The closing quote paired with the opener: “ closes with ”, a straight quote with
            // itself, and „ with “.
            char closeQuote;
            switch (opener)
            {
                case '“': closeQuote = '”'; break;
                case '"': closeQuote = '"'; break;
                default: closeQuote = '“'; break;
            }

            List<CompletionItem> items = new List<CompletionItem>();
            foreach (KeyValuePair<string, string> item in SubjectItems(context))
                items.Add(new CompletionItem(CompletionKind.Subject, item.Key, closeIndex >= 0 ? item.Key : item.Key + closeQuote, item.Value));

            // With a closing quote, everything up to it is replaced, so a chosen subject
            // overwrites the old one and keeps the quote; without one, the span runs from after
            // the opening quote to the end of the word at the caret.
            int wordEnd = closeIndex >= 0 ? closeIndex - contentStart
                : Math.Max(caret, WordEnd(text, caret)) - contentStart;
            return Result(contentStart, wordEnd, prefix, items, true);
        }
    }
}

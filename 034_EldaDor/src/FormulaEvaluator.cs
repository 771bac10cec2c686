/*
 * Turns a user formula into a plain arithmetic string and computes it with DataTable.Compute. The
 * formula is upper-cased, bracketed custom column names become number literals, English or
 * Bulgarian aliases become canonical tokens, and each token is replaced by the line's value.
 * Validation and preview run the same path against a fixed sample markup and turn any exception
 * into a message. GetAvailableFields supplies the list of insertable fields, built-in first, then
 * numeric custom columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EldaDor {
    /// <summary>
    /// One insertable field: Token is the exact text a formula must contain, while SampleValue and
    /// Example only describe it.
    /// </summary>
    public sealed class FormulaFieldModel {
        public string Token { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string SampleValue { get; set; }
        public string Example { get; set; }
    }

    public static class FormulaEvaluator {
        /// <summary>
        /// Maps each canonical token to its alternate spellings, which NormalizeAliases rewrites to
        /// the key. The single letters H and W are aliases too, so they stop being usable as other
        /// names.
        /// </summary>
        private static readonly Dictionary<string, string[]> FieldAliases =
            new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase) {
                { "QTY", new string[] { "QUANTITY", "КОЛИЧЕСТВО" } },
                { "LEN", new string[] { "LENGTH", "ДЪЛЖИНА" } },
                { "AREA", new string[] { "ПЛОЩ" } },
                { "VOL", new string[] { "VOLUME", "ОБЕМ" } },
                { "FRAME", new string[] { "FRAMING", "ОБРАМЧВАНЕ" } },
                { "HEIGHT", new string[] { "H", "ВИСОЧИНА" } },
                { "WIDTH", new string[] { "W", "ШИРИНА" } },
                { "SLOPE", new string[] { "НАКЛОН" } },
                { "COUNT", new string[] { "БРОЙ" } },
                { "PAGE", new string[] { "СТРАНИЦА" } }
            };

        /// <summary>
        /// The sample values here match the numbers CreateSampleMarkup puts on the sample line, so
        /// the listed sample agrees with a preview result. NormalizeAliases walks this array in
        /// order.
        /// </summary>
        private static readonly FormulaFieldModel[] Fields = new FormulaFieldModel[] {
            new FormulaFieldModel {
                Token = "QTY",
                DisplayName = "Количество",
                Description = "Крайното количество на реда според вида на мереното.",
                SampleValue = "12.50",
                Example = "QTY * 2"
            },
            new FormulaFieldModel {
                Token = "LEN",
                DisplayName = "Дължина",
                Description = "Калибрираната дължина или периметърът на елемента в метри.",
                SampleValue = "7.20",
                Example = "LEN * 1.05"
            },
            new FormulaFieldModel {
                Token = "AREA",
                DisplayName = "Площ",
                Description = "Площта на елемента в квадратни метри.",
                SampleValue = "18.40",
                Example = "AREA / 2"
            },
            new FormulaFieldModel {
                Token = "VOL",
                DisplayName = "Обем",
                Description = "Обемът на елемента в кубични метри.",
                SampleValue = "5.75",
                Example = "VOL * 2400"
            },
            new FormulaFieldModel {
                Token = "FRAME",
                DisplayName = "Обрамчване",
                Description = "Страничната повърхнина на площ с височина (периметър × височина) в квадратни метри - без долната и горната. При другите елементи е 0.",
                SampleValue = "20.16",
                Example = "FRAME * 1.1"
            },
            new FormulaFieldModel {
                Token = "HEIGHT",
                DisplayName = "Височина",
                Description = "Височината на елемента в метри. Ако не е зададена, стойността е 0.",
                SampleValue = "2.80",
                Example = "LEN * HEIGHT"
            },
            new FormulaFieldModel {
                Token = "WIDTH",
                DisplayName = "Ширина",
                Description = "Ширината (дебелината) на линия или полилиния в метри. Ако не е зададена, стойността е 0.",
                SampleValue = "0.25",
                Example = "LEN * HEIGHT * WIDTH"
            },
            new FormulaFieldModel {
                Token = "SLOPE",
                DisplayName = "Наклон",
                Description = "Коефициентът на наклона (1 без наклон). Дължината, площта, обемът и обрамчването вече са умножени по него.",
                SampleValue = "1.0012",
                Example = "AREA / SLOPE"
            },
            new FormulaFieldModel {
                Token = "COUNT",
                DisplayName = "Брой",
                Description = "Броят точки при броене.",
                SampleValue = "6",
                Example = "COUNT + 1"
            },
            new FormulaFieldModel {
                Token = "PAGE",
                DisplayName = "Страница",
                Description = "Номерът на страницата в документа.",
                SampleValue = "3",
                Example = "PAGE * 100"
            }
        };

        /// <summary>
        /// Stored as text on every numeric custom column of the sample markup and parsed back
        /// during preview, so "LEN * [Waste]" previews as 7.2 * 2.5 = 18.
        /// </summary>
        private const string CustomFieldSampleValue = "2.50";

        /// <summary>
        /// Returns a new list each call, but the built-in entries are the shared static instances.
        /// Columns with blank headers are left out because they could not be written as [Header].
        /// </summary>
        public static IList<FormulaFieldModel> GetAvailableFields(
            System.Collections.Generic.IEnumerable<CustomColumnModel> customColumns) {
            List<FormulaFieldModel> fields = new List<FormulaFieldModel>(Fields);
            if (customColumns == null) {
                return fields;
            }

            foreach (CustomColumnModel column in customColumns
                .Where(x => x.Kind == CustomColumnKind.Number)
                .Where(x => !string.IsNullOrWhiteSpace(x.Header))
                .OrderBy(x => x.Header, StringComparer.CurrentCultureIgnoreCase)) {
                // The bracketed token is the same syntax ReplaceCustomFieldReferences resolves.
                fields.Add(new FormulaFieldModel {
                    Token = "[" + column.Header + "]",
                    DisplayName = column.Header,
                    Description = "Стойността на допълнителна числова колона от текущия ред.",
                    SampleValue = CustomFieldSampleValue,
                    Example = "LEN * [" + column.Header + "]"
                });
            }

            return fields;
        }

        public static bool TryValidate(
            string formula,
            System.Collections.Generic.IEnumerable<CustomColumnModel> customColumns,
            out string errorMessage) {
            double value;
            // Validation means evaluating against sample values, so a formula is rejected whenever
            // its preview would fail.
            return TryEvaluatePreview(formula, customColumns, out value, out errorMessage);
        }

        public static bool TryEvaluatePreview(
            string formula,
            System.Collections.Generic.IEnumerable<CustomColumnModel> customColumns,
            out double value,
            out string errorMessage) {
            // Catches every exception, including parse errors from DataTable.Compute, unknown
            // column names and the NaN or Infinity checks. On failure the value is 0.
            try {
                value = Evaluate(formula, CreateSampleMarkup(customColumns), customColumns);
                errorMessage = string.Empty;
                return true;
            }
            catch (Exception ex) {
                value = 0;
                errorMessage = ex.Message;
                return false;
            }
        }

        public static double Evaluate(
            string formula,
            MarkupModel markup,
            System.Collections.Generic.IEnumerable<CustomColumnModel> customColumns) {
            // A blank formula yields 0 rather than an error.
            if (string.IsNullOrWhiteSpace(formula)) {
                return 0;
            }

            // Custom references are resolved first, so a column named e.g. Length inside brackets
            // is never rewritten as the LEN alias. Upper-casing also changes the bracket text,
            // which is fine because the header lookup ignores case.
            string expression = ReplaceCustomFieldReferences(formula.ToUpperInvariant(), markup, customColumns);
            expression = NormalizeAliases(expression);
            Dictionary<string, double> tokens = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase) {
                { "QTY", markup.Quantity },
                { "LEN", markup.Measurement.Length },
                { "AREA", markup.Measurement.Area },
                { "VOL", markup.Measurement.Volume },
                { "FRAME", markup.Measurement.Framing },
                { "HEIGHT", markup.Height },
                { "WIDTH", markup.Width },
                { "SLOPE", markup.SlopeFactor },
                { "COUNT", markup.Measurement.Count },
                { "PAGE", markup.PageNumber }
            };

            // The \b anchors replace only whole words. Each value goes in wrapped in parentheses,
            // so a negative height of -3 in "LEN-HEIGHT" becomes "LEN-(-3)" rather than "--3".
            foreach (KeyValuePair<string, double> token in tokens.OrderByDescending(x => x.Key.Length)) {
                expression = Regex.Replace(
                    expression,
                    @"\b" + Regex.Escape(token.Key) + @"\b",
                    ToLiteral(token.Value),
                    RegexOptions.IgnoreCase);
            }

            // The DataTable has no columns, so any word left unreplaced is rejected by Compute as
            // an unknown column.
            object result = new DataTable().Compute(expression, string.Empty);
            if (result == null || result is DBNull) {
                throw new InvalidOperationException("Формулата не дава число.");
            }

            // Compute may return an integer, decimal or double, depending on the literals, and the
            // conversion brings them all to double.
            double number = Convert.ToDouble(result, CultureInfo.InvariantCulture);
            if (double.IsNaN(number) || double.IsInfinity(number)) {
                throw new InvalidOperationException("Формулата дава невалидно число (напр. деление на 0).");
            }

            return number;
        }

        public static MarkupModel CreateSampleMarkup(
            System.Collections.Generic.IEnumerable<CustomColumnModel> customColumns) {
            // Numbers mirror the SampleValue strings of the built-in fields.
            MarkupModel markup = new MarkupModel {
                PageNumber = 3,
                Height = 2.8,
                Width = 0.25,
                Slope = MarkupSlopeModel.FromRatio(5, 100),
                Measurement = new MeasurementResultModel {
                    Quantity = 12.5,
                    Length = 7.2,
                    Area = 18.4,
                    Volume = 5.75,
                    Framing = 20.16,
                    Count = 6
                }
            };

            if (customColumns != null) {
                foreach (CustomColumnModel column in customColumns
                    .Where(x => x.Kind == CustomColumnKind.Number)) {
                    // Values are keyed by column.Key, not by header, which is how
                    // ReplaceCustomFieldReferences reads them back.
                    markup[column.Key] = CustomFieldSampleValue;
                }
            }

            return markup;
        }

        private static string ReplaceCustomFieldReferences(
            string expression,
            MarkupModel markup,
            System.Collections.Generic.IEnumerable<CustomColumnModel> customColumns) {
            // Keys are trimmed headers compared without case, so when two numeric columns share a
            // header the later one wins.
            Dictionary<string, CustomColumnModel> numericColumns = new Dictionary<string, CustomColumnModel>(
                StringComparer.OrdinalIgnoreCase);
            if (customColumns != null) {
                foreach (CustomColumnModel column in customColumns
                    .Where(x => x.Kind == CustomColumnKind.Number)
                    .Where(x => !string.IsNullOrWhiteSpace(x.Header))) {
                    numericColumns[column.Header.Trim()] = column;
                }
            }

            // Every bracketed run is treated as a column reference, and a name that matches no
            // numeric column aborts the whole evaluation with that name in the message.
            return Regex.Replace(
                expression,
                @"\[(?<name>[^\]]+)\]",
                match => {
                    // Trimming lets "[ Waste ]" match the header "Waste".
                    string header = match.Groups["name"].Value.Trim();
                    CustomColumnModel column;
                    if (!numericColumns.TryGetValue(header, out column)) {
                        throw new InvalidOperationException(
                            string.Format("Непозната числова колона във формулата: [{0}]", header));
                    }

                    // The stored cell text is parsed back to a number and inlined as a
                    // parenthesized literal.
                    return ToLiteral(QuantitiesText.ParseNumber(markup[column.Key]));
                },
                RegexOptions.IgnoreCase);
        }

        private static string ToLiteral(double value) {
            // The invariant culture gives a dot separator whatever the UI culture. The custom
            // pattern never uses exponent notation and keeps up to 15 decimals, so 0.25 becomes
            // "(0.25)".
            return "(" + value.ToString("0.###############", CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Runs after the input is upper-cased, so the uppercase aliases match directly.
        /// </summary>
        private static string NormalizeAliases(string expression) {
            string result = expression;

            foreach (FormulaFieldModel field in Fields) {
                string[] aliases;
                if (!FieldAliases.TryGetValue(field.Token, out aliases)) {
                    continue;
                }

                // Longer aliases go first. The lookarounds refuse a match next to a letter, digit,
                // underscore or bracket, so "2*H" becomes "2*HEIGHT", while WIDTH is not touched
                // by the alias W.
                foreach (string alias in aliases.OrderByDescending(x => x.Length)) {
                    result = Regex.Replace(
                        result,
                        @"(?<![\p{L}\p{N}_\[])" + Regex.Escape(alias) + @"(?![\p{L}\p{N}_\]])",
                        field.Token,
                        RegexOptions.IgnoreCase);
                }
            }

            return result;
        }
    }
}

/*
 * Wraps estimate sections and rows as one flat list of grid items of four kinds: section heading,
 * editable row, expanded child result and section total. Section and Row items subscribe to their
 * model's PropertyChanged and re-raise the names the grid binds to, so Detach must be called to
 * unsubscribe them. Calculated values arrive later through Apply or ApplyTotal, which store the
 * result, mark the item as calculated and refresh every binding. MarkPending puts the quantity
 * back to "…" until the next result arrives. The rounding column picks from a fixed option list,
 * and Find maps a row's decimals and round-up flag onto that list.
 */
using PECore;
using EldaDor;
using SysaRio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace EldaDorView
{
    /// <summary>
    /// Един ред от показваната Excel-спецификация: заглавие на блок,
    /// ред за изчисляване, неговата разгъната заявка или сборен ред.
    /// </summary>
    public sealed class EstimateItem : ViewModelBase
    {
        /// <summary>
        /// Upper limit for Contributions, while MoreContributionsText counts the rest; for example,
        /// 15 contributions show 12 entries and "… и още 3".
        /// </summary>
        private const int ShownContributions = 12;

        /// <summary>
        /// Last result passed to Apply, null until then; Child and Row items build their quantity,
        /// rounding and details text from it.
        /// </summary>
        private EldaDor.EstimateRowResult _result;
        /// <summary>
        /// Set by ApplyTotal and read only for Total items.
        /// </summary>
        private EldaDor.EstimateUnitTotal _total;
        /// <summary>
        /// Stays false until Apply or ApplyTotal runs, and MarkPending sets it back to false so
        /// QuantityText shows "…" while a recalculation is pending.
        /// </summary>
        private bool _isCalculated;

        private EstimateItem(EstimateItemKind kind)
        {
            Kind = kind;
        }

        public static EstimateItem ForSection(EldaDor.EstimateSectionModel section)
        {
            var item = new EstimateItem(EstimateItemKind.Section) { Section = section };
            // Only Section and Row items subscribe to model events; Child and Total items are
            // created without a subscription, so Detach has nothing to undo for them.
            section.PropertyChanged += item.Model_PropertyChanged;
            return item;
        }

        public static EstimateItem ForRow(
            EldaDor.EstimateSectionModel section,
            EldaDor.EstimateRowModel row)
        {
            var item = new EstimateItem(EstimateItemKind.Row) { Section = section, Row = row };
            row.PropertyChanged += item.Model_PropertyChanged;
            return item;
        }

        /// <summary>
        /// The child keeps the parent row in Row, but its code, name, unit and quantity come from
        /// the result given to Apply, not from Row.
        /// </summary>
        public static EstimateItem ForChild(
            EldaDor.EstimateSectionModel section,
            EldaDor.EstimateRowModel row)
            => new EstimateItem(EstimateItemKind.Child) { Section = section, Row = row };

        public static EstimateItem ForTotal(EldaDor.EstimateSectionModel section)
            => new EstimateItem(EstimateItemKind.Total) { Section = section };

        /// <summary>Отчепва показваната приставка от модела, когато панелът се затваря.</summary>
        public void Detach()
        {
            // Removes exactly the subscriptions the factory methods added for this kind.
            if (Kind == EstimateItemKind.Section && Section != null)
                Section.PropertyChanged -= Model_PropertyChanged;
            if (Kind == EstimateItemKind.Row && Row != null)
                Row.PropertyChanged -= Model_PropertyChanged;
        }

        /// <summary>
        /// Text fields are re-raised under the same name because EstimateItem exposes properties
        /// with those names. Decimals and RoundUp map to the two derived rounding properties. All
        /// other model changes are ignored, so quantity and details refresh only through Apply.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Code":
                case "Name":
                case "Unit":
                case "Note":
                case "Query":
                    RaisePropertyChanged(e.PropertyName);
                    break;
                case "Decimals":
                case "RoundUp":
                    RaisePropertyChanged(nameof(DecimalsText));
                    RaisePropertyChanged(nameof(DecimalsChoice));
                    break;
            }
        }

        public EstimateItemKind Kind { get; private set; }
        public EldaDor.EstimateSectionModel Section { get; private set; }
        public EldaDor.EstimateRowModel Row { get; private set; }

        public bool IsSection => Kind == EstimateItemKind.Section;
        public bool IsRow => Kind == EstimateItemKind.Row;
        public bool IsChild => Kind == EstimateItemKind.Child;
        public bool IsTotal => Kind == EstimateItemKind.Total;

        public string Code
        {
            get
            {
                if (Kind == EstimateItemKind.Row) return Row.Code;
                if (Kind == EstimateItemKind.Child) return _result?.Code ?? string.Empty;
                return string.Empty;
            }
            set
            {
                // Section, Child and Total items ignore edits; a null value is stored as an empty
                // string.
                if (Kind == EstimateItemKind.Row)
                    Row.Code = (value ?? string.Empty).Trim();
            }
        }

        public string Name
        {
            get
            {
                switch (Kind)
                {
                    case EstimateItemKind.Section: return Section.Name;
                    case EstimateItemKind.Row: return Row.Name;
                    case EstimateItemKind.Child: return _result?.Name ?? string.Empty;
                    // Reached only for Total items.
                    default: return "Общо";
                }
            }
            set
            {
                // Section names are trimmed, while row names are stored as typed, except that null
                // becomes empty.
                if (Kind == EstimateItemKind.Section)
                    Section.Name = (value ?? string.Empty).Trim();
                else if (Kind == EstimateItemKind.Row)
                    Row.Name = value ?? string.Empty;
            }
        }

        public string Unit
        {
            get
            {
                if (Kind == EstimateItemKind.Row) return Row.Unit;
                if (Kind == EstimateItemKind.Child) return _result?.Unit ?? string.Empty;
                if (Kind == EstimateItemKind.Total) return _total?.Unit ?? string.Empty;
                return string.Empty;
            }
            set
            {
                if (Kind == EstimateItemKind.Row)
                    Row.Unit = (value ?? string.Empty).Trim();
            }
        }

        public string Query
        {
            get => Kind == EstimateItemKind.Row ? Row.Query : string.Empty;
            set
            {
                if (Kind != EstimateItemKind.Row) return;
                // Line breaks become spaces so the stored query stays on one line, then the ends
                // are trimmed; "a\r\nb" becomes "a  b".
                Row.Query = (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
            }
        }

        public string Note
        {
            get => Kind == EstimateItemKind.Row ? Row.Note : string.Empty;
            set
            {
                if (Kind == EstimateItemKind.Row) Row.Note = value ?? string.Empty;
            }
        }

        public string QuantityText
        {
            get
            {
                switch (Kind)
                {
                    case EstimateItemKind.Section:
                        return string.Empty;
                    case EstimateItemKind.Total:
                        return _total == null ? string.Empty : Format(_total.Quantity, _total.Decimals);
                }
                // Before calculation every Row and Child shows "…", except a Row with a blank
                // query, which shows nothing. After calculation the checks run in this order:
                // error, then by-execution, then missing value.
                if (!_isCalculated) return Kind != EstimateItemKind.Row || Row.Query.Trim().Length > 0 ? "…" : string.Empty;
                if (_result == null) return string.Empty;
                if (_result.HasError) return "грешка";
                if (_result.Kind == EldaDor.EstimateRowKind.ByExecution) return "по ВП";
                if (!_result.Quantity.HasValue) return string.Empty;
                // Uses the "N" format with the result's decimals in the current culture, so 1234.5
                // with 2 decimals shows as "1,234.50" under en-US.
                return Format(_result.Quantity.Value, _result.Decimals);
            }
        }

        /// <summary>
        /// Препоръчаното и избраното закръглане в един текст.
        /// </summary>
        public string DecimalsText
        {
            get
            {
                if (Kind == EstimateItemKind.Section || Kind == EstimateItemKind.Total) return string.Empty;
                // The rounding the calculation actually used wins over the row setting, for
                // example "2 ↑". Rows with an error or a by-execution result fall back to the
                // row's own setting, and a negative row value shows nothing.
                if (_result != null && _result.Kind != EldaDor.EstimateRowKind.ByExecution && !_result.HasError)
                    return _result.Decimals.ToString(CultureInfo.InvariantCulture) + (_result.RoundUp ? " ↑" : string.Empty);
                if (Kind == EstimateItemKind.Row && Row.Decimals >= 0)
                    return Row.Decimals.ToString(CultureInfo.InvariantCulture) + (Row.RoundUp ? " ↑" : string.Empty);
                return string.Empty;
            }
        }

        public EstimateDecimalsOption DecimalsChoice
        {
            get
            {
                // Find maps the row's pair onto one of the instances in All, so the combo box can
                // select a matching item.
                return Kind == EstimateItemKind.Row
                    ? EstimateDecimalsOption.Find(Row.Decimals, Row.RoundUp)
                    : null;
            }
            set
            {
                if (Kind != EstimateItemKind.Row || value == null) return;
                Row.Decimals = value.Decimals;
                // The round-up flag is dropped for the negative option, matching the comparison
                // Find uses.
                Row.RoundUp = value.Decimals >= 0 && value.RoundUp;
            }
        }

        /// <summary>
        /// Drives the gray text: always for Child items, and for a Row only when neither the row
        /// nor its query sets the decimals.
        /// </summary>
        public bool IsDefaultDecimals
            => Kind == EstimateItemKind.Child || (Kind == EstimateItemKind.Row && Row.Decimals < 0 && !HasQueryDecimals);

        /// <summary>
        /// Recomputed in Apply by parsing the row's query; while it is true the view refuses to
        /// edit the rounding cell.
        /// </summary>
        public bool HasQueryDecimals { get; private set; }
        public EldaDor.EstimateRowResult Result => _result;
        public bool IsCalculated => _isCalculated;
        public bool HasError => _result != null && _result.HasError;

        public string ErrorText
        {
            get
            {
                if (!HasError) return string.Empty;
                ScriptDiagnostic error = _result.Error;
                // A positive column number is added in front of the message; otherwise the message
                // is shown alone.
                return error.Column > 0
                    ? string.Format(CultureInfo.CurrentCulture, "Колона {0}: {1}", error.Column, error.Message)
                    : error.Message;
            }
        }

        public bool IsManual => _result != null && _result.Kind == EldaDor.EstimateRowKind.Manual;
        public bool IsByExecution => _result != null && _result.Kind == EldaDor.EstimateRowKind.ByExecution;
        public bool IsGrouped => _result != null && _result.IsGrouped;

        /// <summary>Маркировките, от които е изчислено числото.</summary>
        public IList<EldaDor.MarkupModel> Markups
        {
            get
            {
                // A new empty array on each call when nothing has been calculated.
                if (_result == null) return new EldaDor.MarkupModel[0];
                if (!_result.IsGrouped) return _result.Markups;
                // A grouped result combines its own markups with all of its children's, with
                // duplicates removed by Distinct using MarkupModel's equality. Each call builds a
                // new list.
                return _result.Markups.Concat(_result.Children.SelectMany(x => x.Markups)).Distinct().ToList();
            }
        }

        public bool HasMarkups
            => _result != null && (_result.Markups.Count > 0 || _result.Children.Any(x => x.Markups.Count > 0));

        /// <summary>Обяснението на числото: откъде е взето.</summary>
        public string CapturedText
        {
            get
            {
                if (_result == null || _result.HasError) return string.Empty;
                // Manual and by-execution rows are explained before the blank-query test, so a
                // manual row with no query still reads "Ръчно количество".
                switch (_result.Kind)
                {
                    case EldaDor.EstimateRowKind.Manual:
                        return string.IsNullOrWhiteSpace(_result.ManualNote)
                            ? "Ръчно количество"
                            : "Ръчно количество - " + _result.ManualNote.Trim();
                    case EldaDor.EstimateRowKind.ByExecution:
                        return "Количество по време на изпълнението - без число и извън сборовете";
                }
                if (Kind == EstimateItemKind.Row && Row.Query.Trim().Length == 0)
                    return "Няма заявка";
                // For example, 3 markups, a raw value of 12.3456 and 2 children give "3 маркировки
                // · 12.3456 преди закръгляне · разгънат в 2 реда". With no markups, the text
                // depends on whether the result references other rows.
                string text = Markups.Count == 1 ? "1 маркировка" : Markups.Count == 0
                    ? _result.UsesRowReferences ? "От други редове (РЕД)" : "Не хваща нито една маркировка"
                    : Markups.Count.ToString(CultureInfo.CurrentCulture) + " маркировки";
                text += " · " + _result.RawQuantity.ToString("#,##0.####", CultureInfo.CurrentCulture) + " преди закръгляне";
                if (_result.IsGrouped)
                    text += string.Format(CultureInfo.CurrentCulture, " · разгънат в {0} {1}", _result.Children.Count, _result.Children.Count == 1 ? "ред" : "реда");
                return text;
            }
        }

        /// <summary>
        /// Първите приносителни добавки към числото.
        /// </summary>
        public IList<EstimateContributionItem> Contributions
        {
            get
            {
                if (_result == null || _result.HasError) return new EstimateContributionItem[0];
                // Wraps at most ShownContributions entries in new objects on every read.
                return _result.Contributions.Take(ShownContributions)
                    .Select(x => new EstimateContributionItem(x)).ToList();
            }
        }

        public string MoreContributionsText
        {
            get
            {
                // With no result this gives 0 minus 12, which is negative and so yields an empty
                // string.
                int hidden = (_result == null ? 0 : _result.Contributions.Count) - ShownContributions;
                return hidden <= 0 ? string.Empty : string.Format(CultureInfo.CurrentCulture, "… и още {0}", hidden);
            }
        }

        public bool HasDetails => Kind == EstimateItemKind.Row || Kind == EstimateItemKind.Child;

        public void Apply(EldaDor.EstimateRowResult result)
        {
            _result = result;
            _isCalculated = true;
            HasQueryDecimals = Kind == EstimateItemKind.Row && HasDecimalsInQuery(Row.Query);
            // A null property name makes WPF re-read every binding on the item, which covers all
            // the derived texts at once.
            RaisePropertyChanged(null);
        }

        public void ApplyTotal(EldaDor.EstimateUnitTotal total)
        {
            _total = total;
            _isCalculated = true;
            RaisePropertyChanged(null);
        }

        public void MarkPending()
        {
            // Only the quantity cell changes; the details and rounding texts keep showing the
            // previous result until the next Apply.
            if (!_isCalculated) return;
            _isCalculated = false;
            RaisePropertyChanged(nameof(QuantityText));
        }

        private static bool HasDecimalsInQuery(string query)
        {
            EstimateQuery parsed = ScriptParser.ParseEstimateQuery(query ?? string.Empty, null);
            // A query that fails to parse into a result counts as having no decimals of its own.
            return parsed != null && parsed.Decimals >= 0;
        }

        private static string Format(double value, int decimals)
            => value.ToString("N" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
    }

    /// <summary>Една приносителна добавка: етикет, стойност и маркировка.</summary>
    public sealed class EstimateContributionItem
    {
        public EstimateContributionItem(EldaDor.EstimateContribution contribution)
        {
            Contribution = contribution;
        }

        public EldaDor.EstimateContribution Contribution { get; private set; }
        public string Label => Contribution.Label;

        public string ValueText
            => Contribution.Value.HasValue
                ? Contribution.Value.Value.ToString("#,##0.####", CultureInfo.CurrentCulture) : string.Empty;

        public EldaDor.MarkupModel Markup => Contribution.Markup;
    }

    /// <summary>
    /// Предлаганите закръгления: по мярката, 0-4 и 0-4 нагоре.
    /// </summary>
    public sealed class EstimateDecimalsOption
    {
        /// <summary>
        /// Built once when the type is first used. Index 0 is the "по мярката" option with -1,
        /// followed by 0 to 4, then 0 to 4 rounding up; Find falls back to index 0.
        /// </summary>
        private static readonly List<EstimateDecimalsOption> AllOptions = CreateAll();

        private EstimateDecimalsOption(int decimals, bool roundUp, string displayName)
        {
            Decimals = decimals;
            RoundUp = roundUp;
            DisplayName = displayName;
        }

        public int Decimals { get; private set; }
        public bool RoundUp { get; private set; }
        public string DisplayName { get; private set; }
        public static IList<EstimateDecimalsOption> All => AllOptions;

        public static EstimateDecimalsOption Find(int decimals, bool roundUp)
        {
            // Looks first for an exact pair, ignoring roundUp when decimals is negative, then for
            // the same decimals alone, then falls back to the first option. Find(-1, true) returns
            // "по мярката", and Find(7, false) also falls back to it.
            return AllOptions.FirstOrDefault(x => x.Decimals == decimals && x.RoundUp == (decimals >= 0 && roundUp))
                ?? AllOptions.FirstOrDefault(x => x.Decimals == decimals)
                ?? AllOptions[0];
        }

        private static List<EstimateDecimalsOption> CreateAll()
        {
            var result = new List<EstimateDecimalsOption>();
            result.Add(new EstimateDecimalsOption(-1, false, "по мярката"));
            for (int i = 0; i <= 4; i++)
                result.Add(new EstimateDecimalsOption(i, false, i.ToString(CultureInfo.InvariantCulture)));
            for (int i = 0; i <= 4; i++)
                result.Add(new EstimateDecimalsOption(i, true, i.ToString(CultureInfo.InvariantCulture) + " нагоре"));
            return result;
        }

        /// <summary>
        /// Gives the display name wherever an option is turned into text without DisplayMemberPath.
        /// </summary>
        public override string ToString() => DisplayName;
    }
}

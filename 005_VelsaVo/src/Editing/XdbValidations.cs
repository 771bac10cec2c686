/*
 * Each class checks one rule on a single row and reports it through Flag with a message, leaving
 * the row unmarked when the rule holds. Resource loops return after the first offending resource,
 * so a row carries one message that names one resource. The catalog, catalog-price and code checks
 * build lookup tables in Init from the whole document, and they rely on Init running before
 * Validate on the same document. The two catalog checks share the key from
 * XdbCatalogValidation.Key, so a resource matches only an entry of its own kind. The clearing
 * check writes an empty mark instead of setting one.
 */
using System;
using System.Collections.Generic;

namespace VelsaVo.Editing
{
    /// <summary>
    /// A resource whose coefficient (К) is not 1.
    /// </summary>
    public sealed class XdbCoefficientValidation : XdbValidation
    {
        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Yellow;

        public override string Description => "Позиции, в чийто анализ има ресурс с коефициент (К), различен от 1.";

        public override string Name => "Коефициенти";
        #endregion


        public override void Validate(XdbEditorRow row)
        {
            foreach (XdbEditorResource resource in row.Resources)
            {
                // The comparison is exact, so 0.95 is reported and so is 1.0000001. Only the first
                // such resource is named.
                if (resource.Coefficient == 1d) continue;

                Flag(row, $"Ресурсът „{resource.Name}“ е с коефициент {resource.Coefficient}.");
                return;
            }
        }
    }

    /// <summary>
    /// Analysis resources that do not match any entry of the file's catalogs
    /// by kind and name. Branch entries of a catalog are not entries.
    /// </summary>
    public sealed class XdbCatalogValidation : XdbValidation
    {
        /// <summary>
        /// Keys of every non-branch entry across all kinds, rebuilt on each Init. Ordinal
        /// comparison means names that differ only in letter case are different entries.
        /// </summary>
        private readonly HashSet<string> _known = new HashSet<string>(StringComparer.Ordinal);

        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Yellow;

        public override string Description => "Позиции с ресурс, който не е въведен в каталога „Труд“, „Материали“, „Механизация“ или „Услуги“ на файла.";

        public override string Name => "Ресурси извън каталога";
        #endregion


        public override void Init(XdbEditorDocument document)
        {
            // Clearing first keeps entries from a previously validated document out of this pass.
            _known.Clear();

            foreach (XdbResourceKind kind in XdbEditorNames.Kinds)
            {
                foreach (XdbEditorCatalogEntry entry in document.AllEntries(kind))
                {
                    if (!entry.IsBranch)
                        _known.Add(Key(kind, entry.FullName));
                }
            }
        }

        public override void Validate(XdbEditorRow row)
        {
            foreach (XdbEditorResource resource in row.Resources)
            {
                // The match needs both the kind and the name, so a Work resource is not covered by
                // a Material entry of the same name.
                if (_known.Contains(Key(resource.Kind, resource.Name))) continue;

                Flag(row, $"Ресурсът „{resource.Name}“ липсва в каталога „{XdbEditorNames.CatalogName(resource.Kind)}“.");
                return;
            }
        }

        /// <summary>
        /// The lookup key of a catalog entry: its kind, then its name.
        /// </summary>
        internal static string Key(XdbResourceKind kind, string name)
        {
            // For example, a Material entry named X gives "1", a newline, then "X"; a null name
            // gives only the kind and the newline.
            return ((int)kind).ToString() + "\n" + (name ?? string.Empty);
        }
    }

    /// <summary>
    /// А resource whose price in the analysis differs from the price recorded
    /// in the catalog under the same kind and name.
    /// </summary>
    public sealed class XdbCatalogPriceValidation : XdbValidation
    {
        /// <summary>
        /// Catalog price for each key, taken from the first non-branch entry with that kind and
        /// name.
        /// </summary>
        private readonly Dictionary<string, double> _catalog = new Dictionary<string, double>(StringComparer.Ordinal);

        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Yellow;

        public override string Description => "Позиции с ресурс, чиято цена в анализа е различна от цената му в каталога.";

        public override string Name => "Цени, различни от каталога";
        #endregion


        public override void Init(XdbEditorDocument document)
        {
            _catalog.Clear();

            foreach (XdbResourceKind kind in XdbEditorNames.Kinds)
            {
                foreach (XdbEditorCatalogEntry entry in document.AllEntries(kind))
                {
                    string key = XdbCatalogValidation.Key(kind, entry.FullName);

                    // The first entry of a name stands.
                    if (entry.IsBranch || _catalog.ContainsKey(key)) continue;

                    _catalog.Add(key, entry.Price);
                }
            }
        }

        public override void Validate(XdbEditorRow row)
        {
            foreach (XdbEditorResource resource in row.Resources)
            {
                // A resource with no catalog entry is skipped here and left to the catalog check.
                // Equality is exact, so 10.004 against 10.00 is reported even though both print as
                // 10.00 in the N2 message.
                if (!_catalog.TryGetValue(XdbCatalogValidation.Key(resource.Kind, resource.Name), out double catalog) ||
                    catalog == resource.Price)
                    continue;

                Flag(row, $"Ресурсът „{resource.Name}“ е с цена {resource.Price:N2} в анализа, а в каталога - {catalog:N2}.");
                return;
            }
        }
    }

    /// <summary>
    /// Positions without a code, and positions that share a code.
    /// </summary>
    public sealed class XdbCodeValidation : XdbValidation
    {
        /// <summary>
        /// Number of non-branch rows per trimmed code, filled by Init. An empty code is counted
        /// too, but Validate reports it by its own message before it reads the count.
        /// </summary>
        private readonly Dictionary<string, int> _counts = new Dictionary<string, int>(StringComparer.Ordinal);

        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Yellow;

        public override string Description => "Позиции без основание и позиции с едно и също основание.";

        public override string Name => "Основания";
        #endregion


        public override void Init(XdbEditorDocument document)
        {
            _counts.Clear();

            foreach (XdbEditorRow row in document.AllRows())
            {
                if (row.IsBranch) continue;

                // Trimming makes "1.01 " and "1.01" the same code.
                string code = row.Code.Trim();

                // When the code is absent, TryGetValue leaves count at 0, so its first row stores
                // 1.
                _counts.TryGetValue(code, out int count);

                _counts[code] = count + 1;
            }
        }

        public override void Validate(XdbEditorRow row)
        {
            if (row.IsBranch) return;

            string code = row.Code.Trim();

            if (code.Length == 0)
            {
                Flag(row, "Не е въведено основание за тази позиция.");
                return;
            }

            // Three positions coded 1.01 give a count of 3, and each of the three rows is marked
            // with that count.
            if (_counts.TryGetValue(code, out int count) && count > 1)
                Flag(row, $"Основанието „{code}“ се повтаря в {count} позиции.");
        }
    }

    /// <summary>
    /// Rows without a description.
    /// </summary>
    public sealed class XdbNameValidation : XdbValidation
    {
        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Yellow;

        public override string Description => "Редове без описание.";

        public override string Name => "Описания";
        #endregion


        public override void Validate(XdbEditorRow row)
        {
            // Applies to branches and positions alike; a description of only spaces counts as
            // empty.
            if (row.Name.Trim().Length != 0) return;

            Flag(row, row.IsBranch ? "Клонът няма описание." : "Позицията няма описание.");
        }
    }

    /// <summary>
    /// Positions with no unit, and analysis resources with no unit.
    /// </summary>
    public sealed class XdbUnitValidation : XdbValidation
    {
        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Red;

        public override string Description => "Позиции без мярка и ресурси без мярка в анализите.";

        public override string Name => "Мерки";
        #endregion


        public override void Validate(XdbEditorRow row)
        {
            if (row.IsBranch)
                return;

            // The position's own unit is checked before its resources, so a row missing both gets
            // the position message.
            if (row.Unit.Trim().Length == 0)
            {
                Flag(row, "Позицията няма мярка.");
                return;
            }

            foreach (XdbEditorResource resource in row.Resources)
            {
                if (resource.Unit.Trim().Length == 0)
                {
                    Flag(row, $"Ресурсът „{resource.Name}“ няма мярка.");
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Red check for analysis resources whose name is empty or only whitespace; it also runs on
    /// branch rows.
    /// </summary>
    public sealed class XdbResourceNameValidation : XdbValidation
    {
        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Red;

        public override string Description => "Позиции с ресурс без име в анализа.";

        public override string Name => "Имена на ресурси";
        #endregion


        public override void Validate(XdbEditorRow row)
        {
            foreach (XdbEditorResource resource in row.Resources)
            {
                if (resource.Name.Trim().Length != 0) continue;

                Flag(row, "В анализа има ресурс без име.");
                return;
            }
        }
    }

    /// <summary>
    /// A position with resources whose unit price comes out as 0.
    /// </summary>
    public sealed class XdbZeroPriceValidation : XdbValidation
    {
        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Yellow;

        public override string Description => "Позиции, чиято единична цена излиза 0.";

        public override string Name => "Нулеви единични цени";
        #endregion


        public override void Validate(XdbEditorRow row)
        {
            if (row.IsBranch) return;
            // Positions without resources are not reported here, and a null Price counts as 0
            // through GetValueOrDefault. A position whose resources all cost 0 is therefore
            // marked, and so is one whose price is missing.
            if (row.Resources.Count == 0) return;
            if (row.Price.GetValueOrDefault() != 0d) return;

            Flag(row, "Единичната цена на позицията е 0.");
        }
    }

    /// <summary>
    /// A branch with no row under it.
    /// </summary>
    public sealed class XdbEmptyBranchValidation : XdbValidation
    {
        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Yellow;

        public override string Description => "Клонове без нито един ред.";

        public override string Name => "Празни клонове";
        #endregion


        public override void Validate(XdbEditorRow row)
        {
            // Only direct children are counted. A branch whose single child is an empty branch is
            // not marked, but that child is.
            if (!row.IsBranch || row.Children.Count != 0) return;

            Flag(row, "Клонът е празен.");
        }
    }

    /// <summary>
    /// A row whose sums recorded in the file do not match its calculation.
    /// </summary>
    public sealed class XdbStaleCacheValidation : XdbValidation
    {
        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Yellow;

        public override string Description => "Позиции, чиито записани във файла суми не съвпадат със сметката - опресняват се с „Изчисли“.";

        public override string Name => "Остарели суми";
        #endregion


        public override void Validate(XdbEditorRow row)
        {
            // Only reports IsCacheStale; the comparison of the stored sums with the calculation
            // happens elsewhere.
            if (!row.IsCacheStale) return;

            Flag(row, "Записаните във файла суми на реда не съвпадат със сметката.");
        }
    }

    /// <summary>
    /// Rows holding text the file format can never write.
    /// </summary>
    public sealed class XdbFormatValidation : XdbValidation
    {
        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.Red;

        public override string Description => "Редове с управляващи знаци или с „^“ и „|“ в ресурс - те спират записа на файла.";

        public override string Name => "Недопустими знаци";
        #endregion


        public override void Validate(XdbEditorRow row)
        {
            // The row's own code, name and unit are tested only with HasInvalidCharacter; the
            // separator test applies to resources alone.
            if (HasInvalidCharacter(row.Code) || HasInvalidCharacter(row.Name) || HasInvalidCharacter(row.Unit))
            {
                Flag(row, "Редът съдържа управляващ знак, който не може да се запише във файла.");
                return;
            }

            // Per resource, the separator test runs first, so a resource with both faults receives
            // the separator message. Line breaks are tested in the name only.
            foreach (XdbEditorResource resource in row.Resources)
            {
                // ^ and | split the resource's fields in its analysis.
                if (XdbAnalysisCodec.ContainsSeparator(resource.Code) || XdbAnalysisCodec.ContainsSeparator(resource.Name) || XdbAnalysisCodec.ContainsSeparator(resource.Unit))
                {
                    Flag(row, $"Ресурсът „{resource.Name}“ съдържа знак „^“ или „|“ - те разделят полетата на анализа във файла.");
                    return;
                }

                if (HasInvalidCharacter(resource.Code) || HasInvalidCharacter(resource.Name) || HasInvalidCharacter(resource.Unit) || HasLineBreak(resource.Name))
                {
                    Flag(row, $"Ресурсът „{resource.Name}“ съдържа нов ред или управляващ знак.");
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Resets a row's flag back to none - the validation that runs over a
    /// document before each new pass (XdbValidationIterator.Clear).
    /// </summary>
    public sealed class XdbClearValidation : XdbValidation
    {
        #region Attributes
        public override XdbRowFlag DefaultFlag => XdbRowFlag.None;

        public override string Description => "Маха маркировките от всички редове.";

        public override string Name => "Почистваща валидация";
        #endregion


        public override void Validate(XdbEditorRow row)
        {
            // Sets the fields directly instead of calling Flag, leaving the row as if it had never
            // been checked.
            row.Flag = XdbRowFlag.None;
            row.FlagMessage = string.Empty;
        }
    }
}

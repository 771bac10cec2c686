/*
 * Holds the ordered set of row checks and runs them over a document. For each row it stops at the
 * first check that marks it, so the order of registration decides which colour and message the row
 * keeps. Each pass first resets every row through the clearing check. It then calls Init on every
 * chosen check before any row is visited, so checks that need figures from the whole document have
 * them ready. The result counts marked rows, not individual problems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VelsaVo.Editing
{
    /// <summary>
    /// The colour a row receives from a single validation: Red marks an
    /// error, Yellow a warning.
    /// </summary>
    public enum XdbRowFlag
    {
        None,
        Red,
        Yellow,
    }

    /// <summary>
    /// Runs every active validation over a document in the order they were
    /// added.
    /// </summary>
    public sealed class XdbValidationIterator
    {
        private readonly ObservableCollection<XdbValidation> _validations = new ObservableCollection<XdbValidation>();

        /// <summary>
        /// Kept in its own field so Clear can call it directly. It is also placed in the
        /// collection, but a full pass always skips it.
        /// </summary>
        private readonly XdbClearValidation _cleaning = new XdbClearValidation();

        public ObservableCollection<XdbValidation> Validations => _validations;

        public XdbValidationIterator()
        {
            // Earlier entries take precedence. A row with a resource missing from the catalog and
            // no unit is marked yellow by the catalog check, and the red unit check never runs for
            // that row.
            _validations.Add(new XdbEmptyAnalysisValidation());
            _validations.Add(new XdbNullResourcePriceValidation());
            _validations.Add(new XdbNullNormValidation());
            _validations.Add(new XdbCatalogValidation());
            _validations.Add(new XdbCatalogPriceValidation());
            _validations.Add(new XdbCodeValidation());
            _validations.Add(new XdbUnitValidation());
            _validations.Add(new XdbNameValidation());
            _validations.Add(new XdbResourceNameValidation());
            _validations.Add(new XdbCoefficientValidation());
            _validations.Add(new XdbZeroPriceValidation());
            _validations.Add(new XdbEmptyBranchValidation());
            _validations.Add(new XdbStaleCacheValidation());
            _validations.Add(new XdbFormatValidation());
            _validations.Add(_cleaning);
        }

        /// <summary>
        /// Compares the exact runtime type, so an instance of a derived type would not match.
        /// Returns null when no entry has that type.
        /// </summary>
        public XdbValidation GetValidation(Type type)
        {
            foreach (XdbValidation item in _validations)
            {
                if (item.GetType().Equals(type))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Runs the given validation over the document, or every active one
        /// when none is given (a null document is ignored). Returns the
        /// number of flagged rows.
        /// </summary>
        public int Validate(XdbEditorDocument document, XdbValidation validation)
        {
            if (document == null)
                return 0;

            // Without this reset, marks left from the previous pass would end the inner loop at
            // once and count the row again.
            Clear(document);

            List<XdbValidation> runList = new List<XdbValidation>();

            if (validation != null)
            {
                // A validation passed in explicitly is run even when its IsActive is false.
                runList.Add(validation);
            }
            else
            {
                foreach (XdbValidation item in _validations)
                {
                    if (item.IsActive && !(item is XdbClearValidation))
                        runList.Add(item);
                }
            }

            // Init has to come before the row loop: the code check must count codes over every row
            // before it can judge any single row.
            foreach (XdbValidation item in runList)
                item.Init(document);

            int numberOfErrors = 0;

            foreach (XdbEditorRow row in document.AllRows())
            {
                foreach (XdbValidation item in runList)
                {
                    item.Validate(row);

                    // Once a check has marked the row, the later checks are not run on it, so the
                    // row keeps that first check's message.
                    if (row.Flag != XdbRowFlag.None)
                        break;
                }

                // A marked row adds exactly one, however many rules it breaks.
                if (row.Flag != XdbRowFlag.None)
                    numberOfErrors++;
            }

            return numberOfErrors;
        }

        /// <summary>
        /// Removes the markers from all the rows of the document
        /// </summary>
        public void Clear(XdbEditorDocument document)
        {
            if (document == null)
                return;

            foreach (XdbEditorRow row in document.AllRows())
                _cleaning.Validate(row);
        }
    }
}

/*
 * Holds the ordered rule instances and runs them over every row of an estimate through
 * EstimatingIteratorHelper.Iterate. A full run first resets all rows with the ClearValidation
 * instance. It then applies the active rules in list order and skips the remaining rules for a row
 * once one has flagged it, so earlier rules take precedence and a row shows only one problem.
 * ClearValidation is kept last, and custom rules are inserted just before it.
 */
using System;
using System.Linq;
using PECore;
using PEDimesionService;
using PEModel;
using System.Collections.ObjectModel;

namespace PEValidationService
{
    public class ValidationIterator : ViewModelBase
    {
        public ObservableCollection<BaseValidation> Validations { get; set; }

        public ValidationIterator(EstimatingModel estimatingModel, DimensionService dimensionService)
        {
            // The order sets precedence. EmptyAnalysisValidation runs before the resource rules,
            // and PriceMissMatchValidation only caches rows that no earlier rule flagged.
            this.Validations = new ObservableCollection<BaseValidation>()
            {
                new CoefficientValidation(),
                new EmptyAnalysisValidation(),
                new NullResourcePriceValidation(),
                new CodeValidation(),
                new DimensionValidation(dimensionService),
                new ResourceDimensionValidation(dimensionService),
                new PriceMissMatchValidation(),
                new QuantityRoundingValidation(),
                new AdditionalValuesValidation(),
                new CustomResourcesValidation(estimatingModel),
                new ClearValidation()
            };
        }

        public void AddCustomValidations(params BaseValidation[] customValidations)
        {
            if (customValidations == null) return;

            foreach (var customValidation in customValidations)
            {
                AddCustomValidation(customValidation);
            }
        }

        public void AddCustomValidation(BaseValidation customValidation)
        {
            // Adding does nothing when the list is empty, the rule is null, or no ClearValidation
            // is present.
            if (this.Validations.Count < 1) return;

            if (customValidation == null) return;

            var clearValidation = this.Validations.FirstOrDefault(v => v.GetType() == typeof(ClearValidation));
            if (clearValidation == null) return;

            var index = this.Validations.IndexOf(clearValidation);

            // Inserting at ClearValidation's index places the new rule just before it; with the 11
            // default rules, the custom one becomes index 10.
            this.Validations.Insert(index, customValidation);
            OnPropertyChanged(nameof(Validations));
        }

        public void Validate(EstimatingModel context, BaseValidation validation = null)
        {
            if (context == null) return;

            ClearValidations(context);
            // Each run compares prices afresh, so a row is not held to a price it had in an earlier run.
            (GetValidation(typeof(PriceMissMatchValidation)) as PriceMissMatchValidation)?.ClearCache();

            EstimatingIteratorHelper.Iterate(context, (RowBase row) =>
            {
                // A given single rule runs on every row regardless of its IsActive setting.
                if (validation != null)
                {
                    validation.Validate(row);
                }
                else
                {
                    foreach (var val in this.Validations)
                    {
                        // Checking Flag before each rule makes the first failure win; the trailing
                        // ClearValidation only reaches unflagged rows and leaves them at None.
                        if (val.IsActive && row.Flag == RowFlag.None)
                            val.Validate(row);
                    }
                }
            });
        }

        public void ClearValidations(EstimatingModel context)
        {
            if (context == null) return;

            // The rule is found by type and runs regardless of IsActive; if it has been removed,
            // rows keep their earlier flags.
            var clearValidation = this.Validations.FirstOrDefault(v => v.GetType() == typeof(ClearValidation));
            if (clearValidation != null)
            {
                EstimatingIteratorHelper.Iterate(context, (RowBase row) =>
                {
                    clearValidation.Validate(row);
                });
            }
        }

        public BaseValidation GetValidation(Type validationType)
        {
            return this.Validations.FirstOrDefault(v => v.GetType() == validationType);
        }
    }
}

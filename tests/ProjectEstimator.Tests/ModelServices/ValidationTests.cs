/*
 * Tests ValidationIterator over small models. A full Validate run sets each row's flag and message
 * from the earliest rule that fails. ClearValidations resets both. GetValidation picks one rule,
 * here PriceMissMatchValidation, and passes it to Validate to run that rule alone. The same
 * instance serves repeated runs and rows that share a code.
 */
using PECore;
using PEDimesionService;
using PEModel;
using PEValidationService;
using Xunit;

namespace ProjectEstimator.Tests.ModelServices
{
    public class ValidationTests
    {
        [Fact]
        public void FirstBrokenRuleFlagsTheRowAndClearingResetsIt()
        {
            EstimatingModel model = EstimatingFactory.CreateEstimatingModel();
            RowModel row = RowFactory.CreateRow();
            model.Rows.Add(row);
            ValidationIterator validation = new ValidationIterator(model, new DimensionService());

            // The new row has an empty analysis and the placeholder code: the earlier rule wins.
            validation.Validate(model);
            Assert.Equal(RowFlag.Red, row.Flag);
            // The expected text is taken from a fresh EmptyAnalysisValidation, so a change to that
            // rule's message does not break the test.
            Assert.Equal(new EmptyAnalysisValidation().DefaultFlagMessage, row.FlagMessage);

            validation.ClearValidations(model);
            Assert.Equal(RowFlag.None, row.Flag);
            Assert.Equal(string.Empty, row.FlagMessage);
        }

        [Fact]
        public void EditedPriceIsNotFlaggedAgainstItsOldPriceOnTheNextRun()
        {
            EstimatingModel model = EstimatingFactory.CreateEstimatingModel();
            FlatRowModel row = RowFactory.CreateFlatRow();
            row.UnitPriceWithProfitRate = 10;
            model.Rows.Add(row);
            ValidationIterator validation = new ValidationIterator(model, new DimensionService());
            // GetValidation hands back the iterator's own rule object. Both runs below therefore
            // go through the same instance and whatever it carries between them.
            BaseValidation price = validation.GetValidation(typeof(PriceMissMatchValidation));

            validation.Validate(model, price);
            row.UnitPriceWithProfitRate = 12;
            // The first run sees price 10 and the second sees 12. The row must stay unflagged, so
            // the second run may not compare against the value from the first.
            validation.Validate(model, price);

            Assert.Equal(RowFlag.None, row.Flag);
        }

        [Fact]
        public void DuplicateRowIsComparedWithItsOwnCachedPrice()
        {
            EstimatingModel model = EstimatingFactory.CreateEstimatingModel();
            // Code "1" at 10, then two rows with code "2" at 12. The third row repeats the second
            // exactly, so it matches the price recorded for its code and must not be flagged.
            foreach (var (code, price) in new[] { ("1", 10.0), ("2", 12.0), ("2", 12.0) })
            {
                FlatRowModel row = RowFactory.CreateFlatRow();
                row.Code = code;
                row.UnitPriceWithProfitRate = price;
                model.Rows.Add(row);
            }
            ValidationIterator validation = new ValidationIterator(model, new DimensionService());

            validation.Validate(model, validation.GetValidation(typeof(PriceMissMatchValidation)));

            Assert.Equal(RowFlag.None, model.Rows[2].Flag);
        }
    }
}

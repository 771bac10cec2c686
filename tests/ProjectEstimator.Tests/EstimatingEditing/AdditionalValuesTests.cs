/*
 * Checks that the additional-values tab recomputes row prices as its rates change: a custom
 * resource type's rate, one row's own rates against the estimate's, each profit kind, and addons
 * that still hold after a save and reopen. Each test gets a fresh sample estimate and its analysed
 * row, wraps the estimate in an AdditionalValuesViewModel, and then names the first custom
 * resource type. Rates entered as percents are stored as fractions, and prices are read back right
 * after each setter.
 */
using System.Globalization;
using System.Linq;
using PECore;
using PEEstimatingEditing;
using PEEstimatingEditing.AddonsDefinitionDialog;
using PEEstimatingEditing.ProfitDefinitionDialog;
using PEModel;
using ProjectEstimator.Tests.PEModel;
using Xunit;

namespace ProjectEstimator.Tests.EstimatingEditing
{
    // Saving goes through the minutes helper's process-wide cache: these tests run alone.
    [Collection("ProcessWideState")]
    public class AdditionalValuesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these fields never carry changes from one
        /// test into another.
        /// </summary>
        private readonly EstimatingModel model;
        private readonly RowModel analysed;
        private readonly AdditionalValuesViewModel tab;

        public AdditionalValuesTests()
        {
            // An empty undo stack with the history off records nothing.
            if (UndoRedoExtension.UndoStack == null)
                UndoRedoExtension.UndoStack = new StackList<EstimatingModel>();
            model = SampleEstimate.Create(out _, out analysed);
            tab = new AdditionalValuesViewModel(model);
            model.CustomResourcesModel = new CustomResourcesModel { CustomType01 = "Скеле" };
        }

        [Fact]
        public void CustomTypeRateAddsExactlyThatRateOfItsResources()
        {
            // The custom resource costs 3 per unit; its type is the only named one.
            AdditionalValuesViewModel.CustomRateValue rate = Assert.Single(tab.CustomRates);
            Assert.Equal("Скеле", rate.Name);
            // The price before the custom rate is applied.
            Assert.Equal(50.6, analysed.UnitPrice);

            rate.Rate = 50;

            Assert.Equal(0.5, analysed.RowAnalisys.AdditionalValues.CustomRate01);
            // 50 % of the 3 from the custom resource adds 1.5, so 50.6 becomes 52.1.
            Assert.Equal(52.1, analysed.UnitPrice);
        }

        [Fact]
        public void RowWithOwnValuesKeepsItsRateWhenTheEstimateRateChanges()
        {
            model.SelectedRow = analysed;
            // Turning this on for the selected row makes the following rate edits go to that row
            // alone.
            tab.IsRowSpecific = true;
            tab.WorkRate = 50;
            // Work 20 with 50 % instead of 80 %.
            Assert.Equal(44.6, analysed.UnitPrice);

            // Selecting a row without its own values switches the tab back to the estimate-wide
            // rates.
            model.SelectedRow = model.Rows[1];
            Assert.False(tab.IsRowSpecific);
            tab.WorkRate = 100;

            // The 100 % entered is stored as the fraction 1, and the analysed row keeps its own 50
            // %.
            Assert.Equal(1, model.AdditionalValues.WorkRate);
            Assert.Equal(44.6, analysed.UnitPrice);
            model.SelectedRow = analysed;
            // Reselecting the analysed row shows its own rate again.
            Assert.Equal(50, tab.WorkRate);
        }

        [Fact]
        public void EachProfitKindGivesTheDefinitionAndProfitOfItsRates()
        {
            // Unit amounts: direct work 20, material 6, mechanization 4, Скеле 3; additional 16, 0.6, 1, 0.
            var expected = new[] { ("10", 5.06), ("[10,20,30,40,50]", 7.62), ("[10,20,30,40,50,60,70,80,90,100]", 16.42) };
            // Casting the kind to int indexes the expected array, so that array must follow the
            // enum's order Standard, Advanced, Full.
            foreach (ProfitType kind in new[] { ProfitType.Standard, ProfitType.Advanced, ProfitType.Full })
            {
                var dialog = new ProfitDefinitionViewModel(model.AdditionalValues.Profit, model.CustomResourcesModel) { Kind = kind };
                // Gives the rates 10, 20, 30 and so on; Advanced yields 3.6 + 1.32 + 1.5 + 1.2 =
                // 7.62 from work 36, material 6.6, mechanization 5 and Скеле 3.
                for (int i = 0; i < dialog.Rates.Count; i++)
                    dialog.Rates[i].Percent = (i + 1) * 10;
                tab.ApplyProfit(dialog.Profit);

                Assert.Equal(expected[(int)kind].Item1, model.AdditionalValues.Profit.GetDefinition(model.CustomResourcesModel));
                Assert.Equal(expected[(int)kind].Item2, analysed.UnitProfit);
            }
        }

        [Fact]
        public void FractionalRateKeepsTheDefinitionListUnderABulgarianCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Bulgarian formatting uses a comma as the decimal mark, yet the definition must
                // still print 0.015 as 1.5 with a point.
                CultureInfo.CurrentCulture = new CultureInfo("bg-BG");
                var profit = new AdvancedProfitModel { WorkProfit = 0.015, MaterialProfit = 0.1, MechanizationProfit = 0.1, CustomResource01Profit = 0.1, OtherProfit = 0.1 };
                Assert.Equal("[1.5,10,10,10,10]", profit.GetDefinition(model.CustomResourcesModel));
            }
            finally
            {
                // The culture is restored in the finally block so that a failed assertion does not
                // leave the thread's culture changed for later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DefinedAddonReachesTheTotalsAndSurvivesSaveAndReopen()
        {
            var dialog = new AddonsDefinitionViewModel(model.AddOns);
            dialog.AddCommand.Execute();
            dialog.SelectedAddon.Code = "Мен.";
            dialog.SelectedAddon.AddonLavel = AddonLavelType.N2;
            // The percent is entered as 5 and stored as 0.05, which the reopened addon confirms.
            dialog.Percent = 5;
            dialog.SelectedAddon.FlatAmount = 30;
            tab.ApplyAddons(dialog.Addons);

            // 512.95 after the first level, + 25.65 + 30 on the second, then 20 % VAT.
            Assert.Equal(3, tab.AddOns.Count);
            // 25.65 is 5 % of 512.95 rounded to cents, and (512.95 + 25.65 + 30) × 1.2 = 682.32.
            Assert.Equal(682.32, model.TotalPriceWithProfit);

            // The reopened estimate is checked separately from the edited one, so the percent and
            // total must survive saving.
            EstimatingModel opened = SampleEstimate.SaveAndReopen(model);
            AddonModel addon = opened.AddOns.Single(a => a.Code == "Мен.");
            Assert.Equal(0.05, addon.Percentege);
            Assert.Equal(682.32, opened.TotalPriceWithProfit);
        }
    }
}

using System.IO;
using System.Linq.Expressions;
using PECore;
using PEModel;
using Xunit;

namespace ProjectEstimator.Tests.PEModel
{
    /// <summary>
    /// A small estimate built through the model's own factories and edit commands: a group with an
    /// analysed row (work, material, mechanization, custom type 01) and a flat row, plus one analysed
    /// row at the top. Default additional values: work 0.8, material 0.1, mechanization 0.25, profit
    /// 0.1; default add-ons: contingency 0.1 (first level) and VAT 0.2 (third level).
    /// </summary>
    internal static class SampleEstimate
    {
        /// <summary>Saves the estimate as .pe7 and opens it as the program does: read, copied into the live model, recalculated.</summary>
        public static EstimatingModel SaveAndReopen(EstimatingModel model)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pe7");
            try
            {
                XMLSerializingService.SerializeObject(model, path);
                EstimatingModel opened = EstimatingFactory.CreateEstimatingModel();
                EstimatingFactory.CopyTo(XMLSerializingService.DeSerializeObject<EstimatingModel>(path), opened);
                opened.DeepUpdate();
                return opened;
            }
            finally
            {
                File.Delete(path);
            }
        }

        public static EstimatingModel Create(out CloneModel group, out RowModel analysed)
        {
            EstimatingModel model = EstimatingFactory.CreateEstimatingModel();

            group = RowFactory.CreateClone();
            model.EditCommands.AddGroup(group);

            analysed = RowFactory.CreateRow();
            analysed.RowAnalisys.Resources.Add(Resource(ResourceFactory.CreateWorkResource(10), 2, 1));
            analysed.RowAnalisys.Resources.Add(Resource(ResourceFactory.CreateMaterialResource(), 1, 1.5, 4));
            analysed.RowAnalisys.Resources.Add(Resource(ResourceFactory.CreateMechanizationResource(), 0.5, 1, 8));
            analysed.RowAnalisys.Resources.Add(Resource(ResourceFactory.CreateCustomType01Resource(model.CustomResourcesModel), 1, 1, 3));
            analysed.Quantity = 2;
            model.SelectedRow = group;
            model.EditCommands.AddRow(analysed);

            FlatRowModel flat = RowFactory.CreateFlatRow();
            flat.UnitPriceWithProfitRate = 100;
            flat.Quantity = 3;
            model.SelectedRow = group;
            model.EditCommands.AddRow(flat);

            RowModel other = RowFactory.CreateRow();
            other.RowAnalisys.Resources.Add(Resource(ResourceFactory.CreateOtherResource(), 1, 1, 50));
            model.SelectedRow = null;
            model.EditCommands.AddRow(other);

            model.DeepUpdate();
            return model;
        }

        private static ResourceModel Resource(ResourceModel resource, double quantity, double k, double? unitPrice = null)
        {
            resource.Quantity = quantity;
            resource.K = k;
            if (unitPrice != null) resource.UnitPrice = unitPrice.Value;
            return resource;
        }
    }

    // ResourceQuantityToMinutesHelper keeps the last dimension in process-wide fields, and saving
    // or opening an estimate goes through it: these tests run alone.
    [Collection("ProcessWideState")]
    public class EstimatePricingTests
    {
        [Fact]
        public void EstimateTotalsFollowAnalysesAdditionalValuesProfitAndAddons()
        {
            EstimatingModel model = SampleEstimate.Create(out CloneModel group, out RowModel analysed);

            // Unit: direct 20 + 6 + 4 + 3 = 33, additional 16 + 0.6 + 1 = 17.6, profit 5.06.
            Assert.Equal(33, analysed.UnitDirectPrice);
            Assert.Equal("V. Тип 01", analysed.RowAnalisys.Resources[3].ResourceTypeDescription);
            Assert.Equal(50.6, analysed.UnitPrice);
            Assert.Equal(111.32, analysed.TotalPriceWithProfit);
            Assert.Equal(411.32, group.TotalPriceWithProfit);
            Assert.Equal(2, model.Rows.Count);
            Assert.Equal(466.32, model.TotalPriceWithProfitWithoutAddons);
            // Contingency 46.63 on the first level, then VAT 102.59 on 512.95.
            Assert.Equal(512.95, model.TotalPriceWithoutVat);
            Assert.Equal(102.59, model.Vat);
            Assert.Equal(615.54, model.TotalPriceWithProfit);
            Assert.Equal("1.1", analysed.Path);
            // Default numeration: the first level is skipped, the second is Roman.
            Assert.Equal("I.", analysed.PathCode);

            // A child's quantity change reaches the group's cached sum and the estimate.
            analysed.Quantity = 3;
            Assert.Equal(166.98, analysed.TotalPriceWithProfit);
            Assert.Equal(466.98, group.TotalPriceWithProfit);
            Assert.Equal(521.98, model.TotalPriceWithProfitWithoutAddons);
        }
    

        [Fact]
        public void Pe7SaveAndReopenKeepsTheTotals()
        {
            EstimatingModel model = SampleEstimate.Create(out _, out _);
            model.Formulas.Formula01 = new FormulaModel { Name = "ед. цена", Text = "TotalPriceWithProfit / Quantity" };
            EstimatingModel opened = SampleEstimate.SaveAndReopen(model);

            Assert.Equal(2, opened.AddOns.Count);
            Assert.Equal(model.TotalPriceWithProfitWithoutAddons, opened.TotalPriceWithProfitWithoutAddons);
            Assert.Equal(615.54, opened.TotalPriceWithProfit);
            Assert.Equal(model.Vat, opened.Vat);
            Assert.Equal(411.32, ((CloneModel)opened.Rows[0]).TotalPriceWithProfit);
            Assert.Equal(2, opened.RowCount);
            RowBase reopenedRow = opened.Rows[0].Items[0];
            Assert.Equal(55.66, ((LambdaExpression)opened.Formulas.Formula01.Expression).Compile().DynamicInvoke(reopenedRow));
        }

        [Fact]
        public void CloneKeepsEditedAddonsAndFormulas()
        {
            EstimatingModel model = SampleEstimate.Create(out _, out _);
            model.AddOns[1].Percentege = 0.2;
            model.Formulas.Formula01 = new FormulaModel { Name = "ед. цена", Text = "TotalPriceWithProfit / Quantity" };
            EstimatingModel clone = (EstimatingModel)model.Clone();

            // Contingency 20 % instead of the default 10 %: 559.58, then 20 % VAT.
            Assert.Equal(671.5, model.TotalPriceWithProfit);
            Assert.Equal(model.TotalPriceWithProfit, clone.TotalPriceWithProfit);
            Assert.Equal("ед. цена", clone.Formulas.Formula01.Name);
        }

        [Fact]
        public void ModelWithTheSameRowsInAnotherCollectionIsEqual()
        {
            EstimatingModel model = SampleEstimate.Create(out _, out _);
            EstimatingModel other = EstimatingFactory.CreateEstimatingModel();
            other.AdditionalValues = model.AdditionalValues;
            other.InfoModel = model.InfoModel;
            other.NumerationModel = model.NumerationModel;
            other.ToDoList = model.ToDoList;
            other.Rows = new System.Collections.ObjectModel.ObservableCollection<RowBase>(model.Rows);
            other.Scheduling = model.Scheduling;

            Assert.True(model.Equals(other));
        }

        [Fact]
        public void EditCommandsMoveDeleteAndAddResource()
        {
            EstimatingModel model = SampleEstimate.Create(out CloneModel group, out RowModel analysed);
            RowBase other = model.Rows[1];

            Assert.True(model.EditCommands.MoveRowsUp(new[] { other }));
            Assert.Same(other, model.Rows[0]);
            // Moved out of the group, after the other row; a group can't be dropped into itself.
            Assert.True(model.EditCommands.MoveRows(new RowBase[] { analysed }, other, RowDropPlace.After));
            Assert.Same(analysed, model.Rows[1]);
            Assert.Single(group.Items);
            Assert.False(model.EditCommands.CanMoveRows(new RowBase[] { group }, group, RowDropPlace.Inside));
            Assert.Equal(1, model.EditCommands.DeleteRows(new RowBase[] { group }));
            Assert.Same(analysed, model.SelectedRow);

            // A work resource priced at the estimate's recommended hour price (4.50).
            model.SelectedRow = other;
            model.EditCommands.AddResource(ResourceType.Work, model.CustomResourcesModel);
            model.DeepUpdate();

            Assert.Equal("2", analysed.Path);
            Assert.Equal(4.5, model.SelectedResource.UnitPrice);
            Assert.Equal(63.91, other.TotalPriceWithProfit);
            Assert.Equal(175.23, model.TotalPriceWithProfitWithoutAddons);
        }
    }
}

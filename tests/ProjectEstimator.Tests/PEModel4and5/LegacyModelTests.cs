using System.IO;
using PECore;
using Xunit;

namespace ProjectEstimator.Tests.PEModel4and5
{
    public class LegacyModelTests
    {
        /// <summary>
        /// A .pe4 file: one group holding a row of quantity 2 whose analysis has 10 of work and
        /// 2 x 5 of material, at work 0.8, material 0.1 and profit 0.1.
        /// </summary>
        private const string Pe4 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<EstimatingModel xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Rows>
    <RowBase xsi:type=""CloneModel"">
      <Items>
        <RowModel>
          <Code>A1</Code>
          <RowName>Зидария</RowName>
          <Quantity>2</Quantity>
          <RowAnalisys>
            <Resources>
              <ResourceModel><Code>W</Code><Quantity>1</Quantity><K>1</K><UnitPrice>10</UnitPrice><ResourceType>Work</ResourceType></ResourceModel>
              <ResourceModel><Code>M</Code><Quantity>2</Quantity><K>1</K><UnitPrice>5</UnitPrice><ResourceType>Material</ResourceType></ResourceModel>
            </Resources>
          </RowAnalisys>
        </RowModel>
      </Items>
      <RowName>Група</RowName>
    </RowBase>
  </Rows>
  <AdditionalValues><WorkRate>0.8</WorkRate><MaterialRate>0.1</MaterialRate><ProfitRate>0.1</ProfitRate></AdditionalValues>
  <InfoModel><Title>Обект 4</Title></InfoModel>
  <ToDoList><ToDo><TaskModel><TaskTitle>Оферта</TaskTitle><TaskWorkflow>NotFinish</TaskWorkflow><TaskType>Task</TaskType></TaskModel></ToDo></ToDoList>
  <NumerationModel><Sufix>.</Sufix><Codes><CodeModel><Type>Skip</Type><Lenght>1</Lenght></CodeModel><CodeModel><Type>Roman</Type><Lenght>1</Lenght></CodeModel></Codes></NumerationModel>
</EstimatingModel>";

        [Fact]
        public void Pe4FileOpensIntoPEModel4()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pe4");
            File.WriteAllText(path, Pe4);
            try
            {
                PEModel4.EstimatingModel model = XMLSerializingService.DeSerializeObject<PEModel4.EstimatingModel>(path);
                model.DeepUpdate();

                PEModel4.CloneModel group = Assert.IsType<PEModel4.CloneModel>(Assert.Single(model.Rows));
                PEModel4.RowModel row = Assert.IsType<PEModel4.RowModel>(Assert.Single(group.Items));
                // Unit: direct 10 + 10, additional 8 + 1, profit 2.9; times 2.
                Assert.Equal(31.9, row.UnitPriceWithProfitRate);
                Assert.Equal(63.8, model.TotalPriceWithProfit);
                Assert.Equal(1, model.RowCount);
                Assert.Equal("I.", row.PathCode);
                Assert.Equal("Обект 4", model.InfoModel.Title);
                Assert.Equal(TaskWorkflow.NotFinish, model.ToDoList.ToDo[0].TaskWorkflow);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Pe5EstimateReopensWithItsTotalAndAddonsOnce()
        {
            PEModel5.EstimatingModel model = PEModel5.EstimatingFactory.CreateEstimatingModel();
            model.EditCommands.AddGroup(new PEModel5.CloneModel());
            PEModel5.RowModel row = new PEModel5.RowModel { Quantity = 10 };
            model.EditCommands.AddRow(row);
            model.EditCommands.AddResource(ResourceType.Work, model.CustomResourcesModel);
            model.EditCommands.AddResource(ResourceType.Material, model.CustomResourcesModel);
            model.DeepUpdate();
            // Row 10 x 10.12, contingency 0.1 on the first level, VAT 0.2 on the third.
            Assert.Equal(133.58, model.TotalPriceWithProfit, 2);

            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pe5");
            try
            {
                XMLSerializingService.SerializeObject(model, path);
                PEModel5.EstimatingModel reopened = XMLSerializingService.DeSerializeObject<PEModel5.EstimatingModel>(path);
                reopened.DeepUpdate();

                Assert.Equal(2, reopened.AddOns.Count);
                Assert.Equal(model.TotalPriceWithProfit, reopened.TotalPriceWithProfit, 2);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

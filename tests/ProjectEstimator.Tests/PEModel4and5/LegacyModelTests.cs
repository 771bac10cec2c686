/*
 * Checks that older estimate formats still open and save with the right totals. A .pe4 XML string
 * is written to a temp file, read into PEModel4, converted through PE4Import.GetPE5 and copied
 * into a new live model. The sample estimate is saved as .pe5 through PE7Downgrade and read back
 * the same way. Both paths end in DeepUpdate before any total is asserted. Two smaller tests
 * compare the letter numeration of both model versions and check that cloning a PEModel4
 * numeration template gives it its own levels.
 */
using System.IO;
using Pe7 = PEModel;
using PECore;
using PEImports;
using ProjectEstimator.Tests.PEModel;
using Xunit;

namespace ProjectEstimator.Tests.PEModel4and5
{
    // ResourceQuantityToMinutesHelper keeps the last dimension in process-wide fields, and saving
    // or opening an estimate goes through it: these tests run alone.
    [Collection("ProcessWideState")]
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
        public void Pe4FileOpensIntoPEModel4AndConvertsWithItsTotal()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pe4");
            File.WriteAllText(path, Pe4);
            try
            {
                PEModel4.EstimatingModel model = XMLSerializingService.DeSerializeObject<PEModel4.EstimatingModel>(path);
                // Opened as the program opens a .pe4: converted, copied into the live model, recalculated.
                Pe7.EstimatingModel opened = Pe7.EstimatingFactory.CreateEstimatingModel();
                Pe7.EstimatingFactory.CopyTo(PE4Import.GetPE5(model), opened);
                opened.DeepUpdate();
                // The PEModel4 model is recalculated only after the conversion has read it, so the
                // checks on it below see computed unit prices, totals and path codes.
                model.DeepUpdate();

                PEModel4.CloneModel group = Assert.IsType<PEModel4.CloneModel>(Assert.Single(model.Rows));
                PEModel4.RowModel row = Assert.IsType<PEModel4.RowModel>(Assert.Single(group.Items));
                // Unit: direct 10 + 10, additional 8 + 1, profit 2.9; times 2.
                Assert.Equal(31.9, row.UnitPriceWithProfitRate);
                Assert.Equal(63.8, model.TotalPriceWithProfit);
                Assert.Equal(1, model.RowCount);
                // The file's numeration skips the first level and numbers the second in Roman with
                // "." as suffix; the row sits on the second level, inside the group, so its code
                // is "I.".
                Assert.Equal("I.", row.PathCode);
                Assert.Equal("Обект 4", model.InfoModel.Title);
                Assert.Equal(TaskWorkflow.NotFinish, model.ToDoList.ToDo[0].TaskWorkflow);

                Pe7.CloneModel converted = Assert.IsType<Pe7.CloneModel>(Assert.Single(opened.Rows));
                Assert.Equal("Група", converted.RowName);
                Assert.Equal("I.", Assert.IsType<Pe7.RowModel>(Assert.Single(converted.Items)).PathCode);
                // Compared before add-ons, so any add-ons the live model brings in leave the 63.8
                // of the converted row untouched.
                Assert.Equal(63.8, opened.TotalPriceWithProfitWithoutAddons);
                Assert.Equal("Обект 4", opened.InfoModel.Title);
            }
            finally
            {
                // In finally, so the temp file is removed even when an assertion above fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void LetterNumerationPastTwoLettersKeepsEveryLetter()
        {
            var pe4Template = new PEModel4.NumerationModel();
            // A one-level template numbered in upper-case Latin letters.
            pe4Template.Codes.Add(new PEModel4.CodeModel { Type = NumerationType.LatinUppercase });

            // 1378 = 1 * 26^2 + 26 * 26 + 26: A, Z, Z.
            Assert.Equal("AZZ", PEModel4.NumerationHelper.ConvertCode("1378", pe4Template));
            // A Pe7 template built from the same numeration type must give the same three letters,
            // so both helpers agree past two letters.
            Assert.Equal("AZZ", Pe7.NumerationHelper.ConvertCode("1378", Pe7.NumerationFactory.CreateNumerationModelByNumerationType(NumerationType.LatinUppercase)));
        }

        [Fact]
        public void NumerationTemplateCloneEditsOnlyItsOwnLevels()
        {
            var pe4Template = new PEModel4.NumerationModel();
            pe4Template.Codes.Add(new PEModel4.CodeModel { Type = NumerationType.LatinUppercase });

            // Only the clone's first level is changed; the original still reading LatinUppercase
            // shows the clone does not share its Codes or CodeModels with the template.
            pe4Template.CloneThis().Codes[0].Type = NumerationType.Roman;
            Assert.Equal(NumerationType.LatinUppercase, pe4Template.Codes[0].Type);
        }

        [Fact]
        public void Pe5DowngradeReopensWithItsTotalAndAddonsOnce()
        {
            Pe7.EstimatingModel model = SampleEstimate.Create(out _, out _);
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pe5");
            try
            {
                // Saved as the program saves a .pe5: downgraded to PEModel5, then written.
                XMLSerializingService.SerializeObject(PE7Downgrade.GetLegacyPE5(model), path);

                // Opened as the program opens a .pe5: read, copied into the live model, recalculated.
                Pe7.EstimatingModel opened = Pe7.EstimatingFactory.CreateEstimatingModel();
                // The .pe5 file is read with the Pe7 model type, as the open path does.
                Pe7.EstimatingFactory.CopyTo(XMLSerializingService.DeSerializeObject<Pe7.EstimatingModel>(path), opened);
                opened.DeepUpdate();

                // The factory-made model has its own default add-ons and the file brings the
                // sample's; a count of two means CopyTo did not leave them doubled.
                Assert.Equal(2, opened.AddOns.Count);
                Assert.Equal(model.TotalPriceWithProfitWithoutAddons, opened.TotalPriceWithProfitWithoutAddons);
                // Same figure as the .pe7 round trip: 466.32 plus 10 % contingency is 512.95, plus
                // 20 % VAT is 615.54.
                Assert.Equal(615.54, opened.TotalPriceWithProfit);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

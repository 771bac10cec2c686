/*
 * Covers three settings dialogs. The numeration preview must follow the codes' types, their order
 * and codes added later. A formula check must run on a sample row while the dialog edits a copy of
 * the formulas. Choosing a default dimension group must reload the dimension service, and removing
 * a group must keep the default index within range.
 */
using System.Collections.Generic;
using System.Linq;
using PECore;
using PEDimesionService;
using PEEstimatingEditing.DimensionsSettingsDialog;
using PEEstimatingEditing.FormulasDefinitionsDialog;
using PEEstimatingEditing.NumerationSettingsDialog;
using PEModel;
using PESettings;
using Xunit;

namespace ProjectEstimator.Tests.EstimatingEditing
{
    public class NumerationAndFormulaTests
    {
        [Fact]
        public void PreviewFollowsTheCodesTheirOrderAndCodesAddedLater()
        {
            // The default numeration renders the sample number "2.3.1.4.5".
            var viewModel = new NumerationSettingsViewModel(NumerationFactory.CreateNumerationModel());
            var raised = new List<string>();
            // The names of raised properties are recorded so the test can check that a later
            // change notifies the preview.
            viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // "2.3.1.4.5": skipped level, Roman, two-digit number, Cyrillic, then the default code.
            Assert.Equal("III 01.г.5.", viewModel.CodePreview);

            viewModel.SelectedCode = viewModel.Numeration.Codes[2];
            viewModel.MoveUpCodeCommand.Execute();
            Assert.Same(viewModel.SelectedCode, viewModel.Numeration.Codes[1]);
            // The numbers stay in place while the formats move: 3 is now two-digit as 03, and 1 is
            // Roman as I.
            Assert.Equal("03.I г.5.", viewModel.CodePreview);

            // A code added through the dialog drives the preview once its type changes.
            viewModel.AddCodeCommand.Execute();
            // The list is cleared so that only notifications caused by the type change are
            // checked.
            raised.Clear();
            viewModel.SelectedCode.Type = NumerationType.LatinUppercase;
            Assert.Contains("CodePreview", raised);
            Assert.Equal("03.I г.E.", viewModel.CodePreview);

            // Deleting the last code selects the one before it.
            CodeModel previous = viewModel.Numeration.Codes[3];
            viewModel.DeleteCodeCommand.Execute();
            Assert.Same(previous, viewModel.SelectedCode);
            // After the delete the selected code is the last one, so it cannot move down.
            Assert.False(viewModel.MoveDownCodeCommand.CanExecute());
        }

        [Fact]
        public void FormulaCheckRunsOnTheSampleRowOfACopy()
        {
            FormulasDefinitionsModel formulas = FormulasDefinitionFactory.Create();
            formulas.Formula01 = new FormulaModel();
            formulas.Formula02 = new FormulaModel { Name = "Двойно", Text = "Quantity * 2" };
            // Both callbacks do nothing, since the test only uses the dialog's own state.
            var viewModel = new FormulasDefinitionsViewModel(formulas, () => { }, () => { });

            viewModel.Formula01Selected = false;
            viewModel.Formula02Selected = true;
            viewModel.SelectedFormula.Text = "If(Quantity > 0; Quantity * 3; 0)";

            // Editing the selected formula leaves the source model unchanged, so the dialog works
            // on a copy.
            Assert.Equal("Quantity * 2", formulas.Formula02.Text);
            object result = FormulaParser.Parse(viewModel.SelectedFormula.Text, typeof(RowModel)).Compile().DynamicInvoke(viewModel.SampleRow);
            // Quantity * 3 giving 3 means the sample row has a quantity of 1.
            Assert.Equal(3.0, (double)result);
            FormulaException error = Assert.Throws<FormulaException>(() => FormulaParser.Parse("Quantity * Nothing", typeof(RowModel)));
            // The error position is the zero-based index of "Nothing": "Quantity" takes 0–7, then
            // the space, the star and another space, so it starts at 11.
            Assert.Equal(11, error.Position);
        }
    }

    /// <summary>
    /// Replaces the global dimension settings, so it runs in the collection that does not run in
    /// parallel.
    /// </summary>
    [Collection("ProcessWideState")]
    public class DimensionsSettingsTests
    {
        [Fact]
        public void DefaultGroupReloadsTheServiceAndRemovalClampsTheIndex()
        {
            // The global settings are saved and restored in the finally block.
            DimensionSettingsModel saved = Settings.DimensionSettings;
            Settings.DimensionSettings = new DimensionSettingsModel();
            try
            {
                // The defaults are written into the empty settings before the service is created
                // from them.
                DimensionSettingsHelper.RestoreDefaultDimensionSettings();
                var service = new DimensionService();
                var viewModel = new DimensionsSettingsViewModel(null, service);
                Assert.False(viewModel.CloseCommand.CanExecute());

                viewModel.AddGroupCommand.Execute();
                Assert.Equal(3, viewModel.Groups.Count);
                // Adding a third group leaves the default index at 1.
                Assert.Equal(1, viewModel.DefaultGroupIndex);

                viewModel.DefaultGroupIndex = 2;
                // With the new group as the default, every user dimension the service reports is
                // its key followed by "?".
                Assert.Equal(service.GetAllDimensions().Select(key => key + "?").OrderBy(d => d), service.GetAllUserDimensions().OrderBy(d => d));

                viewModel.RemoveGroupCommand.Execute();
                Assert.Equal(2, viewModel.Groups.Count);
                // Removing a group leaves two, and the default index stays at 1, the last valid
                // one.
                Assert.Equal(1, viewModel.DefaultGroupIndex);
                var lowerCase = viewModel.DefaultGroup.UserDimensions.Where(d => d.UserDimension != d.DimensionKey).Select(d => d.UserDimension);
                // The service then reports only the default group's user names that differ from
                // their keys, without duplicates.
                Assert.Equal(lowerCase.Distinct().OrderBy(d => d), service.GetAllUserDimensions().OrderBy(d => d));
            }
            finally
            {
                Settings.DimensionSettings = saved;
            }
        }
    }
}

/*
 * Runs a row export model through one full pass over the estimate: page setup, header, every row
 * in the order EstimatingIteratorHelper.Iterate visits them, then footer. The page setup runs
 * first because the models shown here store the estimate there and read it again in their footer.
 */
using PEAccessService;
using PEModel;

namespace PEExport
{
    public class ExportEstimatingByRowsBuilder : IExportBuilder
    {
        private EstimatingModel _estimatingModel;
        private RowExportModelBase _exportModel;
        private bool isActive = false;
        private int numberOfRows = 10;

        public ExportEstimatingByRowsBuilder(EstimatingModel estimatingModel, ExportModelBase exportModel)
        {
            // Only row-based export models can be driven row by row; any other model fails fast
            // with an ArgumentException.
            if (!(exportModel is RowExportModelBase))
            {
                throw new System.ArgumentException($"{nameof(exportModel)} is not {nameof(RowExportModelBase)}.");
            }

            _estimatingModel = estimatingModel;
            _exportModel = (RowExportModelBase)exportModel;
        }

        public void Build()
        {
            _exportModel.SetPageSetup(_estimatingModel);
            _exportModel.AddHeader();

            EstimatingIteratorHelper.Iterate(_estimatingModel, row =>
            {
                // When isActive is true and UserHelper.IsPE4Active is false, only the first ten
                // visited rows are added and the rest are skipped; otherwise every row is added.
                if (isActive == true && UserHelper.IsPE4Active == false)
                {
                    if (numberOfRows > 0)
                    {
                        numberOfRows--;
                        _exportModel.AddRow(row, _estimatingModel.CustomResourcesModel);
                    }
                }
                else
                {
                    _exportModel.AddRow(row, _estimatingModel.CustomResourcesModel);
                }
            });

            _exportModel.AddFooter();
        }
    }
}

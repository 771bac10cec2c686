/*
 * Runs a row-based export. Page setup and the header come first. Then every row that
 * EstimatingIteratorHelper visits under the given RowBase is passed to AddRow, together with the
 * estimate's custom resource names. The footer comes last.
 */
using System;
using PEModel;

namespace PEExport
{
    public class RowBaseByRowsBuilder : IExportBuilder
    {
        private EstimatingModel _estimatingModel;
        private RowBase _rowBase;
        private RowExportModelBase _exportModel;

        public RowBaseByRowsBuilder(EstimatingModel estimatingModel, RowBase rowBase, ExportModelBase exportModel)
        {
            // Rejects any export model that is not a RowExportModelBase, including null.
            if (!(exportModel is RowExportModelBase))
            {
                throw new ArgumentException("exportModel is not IRowExportModel.");
            }

            _estimatingModel = estimatingModel;
            _rowBase = rowBase;
            _exportModel = exportModel as RowExportModelBase;
        }

        public void Build()
        {
            _exportModel.SetPageSetup(_estimatingModel);
            _exportModel.AddHeader();

            EstimatingIteratorHelper.Iterate(_rowBase as RowBase, row =>
            {
                _exportModel.AddRow(row, _estimatingModel.CustomResourcesModel);
            });

            _exportModel.AddFooter();
        }
    }
}

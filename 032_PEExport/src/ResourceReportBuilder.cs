/*
 * Runs a resource report export by calling the export model's steps in a fixed order: setup,
 * header, one AddResource per resource, then footer. The export model must be a
 * ResourceReportExportModelBase, which is checked once at construction.
 */
using System;
using System.Collections.Generic;
using PEModel;

namespace PEExport
{
    public class ResourceReportBuilder : IExportBuilder
    {
        private EstimatingModel _estimatingModel;
        private IEnumerable<ResourceReportModel> _resources;
        private ResourceReportExportModelBase _exportModel;

        public ResourceReportBuilder(EstimatingModel estimatingModel, IEnumerable<ResourceReportModel> resources, ExportModelBase exportModel)
        {
            // A null exportModel also fails this check, so construction throws for it too.
            if (!(exportModel is ResourceReportExportModelBase))
            {
                throw new ArgumentException("exportModel is not IRowExportModel.");
            }

            _estimatingModel = estimatingModel;
            _resources = resources;
            _exportModel = exportModel as ResourceReportExportModelBase;
        }

        public void Build()
        {
            // With no resource list nothing is written at all, not even the header. An empty list
            // still gets a header and a footer.
            if (_resources == null)
            {
                return;
            }
            
            _exportModel.SetPageSetup(_estimatingModel);
            _exportModel.AddHeader();

            foreach (var row in _resources)
            {
                _exportModel.AddResource(row);
            }

            _exportModel.AddFooter();
        }
    }
}

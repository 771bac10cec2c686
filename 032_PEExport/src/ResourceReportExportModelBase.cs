/*
 * Contract for resource report exports: page setup, a header, one AddResource call per resource,
 * then a footer.
 */
namespace PEExport
{
    using PEModel;

    public abstract class ResourceReportExportModelBase: ExportModelBase
    {
        internal abstract void SetPageSetup(EstimatingModel estimatingModel);

        internal abstract void AddHeader();

        internal abstract void AddResource(ResourceReportModel row);

        internal abstract void AddFooter();
    }
}

/*
 * Contract for row-based exports: page setup, a header, one AddRow call per estimate row, then a
 * footer.
 */
namespace PEExport
{
    using PEModel;

    public abstract class RowExportModelBase: ExportModelBase
    {
        internal abstract void SetPageSetup(EstimatingModel estimatingModel);

        internal abstract void AddHeader();

        internal abstract void AddRow(RowBase row, CustomResourcesModel customResources);

        internal abstract void AddFooter();
    }
}

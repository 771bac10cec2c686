/*
 * Contract for export builders, where one Build call runs the whole export.
 */
namespace PEExport
{
    public interface IExportBuilder
    {
        void Build();
    }
}

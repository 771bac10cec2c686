/*
 * Row-driven export base that also exposes its finished Excel worksheet.
 */
namespace PEExport
{
    using PEModel;

    public abstract class ExcelExportModelBase: RowExportModelBase
    {
        public abstract QualeTo.XlsxWorksheet GetWorksheet();
    }
}

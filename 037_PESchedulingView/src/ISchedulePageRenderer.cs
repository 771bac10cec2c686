/*
 * Page source for paged output. Callers read PageSize and PageCount, then build each page canvas
 * by zero-based index; the PDF writer also reads ExportDpi.
 */
using System.Collections.Generic;
using Controls = System.Windows.Controls;
namespace PESchedulingView
{
    /// <summary>
    /// Источник страниц для экспорта/печати схемы постранично (PDF, предпросмотр,
    /// WPF-печать).
    /// </summary>
    public interface ISchedulePageRenderer
    {
        System.Windows.Size PageSize {
            get;
        }

        int PageCount {
            get;
        }

        double ExportDpi {
            get;
        }

        Controls.Canvas BuildPage(int pageIndex);

        List<Controls.Canvas> BuildAllPages();
    }
}

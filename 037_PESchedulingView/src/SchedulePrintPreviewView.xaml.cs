/*
 * Shows a scrollable page preview of a schedule or one of its diagrams and sends pages built from
 * the same settings to a printer or a PDF file. The constructor stores the schedule data and
 * adapts the header and the visible controls to the mode. The first Loaded event sets _isReady and
 * builds the preview. Every option change goes through Rebuild, which asks CreateRenderer for a
 * fresh ISchedulePageRenderer built from the current control values, puts its pages in PagesPanel
 * and reapplies the zoom. Printing and PDF export each create another renderer from the same
 * control values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using PECommon.Services;
using PECore;
using PEModel;
using PETheme.Controls;

namespace PESchedulingView
{
    /// <summary>
    /// Диалогов прозорец за печат и запис в PDF на линейния, мрежовия и финансовия
    /// график и на диаграмите на работната ръка, механизацията и материалите. Отляво е
    /// предварителният преглед, отдясно — формат на страницата, посока, мащабиране, а за
    /// линейния график — времеви мащаб и какво се печата.
    /// </summary>
    public partial class SchedulePrintPreviewView : PETheme.Controls.DialogWindow
    {
        /// <summary>
        /// Schedule that every renderer and diagram is drawn from; it is read again on each
        /// rebuild, print and PDF export.
        /// </summary>
        private readonly SchedulingModel _scheduling;
        /// <summary>
        /// Column set for the table part; only SchedulePrintRenderer receives it, through the
        /// options. Never null after construction.
        /// </summary>
        private readonly List<PrintColumn> _columns;
        private readonly SchedulePrintMode _mode;
        private readonly bool _workforceShowDates;
        /// <summary>
        /// Passed only to the financial diagram drawing.
        /// </summary>
        private readonly FinancialPeriodType _financialPeriod;
        // При печат на прогрес диаграмата на работната ръка е изключена по подразбиране.
        private readonly SchedulingView.GanttProgressKind _progressKind;
        /// <summary>
        /// Never null after construction; handed to the schedule renderer through the options.
        /// </summary>
        private readonly List<SchedulingView.GanttProgressMarker> _progressMarkers;

        /// <summary>
        /// Renderer behind the current preview; it is null until the first Rebuild, which ApplyZoom
        /// checks for. Printing and PDF export build their own.
        /// </summary>
        private ISchedulePageRenderer _renderer;
        /// <summary>
        /// Stays false until the first Loaded event. While it is false, Rebuild does nothing, so
        /// handlers raised while XAML sets the initial selections and check states cannot build
        /// pages before the window is ready.
        /// </summary>
        private bool _isReady;

        public SchedulePrintPreviewView(SchedulingModel scheduling, List<PrintColumn> columns, SchedulePrintMode mode,
                                        bool workforceShowDates, FinancialPeriodType financialPeriod = FinancialPeriodType.Month,
                                        SchedulingView.GanttProgressKind progressKind = SchedulingView.GanttProgressKind.None,
                                        List<SchedulingView.GanttProgressMarker> progressMarkers = null)
        {
            _scheduling = scheduling;
            // Missing lists become empty ones, so later code can pass them on without null checks.
            _columns = columns ?? new List<PrintColumn>();
            _mode = mode;
            _workforceShowDates = workforceShowDates;
            _financialPeriod = financialPeriod;
            _progressKind = progressKind;
            _progressMarkers = progressMarkers ?? new List<SchedulingView.GanttProgressMarker>();

            InitializeComponent();

            // При печат на прогрес работната ръка не се включва по подразбиране.
            if (_progressKind != SchedulingView.GanttProgressKind.None)
            {
                // Progress and diagram modes replace the XAML header with a mode-specific title;
                // the plain linear schedule keeps the header from XAML.
                Header = "Печат: " + ModeTitle();
                // Unchecking here raises Unchecked and so Option_Changed, but Rebuild returns
                // early because _isReady is still false.
                WorkforceCheck.IsChecked = false;
            }

            // За диаграмите полетата за времеви мащаб и съдържание не важат и се скриват.
            if (!IsGanttLike)
            {
                Header = "Печат: " + ModeTitle();
                ScaleCombo.Visibility = Visibility.Collapsed;
                ContentGroup.Visibility = Visibility.Collapsed;
                ContentGroupSeparator.Visibility = Visibility.Collapsed;
            }

            // Pages are first built from the Loaded handler, once the controls hold their initial
            // values.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Each diagram mode draws onto a fresh white canvas through the matching SchedulingView
        /// method. It then wraps the canvas in a DiagramPrintRenderer with its own title and the
        /// shared subtitle. Of the options it takes only paper, orientation and scale percent. The
        /// table, time scale and workforce options apply only to the default branch.
        /// </summary>
        private ISchedulePageRenderer CreateRenderer()
        {
            var options = BuildOptions();
            switch (_mode)
            {
                case SchedulePrintMode.Network:
                    {
                        var canvas = new Canvas { Background = Brushes.White };
                        SchedulingView.DrawNetworkDiagramTo(canvas, _scheduling);
                        return new DiagramPrintRenderer(canvas, "Мрежов график по събития", BuildSubtitle(),
                                                        options.Paper, options.Orientation, options.ScalePercent);
                    }
                case SchedulePrintMode.Workforce:
                    {
                        var canvas = new Canvas { Background = Brushes.White };
                        // _workforceShowDates is passed to the machine, material and financial
                        // drawings as well, not only to this one.
                        SchedulingView.DrawWorkforceDiagramTo(canvas, _scheduling, _workforceShowDates);
                        return new DiagramPrintRenderer(canvas, "Диаграма на работната ръка", BuildSubtitle(),
                                                        options.Paper, options.Orientation, options.ScalePercent);
                    }
                case SchedulePrintMode.MachineSchedule:
                    {
                        var canvas = new Canvas { Background = Brushes.White };
                        SchedulingView.DrawMachineScheduleTo(canvas, _scheduling, _workforceShowDates);
                        return new DiagramPrintRenderer(canvas, "График на механизацията", BuildSubtitle(),
                                                        options.Paper, options.Orientation, options.ScalePercent);
                    }
                case SchedulePrintMode.MachineDiagrams:
                    {
                        var canvas = new Canvas { Background = Brushes.White };
                        SchedulingView.DrawMachineDiagramsTo(canvas, _scheduling, _workforceShowDates);
                        return new DiagramPrintRenderer(canvas, "Диаграми на механизацията по видове", BuildSubtitle(),
                                                        options.Paper, options.Orientation, options.ScalePercent);
                    }
                case SchedulePrintMode.MaterialDiagrams:
                    {
                        var canvas = new Canvas { Background = Brushes.White };
                        SchedulingView.DrawMaterialDiagramsTo(canvas, _scheduling, _workforceShowDates);
                        return new DiagramPrintRenderer(canvas, "Диаграми на материалите по видове", BuildSubtitle(),
                                                        options.Paper, options.Orientation, options.ScalePercent);
                    }
                case SchedulePrintMode.Financial:
                    {
                        var canvas = new Canvas { Background = Brushes.White };
                        // The financial chart also takes the period type fixed when the dialog was
                        // opened.
                        SchedulingView.DrawFinancialScheduleTo(canvas, _scheduling, _financialPeriod, _workforceShowDates);
                        return new DiagramPrintRenderer(canvas, "Финансов график", BuildSubtitle(),
                                                        options.Paper, options.Orientation, options.ScalePercent);
                    }
                // Gantt, ExecutionProgress and ActingProgress reach this branch, as does any
                // other mode value, and get SchedulePrintRenderer with the full options.
                default:
                    return new SchedulePrintRenderer(_scheduling, options);
            }
        }

        /// <summary>
        /// Title used in the header, the options, the print job name and the default PDF file name.
        /// Any mode not listed falls back to the linear schedule title.
        /// </summary>
        private string ModeTitle()
        {
            switch (_mode)
            {
                case SchedulePrintMode.Network: return "Мрежов график";
                case SchedulePrintMode.Workforce: return "Диаграма на работната ръка";
                case SchedulePrintMode.MachineSchedule: return "График на механизацията";
                case SchedulePrintMode.MachineDiagrams: return "Диаграми на механизацията";
                case SchedulePrintMode.MaterialDiagrams: return "Диаграми на материалите";
                case SchedulePrintMode.Financial: return "Финансов график";
                case SchedulePrintMode.ExecutionProgress: return "Прогрес на изпълнение";
                case SchedulePrintMode.ActingProgress: return "Прогрес на актуване";
                default: return "Линеен график";
            }
        }

        private string BuildSubtitle()
        {
            // Any calendar type other than WorkDays is labelled as calendar days. The start date
            // is printed as yyyy-MM-dd and the total duration is formatted by
            // SchedulingView.FormatDays.
            string calendar = _scheduling.CalendarType == ScheduleCalendarType.WorkingDays ? "работни дни" : "календарни дни";
            return string.Format("Начало: {0:yyyy-MM-dd}   ·   Календар: {1}   ·   Продължителност: {2} {3}",
                                 _scheduling.StartDate, calendar, SchedulingView.FormatDays(_scheduling.TotalDurationDays), calendar);
        }

        // Преглед

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Loaded can be raised again if the window re-enters a visual tree; the guard keeps
            // the first build from repeating.
            if (_isReady)
            {
                return;
            }
            // Set before Rebuild, which returns early while it is false.
            _isReady = true;
            Rebuild();
        }

        /// <summary>
        /// Линейният график и прогресите се печатат с таблица и времева скала.
        /// </summary>
        private bool IsGanttLike
        {
            get
            {
                // These are the same three modes that CreateRenderer hands to
                // SchedulePrintRenderer.
                return _mode == SchedulePrintMode.Gantt || _mode == SchedulePrintMode.ExecutionProgress || _mode == SchedulePrintMode.ActingProgress;
            }
        }

        private SchedulePrintOptions BuildOptions()
        {
            // Reads the live control values on every call, so each renderer reflects the current
            // selections. Orientation index 1 is Portrait, per the XAML item order; anything else,
            // including no selection, gives Landscape. Empty numeric fields fall back to 100%
            // scaling and 35% table width, which match the XAML defaults.
            return new SchedulePrintOptions
            {
                Title = ModeTitle(),
                ProgressKind = _progressKind,
                ProgressMarkers = _progressMarkers,
                Paper = PaperFromIndex(PaperCombo.SelectedIndex),
                Orientation = OrientationCombo.SelectedIndex == 1 ? PrintOrientation.Portrait : PrintOrientation.Landscape,
                Scale = ScaleFromIndex(ScaleCombo.SelectedIndex),
                ScalePercent = ScalingUpDown.Value ?? 100,
                TablePercent = TablePercentUpDown.Value ?? 35,
                IncludeTable = TableCheck.IsChecked == true,
                IncludeWorkforce = WorkforceCheck.IsChecked == true,
                Columns = _columns
            };
        }

        private static PrintPaperFormat PaperFromIndex(int index)
        {
            // Indices follow the XAML item order A4, A3, A2, A1, A0. Index 0, no selection (-1) or
            // any other value gives A4.
            switch (index)
            {
                case 1: return PrintPaperFormat.A3;
                case 2: return PrintPaperFormat.A2;
                case 3: return PrintPaperFormat.A1;
                case 4: return PrintPaperFormat.A0;
                default: return PrintPaperFormat.A4;
            }
        }

        // null = без избран мащаб.
        private static GanttTimeScaleType? ScaleFromIndex(int index)
        {
            // Indices 1 to 6 follow the XAML item order, Days through Years. Index 0 is the first
            // ScaleCombo item, and together with no selection it gives null.
            switch (index)
            {
                case 1: return GanttTimeScaleType.Days;
                case 2: return GanttTimeScaleType.Weeks;
                case 3: return GanttTimeScaleType.TenDays;
                case 4: return GanttTimeScaleType.Months;
                case 5: return GanttTimeScaleType.Quarters;
                case 6: return GanttTimeScaleType.Years;
                default: return null;
            }
        }

        /// <summary>
        /// Shared by the combo boxes and check boxes; every change rebuilds all pages.
        /// </summary>
        private void Option_Changed(object sender, RoutedEventArgs args)
        {
            Rebuild();
        }

        /// <summary>
        /// Used by both numeric fields, scaling and table width.
        /// </summary>
        private void Scaling_Changed(object sender, NumericValueChangedEventArgs args)
        {
            Rebuild();
        }

        /// <summary>
        /// След промяна на настройка страниците се построяват наново:
        /// старите страници се изчистват и се добавят новите, всяка в рамка със сянка.
        /// </summary>
        private void Rebuild()
        {
            if (!_isReady)
            {
                return;
            }

            // The new renderer replaces the old one before its pages replace the old pages, so
            // ApplyZoom measures against the new page size.
            _renderer = CreateRenderer();
            PagesPanel.Children.Clear();

            // One brush is shared by all page borders.
            var borderBrush = new SolidColorBrush(Color.FromRgb(0x99, 0x99, 0x99));
            foreach (var page in _renderer.BuildAllPages())
            {
                var pageBorder = new Border
                {
                    Background = Brushes.White,
                    BorderBrush = borderBrush,
                    BorderThickness = new Thickness(1),
                    Margin = new Thickness(12, 8, 12, 8),
                    Child = page,
                    Effect = new DropShadowEffect { BlurRadius = 10, ShadowDepth = 3, Opacity = 0.35 }
                };
                PagesPanel.Children.Add(pageBorder);
            }
            // The paper or orientation may have changed the page width, so the fit-to-width scale
            // is recomputed after each rebuild.
            ApplyZoom();
        }

        private void Zoom_Changed(object sender, RoutedEventArgs args)
        {
            if (_isReady)
            {
                ApplyZoom();
            }
        }

        private void PreviewScroll_SizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Only fit-to-width (index 0, or no selection) depends on the viewport; the fixed
            // percentages stay unchanged on resize.
            if (_isReady && ZoomCombo.SelectedIndex <= 0)
            {
                ApplyZoom();
            }
        }

        /// <summary>
        /// Мащаб на прегледа. „По ширина" вписва страницата в достъпната ширина,
        /// в граници от 10% до 200%.
        /// </summary>
        private void ApplyZoom()
        {
            if (_renderer == null)
            {
                return;
            }

            double scale;
            if (ZoomCombo.SelectedIndex <= 0)
            {
                // ViewportWidth is the room left beside the vertical scroll bar. Before layout it
                // can be 0, so ActualWidth is tried next, then 1200, the window width in XAML.
                double available = PreviewScroll.ViewportWidth > 0 ? PreviewScroll.ViewportWidth : PreviewScroll.ActualWidth;
                if (available <= 0)
                {
                    available = 1200;
                }
                // A fixed 52 is reserved before dividing by the renderer's page width. Example: a
                // viewport of 900 and a page width of 1123 give (900 − 52) / 1123 ≈ 0.76. A
                // viewport of 3000 and a page width of 794 give about 3.71, which is clamped to 2.
                scale = (available - 52) / _renderer.PageSize.Width;
                if (scale > 2) { scale = 2; }
                if (scale < 0.1) { scale = 0.1; }
            }
            else
            {
                // Indexed by ZoomCombo position: 1 → 50%, 2 → 75%, 3 → 100%, 4 → 125%, 5 → 150%.
                // Entry 0 is never read, because index 0 takes the fit branch.
                double[] values = { 0, 0.5, 0.75, 1.0, 1.25, 1.5 };
                scale = values[ZoomCombo.SelectedIndex];
            }

            // A LayoutTransform, unlike a RenderTransform, changes the measured size, so the
            // ScrollViewer's scroll range follows the zoom.
            PagesPanel.LayoutTransform = new ScaleTransform(scale, scale);
        }

        // Печат

        private void PrintButton_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                var dialog = new System.Windows.Controls.PrintDialog();
                try
                {
                    // Избраната в настройките ориентация важи и за диалога за печат —
                    // така PrintableAreaHeight съответства на посоката на страницата.
                    if (dialog.PrintTicket != null)
                    {
                        // Set before ShowDialog, where the user may still change it. The paginator
                        // uses the printable area reported after the dialog closes.
                        dialog.PrintTicket.PageOrientation = OrientationCombo.SelectedIndex == 1
                            ? System.Printing.PageOrientation.Portrait
                            : System.Printing.PageOrientation.Landscape;
                    }
                }
                catch (Exception)
                {
                    // Драйверът не поддържа избора на ориентация — ползва се неговата по подразбиране.
                }

                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                // Pages come from a new renderer built with the current options, laid out for the
                // printer's printable area rather than the preview.
                var paginator = new SchedulePaginator(CreateRenderer(),
                    new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                // The mode title becomes the print job name.
                dialog.PrintDocument(paginator, ModeTitle());
            }
            catch (Exception ex)
            {
                // Failures from setting up the dialog, building pages or printing are reported and
                // shown, and the preview window stays open.
                ErrorTrace.Report(ex, "Печат на график");
                DialogService.Alert("Печатът не успя: " + ex.Message, "Печат на график", 400);
            }
        }

        private void PdfButton_Click(object sender, RoutedEventArgs args)
        {
            var dialog = new SaveFileDialog
            {
                Title = "Изберете път за запис на PDF файла.",
                Filter = "PDF файлове (*.pdf)|*.pdf",
                FileName = PECore.FileNameHelper.SanitizeFileName(ModeTitle(), "График") + ".pdf",
                DefaultExt = "pdf",
                AddExtension = true,
                OverwritePrompt = true
            };
            // Cancelling leaves without writing anything. The file dialog runs outside the try,
            // unlike the save itself.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Passes the chosen name through EnsureExtension, with .pdf as both the allowed and
            // the default extension.
            string path = FileNameHelper.EnsureExtension(dialog.FileName, new[] { ".pdf" }, ".pdf");

            try
            {
                // Writes from a new renderer built with the current options. If Save throws, the
                // file is not opened; a failure in either step is reported and shown.
                SchedulePdfWriter.Save(CreateRenderer(), path);
                // UseShellExecute opens the saved file in the program the
                // shell associates with .pdf.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ErrorTrace.Report(ex, "Запис на PDF");
                DialogService.Alert("PDF файлът не се записа: " + ex.Message, "Печат на график", 400);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs args)
        {
            // Closes without printing or saving.
            Close();
        }
    }
}

/*
 * Shows a dialog listing the requested file conversions and runs them on a background thread, one
 * file at a time. Run builds the dialog through Create. The constructor turns each request into a
 * Line and checks whether its source and target files exist. Confirm queues the worker, and the
 * worker sends every per-file result back to the UI thread through Post, where Finish updates the
 * grid row and the shared report. A final posted Done switches the dialog to its finished state,
 * and Run returns the report only after that point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using SysaRio;
using PETheme.Controls;
namespace SysaRioView
{
    public class FileConversionDialog : DialogWindow
    {
        /// <summary>
        /// Built once in the constructor and used as the grid's ItemsSource. Rows are never added
        /// or removed later, so only each row's State changes.
        /// </summary>
        private readonly List<Line> _lines;

        private readonly IFileConverter _converter;

        /// <summary>
        /// Created anew on each Confirm and read by Cancel only while _running is true.
        /// </summary>
        private CancellationTokenSource _cancellation;

        /// <summary>
        /// Set by Confirm and cleared by Done. While it is true, a second Confirm is ignored and
        /// Cancel or closing the window become a stop request.
        /// </summary>
        private bool _running;

        /// <summary>
        /// Becomes true only in Done. After that the confirm button closes the dialog with a true
        /// result, and Run and ReportForTests return the report.
        /// </summary>
        private bool _finished;

        /// <summary>
        /// Its counters are changed only inside Finish, which always runs on the UI thread, so the
        /// worker never touches it.
        /// </summary>
        private readonly FileConversionReport _report = new FileConversionReport();

        /// <summary>
        /// Kept collapsed until Confirm starts a run.
        /// </summary>
        private readonly ProgressBar _progress = new ProgressBar(){Height = 6, Margin = new Thickness(0, 0, 0, 6), Visibility = Visibility.Collapsed};

        private readonly TextBlock _progressText = new TextBlock(){Margin = new Thickness(0, 0, 0, 10), TextTrimming = TextTrimming.CharacterEllipsis, Visibility = Visibility.Collapsed};

        /// <summary>
        /// IsCancel makes Escape raise this button's Click as well, so Escape also goes through
        /// Cancel.
        /// </summary>
        private readonly Button _cancel = new Button(){Content = "Откажи", MinWidth = 110, Margin = new Thickness(0, 0, 8, 0), IsCancel = true};

        private readonly Button _confirm = new Button(){MinWidth = 160, IsDefault = true};

        private readonly Button _openFolder = new Button(){Content = "Отвори папката", MinWidth = 140, Margin = new Thickness(0, 0, 8, 0), Visibility = Visibility.Collapsed};

        private FileConversionDialog(string pluginName, IList<FileConversionRequest> requests, IFileConverter converter)
        {
            _converter = converter;
            // Each CreateLine call checks the file system, so missing sources and existing targets
            // are fixed at the moment the dialog opens.
            _lines = requests.Select<FileConversionRequest, Line>(CreateLine).ToList();
            // Counts only targets whose source is present. A missing row is skipped, so its
            // existing target is never replaced and is not counted in the overwrite warning.
            int existing = _lines.Count((Line x) => !x.IsMissing && File.Exists(x.Request.Target));
            int missing = _lines.Count((Line x) => x.IsMissing);
            base.Header = "Преобразуване на файлове";
            base.Subtitle = "скрипт „" + pluginName + "“ · " + FilesText(_lines.Count);
            base.IconKind = "autorenew";
            base.Width = 980;
            base.Height = 600;
            base.MinWidth = 600;
            base.MinHeight = 360;
            base.ResizeMode = ResizeMode.CanResize;
            base.SizeToContent = SizeToContent.Manual;
            base.HideMaximizeButton = false;
            DockPanel dockPanel = new DockPanel(){Margin = new Thickness(22, 16, 22, 18), LastChildFill = true};
            StackPanel stackPanel = new StackPanel();
            // The number of files to write leaves out missing sources. For example, 5 requests
            // with 2 missing sources give the count 3.
            stackPanel.Children.Add(EstimateTransferDialog.Note(false, "Скриптът иска да запише " + FilesText(_lines.Count - missing) + " с готовите преобразувания на програмата. Източниците не се променят." + ((existing > 0) ? (" " + ((existing == 1) ? "1 файл вече съществува и се заменя" : (existing + " файла вече съществуват и се заменят")) + " - старият остава до него като „.bak“.") : string.Empty)));
            if (missing > 0)
            {
                stackPanel.Children.Add(EstimateTransferDialog.Note(true, ((missing == 1) ? "1 файл липсва" : (missing + " файла липсват")) + " - пропуска" + ((missing == 1) ? "" : "т") + " се."));
            }
            stackPanel.Children.Add(_progress);
            stackPanel.Children.Add(_progressText);
            AutomationProperties.SetName(_progressText, "Напредък на преобразуването");
            DockPanel.SetDock(stackPanel, Dock.Top);
            dockPanel.Children.Add(stackPanel);
            dockPanel.Children.Add(CreateGrid(_lines));
            base.Content = dockPanel;
            AutomationProperties.SetName(_cancel, "Откажи");
            _cancel.Click += delegate
            {
                Cancel();
            };
            _confirm.Content = "Преобразувай";
            // With every source missing, or no converter, the button stays disabled and nothing
            // can be started.
            _confirm.IsEnabled = _lines.Count > missing && _converter != null;
            _confirm.SetResourceReference(FrameworkElement.StyleProperty, "PE.Button.Primary");
            Ui.SetIcon(_confirm, "autorenew");
            AutomationProperties.SetName(_confirm, "Преобразувай");
            _confirm.Click += delegate
            {
                Confirm();
            };
            Ui.SetIcon(_openFolder, "folder_open");
            AutomationProperties.SetName(_openFolder, "Отвори папката");
            _openFolder.Click += delegate
            {
                OpenFolder();
            };
            StackPanel buttonPanel = new StackPanel(){Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right};
            buttonPanel.Children.Add(_openFolder);
            buttonPanel.Children.Add(_cancel);
            buttonPanel.Children.Add(_confirm);
            base.Footer = buttonPanel;
            // Focus is set after loading because the button is not focusable before the window is
            // shown.
            base.Loaded += delegate
            {
                _confirm.Focus();
            };
        }

        internal IList<Line> LinesForTests
        {
            get
            {
                return _lines;
            }
        }

        /// <summary>
        /// Null until Done has run, matching what Run returns.
        /// </summary>
        internal FileConversionReport ReportForTests => _finished ? _report : null;

        public static FileConversionReport Run(Window owner, string pluginName, IList<FileConversionRequest> requests, IFileConverter converter)
        {
            // An empty request list shows no dialog and returns null, just like a run that was
            // never finished.
            if (requests == null || requests.Count == 0)
            {
                return null;
            }
            FileConversionDialog fileConversionDialog = Create(pluginName, requests, converter);
            // An owner that is not yet loaded is not used, and the dialog centers on the screen
            // instead.
            if (owner != null && owner.IsLoaded)
            {
                fileConversionDialog.Owner = owner;
                fileConversionDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                fileConversionDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            fileConversionDialog.ShowDialog();
            // Closing before a run finishes, with Cancel or the window's close button, gives null
            // instead of a partial report.
            return fileConversionDialog._finished ? fileConversionDialog._report : null;
        }

        internal static FileConversionDialog Create(string pluginName, IList<FileConversionRequest> requests, IFileConverter converter)
        {
            return new FileConversionDialog(pluginName ?? string.Empty, requests, converter);
        }

        private static Line CreateLine(FileConversionRequest request)
        {
            // The state text is chosen in this order: a missing source wins, then an existing
            // target, then a new file. A row whose source and target are both missing shows only
            // the missing state.
            bool isMissing = !File.Exists(request.Source);
            return new Line
            {
                Request = request,
                Source = ScriptPaths.FileName(request.Source),
                Target = ScriptPaths.FileName(request.Target),
                Folder = ScriptPaths.Folder(request.Target),
                What = request.Description,
                IsMissing = isMissing,
                State = (isMissing ? "липсва - пропуска се" : (File.Exists(request.Target) ? "заменя съществуващия (старият → .bak)" : "нов файл"))
            };
        }

        private static string FilesText(int count) => (count == 1) ? "1 файл" : (count + " файла");

        private void Confirm()
        {
            // After a run, the same button changes role and closes the dialog with a true result.
            if (_finished)
            {
                base.DialogResult = true;
                return;
            }
            if (_running || _converter == null)
            {
                return;
            }
            _running = true;
            _cancellation = new CancellationTokenSource();
            _confirm.IsEnabled = false;
            _cancel.Content = "Спри";
            AutomationProperties.SetName(_cancel, "Спри");
            _progress.Maximum = _lines.Count;
            _progress.Value = 0.0;
            _progress.Visibility = Visibility.Visible;
            _progressText.Visibility = Visibility.Visible;
            CancellationToken token = _cancellation.Token;
            // The worker loops over this copy and never over the field itself.
            List<Line> lines = _lines.ToList();
            // Files run one after another on a pool thread. Every UI change is posted back,
            // because controls and Line.State bound to the grid belong to the dispatcher thread.
            ThreadPool.QueueUserWorkItem(delegate
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    Line line = lines[i];
                    int number = i + 1;
                    // Missing rows are reported as skipped even after a stop, so every row gets a
                    // final state and the progress bar reaches its maximum.
                    if (line.IsMissing)
                    {
                        Post(delegate
                        {
                            Finish(line, number, false, null, "пропуснат - липсва");
                        });
                        continue;
                    }
                    // The token is checked only between files. After a stop, every remaining file
                    // is marked skipped, and the current file stops only if the converter honors
                    // the token.
                    if (token.IsCancellationRequested)
                    {
                        Post(delegate
                        {
                            Finish(line, number, false, null, "пропуснат - спряно");
                        });
                        continue;
                    }
                    Post(delegate
                    {
                        line.State = "преобразува се…";
                        _progressText.Text = number + " от " + lines.Count + ": " + line.Source + " → " + line.Target;
                    });
                    // number, line, outcome and error are new variables on each pass, so each
                    // posted delegate keeps its own file's values.
                    FileConversionOutcome outcome = null;
                    string error = null;
                    try
                    {
                        outcome = _converter.Convert(line.Request, token);
                    }
                    catch (OperationCanceledException)
                    {
                        error = "пропуснат - спряно";
                    }
                    catch (ScriptFileException ex)
                    {
                        error = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PECore.ErrorTrace.Info(string.Format("ПЕ Скрипт: ПРЕОБРАЗУВАЙ „{0}“ → „{1}“ - {2}: {3}", line.Request.Source, line.Request.Target, ex.GetType().Name, ex.Message));
                        error = ex.Message;
                    }
                    Post(delegate
                    {
                        Finish(line, number, outcome != null, outcome, error);
                    });
                }
                // All posts use the same priority, so Done runs after every Finish has been posted
                // and the report counters are complete.
                Post(Done);
            });
        }

        private void Post(Action action)
        {
            base.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        private void Finish(Line line, int number, bool success, FileConversionOutcome outcome, string error)
        {
            // Value is the 1-based position against Maximum = line count. For example, with 4
            // rows, finishing the third sets the bar to 3 of 4.
            _progress.Value = number;
            // The caller passes outcome != null as the success flag, so the outcome is never null
            // here.
            if (success)
            {
                _report.Done++;
                line.State = "готово: " + outcome.Summary + ((outcome.BackupPath != null) ? ("; старият е „" + Path.GetFileName(outcome.BackupPath) + "“") : string.Empty);
            }
            else if (outcome == null && error != null && error.StartsWith("пропуснат", StringComparison.Ordinal))
            {
                _report.Skipped++;
                line.State = error;
            }
            else
            {
                _report.Failed++;
                line.State = "грешка: " + error;
            }
        }

        private void Done()
        {
            _running = false;
            _finished = true;
            _progressText.Text = _report.Text + ".";
            // Stopping is no longer possible at this point, so only the finish button, and the
            // folder button when something was written, remain.
            _cancel.Visibility = Visibility.Collapsed;
            _confirm.Content = "Готово";
            _confirm.IsEnabled = true;
            Ui.SetIcon(_confirm, "check");
            AutomationProperties.SetName(_confirm, "Готово");
            _openFolder.Visibility = ((_report.Done > 0) ? Visibility.Visible : Visibility.Collapsed);
            _confirm.Focus();
        }

        private void Cancel()
        {
            if (_running)
            {
                _cancellation.Cancel();
                // Disabled so that repeated Stop clicks or Escape do nothing more while the
                // current file finishes.
                _cancel.IsEnabled = false;
                _progressText.Text = "Спира след текущия файл…";
            }
            else
            {
                // When no run is active, this closes the dialog. The result is true only after a
                // finished run.
                base.DialogResult = _finished;
            }
        }

        private void OpenFolder()
        {
            // Looks for the first row whose state starts with the success prefix set in Finish, so
            // it opens the folder of the first converted file in list order. Other targets may lie
            // in other folders.
            Line line = _lines.FirstOrDefault((Line x) => x.State != null && x.State.StartsWith("готово", StringComparison.Ordinal));
            if (line == null)
            {
                return;
            }
            try
            {
                // Explorer's /select opens the containing folder with the target file highlighted.
                // The path is quoted so that spaces do not split it.
                Process.Start("explorer.exe", "/select,\"" + line.Request.Target + "\"");
            }
            catch (Exception ex)
            {
                // If the folder cannot be opened, the failure is only logged and the dialog stays
                // as it is.
                PECore.ErrorTrace.Info("ПЕ Скрипт: папката не се отвори - " + ex.Message);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing is refused during a run and becomes a stop request instead. The user closes
            // the dialog after Done.
            if (_running)
            {
                e.Cancel = true;
                Cancel();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// The grid is read-only and cannot be sorted, so rows stay in request order, the same
        /// order the worker uses to number them.
        /// </summary>
        private static FrameworkElement CreateGrid(List<Line> lines)
        {
            PEDataGrid grid = new PEDataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserReorderColumns = false,
                CanUserSortColumns = false,
                SelectionMode = DataGridSelectionMode.Single,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                Margin = new Thickness(0.0, 4.0, 0.0, 0.0),
                ItemsSource = lines
            };
            AutomationProperties.SetName(grid, "Файловете за преобразуване");
            grid.Columns.Add(EstimateTransferDialog.Column("Файл", "Source", false, 110.0, 1.2));
            grid.Columns.Add(EstimateTransferDialog.Column("Става", "Target", false, 110.0, 1.2));
            grid.Columns.Add(EstimateTransferDialog.Column("В папка", "Folder", false, 90.0, 1.0));
            grid.Columns.Add(EstimateTransferDialog.Column("Преобразуване", "What", false, 140.0, 1.7));
            grid.Columns.Add(EstimateTransferDialog.Column("Състояние", "State", false, 160.0, 3.0));
            return grid;
        }

        /// <summary>
        /// A grid row. Only State raises change notifications, because it is the only property
        /// changed after construction.
        /// </summary>
        public sealed class Line : INotifyPropertyChanged
        {
            private string _state;

            public FileConversionRequest Request { get; set; }

            public string Source { get; set; }

            public string Target { get; set; }

            public string Folder { get; set; }

            public string What { get; set; }

            public string State
            {
                get
                {
                    return _state;
                }
                set
                {
                    _state = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                }
            }

            public bool IsMissing { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}

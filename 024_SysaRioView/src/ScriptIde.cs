/*
 * The .pex script document of the main window: the ScriptEditor on the left and, beside it, a
 * preview that runs the script in a ScriptPanel against data the user picks (no data, the file the
 * window had open, a recent file or one chosen on disk). The host reads Text, FilePath, IsChanged
 * and SuggestedFileName for saving, calls Load, CommitSaved and RefreshPreviewChoices, binds the
 * Undo, Redo and Run commands and listens to StateChanged, OpenRequested and NewRequested; its
 * IScriptPreviewProvider supplies the preview's data. The preview renders
 * what the script shows; what it asks to change, export or convert is carried out only when the
 * script runs from a "Скриптове" tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PECore;
using SysaRio;
using PETheme.Controls;

namespace SysaRioView
{
    /// <summary>
    /// Two small event-argument types carry a chosen file path or template to the host, and
    /// ScriptIde joins an editor to a preview runner. Edits reach the runner only through Run,
    /// which parses the current text and hands it the program. UsePreview loads the tables for a
    /// data choice, rebuilds completion from them and reruns the script. The _updating flag marks
    /// changes the control makes to its own text box and combo box, so their change handlers ignore
    /// them. Load, CommitSaved and the first user edit after either are the only places that set
    /// _filePath and _isChanged and raise StateChanged.
    /// </summary>
    public sealed class ScriptOpenEventArgs : EventArgs
    {
        public ScriptOpenEventArgs(string path) { Path = path; }
        public string Path { get; private set; }
    }

    /// <summary>
    /// Holds the template that RequestNew passes to NewRequested handlers.
    /// </summary>
    public sealed class ScriptSampleEventArgs : EventArgs
    {
        public ScriptSampleEventArgs(ScriptSample sample) { Sample = sample; }
        public ScriptSample Sample { get; private set; }
    }

    /// <summary>
    /// Редакторът на скриптове (.pex) в главния прозорец: текстът вляво, прегледът върху данни
    /// вдясно. F5 пуска скрипта в прегледа.
    /// </summary>
    public sealed class ScriptIde : UserControl
    {
        private readonly ScriptEditor _editor = new ScriptEditor();
        private readonly ScriptPanel _panel = new ScriptPanel();
        /// <summary>
        /// Holds the PreviewChoice items and, when a provider is set, the _browse item as the last
        /// entry.
        /// </summary>
        private readonly ComboBox _choices = new ComboBox { MinWidth = 220 };
        /// <summary>The last item of the choices: opens the file dialog.</summary>
        private readonly ComboBoxItem _browse = new ComboBoxItem { Content = "Друг файл…" };
        private readonly TextBlock _previewStatus = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
        private readonly ScriptRunner _runner;
        private readonly ActionCommand _undo;
        private readonly ActionCommand _redo;
        private TextBlock _status;
        /// <summary>
        /// The tables of the current preview data. They stay null when there is no provider or when
        /// loading failed.
        /// </summary>
        private IScriptTables _tables;
        /// <summary>
        /// The data choice last passed to UsePreview. A cancelled file dialog falls back to it.
        /// </summary>
        private PreviewChoice _choice = PreviewChoice.None;
        private string _filePath = string.Empty;
        private bool _isChanged;
        /// <summary>True while Load or RefreshPreviewChoices set the controls themselves.</summary>
        private bool _updating;

        public ScriptIde()
        {
            // CanExecute reads the editor's undo stack, so RaiseCommands must re-announce it after
            // loads and edits.
            _undo = new ActionCommand(() => _editor.Box.Undo(), () => _editor.Box.CanUndo);
            _redo = new ActionCommand(() => _editor.Box.Redo(), () => _editor.Box.CanRedo);
            RunCommand = new ActionCommand(Run, null);

            // The runner gets the tables through a lambda, so it reads _tables at run time, and a
            // new choice in UsePreview needs no new runner. The context wraps this control's
            // Dispatcher, the UI thread.
            _runner = new ScriptRunner(null, () => _tables, new DispatcherSynchronizationContext(Dispatcher));
            _panel.Runner = _runner;
            // Each finished preview run updates the runtime error marker and the status text
            // beside the choices.
            _panel.Rendered += Panel_Rendered;

            var label = new TextBlock { Text = "Преглед върху", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
            var run = new Button { Content = "Изпълни", ToolTip = "Пуска скрипта в прегледа (F5)", Margin = new Thickness(8, 0, 0, 0), Command = RunCommand };
            Ui.SetIcon(run, "bolt");
            var bar = new DockPanel { Margin = new Thickness(12, 8, 12, 8) };
            DockPanel.SetDock(label, Dock.Left);
            DockPanel.SetDock(_choices, Dock.Left);
            DockPanel.SetDock(run, Dock.Right);
            bar.Children.Add(label);
            bar.Children.Add(_choices);
            bar.Children.Add(run);
            _previewStatus.Margin = new Thickness(12, 0, 0, 0);
            _previewStatus.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            bar.Children.Add(_previewStatus);
            var barBorder = new Border { Child = bar, BorderThickness = new Thickness(0, 0, 0, 1) };
            barBorder.SetResourceReference(Border.BackgroundProperty, "PE.Brush.SurfaceAlt");
            barBorder.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Divider");
            var preview = new DockPanel();
            DockPanel.SetDock(barBorder, Dock.Top);
            preview.Children.Add(barBorder);
            preview.Children.Add(_panel);

            var splitter = new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Stretch };
            splitter.SetResourceReference(BackgroundProperty, "PE.Brush.Divider");
            var grid = new Grid();
            // The editor and preview columns share the width 1.1 : 1. For example, 1055 px minus
            // the 5 px splitter leaves 1050, which splits into 550 and 500. Neither column shrinks
            // below 240.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star), MinWidth = 240 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 240 });
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(preview, 2);
            grid.Children.Add(_editor);
            grid.Children.Add(splitter);
            grid.Children.Add(preview);
            Content = grid;

            // The text box's change handler tracks the changed state. Caret moves and each parse
            // refresh the main window's status line.
            _editor.Box.TextChanged += Box_TextChanged;
            _editor.Box.SelectionChanged += (s, e) => ShowStatus();
            _editor.Parsed += (s, e) => ShowStatus();
            _choices.SelectionChanged += Choices_SelectionChanged;
        }

        /// <summary>Домакинът на скриптовете на програмата — файловете и отварянето на скриптове.</summary>
        public PluginHost PluginHost { get; set; }

        public IScriptPreviewProvider PreviewProvider { get; set; }

        public string Text { get { return _editor.CurrentText; } }

        /// <summary>Empty for a script that has never been saved.</summary>
        public string FilePath { get { return _filePath; } }

        /// <summary>
        /// The file's name, or else the name in the script's header, or else "Скрипт"; without the
        /// extension.
        /// </summary>
        public string SuggestedFileName
        {
            get
            {
                // A saved script uses its file name, so "D:\a\Смета.pex" gives "Смета". Otherwise
                // the text is parsed on every read.
                if (!string.IsNullOrEmpty(_filePath)) return Path.GetFileNameWithoutExtension(_filePath);
                var header = ScriptParser.Parse(Text).Header;
                if (!header.IsPlugin || string.IsNullOrWhiteSpace(header.Name)) return "Скрипт";
                // The header name is trimmed first, then each character Windows forbids in file
                // names becomes '_', so " A/B " gives "A_B".
                var name = header.Name.Trim();
                foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
                return name;
            }
        }

        public bool IsChanged { get { return _isChanged; } }

        public ICommand UndoCommand { get { return _undo; } }
        public ICommand RedoCommand { get { return _redo; } }
        public ICommand RunCommand { get; private set; }

        /// <summary>Raised when IsChanged or FilePath changes.</summary>
        public event EventHandler StateChanged;

        /// <summary>The user picked a script file to open.</summary>
        public event EventHandler<ScriptOpenEventArgs> OpenRequested;

        /// <summary>The user picked a template for a new script.</summary>
        public event EventHandler<ScriptSampleEventArgs> NewRequested;

        /// <summary>Зарежда текста; възстановеният (recovered) се води променен.</summary>
        public void Load(string text, string path, bool recovered)
        {
            // The flag makes Box_TextChanged skip the text set here, so loading alone neither
            // marks the script changed nor raises StateChanged.
            _updating = true;
            var box = _editor.Box;
            box.Text = text ?? string.Empty;
            // Turning undo off and on empties its stack, so Undo cannot go back past the load.
            box.IsUndoEnabled = false;
            box.IsUndoEnabled = true;
            // The caret and scroll return to the top, so a new script never opens where the
            // previous one was viewed.
            box.CaretIndex = 0;
            box.ScrollToHome();
            _updating = false;
            _filePath = path ?? string.Empty;
            // Recovered text counts as unsaved so the host keeps it until it is saved. A text
            // opened from disk starts unchanged.
            _isChanged = recovered;
            _editor.Parse();
            RaiseCommands();
            RaiseStateChanged();
            box.Focus();
            // Run parses the text again and sends it to the preview with the data already chosen.
            Run();
        }

        /// <summary>Текстът е записан в path.</summary>
        public void CommitSaved(string path)
        {
            // Only the path and the changed flag move. The text and undo history stay as they are.
            _filePath = path ?? string.Empty;
            _isChanged = false;
            RaiseStateChanged();
        }

        /// <summary>
        /// Refills the data choices: none, the host's default, the recent files and "other file";
        /// the default is chosen when there is one, else the current choice stays.
        /// </summary>
        public void RefreshPreviewChoices()
        {
            // "None" always comes first. The default comes next, then recent files; Contains uses
            // Equals, so a recent entry equal to one already listed is skipped.
            var choices = new List<PreviewChoice> { PreviewChoice.None };
            PreviewChoice selected = _choice;
            if (PreviewProvider != null)
            {
                if (PreviewProvider.DefaultChoice != null)
                {
                    choices.Add(PreviewProvider.DefaultChoice);
                    // A default from the provider replaces the current choice, so the preview
                    // follows the host's open file.
                    selected = PreviewProvider.DefaultChoice;
                }
                foreach (PreviewChoice choice in PreviewProvider.RecentChoices())
                    if (!choices.Contains(choice)) choices.Add(choice);
            }
            // The selection is appended if absent, so a file picked earlier through the dialog
            // stays listed and selectable.
            if (!choices.Contains(selected)) choices.Add(selected);

            // Refilling the combo box fires SelectionChanged. The flag stops those calls, and
            // UsePreview runs once at the end instead.
            _updating = true;
            _choices.Items.Clear();
            foreach (PreviewChoice choice in choices) _choices.Items.Add(choice);
            // The browse entry is added only with a provider, because choosing it calls
            // PreviewProvider.Browse.
            if (PreviewProvider != null) _choices.Items.Add(_browse);
            // Picks the list's item equal to selected. The check above guarantees there is one.
            _choices.SelectedItem = choices.First(x => x.Equals(selected));
            _updating = false;
            // Runs even when the choice did not change, so the tables are reloaded and the script
            // reruns.
            UsePreview(selected);
        }

        /// <summary>Лентата за статуса на главния прозорец: ред и колона, грешките.</summary>
        public FrameworkElement CreateStatusView()
        {
            // The status view is built on request. Until then ShowStatus returns without doing
            // anything.
            _status = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            ShowStatus();
            return _status;
        }

        internal void ShowFind(bool replace)
        {
            _editor.OpenFind(replace);
        }

        internal void ToggleComment()
        {
            _editor.ToggleComment();
            _editor.Box.Focus();
        }

        /// <summary>
        /// Opening is left to OpenRequested handlers, and nothing happens here when no handler is
        /// attached.
        /// </summary>
        internal void RequestOpen(string path)
        {
            OpenRequested?.Invoke(this, new ScriptOpenEventArgs(path));
        }

        internal void RequestNew(ScriptSample sample)
        {
            NewRequested?.Invoke(this, new ScriptSampleEventArgs(sample));
        }

        /// <summary>Справочникът на езика, отворен на думата под курсора.</summary>
        internal void ShowReference()
        {
            var box = _editor.Box;
            var text = box.Text;
            // The caret is clamped to the text length before the word is widened left and right
            // over letters, digits, '_' and '-'. For example, a caret inside "цена-1" selects the
            // whole of "цена-1".
            var start = Math.Min(box.CaretIndex, text.Length);
            var end = start;
            while (start > 0 && IsWordChar(text[start - 1])) start--;
            while (end < text.Length && IsWordChar(text[end])) end++;
            // When no entry matches the word, the search box starts empty.
            var entry = LanguageReference.ForWord(text.Substring(start, end - start));

            var search = new TextBox { Text = entry != null ? entry.Word : string.Empty, Margin = new Thickness(0, 0, 0, 10) };
            Ui.SetPlaceholder(search, "Търси в справочника");
            var body = new TextBox
            {
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                BorderThickness = new Thickness(0)
            };
            body.SetResourceReference(FontFamilyProperty, "PE.Font.Mono");
            // Each keystroke in the search box rebuilds the listing from LanguageReference.Search.
            search.TextChanged += (s, e) => body.Text = ReferenceText(search.Text);
            body.Text = ReferenceText(search.Text);
            var panel = new DockPanel();
            DockPanel.SetDock(search, Dock.Top);
            panel.Children.Add(search);
            panel.Children.Add(body);
            // Show opens a modeless window, so the editor stays usable. The owner keeps it above
            // the main window.
            var window = new DialogWindow
            {
                Header = "Справочник на ПЕ Скрипт",
                Title = "Справочник на ПЕ Скрипт",
                IconKind = "help",
                Content = panel,
                Width = 720,
                Height = 560,
                ResizeMode = ResizeMode.CanResize,
                SizeToContent = SizeToContent.Manual,
                Owner = Window.GetWindow(this)
            };
            window.Loaded += (s, e) => search.Focus();
            window.Show();
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '-';
        }

        private static string ReferenceText(string filter)
        {
            var sb = new StringBuilder();
            foreach (ReferenceEntry entry in LanguageReference.Search(filter))
            {
                sb.AppendLine(entry.Syntax);
                sb.AppendLine("  " + entry.Description);
                // A multi-line example gets each further line indented under the "Пример:" line.
                if (entry.Example.Length > 0) sb.AppendLine("  Пример: " + entry.Example.Replace("\n", "\n           "));
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// The preview event reaches this control before the editor, so F1 opens the reference
        /// wherever the focus is inside it.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowReference();
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>Пуска скрипта в прегледа с текущите данни.</summary>
        private void Run()
        {
            // Files are read from PluginHost at each run, so a host set after construction is
            // still used.
            _runner.Files = PluginHost != null ? PluginHost.Files : null;
            _runner.UpdateProgram(_editor.Parse());
        }

        private void Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Programmatic text changes from Load are ignored here.
            if (_updating) return;
            RaiseCommands();
            // StateChanged fires only on the first edit after a load or save. Later edits only
            // refresh the undo and redo commands.
            if (_isChanged) return;
            _isChanged = true;
            RaiseStateChanged();
        }

        private void Choices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updating) return;
            // A selected data item is used directly. A null selection, which clearing the list can
            // cause, is ignored.
            if (!ReferenceEquals(_choices.SelectedItem, _browse))
            {
                var choice = _choices.SelectedItem as PreviewChoice;
                if (choice != null) UsePreview(choice);
                return;
            }

            // A cancelled dialog goes back to the data used before.
            PreviewChoice picked = PreviewProvider.Browse(Window.GetWindow(this));
            _updating = true;
            // A new file is inserted just before the browse entry, which stays last. The flag
            // keeps these changes from re-entering this handler.
            if (picked != null && !_choices.Items.Contains(picked)) _choices.Items.Insert(_choices.Items.Count - 1, picked);
            _choices.SelectedItem = picked ?? _choice;
            _updating = false;
            if (picked != null) UsePreview(picked);
        }

        /// <summary>Loads the tables of the choice, refreshes what completion knows and runs the script.</summary>
        private void UsePreview(PreviewChoice choice)
        {
            // A null choice becomes None, so _choice is never null for the error message or for
            // completion.
            _choice = choice ?? PreviewChoice.None;
            try
            {
                _tables = PreviewProvider != null ? PreviewProvider.Load(_choice) : null;
            }
            catch (Exception ex)
            {
                // A failed load leaves the preview without tables, logs the exception and tells
                // the user which file failed. The script still runs.
                _tables = null;
                ErrorTrace.Info("ПЕ Скрипт: данните за прегледа не се прочетоха - " + ex);
                MessageDialog.Alert("Данните за прегледа не се прочетоха:\n" + _choice.FilePath + "\n\n" + ex.Message, "Преглед на скрипта");
            }
            // Completion is rebuilt from the new tables, which may be null, and the choice's
            // Place.
            _editor.CompletionData = ScriptCompletionData.FromTables(_tables, _choice.Place);
            Run();
        }

        private void Panel_Rendered(object sender, ScriptRunCompletedEventArgs e)
        {
            ScriptRunResult result = e.Result;
            // The editor marks the line of a runtime error, or gets 0 when there is no result or
            // no error.
            _editor.RuntimeErrorLine = result != null && result.Error != null ? result.Error.Line : 0;
            if (result == null)
                _previewStatus.Text = string.Empty;
            else if (result.AddedRows.Count > 0 || result.Exports.Count > 0 || result.Conversions.Count > 0 || result.ScheduleStarts.Count > 0 || result.EstimateChanges.Count > 0)
                _previewStatus.Text = "Прегледът не записва - действията на скрипта се изпълняват от таба „Скриптове“";
            else
                _previewStatus.Text = "Обновено в " + DateTime.Now.ToString("HH:mm:ss");
        }

        private void ShowStatus()
        {
            if (_status == null) return;
            var box = _editor.Box;
            // A negative line index is clamped to 0. Both line and column are shown from 1, so a
            // caret at index 14 on line index 1 that starts at index 10 gives "Ред 2, колона 5".
            var line = Math.Max(0, box.GetLineIndexFromCharacterIndex(box.CaretIndex));
            var column = box.CaretIndex - Math.Max(0, box.GetCharacterIndexFromLineIndex(line));
            var parts = new List<string> { "Ред " + (line + 1) + ", колона " + (column + 1) };
            var errors = _editor.Diagnostics.Count(x => x.Severity == DiagnosticSeverity.Error);
            // Every diagnostic that is not an error counts as a warning.
            var warnings = _editor.Diagnostics.Count - errors;
            if (errors > 0) parts.Add(errors + (errors == 1 ? " грешка" : " грешки"));
            if (warnings > 0) parts.Add(warnings + (warnings == 1 ? " предупреждение" : " предупреждения"));
            // Diagnostic lines count from 1. The first one on the caret's line adds its message.
            var here = _editor.Diagnostics.FirstOrDefault(x => x.Line == line + 1);
            if (here != null) parts.Add(here.Message);
            _status.Text = string.Join(" · ", parts);
        }

        private void RaiseCommands()
        {
            // Both commands re-announce CanExecute so bound buttons follow the editor's undo
            // stack.
            _undo.RaiseCanExecuteChanged();
            _redo.RaiseCanExecuteChanged();
        }

        private void RaiseStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

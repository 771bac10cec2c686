/*
 * Shows a script's proposed estimate changes as summary notes, a read-only sortable grid and
 * Cancel/Apply buttons. The caller fills an EstimateChangesPrompt and calls Confirm, which returns
 * true only when the user presses Apply. All numbers are formatted in the bg-BG culture.
 * EstimateTransferPrompt carries the transfers to apply and the skipped names, and it counts as
 * waiting while its Target is unset.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Windows;
using PETheme.Controls;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using SysaRio;
namespace SysaRioView;

/// <summary>
/// Lines starts as an empty list and has a private setter, so callers add to that list in place.
/// ChangeCount can be larger than Lines.Count when equal resources are merged onto one row.
/// </summary>
public sealed class EstimateChangesPrompt
{
    public EstimateChangesPrompt()
    {
        Lines = new List<EstimateChangesDialog.Line>();
    }
    public string Plugin { get; set; }
    public string Target { get; set; }
    public IList<EstimateChangesDialog.Line> Lines { get; private set; }
    public int ChangeCount { get; set; }
    public double DirectBefore { get; set; }
    public double DirectAfter { get; set; }
}
public class EstimateChangesDialog : DialogWindow
{
    private readonly EstimateChangesPrompt _prompt;
    /// <summary>
    /// The problem count comes only from the IsProblem flag on each line. It decides whether the
    /// second, warning-style note appears.
    /// </summary>
    private EstimateChangesDialog(EstimateChangesPrompt prompt)
    {
        _prompt = prompt;
        int problems = prompt.Lines.Count(x => x.IsProblem);
        Header = "Промени в сметката";
        // The script prefix appears only when Plugin is not empty. For example, Plugin "X" with 3
        // changes gives "скрипт „X“ · 3 промени", and an empty Plugin gives just "3 промени".
        Subtitle = (string.IsNullOrEmpty(prompt.Plugin) ? string.Empty : "скрипт „" + prompt.Plugin + "“ · ") + Changes(prompt.ChangeCount);
        IconKind = "edit_note";
        Width = 1040;
        Height = 620;
        MinWidth = 640;
        MinHeight = 360;
        ResizeMode = ResizeMode.CanResize;
        SizeToContent = SizeToContent.Manual;
        HideMaximizeButton = false;

        var root = new DockPanel { Margin = new Thickness(22, 16, 22, 18), LastChildFill = true };
        var note = new StackPanel();
        string final = prompt.ChangeCount > 0
            ? Changes(prompt.ChangeCount) + " " + (prompt.Target ?? string.Empty) + "; новите стойности са закръглени както при въвеждане на ръка."
            : "Стойностите в сметката вече са тези - няма какво да се смени.";
        // This note explains merged rows. For example, 5 changes shown on 3 lines adds a note
        // mentioning "3 реда".
        if (prompt.ChangeCount > prompt.Lines.Count)
            final += " Еднаквите ресурси от различни анализи са на един ред (" + prompt.Lines.Count + " реда).";
        // The direct-cost totals appear only when something will change and at least one of the
        // two totals is non-zero. Percent() adds the relative change only when the starting total
        // is non-zero.
        if (prompt.ChangeCount > 0 && (prompt.DirectBefore != 0 || prompt.DirectAfter != 0))
            final += " Преките разходи на засегнатите ресурси: " + Money(prompt.DirectBefore) + " → " + Money(prompt.DirectAfter) + Percent(prompt.DirectBefore, prompt.DirectAfter) + ".";
        final += " Записът е една стъпка в „Назад“ (Ctrl+Z).";
        note.Children.Add(EstimateTransferDialog.Note(false, final));
        if (problems > 0)
        {
            string therefore = (problems == 1 ? "1 промяна не може" : problems + " промени не могат") + " да се приложи - причината е в „Състояние“.";
            note.Children.Add(EstimateTransferDialog.Note(true, therefore));
        }
        DockPanel.SetDock(note, Dock.Top);
        root.Children.Add(note);
        root.Children.Add(CreateGrid(prompt.Lines));
        Content = root;

        var cancel = new Button { Content = "Откажи", MinWidth = 110, Margin = new Thickness(0, 0, 8, 0), IsCancel = true };
        AutomationProperties.SetName(cancel, "Откажи");
        cancel.Click += delegate { DialogResult = false; };
        // With no changes, Apply stays disabled and the dialog can only be cancelled. The Loaded
        // handler below therefore moves focus to Cancel in that case.
        var apply = new Button { Content = "Приложи", MinWidth = 140, IsDefault = true, IsEnabled = prompt.ChangeCount > 0 };
        apply.SetResourceReference(FrameworkElement.StyleProperty, "PE.Button.Primary");
        Ui.SetIcon(apply, "edit_note");
        AutomationProperties.SetName(apply, "Приложи");
        apply.Click += delegate { DialogResult = true; };
        var actions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        actions.Children.Add(cancel);
        actions.Children.Add(apply);
        Footer = actions;
        // Focus is set on Loaded because the buttons cannot take focus before the window is shown.
        Loaded += delegate
        {
            if (apply.IsEnabled)
                apply.Focus();
            else
                cancel.Focus();
        };
    }
    internal IList<Line> LinesForTests { get { return _prompt.Lines; } }

    public static bool Confirm(Window owner, EstimateChangesPrompt prompt)
    {
        // A null prompt or one with no lines returns false without ever showing a window. A prompt
        // that has lines but zero changes is still shown, with Apply disabled.
        if (prompt == null || prompt.Lines.Count == 0) return false;
        var dialog = Create(prompt);
        // The owner is used only if it is already loaded; otherwise the dialog is centred on the
        // screen instead.
        if (owner != null && owner.IsLoaded)
        {
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // ShowDialog returns a nullable bool, so both false and null count as not applied.
        return dialog.ShowDialog() == true;
    }
    internal static EstimateChangesDialog Create(EstimateChangesPrompt prompt) { return new EstimateChangesDialog(prompt); }
    /// <summary>
    /// NaN becomes an empty cell; other values keep at most four decimals with bg-BG grouping. For
    /// example, 1234.56789 is shown as 1234.5679 with bg-BG separators.
    /// </summary>
    public static string Number(double value)
    {
        if (double.IsNaN(value)) return string.Empty;
        return value.ToString("#,##0.####", Culture);
    }
    private static string Money(double value) { return value.ToString("#,##0.00", Culture); }
    /// <summary>
    /// A starting value within 1e-9 of zero returns nothing, which avoids dividing by zero. For
    /// example, 200 → 230 gives (30 / 200) × 100 = 15, shown as " (+15 %)"; a decrease uses the "−"
    /// sign.
    /// </summary>
    private static string Percent(double before, double after)
    {
        if (System.Math.Abs(before) < 1e-9) return string.Empty;
        double p = (after - before) / before * 100;
        return " (" + (p >= 0 ? "+" : "−") + System.Math.Abs(p).ToString("0.##", Culture) + " %)";
    }
    /// <summary>
    /// Only a count of exactly 1 takes the singular "промяна"; 0 and every other count take
    /// "промени".
    /// </summary>
    private static string Changes(int count) { return count == 1 ? "1 промяна" : count.ToString() + " промени"; }
    /// <summary>
    /// The grid binds by property name to the Line fields below, so renaming a Line property means
    /// changing the matching column's string here too. Users can sort the rows but cannot edit,
    /// add, delete or reorder them.
    /// </summary>
    private static FrameworkElement CreateGrid(IList<Line> lines)
    {
        var grid = new PEDataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserReorderColumns = false,
            CanUserSortColumns = true,
            SelectionMode = DataGridSelectionMode.Single,
            SelectionUnit = DataGridSelectionUnit.FullRow,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            Margin = new Thickness(0, 4, 0, 0),
            ItemsSource = lines
        };
        AutomationProperties.SetName(grid, "Промените в сметката");
        grid.Columns.Add(EstimateTransferDialog.Column("Вид", "Kind", false, 90, 0));
        grid.Columns.Add(EstimateTransferDialog.Column("Наименование", "Name", false, 180, 3));
        grid.Columns.Add(EstimateTransferDialog.Column("Мярка", "Unit", false, 60, 0));
        grid.Columns.Add(EstimateTransferDialog.Column("В позиции", "Positions", false, 110, 0));
        grid.Columns.Add(EstimateTransferDialog.Column("Поле", "Field", false, 90, 0));
        grid.Columns.Add(EstimateTransferDialog.Column("Сега", "Current", true, 90, 0));
        grid.Columns.Add(EstimateTransferDialog.Column("Ново", "New", true, 90, 0));
        grid.Columns.Add(EstimateTransferDialog.Column("Състояние", "State", false, 130, 1.4));
        return grid;
    }
    /// <summary>
    /// This single culture instance is shared by Number, Money and Percent.
    /// </summary>
    private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("bg-BG");
    /// <summary>
    /// Every display value is already a formatted string, filled in by the caller. IsProblem marks
    /// the rows that cannot be applied and feeds the problem count in the constructor.
    /// </summary>
    public sealed class Line
    {
        public string Kind { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Positions { get; set; }
        public string Field { get; set; }
        public string Current { get; set; }
        public string New { get; set; }
        public string State { get; set; }
        public bool IsProblem { get; set; }
    }
}
/// <summary>
/// Both lists start empty and have private setters. IsWaiting is true exactly while Target is null.
/// </summary>
public sealed class EstimateTransferPrompt
{
    public EstimateTransferPrompt()
    {
        Transfers = new List<EstimateTransfer>();
        Skipped = new List<string>();
    }
    public IList<EstimateTransfer> Transfers { get; private set; }
    public string Target { get; set; }
    public IList<string> Skipped { get; private set; }
    public int ReplacedRows { get; set; }
    public bool IsWaiting { get { return Target == null; } }
}

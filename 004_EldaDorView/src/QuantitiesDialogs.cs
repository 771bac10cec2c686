/*
 * Defines the set of user prompts the quantities takeoff needs: calibration, page naming, slope,
 * rebar, custom columns, steel profiles, file pick, export, confirm and alert. It also provides
 * two implementations. QuantitiesDialogs answers each request with simple MessageDialog prompts or
 * the standard file dialogs. Every member is virtual so that QuantitiesWindowDialogs can replace
 * the prompts with dedicated dialog windows while keeping the file, confirm and alert behaviour.
 * In both, a null (or empty list) return means the user cancelled. The window variant allows only
 * one dialog open at a time through shared static state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Resources;
using Microsoft.Win32;
using PECore;
using EldaDor;
using PETheme.Controls;

namespace EldaDorView
{
    /// <summary>
    /// Abstraction over user interaction, so callers work the same whether prompts or full dialog
    /// windows answer them.
    /// </summary>
    public interface IQuantitiesDialogs
    {
        double? AskCalibrationDistance(double suggestedMeters, double measuredPoints);
        string AskPageName(string currentName);
        MarkupSlopeModel AskSlope(SlopeKind kind, MarkupSlopeModel current);

        /// <summary>Диалог за ръчно въвеждане на армировка.</summary>
        string AskMarkupText(string current);
        RebarEditResult AskRebar(string text, IList<RebarShapeModel> shapes);

        /// <summary>Нова колона - null при отказ.</summary>
        CustomColumnModel AskCustomColumn(CustomColumnKind kind, IList<CustomColumnModel> existing);

        string AskSteelProfile(SteelCatalog catalog, string current, int selectedCount);
        IList<string> AskPdfFiles();
        string AskExportPath(string title, string filter, string extension, string suggestedName);
        void OpenExportedFile(string path);
        string AskOpenPath(string title, string filter);
        bool Confirm(string message, string header);
        void Alert(string message, string header);
    }

    /// <summary>
    /// Prompt-based implementation. Each method returns null when the user dismisses its prompt.
    /// </summary>
    public class QuantitiesDialogs : IQuantitiesDialogs
    {
        public virtual double? AskCalibrationDistance(double suggestedMeters, double measuredPoints)
        {
            // Re-prompts until a positive number is entered or the prompt is cancelled.
            while (true)
            {
                // The suggestion is shown with up to three decimals in the current culture.
                // Example: 5.2500 shows as 5.25 (or 5,25), and 3.14159 as 3.142.
                var input = MessageDialog.Prompt("Реално разстояние между двете точки в метри:", "Калибрация",
                    suggestedMeters.ToString("0.###", CultureInfo.CurrentCulture));
                // A null prompt result means cancel, which ends the loop.
                if (input == null)
                    return null;

                var meters = QuantitiesText.ParseNumber(input.Trim());
                // Zero, negative values and input that does not parse to a positive value all fall
                // through to the alert and another prompt.
                if (meters > 0)
                    return meters;

                MessageDialog.Alert("Въведете положително число - например 5 или 5,25.", "Калибрация");
            }
        }

        public virtual string AskPageName(string currentName)
        {
            var input = MessageDialog.Prompt("Име на чертежа:", "Преименуване на страница", currentName ?? string.Empty);
            // The name is trimmed. Cancel gives null, not an empty string.
            return input != null ? input.Trim() : null;
        }

        public virtual MarkupSlopeModel AskSlope(SlopeKind kind, MarkupSlopeModel current)
        {
            var prompt = kind == SlopeKind.Angle
                ? "Наклон - ъгъл в градуси (от 0 до 89):"
                : "Наклон - отношение издигане:хоризонтала, например 5:100:";
            // The current slope is offered only when its kind matches the requested one. Otherwise
            // a zero default in that kind's format ("0" or "0:100") is shown.
            var initial = current != null && current.Kind == kind
                ? current.ToString()
                : kind == SlopeKind.Angle ? "0" : "0:100";

            while (true)
            {
                var input = MessageDialog.Prompt(prompt, "Наклон", initial);
                if (input == null)
                    return null;

                MarkupSlopeModel slope;
                // TryParse interprets the input according to the requested kind and loops on
                // failure, like the calibration prompt.
                if (MarkupSlopeModel.TryParse(input, kind, out slope))
                    return slope;

                MessageDialog.Alert("Въведете наклон като 5:100 или ъгъл от 0 до 89 градуса.", "Наклон");
            }
        }

        public virtual string AskMarkupText(string current)
        {
            var input = MessageDialog.Prompt("Армировка, например 10N12x199 или 100ф8х100 (брой, диаметър в mm, дължина в cm):",
                "Армировка", current ?? string.Empty);
            return input != null ? input.Trim() : null;
        }

        public virtual RebarEditResult AskRebar(string text, IList<RebarShapeModel> shapes)
        {
            // Rebar editing falls back to the plain markup text prompt, so in this implementation
            // shapes cannot be edited, only passed through.
            var input = AskMarkupText(text);
            if (input == null)
                return null;

            // The shapes are copied into a new list with ToList. A null shapes list stays null.
            return new RebarEditResult { Text = input, Shapes = shapes != null ? shapes.ToList() : null };
        }

        public virtual CustomColumnModel AskCustomColumn(CustomColumnKind kind, IList<CustomColumnModel> existing)
        {
            var header = MessageDialog.Prompt("Име на колоната:",
                "Нова колона - " + QuantitiesText.Describe(kind).ToLowerInvariant(), string.Empty);
            // A blank or cancelled name ends the dialog with no column.
            if (string.IsNullOrWhiteSpace(header))
                return null;

            header = header.Trim();
            // The duplicate check matches CustomColumnDialog, ignoring case in the current
            // culture.
            if (existing.Any(x => string.Equals(x.Header, header, StringComparison.CurrentCultureIgnoreCase)))
            {
                Alert("Вече има колона със същото име.", "Дублирано име");
                return null;
            }

            var formula = string.Empty;
            if (kind == CustomColumnKind.Formula)
            {
                // The prompt lists the usable field tokens and suggests "LEN * HEIGHT" as a
                // starting formula.
                formula = MessageDialog.Prompt("Формула (полета: QTY, LEN, AREA, VOL, FRAME, HEIGHT, SLOPE, COUNT, PAGE и числови колони като [Име]):",
                    "Нова колона - формула", "LEN * HEIGHT");
                if (string.IsNullOrWhiteSpace(formula))
                    return null;

                string error;
                // An invalid formula shows the validator's error and aborts. There is no retry
                // loop here.
                if (!FormulaEvaluator.TryValidate(formula, existing, out error))
                {
                    Alert(error, "Невалидна формула");
                    return null;
                }
            }

            // Formula is empty for non-formula kinds and trimmed otherwise. The key is created
            // from the existing columns.
            return new CustomColumnModel
            {
                Key = QuantitiesReports.CreateColumnKey(existing),
                Header = header,
                Kind = kind,
                Formula = formula.Trim(),
                IsVisible = true
            };
        }

        public virtual string AskSteelProfile(SteelCatalog catalog, string current, int selectedCount)
        {
            return null;
        }

        public virtual IList<string> AskPdfFiles()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "PDF чертежи (*.pdf)|*.pdf",
                Multiselect = true,
                Title = "Добавяне на PDF чертежи"
            };
            // Cancel returns an empty list, not null, so callers can iterate without a null check.
            if (dialog.ShowDialog() != true)
                return new List<string>();

            return dialog.FileNames.ToList();
        }

        public virtual string AskExportPath(string title, string filter, string extension, string suggestedName)
        {
            // The suggested name is passed through SanitizeFileName with a fallback name.
            // DefaultExt takes the extension without its dot, as SaveFileDialog expects.
            // OverwritePrompt asks before replacing an existing file.
            var dialog = new SaveFileDialog
            {
                Title = title,
                Filter = filter,
                FileName = FileNameHelper.SanitizeFileName(suggestedName, "Количества") + extension,
                DefaultExt = extension.TrimStart('.'),
                AddExtension = true,
                OverwritePrompt = true
            };
            if (dialog.ShowDialog() != true)
                return null;

            // The chosen path is forced to carry the requested extension, even if the user typed
            // another one.
            return FileNameHelper.EnsureExtension(dialog.FileName, new[] { extension }, extension);
        }

        public virtual void OpenExportedFile(string path)
        {
            try
            {
                // Opens the file with the shell's associated program. A Win32Exception, such as no
                // associated program, is ignored, so a finished export never fails at this step.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Win32Exception)
            {
            }
        }

        public virtual string AskOpenPath(string title, string filter)
        {
            var dialog = new OpenFileDialog
            {
                Title = title,
                Filter = filter,
                CheckFileExists = true,
                Multiselect = false
            };
            if (dialog.ShowDialog() != true)
                return null;

            return dialog.FileName;
        }

        public virtual bool Confirm(string message, string header)
        {
            // A dialog closed without an answer (null) counts as not confirmed.
            return MessageDialog.Confirm(message, header) == true;
        }

        public virtual void Alert(string message, string header)
        {
            MessageDialog.Alert(message, header);
        }
    }

    /// <summary>Диалозите като отделни прозорци вместо стандартните подкани.</summary>
    public class QuantitiesWindowDialogs : QuantitiesDialogs
    {
        /// <summary>
        /// Each override shows a dedicated window and returns null unless Show reports an accepted
        /// result.
        /// </summary>
        public override double? AskCalibrationDistance(double suggestedMeters, double measuredPoints)
        {
            var dialog = new CalibrationDialog(suggestedMeters, measuredPoints);
            return Show(dialog) ? (double?)dialog.Meters : null;
        }

        public override string AskPageName(string currentName)
        {
            var dialog = new PageNameDialog(currentName);
            return Show(dialog) ? dialog.PageName : null;
        }

        public override MarkupSlopeModel AskSlope(SlopeKind kind, MarkupSlopeModel current)
        {
            var dialog = new SlopeDialog(kind, current);
            return Show(dialog) ? dialog.Slope : null;
        }

        public override string AskMarkupText(string current)
        {
            var dialog = new MarkupTextDialog(current);
            return Show(dialog) ? dialog.MarkupText : null;
        }

        public override string AskSteelProfile(SteelCatalog catalog, string current, int selectedCount)
        {
            var dialog = new SteelCatalogDialog(catalog, current, selectedCount);
            return Show(dialog) ? dialog.SelectedLabel : null;
        }

        public override RebarEditResult AskRebar(string text, IList<RebarShapeModel> shapes)
        {
            var dialog = new RebarEditorDialog(text, shapes);
            return Show(dialog) ? dialog.Result : null;
        }

        public override CustomColumnModel AskCustomColumn(CustomColumnKind kind, IList<CustomColumnModel> existing)
        {
            var dialog = new CustomColumnDialog(kind, existing);
            return Show(dialog) ? dialog.Column : null;
        }

        /// <summary>
        /// The dialog currently shown by any instance of this class. It is static, so the
        /// one-at-a-time rule applies to the whole process.
        /// </summary>
        private static DialogWindow _openDialog;

        /// <summary>
        /// Shows the dialog modally and returns true only when it was accepted.
        /// </summary>
        private static bool Show(DialogWindow dialog)
        {
            // Вече отворен диалог - само го активираме.
            if (_openDialog != null)
            {
                // A second request while a dialog is open only brings the open one to front. The
                // new dialog is never shown, and the caller sees false, just as for a cancel.
                _openDialog.Activate();
                return false;
            }

            var owner = System.Windows.Application.Current != null ? System.Windows.Application.Current.MainWindow : null;
            // The main window becomes the owner, for centering and stacking, unless it is the
            // dialog itself, which cannot own itself.
            if (owner != null && !Equals(owner, dialog))
                dialog.Owner = owner;

            _openDialog = dialog;
            try
            {
                dialog.ShowDialog();
            }
            finally
            {
                // Cleared in finally, so an exception during ShowDialog does not block all later
                // dialogs.
                _openDialog = null;
            }
            // DialogResult is null when the window is closed without a button, and that counts as
            // cancel.
            return dialog.DialogResult == true;
        }
    }
}

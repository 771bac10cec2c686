/*
 * Edits one schedule activity in a modal dialog. The constructor copies the activity's fields,
 * machine allocations and links into controls and two observable row collections. It then marks
 * the dialog ready and draws the first forecast. Every numeric or radio change, and every
 * committed machine cell, reruns RefreshForecasts, which recomputes value, labor, machine and
 * chosen durations from the current control values without touching the activity. Nothing is
 * written back until Save, which checks links first and aborts with an alert on a cycle, so a
 * rejected save leaves the activity unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using PECommon.Services;
using PECore;
using PEModel;
using PETheme.Controls;

namespace PESchedulingView
{
    public partial class ActivityEditView : DialogWindow
    {
        /// <summary>
        /// Editable copy of one machine allocation, bound to a row of MachinesGrid; edits stay here
        /// until Save copies them into new MachineAllocationModel objects.
        /// </summary>
        private class MachineEditRow : ViewModelBase
        {
            private string name;
            private double norm;
            /// <summary>
            /// A new row starts with one machine, so a freshly added machine is counted once in the
            /// forecast.
            /// </summary>
            private int count = 1;
            private double days;

            public string Name { get { return name; } set { SetProperty(ref name, value); } }
            public double Norm { get { return norm; } set { SetProperty(ref norm, value); } }
            /// <summary>
            /// Negative counts are stored as 0; the forecast then treats 0 as one machine, so the
            /// division never hits zero.
            /// </summary>
            public int Count { get { return count; } set { SetProperty(ref count, Math.Max(value, 0)); } }
            /// <summary>
            /// Output only: RefreshForecasts fills it with the per-machine duration, and the grid
            /// shows it in a read-only column.
            /// </summary>
            public double Days { get { return days; } set { SetProperty(ref days, value); } }
        }

        /// <summary>
        /// Editable copy of one predecessor link, bound to a row of LinksGrid; Save filters and
        /// checks these rows before turning them into ScheduleLinkModel objects.
        /// </summary>
        private class LinkEditRow : ViewModelBase
        {
            private string predecessorGuid;
            private ScheduleLinkType linkType;
            private double lag;

            /// <summary>
            /// Plain property with no change notification; no grid column edits it, so it is only
            /// carried from the loaded link to the saved one.
            /// </summary>
            public bool IsOrganizational { get; set; }
            public string PredecessorGuid { get { return predecessorGuid; } set { SetProperty(ref predecessorGuid, value); } }
            public ScheduleLinkType LinkType { get { return linkType; } set { SetProperty(ref linkType, value); } }
            public double Lag { get { return lag; } set { SetProperty(ref lag, value); } }
        }

        /// <summary>
        /// Combo item for the predecessor column: Guid is the stored value and Text, "Number —
        /// name", is what the user sees.
        /// </summary>
        public class PredecessorOption
        {
            public string Guid { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Combo item for the link-type column, pairing a ScheduleLinkType with its label.
        /// </summary>
        public class LinkTypeOption
        {
            public ScheduleLinkType Type { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// The activity being edited; its fields and lists change only inside SaveButton_Click, so
        /// Cancel leaves it as it was.
        /// </summary>
        private readonly ScheduleActivityModel _activity;
        /// <summary>
        /// Used to list candidate predecessors and to resolve a chosen Guid back to an activity on
        /// save.
        /// </summary>
        private readonly SchedulingModel _scheduling;
        private readonly ObservableCollection<MachineEditRow> _machines = new ObservableCollection<MachineEditRow>();
        private readonly ObservableCollection<LinkEditRow> _links = new ObservableCollection<LinkEditRow>();
        /// <summary>
        /// Stays false while the Load methods set controls, because those assignments fire
        /// ValueChanged and Checked before every control and row is filled; RefreshForecasts and
        /// DurationSource_Changed do nothing until it turns true.
        /// </summary>
        private bool _isReady;

        public ActivityEditView(ScheduleActivityModel activity, SchedulingModel scheduling)
        {
            _activity = activity;
            _scheduling = scheduling;
            InitializeComponent();

            // The title uses the name as loaded; renaming in NameBox does not update it.
            Header = string.Format("Задача: {0}", activity.EditableName);

            LoadGeneral();
            LoadDuration();
            LoadMachines();
            LoadLinks();
            LoadResults();

            // Set only after all Load calls so the single refresh below sees complete data.
            _isReady = true;
            RefreshForecasts();
        }

        private void LoadGeneral()
        {
            CodeBox.Text = _activity.Code;
            NameBox.Text = _activity.EditableName;
            QuantityUpDown.Value = _activity.EditableQuantity;
            DimensionBox.Text = _activity.RowDimension;
            WorkersUpDown.Value = _activity.Workers;
            LaborNormUpDown.Value = _activity.LaborNormHours;
            MechanizationNormUpDown.Value = _activity.MechanizationNormShifts;
            UnitPriceUpDown.Value = _activity.UnitPrice;

            // Code, unit, norms and price of a non-custom activity are locked and only shown; the
            // note explaining this is visible just for such activities.
            CodeBox.IsEnabled = _activity.IsCustom;
            DimensionBox.IsEnabled = _activity.IsCustom;
            LaborNormUpDown.IsEnabled = _activity.IsCustom;
            MechanizationNormUpDown.IsEnabled = _activity.IsCustom;
            UnitPriceUpDown.IsEnabled = _activity.IsCustom;
            EstimatingNote.Visibility = _activity.IsCustom ? Visibility.Collapsed : Visibility.Visible;
        }

        private void LoadDuration()
        {
            // DurationSourceType.None and any other value select the proposed option; Save maps
            // that option back to None.
            switch (_activity.DurationSource)
            {
                case DurationSourceType.Labor:
                    LaborRadio.IsChecked = true;
                    break;
                case DurationSourceType.Mechanization:
                    MechanizationRadio.IsChecked = true;
                    break;
                case DurationSourceType.Manual:
                    ManualRadio.IsChecked = true;
                    break;
                default:
                    ProposedRadio.IsChecked = true;
                    break;
            }

            ManualDaysUpDown.Value = _activity.ManualDurationDays;
            // The manual day count can be edited only while the manual option is selected;
            // DurationSource_Changed keeps this in step afterwards.
            ManualDaysUpDown.IsEnabled = ManualRadio.IsChecked == true;
        }

        private void LoadMachines()
        {
            foreach (MachineAllocationModel allocation in _activity.MachineAllocations)
            {
                _machines.Add(new MachineEditRow
                {
                    Name = allocation.Name,
                    Norm = allocation.Norm,
                    Count = allocation.Count
                });
            }

            MachinesGrid.ItemsSource = _machines;

            // For non-custom activities machine names and norms are read-only and the add/remove
            // buttons are hidden, but Count stays editable so crews can be resized; missing
            // columns are skipped.
            GridColumn nameColumn = MachinesGrid.FindColumn("Name");
            GridColumn normColumn = MachinesGrid.FindColumn("Norm");
            if (nameColumn != null) nameColumn.IsReadOnly = !_activity.IsCustom;
            if (normColumn != null) normColumn.IsReadOnly = !_activity.IsCustom;
            MachineButtonsPanel.Visibility = _activity.IsCustom ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LoadLinks()
        {
            foreach (ScheduleLinkModel link in _activity.Links)
            {
                _links.Add(new LinkEditRow
                {
                    PredecessorGuid = link.PredecessorGuid,
                    LinkType = link.LinkType,
                    Lag = link.Lag,
                    IsOrganizational = link.IsOrganizational
                });
            }

            LinksGrid.ItemsSource = _links;

            // варианти за „свързана“ – всички листни задачи без самата нея
            // (цикли не могат да се съберат, защото записът ги проверява
            //  чрез DependsOn – директен опит за цикъл се хваща)
            var options = new List<PredecessorOption>();
            // Only leaf activities can be predecessors, and the activity itself is left out so a
            // direct self-link cannot be picked.
            foreach (ScheduleActivityModel other in _scheduling.GetLeaves())
            {
                if (other.Guid == _activity.Guid) continue;
                options.Add(new PredecessorOption { Guid = other.Guid, Text = string.Format("{0} — {1}", other.Number, other.EditableName) });
            }

            var linkTypeOptions = new List<LinkTypeOption>
            {
                new LinkTypeOption { Type = ScheduleLinkType.FS, Text = "Край→Начало (fs)" },
                new LinkTypeOption { Type = ScheduleLinkType.SS, Text = "Начало→Начало (ss)" },
                new LinkTypeOption { Type = ScheduleLinkType.FF, Text = "Край→Край (ff)" },
                new LinkTypeOption { Type = ScheduleLinkType.SF, Text = "Начало→Край (sf)" }
            };

            // Columns are looked up by UniqueName; if one is absent its combo simply gets no
            // items.
            GridComboBoxColumn predecessorColumn = LinksGrid.Columns.OfType<GridComboBoxColumn>().FirstOrDefault(c => c.UniqueName == "PredecessorGuid");
            GridComboBoxColumn linkTypeColumn = LinksGrid.Columns.OfType<GridComboBoxColumn>().FirstOrDefault(c => c.UniqueName == "LinkType");
            if (predecessorColumn != null) predecessorColumn.ItemsSource = options;
            if (linkTypeColumn != null) linkTypeColumn.ItemsSource = linkTypeOptions;
        }

        private void LoadResults()
        {
            StartResultText.Text = FormatDayAndDate(_activity.StartDayDisplay, _activity.StartDateDisplay);
            FinishResultText.Text = FormatDayAndDate(_activity.FinishDayDisplay, _activity.FinishDateDisplay);
            LateStartResultText.Text = FormatDayAndDate(_activity.LateStartDayDisplay, _activity.LateStartDateDisplay);
            LateFinishResultText.Text = FormatDayAndDate(_activity.LateFinishDayDisplay, _activity.LateFinishDateDisplay);

            // Floats show only when the total float has a value; a missing free float is then
            // shown as 0 days.
            FloatsResultText.Text = _activity.FloatDisplay.HasValue
                ? string.Format("пълен {0} дни, частен {1} дни", SchedulingView.FormatDays(_activity.FloatDisplay.Value), SchedulingView.FormatDays(_activity.FreeFloatDisplay.GetValueOrDefault()))
                : "—";
            CriticalResultText.Text = _activity.IsCritical ? "Да" : "Не";
        }

        /// <summary>
        /// Returns a dash when no day is known, only the day number when the date is missing, and
        /// otherwise the day followed by the date in year-month-day form.
        /// </summary>
        private static string FormatDayAndDate(int? day, DateTime? date)
        {
            if (!day.HasValue)
                return "—";
            if (!date.HasValue)
                return string.Format("ден {0}", day.Value);
            return string.Format("ден {0} ({1:yyyy-MM-dd})", day.Value, date.Value);
        }

        private void RefreshForecasts()
        {
            // Events raised while loading land here before the dialog is ready and are ignored.
            if (!_isReady) return;

            // Negative quantities are forecast by their size, so -40 and 40 give the same
            // durations and value.
            double quantity = Math.Abs(QuantityUpDown.Value.GetValueOrDefault());
            // The fractional part of the worker count is dropped.
            int workers = (int)WorkersUpDown.Value.GetValueOrDefault();
            double laborNorm = WorkingLaborNorm();
            double mechanizationNorm = WorkingMechanizationNorm();

            // Custom activities price live: a unit price of 12.5 and quantity 4 give 50, rounded
            // to three places; other activities show their stored total value.
            double value = _activity.IsCustom
                ? MathHelper.Round(Math.Abs(UnitPriceUpDown.Value.GetValueOrDefault()) * quantity, CalculationRoundingLavelType.Lavel3)
                : _activity.TotalValue;
            ValueInfoText.Text = string.Format("стойност {0:N2}", value);

            // Labor hours are norm × quantity, e.g. 2.5 × 40 = 100, handed to the calculator with
            // the crew size; the text says one worker when the crew is 0.
            double laborDays = SchedulingCalculator.CalculateDurationDays(laborNorm * quantity, workers);
            LaborInfoText.Text = string.Format("По труда: Нвр {0:0.####} чч/ед × {1:0.###} = {2:0.##} чч → {3} дни при {4}",
                laborNorm, quantity, laborNorm * quantity, SchedulingView.FormatDays(laborDays),
                workers > 0 ? workers + " души" : "един работник (звеното не е зададено)");

            double mechanizationDays;
            // With machines listed, each row's hours are norm × 8 × quantity ÷ count; the row with
            // the most hours sets the machine duration, and a tie keeps the earlier row because
            // the test is strictly greater.
            if (_machines.Count > 0)
            {
                // машините работят паралелно – определя най-бавната:
                // при бройка N обемът се разделя на N машини
                double maxHours = 0d;
                MachineEditRow limiting = null;
                foreach (MachineEditRow machine in _machines)
                {
                    // Each row is also given its own day count so the grid shows which machine is
                    // slowest; e.g. norm 0.5, quantity 40, count 2 give 80 hours.
                    machine.Days = SchedulingCalculator.CalculateDurationDays(machine.Norm * 8d * quantity / Math.Max(machine.Count, 1), 1);
                    double hours = machine.Norm * 8d * quantity / Math.Max(machine.Count, 1);
                    if (hours > maxHours)
                    {
                        maxHours = hours;
                        limiting = machine;
                    }
                }
                mechanizationDays = SchedulingCalculator.CalculateDurationDays(maxHours, 1);
                MechInfoText.Text = string.Format("По механизацията (при бройките от таб „Механизация“): {0} дни",
                    SchedulingView.FormatDays(mechanizationDays));
                // If every machine has zero hours no row is marked limiting, and the text names no
                // machine.
                MachinesForecastText.Text = limiting != null
                    ? string.Format("Дни по механизацията при тези бройки: {0} дни — определя ги „{1}“.", SchedulingView.FormatDays(mechanizationDays), limiting.Name)
                    : string.Format("Дни по механизацията при тези бройки: {0} дни.", SchedulingView.FormatDays(mechanizationDays));
            }
            else
            {
                // Without machines the activity's machine norm is used as if one machine did all
                // the work.
                mechanizationDays = SchedulingCalculator.CalculateDurationDays(mechanizationNorm * 8d * quantity, 1);
                MechInfoText.Text = string.Format("По механизацията: норма {0:0.####} мсм/ед → {1} дни с една машина",
                    mechanizationNorm, SchedulingView.FormatDays(mechanizationDays));
                MachinesForecastText.Text = string.Format("Няма машини — дните по механизацията се смятат от нормата като с една машина: {0} дни.",
                    SchedulingView.FormatDays(mechanizationDays));
            }

            // The proposed duration is the larger of the labor and machine forecasts.
            double proposed = Math.Max(laborDays, mechanizationDays);
            ProposedInfoText.Text = string.Format("Предложено (max): {0} дни", SchedulingView.FormatDays(proposed));

            bool isManual = ManualRadio.IsChecked == true;
            double resultDuration;
            if (LaborRadio.IsChecked == true)
            {
                // Labor, machine and proposed choices never go below one day.
                resultDuration = Math.Max(laborDays, 1d);
            }
            else if (MechanizationRadio.IsChecked == true)
            {
                resultDuration = Math.Max(mechanizationDays, 1d);
            }
            else if (isManual)
            {
                // A manual value is kept as entered, including 0; an empty or negative value
                // counts as one day.
                resultDuration = ManualDaysUpDown.Value.HasValue && ManualDaysUpDown.Value.Value >= 0d ? ManualDaysUpDown.Value.Value : 1d;
            }
            else
            {
                resultDuration = Math.Max(proposed, 1d);
            }

            // 0 дни е разрешено: именно с такова времетраене работят събитията
            // (прогрес 0% или 100% => правило за свързаните)
            if (resultDuration == 0d)
            {
                ResultInfoText.Text = "Времетраене при тези настройки: 0 дни - събитие (прогресът му е 0% или 100%)";
                return;
            }

            // The note appears when the one-day floor was applied, e.g. labor 0.4 and machines 0
            // days give 1 day with the note; manual durations never get it.
            ResultInfoText.Text = string.Format("Времетраене при тези настройки: {0} дни{1}",
                SchedulingView.FormatDays(resultDuration),
                !isManual && resultDuration == 1d && Math.Max(laborDays, mechanizationDays) < 1d ? " (най-малко 1 ден - няма часове по нормите)" : string.Empty);
        }

        /// <summary>
        /// Работната Нвр към момента: при ръчна задача от контролата,
        /// иначе нормата на задачата.
        /// </summary>
        private double WorkingLaborNorm()
        {
            if (!_activity.IsCustom)
                return _activity.LaborNormHours;
            return Math.Max(0d, LaborNormUpDown.Value.GetValueOrDefault());
        }

        /// <summary>
        /// Same rule as WorkingLaborNorm for the machine norm: the stored norm for non-custom
        /// activities, otherwise the control value with negatives raised to 0.
        /// </summary>
        private double WorkingMechanizationNorm()
        {
            if (!_activity.IsCustom)
                return _activity.MechanizationNormShifts;
            return Math.Max(0d, MechanizationNormUpDown.Value.GetValueOrDefault());
        }

        /// <summary>
        /// Checked fires while LoadDuration selects the initial option, which is why the ready flag
        /// is checked here as well.
        /// </summary>
        private void DurationSource_Changed(object sender, RoutedEventArgs args)
        {
            if (!_isReady) return;
            ManualDaysUpDown.IsEnabled = ManualRadio.IsChecked == true;
            RefreshForecasts();
        }

        private void Forecast_Changed(object sender, NumericValueChangedEventArgs args)
        {
            RefreshForecasts();
        }

        private void MachinesGrid_CellEditEnding(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs args)
        {
            // CellEditEnding fires before the edited value reaches the row, so the refresh is
            // queued at background priority to run after the binding has updated.
            Dispatcher.BeginInvoke(new Action(RefreshForecasts), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void AddMachineButton_Click(object sender, RoutedEventArgs args)
        {
            // A new machine has norm 0 and adds no hours until a norm is entered.
            var machine = new MachineEditRow { Name = "Машина", Norm = 0, Count = 1 };
            _machines.Add(machine);
            MachinesGrid.SelectedItem = machine;
            RefreshForecasts();
        }

        private void RemoveMachineButton_Click(object sender, RoutedEventArgs args)
        {
            MachineEditRow machine = MachinesGrid.SelectedItem as MachineEditRow;
            if (machine == null) return;
            _machines.Remove(machine);
            RefreshForecasts();
        }

        private void AddLinkButton_Click(object sender, RoutedEventArgs args)
        {
            // A new link has no predecessor; Save skips it unless one is chosen.
            var link = new LinkEditRow();
            _links.Add(link);
            // Link edits do not affect durations, so no forecast refresh follows.
            LinksGrid.SelectedItem = link;
        }

        private void RemoveLinkButton_Click(object sender, RoutedEventArgs args)
        {
            LinkEditRow link = LinksGrid.SelectedItem as LinkEditRow;
            if (link == null) return;
            _links.Remove(link);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs args)
        {
            // Pushes any cell still being edited into its row before the rows are read.
            MachinesGrid.CommitEdit();
            LinksGrid.CommitEdit();

            // връзките първо – с проверка за цикъл
            var newLinks = new List<ScheduleLinkModel>();
            var seenPredecessors = new HashSet<string>();
            foreach (LinkEditRow row in _links)
            {
                // Rows with no predecessor or pointing at the activity itself are dropped without
                // a message.
                if (string.IsNullOrEmpty(row.PredecessorGuid) || row.PredecessorGuid == _activity.Guid) continue;
                // When two rows name the same predecessor only the first is kept.
                if (seenPredecessors.Contains(row.PredecessorGuid)) continue;

                ScheduleActivityModel predecessor = _scheduling.FindActivity(row.PredecessorGuid);
                // Guids that no longer resolve, or that point at a branch, are dropped silently.
                if (predecessor == null || predecessor.IsBranch) continue;

                // A predecessor that already depends on this activity would close a loop; the
                // whole save stops here, before any field has been written.
                if (SchedulingCalculator.DependsOn(predecessor, _activity))
                {
                    DialogService.Alert(string.Format("Връзката от „{0}“ би създала цикъл и не може да бъде записана.", predecessor.EditableName), "Задача", 400);
                    return;
                }

                seenPredecessors.Add(row.PredecessorGuid);
                newLinks.Add(new ScheduleLinkModel
                {
                    PredecessorGuid = row.PredecessorGuid,
                    LinkType = row.LinkType,
                    Lag = row.Lag,
                    IsOrganizational = row.IsOrganizational
                });
            }

            _activity.EditableName = NameBox.Text;
            // The quantity is saved as entered; only the forecast uses its absolute value.
            _activity.EditableQuantity = QuantityUpDown.Value;
            if (_activity.IsCustom)
            {
                _activity.Code = CodeBox.Text;
                _activity.RowDimension = DimensionBox.Text;
                _activity.LaborNormHours = WorkingLaborNorm();
                _activity.MechanizationNormShifts = WorkingMechanizationNorm();
                // Code, unit, norms and price are written only for custom activities, matching the
                // locked controls of the others.
                _activity.UnitPrice = Math.Max(0d, UnitPriceUpDown.Value.GetValueOrDefault());
            }
            // The crew size is stored with its fraction dropped, as in the forecast.
            _activity.Workers = (int)WorkersUpDown.Value.GetValueOrDefault();

            if (LaborRadio.IsChecked == true)
                _activity.DurationSource = DurationSourceType.Labor;
            else if (MechanizationRadio.IsChecked == true)
                _activity.DurationSource = DurationSourceType.Mechanization;
            else if (ManualRadio.IsChecked == true)
                _activity.DurationSource = DurationSourceType.Manual;
            else
                _activity.DurationSource = DurationSourceType.Proposed;
            // The manual day count is saved whatever option is selected, so it survives switching
            // away from manual.
            _activity.ManualDurationDays = ManualDaysUpDown.Value;

            // Allocations are rebuilt from the rows: blank-named rows are dropped, names trimmed
            // and negative counts stored as 0.
            _activity.MachineAllocations.Clear();
            foreach (MachineEditRow machine in _machines)
            {
                if (string.IsNullOrWhiteSpace(machine.Name)) continue;
                _activity.MachineAllocations.Add(new MachineAllocationModel { Name = machine.Name.Trim(), Norm = machine.Norm, Count = Math.Max(machine.Count, 0) });
            }

            // Links are replaced wholesale by the list checked above.
            _activity.Links.Clear();
            foreach (ScheduleLinkModel link in newLinks)
                _activity.Links.Add(link);

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs args)
        {
            // Nothing has been written to the activity, so closing discards every edit.
            DialogResult = false;
            Close();
        }
    }
}
